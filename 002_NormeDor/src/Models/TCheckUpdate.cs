/*
 * Wraps one flag, ToUpdate, tagged by TipoDato so TRender accepts it as payload.
 */
namespace NormeDor.Models
{
    public class TCheckUpdate
    {
        public const string TipoDato = nameof(TCheckUpdate);
        public bool ToUpdate { get; set; }

        public TCheckUpdate(bool aToUpdate)
        {
            ToUpdate = aToUpdate;
        }
    }
}
