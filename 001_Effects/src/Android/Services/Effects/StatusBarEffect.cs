/*
 * When attached, paints the main activity window's status bar and navigation bar in one color
 * taken from the shared effect.
 */
using Android.Content.Res;
using NormeDor.Services;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

namespace FOG.Droid.Services.Effects
{
    public class StatusBarEffect : PlatformEffect
    {
        protected override void OnAttached()
        {
            Android.Graphics.Color colorAndroid = NormeDor.Services.StatusBarEffect.GetBackgroundColor().ToAndroid();

            
            // The color goes on the activity's window rather than on the element, so it affects
            // the whole window.
            MainActivity.Instance.Window.SetStatusBarColor(colorAndroid);
            MainActivity.Instance.Window.SetNavigationBarColor(colorAndroid);
            
        }

        protected override void OnDetached()
        {

        }
    }
}
