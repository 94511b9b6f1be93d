/*
 * Stepper gets a single attached Color property, with no highlight color, defaulting to Gray. A
 * change to it re-attaches one StepperColorRoutingEffect after removing any already present. The
 * platform resolves that effect by name, and bindables that are not a Stepper are skipped.
 */
using System.Linq;

using Xamarin.Forms;
using Xamarin.Essentials;

namespace NormeDor.Services
{
    public static class StepperColorEffect
    {
        public static readonly BindableProperty ColorProperty =
            BindableProperty.CreateAttached("Color", typeof(Color), typeof(Stepper), Color.Gray, BindingMode.OneWay,
                propertyChanged: OnStepperColorChanged);

        public static Color GetColor(BindableObject view)
        {
            return (Color)view.GetValue(ColorProperty);
        }

        public static void SetColor(BindableObject view, Color value)
        {
            view.SetValue(ColorProperty, value);
        }

        private static void OnStepperColorChanged(BindableObject bindable, object oldValue, object newValue)
        {
            UpdateEffect(bindable);
        }

        private static void UpdateEffect(BindableObject bindable)
        {
            if (bindable is Stepper stepper)
            {
                // Removing first keeps at most one effect of this type on the stepper across
                // repeated color changes.
                RemoveEffect(stepper);
                stepper.Effects.Add(new StepperColorRoutingEffect());
            }
        }

        /// <summary>
        /// The matches are materialised with ToList so Effects can be edited inside the loop.
        /// </summary>
        private static void RemoveEffect(Stepper stepper)
        {
            // Remove all the effects of this type
            foreach (var effect in stepper.Effects.Where(e => e is StepperColorRoutingEffect).ToList())
            {
                stepper.Effects.Remove(effect);
            }
        }
    }

    class StepperColorRoutingEffect : RoutingEffect
    {
        /// <summary>
        /// The effect name is the package name plus ".StepperColorEffect", which a platform effect
        /// must be exported as.
        /// </summary>
        public StepperColorRoutingEffect() : base(AppInfo.PackageName + ".StepperColorEffect")
        {
        }
    }
}
