/*
 * Grid view built from compiled XAML, bound to a view model that receives its named frame and
 * image.
 */
using NormeDor.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace NormeDor.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ImageFrame : Grid
    {
        public ImageFrame()
        {
            InitializeComponent();
            // Must follow InitializeComponent, which assigns FrameMain and FrameImage; before that
            // they are null.
            BindingContext = new ImageFrameViewModel(FrameMain, FrameImage);
        }
    }
}
