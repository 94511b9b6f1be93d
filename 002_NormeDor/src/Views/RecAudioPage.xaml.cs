/*
 * Page that creates its own RecAudioViewModel as binding context, resets the view model's
 * recording flag each time it appears, runs the view model's dispose command when it disappears,
 * and splits the stop-and-send button label over one or two lines by orientation.
 */
using NormeDor.ViewModels;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace NormeDor.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RecAudioPage : ContentPage
    {
        /// <summary>
        /// Last size handled; starting at 0 makes the first real allocation count as a change.
        /// </summary>
        double width = 0;
        double height = 0;

        RecAudioViewModel viewModel;

        public RecAudioPage()
        {
            InitializeComponent();
            BindingContext = viewModel = new RecAudioViewModel();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // Going false then true means the value changes on every appearance, even if it was
            // already true.
            viewModel.IsRecStartable = false;
            viewModel.IsRecStartable = true;
        }

        protected override void OnDisappearing()
        {
            if (viewModel.DisposeCommand.CanExecute(null))
            {
                viewModel.DisposeCommand.Execute(null);
            }

            base.OnDisappearing();
        }

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);

            // Only a new size relabels the button; for example, 800 by 480 is landscape and gets
            // the single-line label.
            if (width != this.width || height != this.height)
            {
                this.width = width;
                this.height = height;

                if (width > height) // Landscape
                {
                    BtnFermaInvia.ButtonActionText = "Ferma e Invia";
                }
                else  // Portrait
                {
                    BtnFermaInvia.ButtonActionText = "Ferma e" + Environment.NewLine + "Invia";
                }
            }
        }
    }
}
