/*
 * Lets the user pick a file, shows its name and a readable size, and uploads its bytes to the web
 * API with the credentials received as Shell query parameters. The select command picks, stores
 * and uploads at once; the resend command uploads the stored file again; the dispose command
 * releases it. The three commands share the fileData field and the IsBusy flag. A successful
 * upload disposes and clears fileData, so resend has content only after a failed upload. Upload
 * errors set HasError on the main thread and reach the user as a toast from the calling command.
 */
using System;
using System.Windows.Input;

using Xamarin.Essentials;
using Xamarin.Forms;
using Plugin.FilePicker;
using Plugin.FilePicker.Abstractions;

using NormeDor.Models;
using NormeDor.Services;
using System.Threading.Tasks;
using System.IO;

namespace NormeDor.ViewModels
{
    /// <summary>
    /// Shell navigation fills Username and Password from these query keys; the setters below decode
    /// them.
    /// </summary>
    [QueryProperty(nameof(Username), "saxuserusername")]
    [QueryProperty(nameof(Password), "saxuserpassword")]
    class FileSendViewModel : BaseViewModel
    {
        private string username = string.Empty;
        private string password = string.Empty;
        private string actText = string.Empty;
        private bool hasError = false;
        /// <summary>
        /// Holds the last picked file until it is uploaded successfully, replaced by a new pick, or
        /// released by DisposeCommand.
        /// </summary>
        private FileData fileData = null;
        private string infoLastFileFileName = string.Empty;
        private string infoLastFileSize = string.Empty;
        private bool infoLastFileIsVisible = false;

        public string Username
        {
            get { return username; }
            // Decodes the percent-escaped query value, so "a%40b" is stored as "a@b"; no change
            // notification is raised.
            set { username = Uri.UnescapeDataString(value); }
        }
        public string Password
        {
            get { return password; }
            set { password = Uri.UnescapeDataString(value); }
        }
        public bool HasError
        {
            get { return hasError; } set { SetProperty(ref hasError, value); }
        }
        public string ActText
        {
            get { return actText; }
            set { SetProperty(ref actText, value); }
        }
        public string InfoLastFileFileName
        {
            get { return infoLastFileFileName; }
            set { SetProperty(ref infoLastFileFileName, value); }
        }
        public string InfoLastFileSize
        {
            get { return infoLastFileSize; }
            set { SetProperty(ref infoLastFileSize, value); }
        }
        public bool InfoLastFileIsVisible
        {
            get { return infoLastFileIsVisible; }
            set { SetProperty(ref infoLastFileIsVisible, value); }
        }

        public ICommand SelectSendFileCommand { get; }
        public ICommand FileResendCommand { get; }
        public ICommand DisposeCommand { get; }

        public FileSendViewModel()
        {
            Title = "Invio File";
            SelectSendFileCommand = new Command(async () => await ExecuteSelectSendFileCommand());
            FileResendCommand = new Command(async () => await ExecuteFileResendCommand());
            DisposeCommand = new Command(async () => await ExecuteDisposeCommand());
        }

