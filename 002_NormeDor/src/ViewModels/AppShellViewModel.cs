using NormeDor.Models;
using NormeDor.Services;
using NormeDor.Services.Interfaces;
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Essentials;
using Xamarin.Forms;
using static NormeDor.Models.Options;

namespace NormeDor.ViewModels
{
    public class AppShellViewModel : BaseViewModel
    {
        #region PROPERTIES

        private readonly Action<string> onAreaToHide;

        public bool BtnCloseVisible { get; private set; }

        public ICommand CheckLoginUserCommand { get; private set; }
        public ICommand CloseFlyoutMenuCommand { get; private set; }

        #endregion

        #region CONSTRUCTORS

        public AppShellViewModel(object connWatch, Action<string> onAreaToHide)
        {
            Title = AppInfo.Name;
            this.onAreaToHide = onAreaToHide;
            BtnCloseVisible = !((App)Application.Current).PreSets.Options.GetOption<bool>(Keyword.HIDE_SHELL_FLYOUT_BUTTON_CLOSE);

            CheckLoginUserCommand = new Command<Action>(async (Action onUserLogged) => await ExecuteCheckLoginUserCommand(onUserLogged), (Action onUserLogged) => onUserLogged != null);
            CloseFlyoutMenuCommand = new Command(() => Shell.Current.FlyoutIsPresented = false);

            (connWatch as ConnectionWatcher)?.Start();

            _ = Task.Run(async () => await HideAreasWithoutServices());
        }

        #endregion

        #region METHODS

        private async Task HideAreasWithoutServices()
        {
            await AppFenneraServices.Instance.LoadFenneraServices();
            var fenneraServices = AppFenneraServices.Instance.FenneraServices;
            if (fenneraServices == null || fenneraServices.Count < 1)
                return;

            foreach (string area in new[] { App.Consts.Area.OPERATORE, App.Consts.Area.CLIENTE, App.Consts.Area.SERVIZI_TERRITORIALI, App.Consts.Area.UTILITA_FENNERA })
            {
                if (!fenneraServices.Exists((x) => x.Area == area && x.IsActive && !x.IsHide))
                    Device.BeginInvokeOnMainThread(() => onAreaToHide(area));
            }
        }

        private async Task ExecuteCheckLoginUserCommand(Action onUserLogged)
        {
            SaxUserOP mySaxUserOP = new SaxUserOP();
            await DependencyService.Get<IStore<ISaxUser>>().GetItemAsync(mySaxUserOP);
            SaxUserPaz mySaxUserPaz = new SaxUserPaz();
            await DependencyService.Get<IStore<ISaxUser>>().GetItemAsync(mySaxUserPaz);

            if (!mySaxUserOP.IsEmpty() || !mySaxUserPaz.IsEmpty())
                onUserLogged();
        }

        #endregion
    }
}
