/*
 * Builds a data template whose every instance is a padded vertical stack of three fixed
 * doctor-name cells, each a label inside a padded view styled from resource keys.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace NormeDor.Views
{
    public partial class ListMedsPage : ContentPage
    {
        private static DataTemplate CreateVascularSurgeryDoctorsTemplate()
        {
            // The factory runs on each instantiation, so every item gets its own new layout and
            // cells instead of sharing view instances.
            return new DataTemplate(() =>
            {
                var layout = new StackLayout
                {
                    Spacing = 10,
                    Padding = new Thickness(20, 0)
                };
                layout.Children.Add(CreateDoctorCell("D.ssa Verdi Laura"));
                layout.Children.Add(CreateDoctorCell("Dott.ssa Neri"));
                layout.Children.Add(CreateDoctorCell("D.ssa Bianchi Giulia"));
                return layout;
            });
        }

        private static ContentView CreateDoctorCell(string name)
        {
            var label = new Label { Text = name };
            // The style is resolved by key at runtime and re-applied whenever that resource
            // changes, which lets theme swaps restyle existing labels.
            label.SetDynamicResource(VisualElement.StyleProperty, "LabelItemExpanderSecondaryStyle");

            var cell = new ContentView
            {
                Padding = new Thickness(10),
                Content = label
            };
            // The background likewise follows the resource key, so the cell's colour tracks theme
            // changes.
            cell.SetDynamicResource(VisualElement.BackgroundColorProperty, "PrimaryLight");
            return cell;
        }
    }
}
