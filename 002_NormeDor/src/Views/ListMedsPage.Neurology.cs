/*
 * Builds a data template for the neurology section of the medication list, holding two fixed
 * entries. Each entry is a padded label inside a tinted content view. Style and background come
 * from dynamic resources, so theme changes reach the built views.
 */
using NormeDor.Models;
using NormeDor.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace NormeDor.Views
{
    public partial class ListMedsPage : ContentPage
    {
        public StackLayout MedsStackLayout;
        private DataTemplate CreateNeurologyDoctorsTemplate()
        {
            // The factory runs on every instantiation, so each templated item gets its own view
            // tree and no views are shared.
            return new DataTemplate(() =>
            {
                // Padding of 20 on the left and right and 0 on the top and bottom indents the
                // entries.
                var medsLayout = new StackLayout
                {
                    Spacing = 10,
                    Padding = new Thickness(20, 0)
                };

                var firstMedLabel = new Label { Text = "Dott. Bianchi Paolo" };
                // The resource is looked up by key at runtime and applied again whenever that
                // resource entry changes.
                firstMedLabel.SetDynamicResource(VisualElement.StyleProperty, "LabelItemExpanderSecondaryStyle");
                var firstMedView = new ContentView
                {
                    Padding = new Thickness(10),
                    Content = firstMedLabel
                };
                firstMedView.SetDynamicResource(VisualElement.BackgroundColorProperty, "PrimaryLight");
                medsLayout.Children.Add(firstMedView);

                var secondMedLabel = new Label { Text = "Dott. Neri Carlo" };
                secondMedLabel.SetDynamicResource(VisualElement.StyleProperty, "LabelItemExpanderSecondaryStyle");
                var secondMedView = new ContentView
                {
                    Padding = new Thickness(10),
                    Content = secondMedLabel
                };
                secondMedView.SetDynamicResource(VisualElement.BackgroundColorProperty, "PrimaryLight");
                medsLayout.Children.Add(secondMedView);

                return medsLayout;
            });
        }
    }
}
