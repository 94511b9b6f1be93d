/*
 * Android platform effect that colors a Xamarin.Forms Picker whose native control is an EditText.
 * On attach, the tint and highlight colors come from NormeDor.Services.PickerColorEffect for the
 * picker; on detach they become blue and gray. Any other element or control type is left as it is.
 */
using Android.Widget;
using Android.Content.Res;
using AndroidX.Core.Content;
using NormeDor.Services;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

namespace FOG.Droid.Services.Effects
{
    class PickerColorEffect : PlatformEffect
    {
        protected override void OnAttached()
        {
            if (Element is Picker picker)
            {
                if (Control is EditText editText)
                {
                    // The single state set {-StateActive} applies whenever the view is not active,
                    // giving one tint color.
                    var lightState = new Android.Content.Res.ColorStateList(new int[][]
                    {
                        new int[] { -Android.Resource.Attribute.StateActive }
                    }, new int[]
                    {
                        NormeDor.Services.PickerColorEffect.GetColor(picker).ToAndroid()
                    });

                    editText.BackgroundTintList = lightState;

                    // The highlight color is read separately from the tint, so the two can differ.
                    editText.SetHighlightColor(NormeDor.Services.PickerColorEffect.GetColorHighlight(picker).ToAndroid());
                }
            }
        }

        protected override void OnDetached()
        {
            if (Element is Picker picker)
            {
                if (Control is EditText editText)
                {
                    // Blue and gray here are fixed, not the colors the EditText had before the
                    // effect was attached.
                    var lightState = new Android.Content.Res.ColorStateList(new int[][]
                    {
                        new int[] { -Android.Resource.Attribute.StateActive }
                    }, new int[]
                    {
                        Color.Blue.ToAndroid()
                    });

                    editText.BackgroundTintList = lightState;

                    editText.SetHighlightColor(Color.Gray.ToAndroid());
                }
            }
        }
    }
}
