/*
 * Builds, in code, a vertical list of twelve fixed doctor entries for the neurosurgery section of
 * the meds list page. LoadDataTemplate stacks the entries and returns the layout typed as object.
 * CreateDoctorView makes each entry as a padded label. Style and background come from dynamic
 * resources, so they track the app's resource dictionary at runtime.
 */
namespace NormeDor.Views
{
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;
    
    
    public partial class ListMedsPage : ContentPage {
        
        private sealed partial class NeurosurgeryDoctorsTemplate {
            
            /// <summary>
            /// Each call builds a new layout with new child views, and entries appear in the order
            /// they are added.
            /// </summary>
            internal object LoadDataTemplate() {
                // Thickness(20, 0) sets 20 on the left and right and nothing above or below.
                StackLayout stackLayout = new StackLayout {
                    Spacing = 10d,
                    Padding = new Thickness(20d, 0d)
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
            
            private static ContentView CreateDoctorView(string name) {
                Label label = new Label { Text = name };
                // The style is looked up by key, and if the key is absent the label keeps its
                // default look.
                label.SetDynamicResource(VisualElement.StyleProperty, "LabelItemExpanderSecondaryStyle");
                ContentView contentView = new ContentView {
                    Padding = new Thickness(10d)
                };
                // Thickness(10) pads all four sides, so the background colour shows around the
                // label.
                contentView.SetDynamicResource(VisualElement.BackgroundColorProperty, "PrimaryLight");
                contentView.Content = label;
                return contentView;
            }
        }
    }
}
