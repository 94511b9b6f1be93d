using Xamarin.Forms;

namespace NormeDor.Models
{
    public class LinkHomePage
    {
        public string Text
        {
            get;
            private set;
        }

        public string Command
        {
            get;
            private set;
        }

        public object CommandParameter
        {
            get;
            private set;
        }
    }
}
