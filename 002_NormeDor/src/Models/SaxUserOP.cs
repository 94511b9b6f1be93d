/*
 * Operator user: a SaxUser that adds an alias and a portal session ID, both empty by default. The
 * two-argument constructor applies the base class's name and password rules.
 */
namespace NormeDor.Models
{
    /// <summary>
    /// Incapsulates the FenneraPortal Operator user
    /// </summary>
    internal class SaxUserOP : SaxUser
    {
        public string Alias { get; set; } = string.Empty;
        public string PortalSessionID { get; set; } = string.Empty;

        public SaxUserOP() : base() { }
        public SaxUserOP(string username, string inputKey) : base(username, inputKey) { }
    }
}
