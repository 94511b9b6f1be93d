using Xamarin.Essentials;

namespace NormeDor.ViewModels
{
    public class AppInfoViewModel : BaseViewModel
    {
        private string appVersion = string.Empty;
        public string AppVersion
        {
            get => appVersion;
            set => SetProperty(ref appVersion, value);
        }

        public AppInfoViewModel()
        {
            AppVersion = string.Format("{0} ({1})", AppInfo.VersionString, AppInfo.BuildString);
        }
    }
}
