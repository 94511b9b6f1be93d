/*
 * Android platform effect that tints the native EditText behind a Xamarin.Forms Editor. On attach
 * it reads a background tint and a selection-highlight color through
 * NormeDor.Services.EditorColorEffect for this editor; on detach it writes fixed blue and gray
 * instead. Each method does nothing unless Element is an Editor and Control is an EditText.
 */
using Android.Content.Res;
using Android.Widget;
using AndroidX.Core.Content;
using NormeDor.Services;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

namespace FOG.Droid.Services.Effects
{
    class EditorColorEffect : PlatformEffect
    {
        protected override void OnAttached()
        {
            if (Element is Editor editor)
            {
                if (Control is EditText editText)
                {
                    // The only state set, {-StateActive}, matches whenever the view is not in the
                    // active state, so the list carries a single color.
                    var lightState = new Android.Content.Res.ColorStateList(new int[][]
                    {
                        new int[] { -Android.Resource.Attribute.StateActive }
                    }, new int[]
                    {
                        NormeDor.Services.EditorColorEffect.GetColor(editor).ToAndroid()
                    });

                    editText.BackgroundTintList = lightState;

                    // The selection highlight takes its own color, separate from the background
                    // tint above.
                    editText.SetHighlightColor(NormeDor.Services.EditorColorEffect.GetColorHighlight(editor).ToAndroid());
                }
            }
        }

        protected override void OnDetached()
        {
            if (Element is Editor editor)
            {
                if (Control is EditText editText)
                {
                    // Fixed blue and gray are written here, not values saved in OnAttached, so the
                    // look before attaching is not brought back.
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
