/*
 * Attached bindable properties Color and ColorHighlight can be set on an Editor from XAML or code.
 * When either value changes, its callback goes through UpdateEffect. UpdateEffect removes any
 * effect of this type already on the editor and adds a fresh routing effect, which the platform
 * resolves by name. Bindables that are not an Editor are ignored. Values are only stored on the
 * view here and read back through GetColor and GetColorHighlight.
 */
using System.Linq;

using Xamarin.Forms;
using Xamarin.Essentials;

namespace NormeDor.Services
{
    public static class EditorColorEffect
    {
        /// <summary>
        /// The default is Gray, and the callback runs only when the value actually changes. An
        /// editor never assigned a different color gets no effect.
        /// </summary>
        public static readonly BindableProperty ColorProperty =
            BindableProperty.CreateAttached("Color", typeof(Color), typeof(Editor), Color.Gray, BindingMode.OneWay,
                propertyChanged: OnEditorColorChanged);

        public static readonly BindableProperty ColorHighlightProperty =
            BindableProperty.CreateAttached("ColorHighlight", typeof(Color), typeof(Editor), Color.Gray, BindingMode.OneWay,
                propertyChanged: OnEditorColorHighlightChanged);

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

        private static void OnEditorColorChanged(BindableObject bindable, object oldValue, object newValue)
        {
            UpdateEffect(bindable);
        }

        private static void OnEditorColorHighlightChanged(BindableObject bindable, object oldValue, object newValue)
        {
            UpdateEffect(bindable);
        }

        private static void UpdateEffect(BindableObject bindable)
        {
            if (bindable is Editor editor)
            {
                // Removing first keeps at most one instance attached; without it every color
                // change would stack another effect.
                RemoveEffect(editor);
                editor.Effects.Add(new EditorColorRoutingEffect());
            }
        }

        /// <summary>
        /// ToList snapshots the matching effects, so removing them does not change the collection
        /// being enumerated.
        /// </summary>
        private static void RemoveEffect(Editor editor)
        {
            // Remove all the effects of this type
            foreach (var effect in editor.Effects.Where(e => e is EditorColorRoutingEffect).ToList())
            {
                editor.Effects.Remove(effect);
            }
        }
    }

    class EditorColorRoutingEffect : RoutingEffect
    {
        /// <summary>
        /// The effect name is the app package name plus ".EditorColorEffect"; the platform effect
        /// must be exported under that group and name to be found.
        /// </summary>
        public EditorColorRoutingEffect() : base(AppInfo.PackageName + ".EditorColorEffect")
        {
        }
    }
}
