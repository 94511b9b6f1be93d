namespace NormeDor.Models
{
    /// <summary>
    /// Values of Patient.Sex
    /// </summary>
    public static class Sex
    {
        public const char Undefined = '\0';
    }
}
