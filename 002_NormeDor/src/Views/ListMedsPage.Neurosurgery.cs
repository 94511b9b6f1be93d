namespace NormeDor.Views
{
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;
    
    
    public partial class ListMedsPage : global::Xamarin.Forms.ContentPage {
        
        private sealed partial class NeurosurgeryDoctorsTemplate {
            
            internal object LoadDataTemplate() {
                Xamarin.Forms.StackLayout stackLayout = new Xamarin.Forms.StackLayout {
                    Spacing = 10d,
                    Padding = new Xamarin.Forms.Thickness(20d, 0d)
                };
                stackLayout.Children.Add(CreateDoctorView("D.ssa Bianchi Laura"));
                stackLayout.Children.Add(CreateDoctorView("D.ssa Verdi Chiara"));
                stackLayout.Children.Add(CreateDoctorView("Dott. Neri Marco"));
                stackLayout.Children.Add(CreateDoctorView("Dott. Galli Paolo"));
                stackLayout.Children.Add(CreateDoctorView("Dott. Conti Luca"));
                stackLayout.Children.Add(CreateDoctorView("Dott. Ferri Andrea"));
                stackLayout.Children.Add(CreateDoctorView("Dott. Marini Davide"));
                stackLayout.Children.Add(CreateDoctorView("Dott. Greco Simone"));
                stackLayout.Children.Add(CreateDoctorView("Dott. Fabbri Matteo"));
                stackLayout.Children.Add(CreateDoctorView("Dott. Moretti Fabio"));
                stackLayout.Children.Add(CreateDoctorView("Prof. Lombardi Franco"));
                stackLayout.Children.Add(CreateDoctorView("Dott. Rinaldi Giorgio"));
                return stackLayout;
            }
            
            private static Xamarin.Forms.ContentView CreateDoctorView(string name) {
                Xamarin.Forms.Label label = new Xamarin.Forms.Label { Text = name };
                label.SetDynamicResource(Xamarin.Forms.VisualElement.StyleProperty, "LabelItemExpanderSecondaryStyle");
                Xamarin.Forms.ContentView contentView = new Xamarin.Forms.ContentView {
                    Padding = new Xamarin.Forms.Thickness(10d)
                };
                contentView.SetDynamicResource(Xamarin.Forms.VisualElement.BackgroundColorProperty, "PrimaryLight");
                contentView.Content = label;
                return contentView;
            }
        }
    }
}
