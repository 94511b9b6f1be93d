/*
 * Builds a vertical stack of seven fixed text entries, each a label in a padded container. The
 * style and background colour come from keyed resources, so they follow whatever those keys hold
 * at runtime.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Newtonsoft.Json;
using NormeDor.ViewModels;
using NormeDor.Models;


namespace NormeDor.Views
{
    public partial class ListMedsPage : ContentPage
    {
        /// <summary>
        /// Each call creates new views, so the returned stack can be given its own parent. The
        /// entries appear top to bottom in the order they are listed.
        /// </summary>
        private static View CreateGeneralSurgeryDoctors()
        {
            var itemExpander1 = CreateMedItem("Dott. Bianchi Luca");

            var itemExpander2 = CreateMedItem("Dott. Ferri Paolo");

            var itemExpander3 = CreateMedItem("D.ssa Neri A.");

            var itemExpander4 = CreateMedItem("D.ssa Costa Laura");

            var itemExpander5 = CreateMedItem("Dott. Greco Marco");

            var itemExpander6 = CreateMedItem("Dott. Villa Stefano");

            var itemExpander7 = CreateMedItem("D.ssa Riva Chiara");

            const int sampleSpacing = 10;
            // Thickness(samplePadding, 0) gives 20 left and right and 0 top and bottom. Spacing
            // puts 10 between neighbouring items.
            const int samplePadding = 20;

            var expandableStack1 = new StackLayout
            {
                Spacing = sampleSpacing,
                Padding = new Thickness(samplePadding,0),
                Children =
                {
                    itemExpander1,
                    itemExpander2,
                    itemExpander3,
                    itemExpander4,
                    itemExpander5,
                    itemExpander6,
                    itemExpander7
                }
            };

            return expandableStack1;
        }

        private static ContentView CreateMedItem(string name)
        {
            var label = new Label
            {
                Text = name
            };
            // A dynamic resource re-applies the style when the key's value changes, and leaves the
            // default style if the key is absent.
            label.SetDynamicResource(VisualElement.StyleProperty, "LabelItemExpanderSecondaryStyle");

            // Thickness(10) pads all four sides by 10.
            var item = new ContentView
            {
                Padding = new Thickness(10),
                Content = label
            };
            item.SetDynamicResource(VisualElement.BackgroundColorProperty, "PrimaryLight");

            return item;
        }
    }
}
