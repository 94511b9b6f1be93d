/*
 * Builds the dermatology doctor list for ListMedsPage as a vertical stack, spaced 10 and padded 20
 * horizontally, holding seven name rows made by CreateDoctorItem.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace NormeDor.Views
{
    public partial class ListMedsPage : ContentPage
    {
        private object CreateDermatologyDoctors() => new StackLayout {Spacing=10, Padding=new Thickness(20, 0), Children={CreateDoctorItem("Prof. Rossetti Marco"),CreateDoctorItem("Dott. Ferrandi Paolo"),CreateDoctorItem("Dott. Lanzi Bruno"),CreateDoctorItem("Dott. Galli Neri Sergio"),CreateDoctorItem("Dott. Pellegrini Carlo"),CreateDoctorItem("D.ssa Fabbri Elena"),CreateDoctorItem("D.ssa Moretti Silvia")}};

        /// <summary>
        /// Wraps each name in a ContentView padded 10, so the colored background extends around the
        /// text.
        /// </summary>
        private static View CreateDoctorItem(string name)
        {
            var item = new ContentView {Padding=10};
            // A dynamic resource follows the PrimaryLight key, so the background updates if that
            // resource is replaced at runtime.
            item.SetDynamicResource(VisualElement.BackgroundColorProperty, "PrimaryLight");
            var label = new Label {Text=name};
            label.SetDynamicResource(VisualElement.StyleProperty, "LabelItemExpanderSecondaryStyle");
            item.Content = label;
            return item;
        }
    }
}
