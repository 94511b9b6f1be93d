/*
 * Holds a user's alias, portal session ID and token; the two-argument constructor leaves Token
 * empty.
 */
namespace NormeDor.Models
{
    public class TUserInfo
    {
        public string Alias { get; set; } = string.Empty;
        public string PortalSessionID { get; set; } = string.Empty;
        public string Token { get; set; } = string.Empty;

        public TUserInfo() { }

        public TUserInfo(string aAlias, string aPortalSessionID)
        {
            Alias = aAlias;
            PortalSessionID = aPortalSessionID;
        }
    }
}
