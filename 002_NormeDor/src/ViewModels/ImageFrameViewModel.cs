/*
 * Drives an overlay that shows one image inside a Frame. Show loads the image from a stream or a
 * byte array, makes the overlay visible and stores the host page and the close and delete
 * callbacks, and the three commands then act on that stored state. Zoom toggles the frame between
 * a centered and a filling layout. Delete asks for confirmation on the stored page and runs the
 * delete callback. Exit hides the overlay, swaps the image for the "no_image" file source and runs
 * the close callback. All commands share the IsBusy flag, so a command that arrives while another
 * is running is ignored.
 */
using NormeDor.Services;
using System;
using System.IO;
using Xamarin.Forms;

namespace NormeDor.ViewModels
{
    public class ImageFrameViewModel : BaseViewModel
    {
        /// <summary>
        /// FrameView and FrameImage are the view elements handed in by the caller, and the commands
        /// set their layout and source directly.
        /// </summary>
        public Frame FrameView { get; set; }
        public Image FrameImage { get; set; }
        public Command ZoomCommand { get; set; }
        public Command DeleteCommand { get; set; }
        public Command ExitCommand { get; set; }

        /// <summary>
        /// These are set by Show and read by the commands; framePage hosts the delete confirmation,
        /// so Delete does nothing until Show has run.
        /// </summary>
        private Action actionOnClose;
        private Action actionOnDelete;
        private Page framePage;

        private bool visible;
        public bool Visible
        {
            get => visible;
            set => SetProperty(ref visible, value);
        }

        /// <summary>
        /// Bound to the delete button's visibility; Show sets it true only when a delete callback
        /// is supplied.
        /// </summary>
        private bool isVisibleFrameDelete;
        public bool IsVisibleFrameDelete
        {
            get => isVisibleFrameDelete;
            set => SetProperty(ref isVisibleFrameDelete, value);
        }

        public ImageFrameViewModel(Frame frame, Image frameImage)
        {
            FrameView = frame;
            FrameImage = frameImage;
            Visible = false;

            ZoomCommand = new Command(() => ExecuteZoomCommand());
            DeleteCommand = new Command(() => ExecuteDeleteCommand());
            ExitCommand = new Command(() => ExecuteExitCommand());
        }

        private void ExecuteZoomCommand()
        {
            if (IsBusy)
                return;

            IsBusy = true;
            try
            {
                // LayoutOptions is compared by value, so the frame counts as zoomed out only when
                // it is exactly Center; any other value, including an initial layout that isn't
                // Center, switches it to Center.
                if (FrameView.HorizontalOptions.Equals(LayoutOptions.Center))
                {
                    FrameView.HorizontalOptions = LayoutOptions.FillAndExpand;
                    FrameView.VerticalOptions = LayoutOptions.FillAndExpand;
                }
                else
                {
                    FrameView.HorizontalOptions = LayoutOptions.Center;
                    FrameView.VerticalOptions = LayoutOptions.CenterAndExpand;
                }
            }
            catch (Exception ex)
            {
                Toast.ShortAlert(ex.Message);
            }
            finally
            {
                IsBusy = false;
            }
        }

        /// <summary>
        /// The dialog appears only when framePage is set, and actionOnDelete is checked after the
        /// answer, so with no callback a "Sì" does nothing.
        /// </summary>
        private async void ExecuteDeleteCommand()
        {
            if (IsBusy)
                return;

            IsBusy = true;
            bool doExit = false;
            try
            {
                if (framePage != null && await framePage.DisplayAlert("Eliminazione Ticket", "Sei veramente sicuro di voler eliminare questo ticket?" + Environment.NewLine + "In caso affermativo non sarà più possibile recuperarlo.", "Sì", "No") && actionOnDelete != null)
                {
                    actionOnDelete.Invoke();
                    doExit = true;
                }

            }
            catch (Exception ex)
            {
                Toast.ShortAlert(ex.Message);

            }
            finally
            {
                IsBusy = false;
            }
            // Exit is called only after finally has cleared IsBusy; called inside the try, it
            // would hit its own IsBusy check and return without closing.
            if (doExit)
                ExecuteExitCommand();
        }

        private void ExecuteExitCommand()
        {
            if (IsBusy)
                return;

            IsBusy = true;
            try
            {
                Visible = false;
                // The image is reset before the close callback runs, so the callback sees the
                // overlay already hidden.
                FrameImage.Source = ImageSource.FromFile("no_image");
                actionOnClose?.Invoke();
            }
            catch (Exception ex)
            {
                Toast.ShortAlert(ex.Message);
            }
            finally
            {
                IsBusy = false;
            }
        }

        public void Show(Page contentPage, Stream stream, Action actionOnClose, Action actionOnDelete = null)
        {
            framePage = contentPage;
            // The factory reads the caller's stream through StreamToBytes each time the image
            // source opens it, not during Show, so the stream is read lazily.
            FrameImage.Source = ImageSource.FromStream(() => new MemoryStream(stream.StreamToBytes()));
            Visible = true;
            this.actionOnClose = actionOnClose;
            // Without a delete callback, the delete button is hidden.
            if (actionOnDelete != null)
            {
                this.actionOnDelete = actionOnDelete;
                IsVisibleFrameDelete = true;
            }
            else
                IsVisibleFrameDelete = false;
        }

        public void Show(Page contentPage, byte[] bytes, Action actionOnClose, Action actionOnDelete)
        {
            framePage = contentPage;
            // Each time the source is opened, the same array is wrapped in a new MemoryStream, so
            // the image can be reloaded without running into a consumed stream.
            FrameImage.Source = ImageSource.FromStream(() => new MemoryStream(bytes));
            Visible = true;
            this.actionOnClose = actionOnClose;
            if (actionOnDelete != null)
            {
                this.actionOnDelete = actionOnDelete;
                IsVisibleFrameDelete = true;
            }
            else
                IsVisibleFrameDelete = false;

        }
    }
}
