/*
 * Builds the physiatry and gynecology item templates, each showing one fixed doctor name in a
 * padded, styled panel. Both properties call the shared factory, so each read returns a new
 * DataTemplate.
 */
using Xamarin.Forms;
using ZXing.Net.Mobile.Forms;

using NormeDor.Models;
using NormeDor.Services;
using NormeDor.ViewModels;

namespace NormeDor.Views
{
    public partial class ListMedsPage : ContentPage
    {
        private DataTemplate PhysiatryDoctorsTemplate => CreateDoctorItemTemplate("Dott. Bianchi Luca");

        private DataTemplate GynecologyDoctorsTemplate => CreateDoctorItemTemplate("Dott. Verdi Marco");

        private static DataTemplate CreateDoctorItemTemplate (string doctorName) {
            // The lambda runs for each item shown, building a fresh view tree every time.
            return new DataTemplate(() => {
                var label = new Label { Text = doctorName };
                // A dynamic resource keeps the style tied to its key, so a later change to that
                // resource restyles the label.
                label.SetDynamicResource(VisualElement.StyleProperty, "LabelItemExpanderSecondaryStyle");

                var panel = new ContentView {
                    Padding = new Thickness(10),
                    Content = label
                };
                panel.SetDynamicResource(VisualElement.BackgroundColorProperty, "PrimaryLight");

                var layout = new StackLayout {
                    Spacing = 10,
                    Padding = new Thickness(20, 0)
                };
                layout.Children.Add(panel);
                return layout;
            });
        }
    }
}
