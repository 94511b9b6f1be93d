/*
 * Pairs a user with a text, tagged by TipoDato so TPresenter accepts it as payload.
 */
namespace NormeDor.Models
{
    public class TVocText
    {
        public const string TipoDato = nameof(TVocText);

        public string User { get; set; } = string.Empty;
        public string Text { get; set; } = string.Empty;

        public TVocText(string user, string text)
        {
            User = user;
            Text = text;
        }
    }
}
