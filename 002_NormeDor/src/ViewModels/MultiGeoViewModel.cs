/*
 * Lists preset locations for a "Raggiungici" screen and opens the device's map app on one of them.
 * The placemarks are taken from the application's PreSets when the view model is built.
 * GoToMapsCommand receives a placemark title and finds its index, then copies that entry's address
 * fields into an Xamarin.Essentials Placemark and hands it, with the entry's Name, to
 * Map.OpenAsync.
 */
using NormeDor.Models;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Essentials;
using System.Windows.Input;

namespace NormeDor.ViewModels
{
    public class MultiGeoViewModel : BaseViewModel
    {
        public Models.Placemark[] Placemarks { get; private set; }

        public ICommand GoToMapsCommand { get; }

        public MultiGeoViewModel()
        {
            Title = "Raggiungici";
            // Application.Current is cast with as, so if it isn't the App type this line throws a
            // NullReferenceException.
            Placemarks = (Application.Current as App).PreSets.Placemarks;
            GoToMapsCommand = new Command<string>(async (title) => await ExecuteGoToMapsCommand(title));
        }

        private async Task ExecuteGoToMapsCommand(string title)
        {
            if (IsBusy)
                return;

            IsBusy = true;
            try
            {
                int index = -1;
                // The scan doesn't stop at a match, so with duplicate titles the last matching
                // index wins; when nothing matches, index stays -1 and the thrown exception is
                // shown as an "Errore" toast.
                for (int i = 0; i < Placemarks.Length; i++)
                    if (Placemarks[i].Title == title) index = i;

                if (index == -1)
                    throw new Exception("Nessuna località trovata");

                Xamarin.Essentials.Placemark placemark = new Xamarin.Essentials.Placemark
                {
                    CountryName = (Application.Current as App).PreSets.Placemarks[index].CountryName,
                    AdminArea = (Application.Current as App).PreSets.Placemarks[index].AdminArea,
                    Thoroughfare = (Application.Current as App).PreSets.Placemarks[index].Thoroughfare,
                    Locality = (Application.Current as App).PreSets.Placemarks[index].Locality
                };

                var mapOptions = new MapLaunchOptions()
                {
                    Name = (Application.Current as App).PreSets.Placemarks[index].Name
                };

                await Map.OpenAsync(placemark, mapOptions);

            }
            catch (Exception ex)
            {
                Toast.ShortAlert("Errore: " + ex.Message);
            }
            finally
            {
                IsBusy = false;
            }
        }
    }
}