        /// <summary>
        /// Polls every 100 ms instead of returning when busy, so a dispose requested during an
        /// upload still runs once that upload finishes.
        /// </summary>
        private async Task ExecuteDisposeCommand()
        {
            while (IsBusy) await Task.Delay(100);
            IsBusy = true;
            try
            {
                if (fileData != null) {fileData.Dispose(); fileData = null;}
                await Task.CompletedTask;
            }
            finally
            {
                IsBusy = false;
            }
        }
        private async Task ExecuteSelectSendFileCommand()
        {
            if (IsBusy) return;
            IsBusy = true;
            try
            {
                ActText = "Acquisizione file in corso...";
                FileData fd = await CrossFilePicker.Current.PickFile();
                // A cancelled pick (null) or an empty file leaves the previously stored file
                // untouched and only clears the status text.
                if (fd != null && fd.DataArray != null && fd.DataArray.Length >0)
                {
                    if (fileData != null){fileData.Dispose(); fileData = null; InfoLastFileIsVisible = false;}
                    fileData = fd;
                    HasError = false;
                    InfoLastFileIsVisible = true;
                    InfoLastFileFileName = fileData.FileName;
                    // Picks the unit by threshold: 900 bytes gives "900 bytes", 1536 gives
                    // 1536/1024 = "1.50 KB", 3145728 gives "3.00 MB"; the decimal separator
                    // follows the current culture.
                    if (fileData.DataArray.Length < 1024) { InfoLastFileSize = fileData.DataArray.Length.ToString() + " bytes"; }
                    else if (fileData.DataArray.Length < 1048576) { InfoLastFileSize = ((float)fileData.DataArray.Length/1024f).ToString("0.00") + " KB"; }
                    else if (fileData.DataArray.Length < 1073741824) { InfoLastFileSize = ((float)fileData.DataArray.Length/1024f/1024f).ToString("0.00") + " MB"; }
                    else { InfoLastFileSize = ((float)fileData.DataArray.Length/1024f/1024f/1024f).ToString("0.00") + " GB"; }
                    using (MemoryStream fileStream = new MemoryStream(fileData.DataArray))
                    {
                        ActText = "Caricamento file in corso...";
                        await SendFileAsync(fileStream, fileData.FileName);
                        // Reached only when the upload did not throw; on failure fileData is kept
                        // so FileResendCommand can send it again.
                        if (fileData != null){fileData.Dispose(); fileData = null;}
                        ActText = string.Format("File inviato alle {0}", DateTime.Now.ToString("HH:mm"));
                        Toast.ShortAlert("Invio riuscito");
                    }
                }
                else
                {
                    ActText = string.Empty;
                }
            }
            catch (Exception ex)
            {
                ActText = string.Empty;
                Toast.ShortAlert(ex.Message);
            }
            finally
            {
                IsBusy = false;
            }
        }
        private async Task ExecuteFileResendCommand()
        {
            if (IsBusy) return;
            IsBusy = true;
            try
            {
                HasError = false;
                try
                {
                    // The throw turns a missing file into a toast; an empty array passes this
                    // check and is skipped silently by the next one.
                    if (fileData == null) throw new Exception("Nessun contenuto da reinviare");
                    if (fileData != null && fileData.DataArray != null && fileData.DataArray.Length > 0)
                    {
                        using (MemoryStream fileStream = new MemoryStream(fileData.DataArray))
                        {
                            ActText = "Caricamento file in corso...";
                            await SendFileAsync(fileStream, fileData.FileName);
                            ActText = string.Format("File inviato alle {0}", DateTime.Now.ToString("HH:mm"));
                            // A successful resend also releases the file, so a second resend
                            // reports that there is nothing to send.
                            if (fileData != null){fileData.Dispose(); fileData = null;}
                        }
                    }
                }
                catch (Exception ex)
                {
                    ActText = string.Empty;
                    Toast.ShortAlert(ex.Message);
                }
            }
            finally
            {
                IsBusy = false;
            }

        }

        /// <summary>
        /// Uploads the stream under fileName to the upload-file endpoint, building the URL from the
        /// url_webapi app resource.
        /// </summary>
        private async Task SendFileAsync(Stream stream, string fileName)
        {
            try
            {
                if (string.IsNullOrWhiteSpace(fileName)) throw new Exception("Invio fallito: nome file mancante");
                if (stream == null) throw new Exception("Invio fallito");
                await RESTClient.Instance.FileUploadRequestAsync_OLD("post",
                              $"{Application.Current.Resources["url_webapi"]}/normedor/upload-file/?option=ck_NormeDor_SendFile",
                              stream, fileName,
                              new SaxUserOP(username, password));
            }
            catch (Exception ex)
            {
                // HasError is set through the main thread and the exception is rethrown, so the
                // calling command still clears ActText and shows the message.
                MainThread.BeginInvokeOnMainThread(() =>
                {
                    HasError = true;
                });
                throw ex;
            }
        }

    }
}
