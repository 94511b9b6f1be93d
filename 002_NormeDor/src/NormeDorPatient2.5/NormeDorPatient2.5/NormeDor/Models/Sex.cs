namespace NormeDor.Models
{
    /// <summary>
    /// Values of Patient.Sex
    /// </summary>
    public static class Sex
    {
        public const char Undefined = '\0';
        public const char Male = 'M';
        public const char Female = 'F';
    }
}
