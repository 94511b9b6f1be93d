/*
 * Entry gets the same pair of attached color properties, Color and ColorHighlight, both defaulting
 * to Gray. Any change to either reaches UpdateEffect. UpdateEffect strips existing
 * EntryColorRoutingEffect instances and adds a single new one. The platform resolves that effect
 * by name. Views that are not an Entry are left alone, and the stored colors are read back through
 * GetColor and GetColorHighlight.
 */
using System.Linq;

using Xamarin.Forms;
using Xamarin.Essentials;

namespace NormeDor.Services
{
    public static class EntryColorEffect
    {
        public static readonly BindableProperty ColorProperty =
            BindableProperty.CreateAttached("Color", typeof(Color), typeof(Entry), Color.Gray, BindingMode.OneWay,
                propertyChanged: OnEntryColorChanged);

        /// <summary>
        /// Setting only ColorHighlight is enough to attach the effect, because both callbacks lead
        /// to the same update.
        /// </summary>
        public static readonly BindableProperty ColorHighlightProperty =
            BindableProperty.CreateAttached("ColorHighlight", typeof(Color), typeof(Entry), Color.Gray, BindingMode.OneWay,
                propertyChanged: OnEntryColorHighlightChanged);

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

        private static void OnEntryColorChanged(BindableObject bindable, object oldValue, object newValue)
        {
            UpdateEffect(bindable);
        }

        private static void OnEntryColorHighlightChanged(BindableObject bindable, object oldValue, object newValue)
        {
            UpdateEffect(bindable);
        }

        private static void UpdateEffect(BindableObject bindable)
        {
            if (bindable is Entry entry)
            {
                // Clearing before adding keeps the entry at one effect of this type, however many
                // times the colors change.
                RemoveEffect(entry);
                entry.Effects.Add(new EntryColorRoutingEffect());
            }
        }

        /// <summary>
        /// The matches are copied with ToList before the loop, because Effects is modified while
        /// iterating.
        /// </summary>
        private static void RemoveEffect(Entry entry)
        {
            // Remove all the effects of this type
            foreach (var effect in entry.Effects.Where(e => e is EntryColorRoutingEffect).ToList())
            {
                entry.Effects.Remove(effect);
            }
        }
    }

    class EntryColorRoutingEffect : RoutingEffect
    {
        /// <summary>
        /// The effect name is the package name followed by ".EntryColorEffect", and it must match a
        /// platform-side export.
        /// </summary>
        public EntryColorRoutingEffect() : base(AppInfo.PackageName + ".EntryColorEffect")
        {
        }
    }
}
