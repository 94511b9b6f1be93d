/*
 * Groups string constants under App.Consts, with the four area labels nested in Area.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace NormeDor
{
    public partial class App : Application
    {
        public static class Consts
        {
            public const string DEVICE_GUID = "device.guid";
            /// <summary>
            /// Static readonly rather than const, so other assemblies read this value at run time
            /// instead of embedding it when they compile.
            /// </summary>
            public static readonly string PLEX_DNS = "app.plex.tv";

            public static class Area
            {
                public const string OPERATORE = "Area Operatore";
                public const string CLIENTE = "Area Cliente";
                public const string SERVIZI_TERRITORIALI = "Servizi Territoriali";
                public const string UTILITA_FENNERA = "Utilità Piattaforma Fennera";
            }
        }
    }
}
