/*
 * Declares the user contract that SaxUser implements: credentials, a token, an emptiness test,
 * password hashing and checking, and property access by name.
 */
namespace NormeDor.Models
{
    public interface ISaxUser
    {
        string Username { get; set; }
        string Password { get; set; }
        string Token { get; set; }

        bool IsEmpty();
        void HashPassword();
        bool CheckPassword(string text);
        T GetPropertyValue<T>(string propertyName);
        void SetPropertyValue<T>(string propertyName, T value);
    }
}
