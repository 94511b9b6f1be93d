/*
 * Describes one service entry: an ID, an area, a description, a URI and info text, plus flags for
 * needing login, native, active and hidden.
 */
using Xamarin.Forms;

namespace NormeDor.Models
{
    public class TFenneraService
    {
        public int ID { get; set; } = -1;
        public string Area { get; set; } = string.Empty;
        public string Descr { get; set; } = string.Empty;
        public string URI { get; set; } = string.Empty;
        public bool NeedLogin { get; set; }
        public string Info { get; set; } = string.Empty;
        public bool IsNative { get; set; }
        public bool IsActive { get; set; }
        public bool IsHide { get; set; }
        /// <summary>
        /// Assigns every argument directly, so the -1 and empty-string initializers are always
        /// overwritten, even by null.
        /// </summary>
        public TFenneraService(int id, string area, string descr, string uri, bool needLogin, string info, bool isNative, bool isActive, bool isHide)
        {
            ID = id;
            Area = area;
            Descr = descr;
            URI = uri;
            NeedLogin = needLogin;
            Info = info;
            IsNative = isNative;
            IsActive = isActive;
            IsHide = isHide;
        }
    }
}
