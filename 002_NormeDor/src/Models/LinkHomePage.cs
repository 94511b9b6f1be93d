/*
 * Data for one home page link: its label, a command held as a string with an untyped parameter,
 * and its background and text colors.
 */
using Xamarin.Forms;

namespace NormeDor.Models
{
    public class LinkHomePage
    {
        public string Text
        {
            get;
            set;
        }

        public string Command
        {
            get;
            set;
        }

        public object CommandParameter
        {
            get;
            set;
        }

        public Color BackgroundColor { get; set; }
        public Color TextColor { get; set; }
    }
}
