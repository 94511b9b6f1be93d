/*
 * Tints the icon of an Android control with a color from the shared Xamarin.Forms effect. When
 * attached, it looks for the routing effect on the element, reads the color for that element and
 * converts it to an Android color. ConfigureControl then picks how to tint from the control's
 * type: button drawables get a tint, while image buttons and fast-renderer images get a color
 * filter.
 */
using System.Linq;
using NormeDor.Services;
using Android.Graphics.Drawables;
using Android.Widget;
using Android.Graphics;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using AndroidX.AppCompat.Widget;
using AndroidX.Core.Graphics.Drawable;
using FFImageLoading.Forms.Platform;
using AndroidX.AppCompat.App;
using Android.Content.Res;

namespace FOG.Droid.Services.Effects
{
    public class IcColorEffect : PlatformEffect
    {
        protected override void OnAttached()
        {
            try
            {
                // The platform effect acts only when the element also carries the shared routing
                // effect; FirstOrDefault yields null otherwise.
                var _IcColorRoutingEffect = (NormeDor.Services.IcColorEffect.IcColorRoutingEffect)Element.Effects.FirstOrDefault(e => e is NormeDor.Services.IcColorEffect.IcColorRoutingEffect);

                if (_IcColorRoutingEffect != null)
                {
                    Android.Graphics.Color color = NormeDor.Services.IcColorEffect.GetColor(Element).ToAndroid();
                    ConfigureControl(color);

                }
            }
            catch
            {
            }
        }
        protected override void OnDetached()
        {
            DeConfigureControl();
        }


        void ConfigureControl(Android.Graphics.Color color)
        {
            // Control types are tested in order, and each match returns, so a button never reaches
            // the image branches.
            var _AppCompatButton = Control as AppCompatButton;
            if (_AppCompatButton != null)
            {
                // GetCompoundDrawables returns the left, top, right and bottom slots, and unset
                // slots are null, hence the check.
                foreach (var d in _AppCompatButton.GetCompoundDrawables())
                {
                    if (d != null)
                        DrawableCompat.Wrap(d).SetTint(color);
                }
                return;
            }

            var _AppCompatImageButton = Control as AppCompatImageButton;
            if (_AppCompatImageButton != null)
            {
                // SrcIn keeps the image's alpha but replaces its colors, so the icon's shape is
                // painted in the single given color.
                PorterDuffColorFilter ColorFilter = new PorterDuffColorFilter(color, PorterDuff.Mode.SrcIn);
                _AppCompatImageButton.SetColorFilter(ColorFilter);
                return;
            }


            var _ImageView = Control as ImageView;
            if (_ImageView != null)
            {
                // Only the fast image renderer is tinted, so other ImageView controls stay
                // unchanged.
                if (Control is Xamarin.Forms.Platform.Android.FastRenderers.ImageRenderer)
                {
                    PorterDuffColorFilter ColorFilter = new PorterDuffColorFilter(color, PorterDuff.Mode.SrcIn);
                    _ImageView.SetColorFilter(ColorFilter);
                    return;
                }
            }
        }

        void DeConfigureControl()
        {

        }

    }
}
