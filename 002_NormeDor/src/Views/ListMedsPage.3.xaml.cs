using Xamarin.Forms;
using NormeDor.Models;
using NormeDor.Views;
using Xamarin.Forms.Xaml;
using Expandable;

namespace NormeDor.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ListMedsPage : ContentPage
    {
        private static DataTemplate CreateDoctorsTemplate()
        {
            return new DataTemplate(() =>
            {
                var layout = new StackLayout
                {
                    Spacing = 10,
                    Padding = new Thickness(20, 0)
                };
                layout.Children.Add(CreateDoctorItem("Prof. Bianchi Paolo"));
                layout.Children.Add(CreateDoctorItem("Dott. Verdi Luca"));
                layout.Children.Add(CreateDoctorItem("Dott. Neri Stefano"));
                return layout;
            });
        }

        private static View CreateDoctorItem(string name)
        {
            var item = new ContentView
            {
                Padding = new Thickness(10)
            };
            item.SetDynamicResource(VisualElement.BackgroundColorProperty, "PrimaryLight");

            var label = new Label
            {
                Text = name
            };
            label.SetDynamicResource(VisualElement.StyleProperty, "LabelItemExpanderSecondaryStyle");

            item.Content = label;
            return item;
        }
    }

}
