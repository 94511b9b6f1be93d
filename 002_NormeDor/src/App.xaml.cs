/*
 * Sets up the application from a preset bundle: it registers the store services, copies preset
 * strings and colors into the application resources and builds the shell with a connection
 * watcher. The web API address comes from the stored settings when one is saved, otherwise from
 * the presets. The watcher is torn down when the app sleeps and rebuilt and started when it
 * resumes. The two login popup flags are combined into one check.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using Newtonsoft.Json.Linq;

using System;

using NormeDor.Services;
using NormeDor.Services.Interfaces;
using NormeDor.Models;

using Plugin.LocalNotification;
using Plugin.Fingerprint;

using Xamarin.Essentials;
using Xamarin.Forms;

namespace NormeDor
{
    public partial class App : Application
    {
        public PreSetsApp PreSets { get; private set; }

        public bool IsPopupLoginOpen { get; set; }

        public bool IsPopupLoginHandlerOpen { get; set; }

        private ConnectionWatcher connWatch;

        private static MedicineDatabase database;
        /// <summary>
        /// Created on first access from a file in the app data directory; later accesses reuse the
        /// same instance.
        /// </summary>
        public static MedicineDatabase Database => database ?? (database = new MedicineDatabase(System.IO.Path.Combine(FileSystem.AppDataDirectory, "medicinali.db3")));

        public App(PreSetsApp preSetsApp)
        {
            PreSets = preSetsApp;
            InitializeComponent();

            VersionTracking.Track();

            // register store services
            DependencyService.Register<StoreTheme>();
            DependencyService.Register<StoreTicket>();
            DependencyService.Register<StoreQRCode>();
            DependencyService.Register<StoreSaxUser>();
            // The resource block below resolves IStore<Settings>, so these registrations have to
            // come first.
            DependencyService.Register<StoreSettings>();

            // set app resources.
            try
            {
                // If any lookup or the settings read throws, the remaining assignments are skipped
                // and only a short toast shows the message. Construction still goes on to build
                // the shell.
                Application.Current.Resources["url_customer_website"] = preSetsApp.Strings["url_customer_website"];
                Application.Current.Resources["url_fennera_portal"] = preSetsApp.Strings["url_fennera_portal"];
                Application.Current.Resources["url_customer_modules"] = preSetsApp.Strings["url_customer_modules"];
                Application.Current.Resources["url_customer_extra1"] = preSetsApp.Strings["url_customer_extra1"];
                Application.Current.Resources["url_customer_extra2"] = preSetsApp.Strings["url_customer_extra2"];
                Application.Current.Resources["email_recipient"] = preSetsApp.Strings["email_recipient"];
                Application.Current.Resources["tel_number"] = preSetsApp.Strings["tel_number"];
                var mySettings = new Settings();
                // Wait blocks the constructor until the store has filled mySettings, so the next
                // line sees the stored value.
                DependencyService.Get<IStore<Settings>>().GetItemAsync(mySettings).Wait();
                // A null, empty or whitespace-only SrvIPAddress falls back to the preset
                // url_webapi; any other value replaces it.
                Application.Current.Resources["url_webapi"] = string.IsNullOrWhiteSpace(mySettings.SrvIPAddress) ? preSetsApp.Strings["url_webapi"] : mySettings.SrvIPAddress;
                Application.Current.Resources["BackgroundGradient"] = preSetsApp.Strings["background_gradient"];
                Application.Current.Resources["Primary"] = preSetsApp.Colors["primary"];
                Application.Current.Resources["PrimaryLight"] = preSetsApp.Colors["primary_light"];
                Application.Current.Resources["PrimaryDark"] = preSetsApp.Colors["primary_dark"];
                Application.Current.Resources["PrimaryText"] = preSetsApp.Colors["primary_text"];
                Application.Current.Resources["ThemeColor"] = preSetsApp.Colors["theme"];
                Application.Current.Resources["ThemeTextColor"] = preSetsApp.Colors["theme_text"];
                Application.Current.Resources["HeadingTextColor"] = preSetsApp.Colors["heading_text"];
                Application.Current.Resources["PrimaryIcColor"] = preSetsApp.Colors["primary_ic"];
                Application.Current.Resources["PrimaryNvColor"] = preSetsApp.Colors["primary_nv"];
                Application.Current.Resources["PrimaryNvTextColor"] = preSetsApp.Colors["primary_nv_text"];
            }
            catch (Exception ex)
            { DependencyService.Get<IToast>().ShortAlert(ex.Message); }

            // connection watcher
            connWatch = new ConnectionWatcher();
            try
            {
                // If the shell cannot be built, the watcher reference is cleared and the exception
                // is rethrown, so the app does not start.
                MainPage = new AppShell(connWatch);
            }
            catch (Exception)
            {
                connWatch = null;
                throw;
            }
        }

        protected override void OnStart()
        {
        }

        protected override void OnSleep()
        {
            // The watcher is stopped, destroyed and set to null, so OnResume creates a fresh one.
            if (connWatch != null)
            {
                connWatch.Stop();
                connWatch.Destroy();
                connWatch = null;
            }
        }

        protected override void OnResume()
        {
            if (connWatch == null)
                connWatch = new ConnectionWatcher();

            if (connWatch != null)
                connWatch.Start();
        }

        /// <summary>
        /// Returns true while either login popup flag is set; other code sets and clears these
        /// flags.
        /// </summary>
        public bool IsPopupOpen()
        {
            return this.IsPopupLoginOpen || this.IsPopupLoginHandlerOpen;
        }
    }
}
