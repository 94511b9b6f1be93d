using System;
using Android.App;
using Android.OS;
using NormeDor;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

namespace FOG.Droid
{
    [Activity(Label = "NormeDor", MainLauncher = true)]
    public class MainActivity : FormsAppCompatActivity
    {
        public static MainActivity Instance { get; private set; }

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            Instance = this;
            Xamarin.Essentials.Platform.Init(this, savedInstanceState);
            Forms.Init(this, savedInstanceState);
            FFImageLoading.Forms.Platform.CachedImageRenderer.Init(true);
            if (string.IsNullOrEmpty(SecureStorage.GetAsync(App.Consts.DEVICE_GUID).GetAwaiter().GetResult()))
                SecureStorage.SetAsync(App.Consts.DEVICE_GUID, Guid.NewGuid().ToString()).GetAwaiter().GetResult();
            using (var presets = Assets.Open("presets.json"))
                LoadApplication(new App(PresetsFile.Read(presets)));
        }
    }
}
