/*
 * Android platform effect that recolors the two buttons inside a Xamarin.Forms Stepper. It expects
 * the native control to be a LinearLayout and sets one ColorStateList as the background tint of
 * its first two children. On attach the color comes from
 * NormeDor.Services.StepperColorEffect.GetColor for this stepper; on detach both buttons are
 * tinted gray. If Element is not a Stepper or Control is not a LinearLayout, nothing is changed.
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
    class StepperColorEffect : PlatformEffect
    {
        protected override void OnAttached()
        {
            if (Element is Stepper stepper)
            {
                if (Control is LinearLayout linear)
                {
                    // The enabled and disabled state sets both map to the same color, so the
                    // buttons keep this tint when the stepper is disabled; GetColor is called once
                    // for each entry.
                    ColorStateList colorState = new ColorStateList(new[]
                                                {
                                                    new[] { Android.Resource.Attribute.StateEnabled },
                                                    new[] { -Android.Resource.Attribute.StateEnabled },
                                                },
                                                new int[]
                                                {
                                                    NormeDor.Services.StepperColorEffect.GetColor(stepper).ToAndroid(),
                                                    NormeDor.Services.StepperColorEffect.GetColor(stepper).ToAndroid(),
                                                });
                    // Indexes 0 and 1 require the layout to hold at least two child views; both
                    // children share the same ColorStateList instance.
                    linear.GetChildAt(0).BackgroundTintList = colorState;
                    linear.GetChildAt(1).BackgroundTintList = colorState;
                }
            }
        }

        protected override void OnDetached()
        {
            if (Element is Stepper stepper)
            {
                if (Control is LinearLayout linear)
                {
                    // The reset uses gray for both states instead of a color saved before
                    // OnAttached, so the earlier tint is not brought back.
                    ColorStateList colorState = new ColorStateList(new[]
                                                {
                                                    new[] { Android.Resource.Attribute.StateEnabled },
                                                    new[] { -Android.Resource.Attribute.StateEnabled },
                                                },
                                                new int[]
                                                {
                                                    Color.Gray.ToAndroid(),
                                                    Color.Gray.ToAndroid(),
                                                });
                    // Both children again get the same list, matching how OnAttached set them.
                    linear.GetChildAt(0).BackgroundTintList = colorState;
                    linear.GetChildAt(1).BackgroundTintList = colorState;
                }
            }
        }
    }
}
