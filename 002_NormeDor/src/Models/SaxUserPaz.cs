/*
 * A SaxUser subtype that adds an alias and a portal session ID, both empty by default. The
 * two-argument constructor applies the base class's name and password rules.
 */
namespace NormeDor.Models
{
    /// <summary>
    /// Incapsulates the FenneraPortal Patient user
    /// </summary>
    internal class SaxUserPaz : SaxUser
    {
        public string Alias { get; set; } = string.Empty;
        public string PortalSessionID { get; set; } = string.Empty;

        public SaxUserPaz() : base() { }
        public SaxUserPaz(string username, string inputKey) : base(username, inputKey) { }
    }
}
