// Stand-in for Xamarin.Forms: Application (Current, Resources, MainPage, lifecycle entry points the phone calls), IApplicationController-ish hooks.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Xamarin.Forms
{
    public class Application : Element
    {
        static Application current;
        ResourceDictionary resources;
        Page mainPage;

        public Application() { Current = this; }

        public static Application Current { get => current; set => current = value; }

        public ResourceDictionary Resources
        {
            get => resources ?? (resources = new ResourceDictionary());
            set { resources = value; NotifyResourcesChanged(null); OnPropertyChanged(); }
        }

        internal override ResourceDictionary ResourcesIfAny => resources;

        public Page MainPage
        {
            get => mainPage;
            set
            {
                if (mainPage == value) return;
                OnPropertyChanging();
                if (mainPage != null && mainPage.Parent == this) mainPage.Parent = null;
                mainPage = value;
                if (value != null) value.Parent = this;
                OnPropertyChanged();
            }
        }

        protected virtual void OnStart() { }
        protected virtual void OnSleep() { }
        protected virtual void OnResume() { }

        public void SendStart() => OnStart();
        public void SendSleep() => OnSleep();
        public void SendResume() => OnResume();
    }
}
