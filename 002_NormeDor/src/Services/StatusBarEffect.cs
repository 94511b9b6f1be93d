/*
 * A routing effect resolved as the package name plus StatusBarEffect, with a static background
 * color that all instances share through the set and get methods.
 */
using Xamarin.Essentials;
using Xamarin.Forms;

namespace NormeDor.Services
{
    public partial class StatusBarEffect : RoutingEffect
    {
        private static Color BackgroundColor;

        public static void SetBackgroundColor(Color color)
        {
            BackgroundColor = color;
        }
        public static Color GetBackgroundColor()
        {
            return BackgroundColor;
        }

        public StatusBarEffect() : base($"{AppInfo.PackageName}.StatusBarEffect")
        {
        }
    }
}
