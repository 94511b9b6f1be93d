/*
 * Builds fixed doctor lists for an otolaryngology section and a radiology section of the meds
 * page, each as a padded vertical stack of rows. Every row comes from CreateMedRow, so all entries
 * share one look, with the colour and text style looked up by resource key at runtime.
 */
#pragma warning disable IDE1006 // Naming Styles
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using NormeDor.Models;
using Xamarin.Forms;


namespace NormeDor.Views {
    public partial class ListMedsPage : ContentPage {
        private static View CreateOtolaryngologyDoctors() {
            // The two-value Thickness gives 20 units left and right and none top and bottom, with
            // 10 units between rows.
            StackLayout layout = new StackLayout {
                Spacing = 10d,
                Padding = new Thickness(20d, 0d)
            };
            layout.Children.Add(CreateMedRow("Dott. Esempio Primo"));
            layout.Children.Add(CreateMedRow("Dott. Esempio Secondo"));
            return layout;
        }

        private static View CreateRadiologyDoctors() {
            StackLayout layout = new StackLayout {
                Spacing = 10d,
                Padding = new Thickness(20d, 0d)
            };
            layout.Children.Add(CreateMedRow("Dott. Esempio Terzo"));
            return layout;
        }

        private static ContentView CreateMedRow(string name) {
            ContentView row = new ContentView {
                Padding = new Thickness(10d)
            };
            // A dynamic resource re-reads the key whenever the resource dictionary changes, so the
            // row follows theme swaps.
            row.SetDynamicResource(VisualElement.BackgroundColorProperty, "PrimaryLight");
            Label label = new Label {
                Text = name
            };
            label.SetDynamicResource(VisualElement.StyleProperty, "LabelItemExpanderSecondaryStyle");
            row.Content = label;
            return row;
        }
    }
}
