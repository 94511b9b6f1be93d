/*
 * Picker gets attached Color and ColorHighlight properties, both defaulting to Gray. Their change
 * callbacks share UpdateEffect. UpdateEffect acts only on a Picker: it detaches every
 * PickerColorRoutingEffect and then attaches one new instance. That routing effect is resolved to
 * a platform effect through its name. The colors are kept on the view itself and exposed through
 * the static getters and setters.
 */
using System.Linq;

using Xamarin.Forms;
using Xamarin.Essentials;

namespace NormeDor.Services
{
    public static class PickerColorEffect
    {
        /// <summary>
        /// The callback runs only when the stored value changes, so re-assigning the current color
        /// does not rebuild the effect.
        /// </summary>
        public static readonly BindableProperty ColorProperty =
            BindableProperty.CreateAttached("Color", typeof(Color), typeof(Picker), Color.Gray, BindingMode.OneWay,
                propertyChanged: OnPickerColorChanged);

        public static readonly BindableProperty ColorHighlightProperty =
            BindableProperty.CreateAttached("ColorHighlight", typeof(Color), typeof(Picker), Color.Gray, BindingMode.OneWay,
                propertyChanged: OnPickerColorHighlightChanged);

        public static Color GetColor(BindableObject view)
        {
            return (Color)view.GetValue(ColorProperty);
        }

        public static Color GetColorHighlight(BindableObject view)
        {
            return (Color)view.GetValue(ColorHighlightProperty);
        }

        public static void SetColor(BindableObject view, Color value)
        {
            view.SetValue(ColorProperty, value);
        }

        public static void SetColorHighlight(BindableObject view, Color value)
        {
            view.SetValue(ColorHighlightProperty, value);
        }

        private static void OnPickerColorChanged(BindableObject bindable, object oldValue, object newValue)
        {
            UpdateEffect(bindable);
        }

        private static void OnPickerColorHighlightChanged(BindableObject bindable, object oldValue, object newValue)
        {
            UpdateEffect(bindable);
        }

        private static void UpdateEffect(BindableObject bindable)
        {
            if (bindable is Picker picker)
            {
                // Replacing rather than adding keeps a single effect of this type on the picker.
                RemoveEffect(picker);
                picker.Effects.Add(new PickerColorRoutingEffect());
            }
        }

        /// <summary>
        /// ToList takes a copy of the matching effects, so Remove does not disturb the enumeration.
        /// </summary>
        private static void RemoveEffect(Picker picker)
        {
            // Remove all the effects of this type
            foreach (var effect in picker.Effects.Where(e => e is PickerColorRoutingEffect).ToList())
            {
                picker.Effects.Remove(effect);
            }
        }
    }

    class PickerColorRoutingEffect : RoutingEffect
    {
        /// <summary>
        /// The effect name is built from the package name plus ".PickerColorEffect"; a platform
        /// effect registered under that name handles the picker.
        /// </summary>
        public PickerColorRoutingEffect() : base(AppInfo.PackageName + ".PickerColorEffect")
        {
        }
    }
}
