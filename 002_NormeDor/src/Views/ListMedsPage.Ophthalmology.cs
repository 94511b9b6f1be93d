/*
 * Supplies the page with a data template that builds a padded vertical stack of three fixed doctor
 * entries made by CreateDoctorItem.
 */
using Xamarin.Forms;
using NormeDor.Models;
using NormeDor.Views;
using Xamarin.Forms.Xaml;
using Expandable;

namespace NormeDor.Views
{
    public partial class ListMedsPage : ContentPage
    {
        private static DataTemplate CreateOphthalmologyDoctorsTemplate()
        {
            // This lambda runs on each template instantiation, so every use gets its own new
            // layout and child views.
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
    }

}
