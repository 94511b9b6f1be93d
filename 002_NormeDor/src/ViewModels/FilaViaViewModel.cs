/*
 * Lists service queues fetched from the web API and books a ticket when the user taps one. A tap
 * first looks for a stored ticket for that queue and shows it. Otherwise it checks the device
 * location against the first configured placemark, posts a booking request, stores the returned
 * ticket and shows its image. Tickets go through an IStore resolved from DependencyService, and
 * images are shown through the ImageFrameViewModel given to the constructor.
 */
using NormeDor.Models;
using NormeDor.Services;
using NormeDor.Services.Interfaces;
using System;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace NormeDor.ViewModels
{
    public class FilaViaViewModel : BaseViewModel
    {
        /// <summary>
        /// Resolved again on every access, and falls back to a new StoreTicket when no
        /// implementation is registered.
        /// </summary>
        private IStore<TTicket> TicketStore => DependencyService.Get<IStore<TTicket>>() ?? new StoreTicket();
        /// <summary>
        /// Kilometres, so 0.120 means 120 m. The error message shows this value multiplied by 1000
        /// as metres.
        /// </summary>
        private readonly double MAXDISTANCEFORFILAVIA = 0.120d;
        private readonly double GEOLOCATION_TIMEOUT = 10d; //secondi

        public ObservableCollection<TCodaFilaVia> Code { get; set; }
        public ICommand LoadCodeCommand { get; }
        public ICommand TapCodaCommand { get; }

        /// <summary>
        /// The title comes from a preset option and falls back to the default when the option is
        /// blank. The page and frame model are captured by the tap command's lambda.
        /// </summary>
        public FilaViaViewModel(Page page, ImageFrameViewModel imageFrameModelView)
        {
            string option = ((App)Application.Current).PreSets.Options.GetOption<string>(Models.Options.Keyword.FILA_VIA_RENAME_TO);
            if (string.IsNullOrWhiteSpace(option))
                Title = "Fila Via";
            else
                Title = option;

            Code = new ObservableCollection<TCodaFilaVia>();

            LoadCodeCommand = new Command(async () => await ExecuteLoadCodeCommand());
            TapCodaCommand = new Command<object>(async (item) => await ExecuteTapCodaCommand(page, imageFrameModelView, item));
        }

        private async Task ExecuteLoadCodeCommand()
        {
            if (IsBusy)
                return;

            IsBusy = true;

            try
            {
                try
                {
                    // The response is cast with "as", so any other object type becomes null.
                    // Reading its DatiRender then throws, and the catch below handles it like any
                    // other load error.
                    TRender Render = await RESTClient.Instance.JsonRequestAsync_OLD("get", Application.Current.Resources["url_webapi"].ToString() + "/clientapp/requestcode/") as TRender;
                    
                    if (Render.DatiRender is TCodeFilaVia)
                    {
                        // Clears and refills the existing collection instead of replacing it, so
                        // the bound list view keeps its reference and receives change
                        // notifications.
                        Code.Clear();

                        foreach (TCodaFilaVia c in ((TCodeFilaVia)Render.DatiRender).CodeFilaVia)
                            Code.Add(c);

                    }
                    else if (Render.DatiRender is TRenderError)
                        throw new Exception(((TRenderError)Render.DatiRender).Msg);

                }
                catch (Exception ex)
                {
                    // On any load error the page is popped after the toast, so the user does not
                    // stay on an empty list.
                    Toast.ShortAlert(ex.Message);
                    await Shell.Current.Navigation.PopAsync();
                }
                
            }
            finally
            {
                IsBusy = false;
            }
        }

        /// <summary>
        /// A tap on an item that is null or not a queue returns at once, and finally still releases
        /// IsBusy.
        /// </summary>
        private async Task ExecuteTapCodaCommand(Page page, ImageFrameViewModel imageFrameModelView, object item)
        {
            if (IsBusy)
                return;

            IsBusy = true;

            try
            {
                Location myLocation;
                string pointInfo;
                double latitude;
                double longitude;

                if (item == null || !(item is TCodaFilaVia))
                    return;

                //Verifico se la coda è tra le salvate
                TTicket savedTicket = new TTicket(((TCodaFilaVia)item).ID, null);
                // The value returned by the lookup is discarded. The check below reads Payload on
                // the same instance that was passed in, which was created with a null payload.
                await TicketStore.GetItemAsync(savedTicket);

                if (savedTicket != null && savedTicket.Payload != null)
                {
                    //Mostro il precedente ticket stampato
                    imageFrameModelView.Show(page, savedTicket.Payload.ToStream(), async () =>
                    {
                        await page.Navigation.PopAsync();
                    }, async () =>
                    {
                        await TicketStore.RemoveItemAsync(savedTicket);
                    });
                }
                else
                {
                    //Provo a localizzare il dispositivo
                    myLocation = await Geolocation.GetLocationAsync(new GeolocationRequest(GeolocationAccuracy.Best, TimeSpan.FromSeconds(GEOLOCATION_TIMEOUT)));

                    // The location request asks for best accuracy and waits up to
                    // GEOLOCATION_TIMEOUT seconds. A null result, or a location from a mock
                    // provider, stops the booking.
                    if (myLocation == null)
                        throw new Exception("Impossibile localizzare il dispositivo. Al momento non è quindi possibile prenotare il servizio.");

                    if (myLocation.IsFromMockProvider)
                        throw new Exception("Rilevata località fittizia. Al momento non è quindi possibile prenotare il servizio.");

                    //Verifico se il dispositivo si trova sufficientemente vicino al punto configurato
                    pointInfo = ((App)Application.Current).PreSets.Placemarks[0].Location;
                    // The placemark location is expected as "latitude*longitude" and is parsed
                    // with the invariant culture. For example, "45.5*9.2" gives 45.5 and 9.2. A
                    // missing "*" makes Substring throw, and the catch reports that error.
                    latitude = double.Parse(pointInfo.Substring(0, pointInfo.IndexOf('*')), CultureInfo.InvariantCulture);
                    longitude = double.Parse(pointInfo.Substring(pointInfo.IndexOf('*') + 1, pointInfo.Length - pointInfo.IndexOf('*') - 1), CultureInfo.InvariantCulture);

                    // The booking is refused when the device is 0.120 km or less from the
                    // placemark. At 0.05 km it stops here, and at 0.5 km it goes on to the
                    // request.
                    if (Location.CalculateDistance(latitude, longitude, myLocation.Latitude, myLocation.Longitude, DistanceUnits.Kilometers) <= MAXDISTANCEFORFILAVIA)
                            throw new Exception("Non è possibile prenotare un servizio quando ci si trova entro un raggio di " + (MAXDISTANCEFORFILAVIA*1000).ToString() + " metri dalla struttura");

                    // Wraps the tapped queue with the current time and the device client name as
                    // the booking request body.
                    TPresenter myPresenter = new TPresenter(DateTime.Now, DeviceInfos.GetClientName(), TCodaFilaVia.TipoDato, item);

                    object result = await RESTClient.Instance.JsonRequestAsync_OLD("post", Application.Current.Resources["url_webapi"].ToString() + "/clientapp/createticket/", myPresenter);
                    TRender myRender = result as TRender;

                    if (myRender.DatiRender is TTicket)
                    {
                        // The toast appears only when the store reports that it saved the ticket,
                        // but the ticket image is shown in either case.
                        if (await TicketStore.UpdateItemAsync((TTicket)myRender.DatiRender))
                            Toast.ShortAlert("Ticket salvato: " + ((TCodaFilaVia)myPresenter.DatiPresenter).Descrizione);

                        imageFrameModelView.Show(page, ((TTicket)myRender.DatiRender).Payload, async () =>
                        {
                            await page.Navigation.PopAsync();
                        });
                    }
                    else if (myRender.DatiRender is TRenderError)
                        throw new Exception(((TRenderError)myRender.DatiRender).Msg);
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
    }
}
