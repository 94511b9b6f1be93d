/*
 * Builds an item template that wraps one padded, themed card in a horizontally padded stack; the
 * card's label text is fixed, so every item shows the same text whatever data it is bound to.
 */
using Xamarin.Forms;

namespace NormeDor.Views
{
    public partial class ListMedsPage : ContentPage
    {
        private DataTemplate CreateUltrasoundDoctorsTemplate()
        {
            return new DataTemplate(() =>
            {
                var doctorLabel = new Label
                {
                    Text = "Dott. Marco Bianchi"
                };
                // Dynamic resources let this style, and the card background below, follow runtime
                // changes to those resource keys.
                doctorLabel.SetDynamicResource(VisualElement.StyleProperty, "LabelItemExpanderSecondaryStyle");

                var doctorCard = new ContentView
                {
                    Padding = new Thickness(10),
                    Content = doctorLabel
                };
                doctorCard.SetDynamicResource(VisualElement.BackgroundColorProperty, "PrimaryLight");

                var layout = new StackLayout
                {
                    Spacing = 10,
                    Padding = new Thickness(20, 0)
                };
                layout.Children.Add(doctorCard);

                return layout;
            });
        }
    }
}
