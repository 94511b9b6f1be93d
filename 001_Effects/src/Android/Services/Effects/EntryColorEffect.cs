/*
 * Android platform effect that recolors the native EditText of a Xamarin.Forms Entry. Attaching
 * applies a background tint and a highlight color looked up through
 * NormeDor.Services.EntryColorEffect for the entry; detaching sets blue and gray. If Element is
 * not an Entry or Control is not an EditText, neither method changes anything.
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
    class EntryColorEffect : PlatformEffect
    {
        protected override void OnAttached()
        {
            if (Element is Entry entry)
            {
                if (Control is EditText editText)
                {
                    // A negated StateActive entry matches any view that is not active, so this
                    // list holds one color.
                    var lightState = new Android.Content.Res.ColorStateList(new int[][]
                    {
                        new int[] { -Android.Resource.Attribute.StateActive }
                    }, new int[]
                    {
                        NormeDor.Services.EntryColorEffect.GetColor(entry).ToAndroid()
                    });

                    editText.BackgroundTintList = lightState;

                    // The text selection highlight uses the second, separate color.
                    editText.SetHighlightColor(NormeDor.Services.EntryColorEffect.GetColorHighlight(entry).ToAndroid());
                }
            }
        }

        protected override void OnDetached()
        {
            if (Element is Entry entry)
            {
                if (Control is EditText editText)
                {
                    // The reset colors are constants, not a copy of what the view showed before
                    // OnAttached ran.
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
