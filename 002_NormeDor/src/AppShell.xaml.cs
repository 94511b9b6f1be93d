/*
 * Builds the app's Shell navigation at startup. Preset boolean options decide whether a
 * doctor-list section and a settings item are added, and a set of page routes is registered so
 * those pages can be reached by name. A view model then receives a callback that hides whole
 * areas, and runs a login check with a callback that adds a locked-services section.
 * InitializeComponent must run first, because every later step uses elements named in the XAML.
 */
using static NormeDor.Models.Options;
using NormeDor.ViewModels;
using NormeDor.Views;
using System;
using Xamarin.Forms;

namespace NormeDor
{
    public partial class AppShell : Shell
    {
        /// <summary>
        /// The same instance is also the BindingContext, so XAML bindings and the callbacks below
        /// work against one view model.
        /// </summary>
        AppShellViewModel viewModel;
        public AppShell(object aConnWatch)
        {
            InitializeComponent();

            // The cast assumes the running application is this project's App, whose PreSets
            // supplies the options.
            if (((App)App.Current).PreSets.Options.GetOption<bool>(Keyword.SHOW_SHELL_LISTMEDS))
            {
                ShellSection listMedsPage = new ShellSection()
                {
                    Route = "listmeds",
                    Title = "Elenco Medici",
                    Icon = "ic_group",
                    Items = {

                        new ShellContent()
                        {
                            Content = new ListMedsPage()
                        }
                    }
                };
                // Placed inside the XAML-defined OtherUtilities group, not added as a top-level
                // Shell item.
                OtherUtilities.Items.Add(listMedsPage);
            }

            if (((App)App.Current).PreSets.Options.GetOption<bool>(Keyword.SHOW_SHELL_SETTINGS))
            {   
                ShellItem settingsShellItem = new ShellItem()
                {
                    Route = "settings",
                    Title = "Impostazioni",
                    Icon = "ic_settings_applications",
                    Items =
                    {
                        new ShellContent()
                        {
                            Content = new SettingsPage()
                        }
                    }
                };
                // Unlike the doctor list, settings becomes its own top-level Shell item.
                Items.Add(settingsShellItem);
            }

            // These routes have no visible Shell entry; they exist so the pages can be opened by
            // route name.
            Routing.RegisterRoute("web", typeof(WebPage));
            Routing.RegisterRoute("filavia", typeof(FilaViaPage));
            Routing.RegisterRoute("multigeo", typeof(MultiGeoPage));
            Routing.RegisterRoute("settingsstt", typeof(SettingsSTTPage));
            Routing.RegisterRoute("speechtotext", typeof(SpeechToTextPage));
            Routing.RegisterRoute("camera", typeof(CameraPage));
            Routing.RegisterRoute("recaudio", typeof(RecAudioPage));
            Routing.RegisterRoute("uploadfile", typeof(FileSendPage));
            Routing.RegisterRoute("RegisterPazPage", typeof(RegisterPazPage));
            Routing.RegisterRoute("PreTriagePage", typeof(PreTriagePage));
            Routing.RegisterRoute("ChatPage", typeof(ChatPage));
            Routing.RegisterRoute("VideoChatPage", typeof(VideoChatPage));
            Routing.RegisterRoute("BarcodeReaderPage", typeof(BarcodeReaderPage));
            Routing.RegisterRoute("BarcodeReaderResultPage", typeof(BarcodeReaderResultPage));

            // For each known area, this removes the area's route and hides its Shell element, so
            // the area can no longer be reached by route or seen in the menu. Any other string
            // falls to the default case and changes nothing.
            Action<string> OnAreaToHide = (string areaToHide) => {
                switch (areaToHide)
                {
                    case App.Consts.Area.OPERATORE:
                        Routing.UnRegisterRoute("homeop");
                        AreaOP.IsVisible = false;
                        break;
                    case App.Consts.Area.CLIENTE:
                        Routing.UnRegisterRoute("homepaz");
                        AreaPaz.IsVisible = false;
                        break;
                    case App.Consts.Area.SERVIZI_TERRITORIALI:
                        Routing.UnRegisterRoute("servter");
                        ServTer.IsVisible = false;
                        break;
                    case App.Consts.Area.UTILITA_FENNERA:
                        Routing.UnRegisterRoute("saxutilities");
                        SaxUtilities.IsVisible = false;
                        break;
                    default:
                        break;
                }
            };

            // The callback is handed over at construction, so the view model decides when and
            // which areas to hide.
            BindingContext = viewModel = new AppShellViewModel(aConnWatch, OnAreaToHide);

            // Every run adds a further section to FenneraServicesDisab; nothing here removes one
            // added earlier.
            Action OnUserLogged = () => {
                ShellSection fenneraServicesDisabPage = new ShellSection()
                {
                    Route = "saxosservicesdisab",
                    Title = "Funzionalità non disponibili",
                    Icon = "ic_lock",
                    Items = {

                        new ShellContent()
                        {
                            Content = new FenneraServicesDisabPage()
                        }
                    }
                };
                FenneraServicesDisab.Items.Add(fenneraServicesDisabPage);
            };

            // The callback is passed as the command parameter, and the command runs only if
            // CanExecute accepts it.
            if (viewModel.CheckLoginUserCommand.CanExecute(OnUserLogged))
                viewModel.CheckLoginUserCommand.Execute(OnUserLogged);
        }

        public void AddMessage(string message)
        {
            Device.BeginInvokeOnMainThread(() => {
            });

        }
    }
}
