/*
 * Carries an error message, tagged by TipoDato as "TRenderError".
 */
namespace NormeDor.Models
{
    public class TRenderError
    {
        public const string TipoDato = nameof(TRenderError);

        public string Msg { get; set; } = string.Empty;

        public TRenderError(string aMsg)
        {
            Msg = aMsg;
        }
    }
}
