namespace NormeDor.Models
{
    /// <summary>
    /// Title, message and cancel text of an alert
    /// </summary>
    public class DisplayAlertInfos
    {
        public string Title { get; private set; }
        public string Message { get; private set; }
        public string Cancel { get; private set; }

        public DisplayAlertInfos(string title, string message, string cancel)
        {
            Title = title;
            Message = message;
            Cancel = cancel;
        }
    }
}
