namespace NormeDor.Models
{
    /// <summary>
    /// A dictation symbol and the wording that produces it
    /// </summary>
    public class PairVoiceCommand
    {
        public string Key { get; set; }
        public string Value { get; set; }

        public PairVoiceCommand(string key, string value)
        {
            Key = key;
            Value = value;
        }
    }
}
