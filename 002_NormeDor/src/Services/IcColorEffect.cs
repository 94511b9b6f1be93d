/*
 * Defines an attached Color property that attaches a routing effect to a Button, ImageButton or
 * Image whenever its value changes. The change callback first removes any routing effect of this
 * kind already on the element and then adds a fresh one, so each element ends up with one.
 * Elements of other types keep the color value but get no effect.
 */
using System.Collections.Generic;
using System.Linq;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace NormeDor.Services
{
    public static class IcColorEffect
    {
        /// <summary>
        /// The default is black, and the callback fires only on an actual change of value, so
        /// setting black on a fresh element attaches no effect.
        /// </summary>
        public static readonly BindableProperty ColorProperty =
            BindableProperty.CreateAttached("Color", typeof(Color), typeof(IcColorEffect), Color.Black, propertyChanged: OnColorChanged);

        public static Color GetColor(BindableObject view)
        {
            return (Color)view.GetValue(ColorProperty);
        }

        public static void SetColor(BindableObject view, Color value)
        {
            view.SetValue(ColorProperty, value);
        }

        static void OnColorChanged(BindableObject bindable, object oldValue, object newValue)
        {
            UpdateEffect(bindable);
        }

        static void UpdateEffect(BindableObject bindable)
        {
            switch (bindable)
            {
                case Button button:
                    RemoveEffect(button);
                    button.Effects.Add(new IcColorRoutingEffect());

                    break;
                case ImageButton imageButton:
                    RemoveEffect(imageButton);
                    imageButton.Effects.Add(new IcColorRoutingEffect());

                    break;
                case Image image:
                    RemoveEffect(image);
                    image.Effects.Add(new IcColorRoutingEffect());

                    break;
            }
        }

        static void RemoveEffect(BindableObject bindable)
        {
            switch (bindable)
            {
                case Button button:
                    // ToList takes a snapshot of the matches, so removing items from Effects does
                    // not alter the sequence being enumerated.
                    foreach (var effect in button.Effects.Where(e => e is IcColorRoutingEffect).ToList())
                    {
                        button.Effects.Remove(effect);
                    }
                    break;
                case ImageButton imageButton:
                    foreach (var effect in imageButton.Effects.Where(e => e is IcColorRoutingEffect).ToList())
                    {
                        imageButton.Effects.Remove(effect);
                    }
                    break;
                case Image image:
                    foreach (var effect in image.Effects.Where(e => e is IcColorRoutingEffect).ToList())
                    {
                        image.Effects.Remove(effect);
                    }
                    break;
            }
        }

        public class IcColorRoutingEffect : RoutingEffect
        {
            /// <summary>
            /// The effect id is the app package name plus IcColorEffect, and it must match the
            /// group and name under which the platform effect is exported.
            /// </summary>
            public IcColorRoutingEffect() : base($"{AppInfo.PackageName}.IcColorEffect")
            {

            }
        }
    }
}
