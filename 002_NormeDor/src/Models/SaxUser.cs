/*
 * Holds a user's name, password and token, with bcrypt hashing of the password and get and set of
 * properties by name through reflection. Instances come only through the protected constructors,
 * so only subclasses such as SaxUserOP and SaxUserPaz are created. HashPassword replaces a plain
 * Password with its hash in place, and CheckPassword compares text against whatever Password holds
 * at that moment.
 */
using Newtonsoft.Json;
using BCrypt.Net;

namespace NormeDor.Models
{
    /// <summary>
    /// Base class for all users
    /// </summary>
    internal class SaxUser : ISaxUser
    {
        private string username = string.Empty;

        public string Username
        {
            get { return username; }
            // Trims on every set, so " alice " is stored as "alice"; a null value throws here.
            set { username = value.Trim(); }
        }

        /// <summary>
        /// FenneraPortal's password
        /// </summary>
        [JsonIgnore]
        public string Password { get; set; } = string.Empty;
        /// <summary>
        /// Unlike Password, the token is not marked JsonIgnore, so Newtonsoft serializes it with
        /// the user.
        /// </summary>
        public string Token { get; set; } = string.Empty;

        protected SaxUser() { }
        /// <summary>
        /// A null, empty or whitespace inputKey leaves Password empty; if setting Username throws,
        /// as it does for null, both fields are reset to empty instead of the exception escaping.
        /// </summary>
        protected SaxUser(string username, string inputKey)
        {
            try
            {
                Username = username;
                if (!string.IsNullOrWhiteSpace(inputKey))
                {
                    Password = inputKey;
                }
                else
                {
                    Password = string.Empty;
                }
            }
            catch (System.Exception)
            {
                Username = string.Empty;
                Password = string.Empty;
            }
        }

        public bool IsEmpty()
        {
            // Setting Username trims it, so a name of only spaces is stored as empty and counts as
            // empty here.
            return string.IsNullOrWhiteSpace(Username);
        }

        public void HashPassword()
        {
            try // check if password is already hashed with bcrypt
            {
                // Succeeds only when Password already parses as a bcrypt hash, so a second call
                // leaves an existing hash untouched instead of hashing it again.
                BCrypt.Net.BCrypt.InterrogateHash(Password);
            }
            catch (HashInformationException)
            {
                //plain text password, not hashed yet
                Password = BCrypt.Net.BCrypt.HashPassword(Password);
            }
        }
        public bool CheckPassword(string text)
        {
            try
            {
                // Every exception from Verify becomes false, so the caller cannot tell a wrong
                // password from a stored value that Verify could not read.
                return BCrypt.Net.BCrypt.Verify(text, Password, enhancedEntropy: false, hashType: HashType.SHA384);
            }
            catch (System.Exception)
            {
                // error: not correctly hashed
                return false;
            }
        }

        /// <summary>
        /// An unknown property name gives null through the ?. operator; for a reference type T that
        /// returns null, for a value type T the cast of null throws.
        /// </summary>
        public T GetPropertyValue<T>(string propertyName) =>
            (T)this.GetType().GetProperty(propertyName)?.GetValue(this, null);

        /// <summary>
        /// Without a null check here, an unknown property name throws a NullReferenceException.
        /// </summary>
        public void SetPropertyValue<T>(string propertyName, T value) =>
            this.GetType().GetProperty(propertyName).SetValue(this, value, null);
    }
}
