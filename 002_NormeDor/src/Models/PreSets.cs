using System.Collections.Generic;
using Xamarin.Forms;

namespace NormeDor.Models
{
    /// <summary>
    /// This is a readonly class that is used to build custom views of app at runtime dynamically (with no need to recompile the APK)
    /// </summary>
    public partial class PreSetsApp
    {
        #region PROPERTIES

        public Dictionary<string, Color> Colors { get; private set; }
        public Placemark[] Placemarks { get; private set; }
        public LinkHomePage[] LinksHomePage { get; private set; }
        public Dictionary<string, string> Strings { get; private set; }
        public Options Options { get; private set; }

        #endregion

        public PreSetsApp(Dictionary<string, Color> colors,
                          Dictionary<string, string> strings,
                          Placemark[] placemarks = null,
                          LinkHomePage[] linksHomePage = null,
                          Dictionary<Options.Keyword, object> options = null)
        {
            this.Colors = colors;
            this.Strings = strings;
            this.Placemarks = placemarks;
            this.LinksHomePage = linksHomePage;
            this.Options = new Options(options);
        }
    }
}
