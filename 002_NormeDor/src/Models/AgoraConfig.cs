namespace NormeDor.Models
{
    /// <summary>
    /// Questa è la configurazione AGORA
    /// </summary>
    public class AgoraConfig
    {
        public string AgoraAPI { get; private set; } = string.Empty; // Agora application ID
        public string Token { get; private set; } = string.Empty; // Token

        /// <summary>
        /// Both values are stored as given, with no check for null or empty.
        /// </summary>
        public AgoraConfig(string agoraAPI, string token)
        {
            this.AgoraAPI = agoraAPI;
            this.Token = token;
        }
    }
}
