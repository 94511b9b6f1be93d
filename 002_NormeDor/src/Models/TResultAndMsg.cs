/*
 * Pairs a success flag with a message; ClazzName holds the class name as a literal string.
 */
namespace NormeDor.Models
{
    public class TResultAndMsg
    {
        public const string ClazzName = "TResultAndMsg";

        public bool Result { get; set; }
        public string Msg { get; set; } = string.Empty;

        /// <summary>
        /// Sets Msg to null, overriding the empty-string initializer, so a default instance has no
        /// message.
        /// </summary>
        public TResultAndMsg()
        {
            Result = false;
            Msg = null;
        }

        public TResultAndMsg(bool aResult, string aMsg)
        {
            Result = aResult;
            Msg = aMsg;
        }
    }
}
