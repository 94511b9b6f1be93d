/*
 * Builds a vertical stack of two padded cards, each holding one label with a fixed specialist
 * name, and styles both from application resources by key. Each call returns a new view tree, so
 * results are never shared between parents.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace NormeDor.Views
{
    /// <summary>
///     This page show the list of the specialist of patient
    /// </summary>
    public partial class ListMedsPage : ContentPage
    {
        /// <summary>
        ///     Builds the template content with the specialists shown as cards
        /// </summary>
        private static View CreateUrologyDoctors()
        {
            // Spacing of 10 separates the cards; padding of 20 insets them horizontally only.
            var layout = new StackLayout
            {
                Spacing = 10d,
                Padding = new Thickness(20d, 0d)
            };

            var firstCard = new ContentView { Padding = new Thickness(10d) };
            // A dynamic resource keeps the background tracking the "PrimaryLight" key if the
            // resource changes later.
            firstCard.SetDynamicResource(VisualElement.BackgroundColorProperty, "PrimaryLight");
            var firstLabel = new Label { Text = "D.ssa Bianchi Laura" };
            firstLabel.SetDynamicResource(VisualElement.StyleProperty, "LabelItemExpanderSecondaryStyle");
            firstCard.Content = firstLabel;
            layout.Children.Add(firstCard);

            // The order of the Children.Add calls sets the top-to-bottom order of the cards.
            var secondCard = new ContentView { Padding = new Thickness(10d) };
            secondCard.SetDynamicResource(VisualElement.BackgroundColorProperty, "PrimaryLight");
            var secondLabel = new Label { Text = "Dott. Verdi Marco" };
            secondLabel.SetDynamicResource(VisualElement.StyleProperty, "LabelItemExpanderSecondaryStyle");
            secondCard.Content = secondLabel;
            layout.Children.Add(secondCard);

            return layout;
        }
    }
}
