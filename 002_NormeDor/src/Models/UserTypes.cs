/*
 * Holds string constants that name user types.
 */
namespace NormeDor.Models
{
    public static class UserTypes
    {
        public const string OP = "OP";
        public const string PAZ = "Paz";
        public const string NONE = "Paz";
    }
}
