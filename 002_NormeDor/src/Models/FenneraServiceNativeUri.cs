namespace NormeDor.Models
{
    /// <summary>
    /// Native URIs of the Fennera services handled by the app itself
    /// </summary>
    public static class FenneraServiceNativeUri
    {
        public const string ChatOP = "chatop";
        public const string VideoChatOP = "videochatop";
    }

    public static class AppResources
    {
        public const string LoginTitle = "Login";
        public const string LoginContent = "Username o password non validi";
    }
}
