/*
 * Builds a home screen whose navigation-bar logo, stacked link buttons and bottom row of icon
 * buttons come from the app's PreSets, with a fixed set of four buttons when no links are
 * configured. Buttons are bound by command name to HomeViewModel, which becomes the BindingContext
 * only at the end of the constructor, so every binding resolves at that point. The image carousel
 * is torn down and rebuilt on every appearance and on every size change. A size change also
 * rearranges the three main grids for portrait or landscape. The Android back button closes the
 * login popups before it falls back to normal navigation.
 */
using NormeDor.Models;
using static NormeDor.Models.Options;
using NormeDor.Services;
using NormeDor.ViewModels;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace NormeDor.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class HomePage : ContentPage
    {

        /// <summary>
        /// Becomes false only after the expiry check has actually run, so a check that could not
        /// execute is retried on the next appearance.
        /// </summary>
        bool FirstAppearing = true;

        /// <summary>
        /// Created in the constructor and read by the carousel methods, which do nothing while it
        /// is null.
        /// </summary>
        HomeViewModel viewModel;
        /// <summary>
        /// Keeps the item template of the last carousel removed by DestroyCarouselImgs so the
        /// rebuilt carousel reuses it.
        /// </summary>
        DataTemplate previousCarouselDataTemplate;
        /// <summary>
        /// Last size seen by OnSizeAllocated. The layout is rebuilt only when the new size differs
        /// from these values.
        /// </summary>
        double width;
        double height;

        public HomePage()
        {
            InitializeComponent();

            // Lowercased label of the button that may be hidden, or null when the option is
            // missing. It is compared later with each configured button's text.
            string buttons_ShowHide = ((App)Xamarin.Forms.Application.Current).PreSets.Options.GetOption<string>(Keyword.HOME_BUTTONS_SHOWHIDE)?.ToLower();

            // Setto i loghi
            if (!string.IsNullOrWhiteSpace(((App)Xamarin.Forms.Application.Current).PreSets.Options.GetOption<string>(Keyword.NAVBAR_LOGO_SOURCE)))
                this.NavBarLogo.Source = ((App)Xamarin.Forms.Application.Current).PreSets.Options.GetOption<string>(Keyword.NAVBAR_LOGO_SOURCE);
            // On every platform except Android, the logo is moved out of its XAML position into a
            // new StackLayout that becomes the Shell title view.
            if (Device.RuntimePlatform != Device.Android)
            {
                // Setto il NavBarLogo al centro
                StackLayout stackLayout = new StackLayout()
                {
                    Orientation = StackOrientation.Vertical,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    Padding = 0,
                    Margin = 0,
                    Spacing = 0
                };
                // SetValue with Shell.TitleViewProperty replaces the page's title area with the
                // stack layout.
                this.SetValue(Shell.TitleViewProperty, stackLayout);

                stackLayout.Children.Add(NavBarLogo);
                NavBarLogo.HeightRequest = 30;
                NavBarLogo.WidthRequest = 120;
                // Shifts the logo left by half of its 120-unit width request.
                NavBarLogo.TranslationX = -60;
            }


            // Creo dinamicamente i pulsanti della Home
            if (((App)Xamarin.Forms.Application.Current).PreSets.LinksHomePage == null)
            {
                // ricavo le percentuali delle righe pulsanti
                double cellRowProportion = 0.25;
                // creo le righe pulsanti
                ButtonsGrid.RowDefinitions.Clear();
                // Clearing the columns leaves one implicit column, so every button below goes in
                // column 0 and fills the grid's width.
                ButtonsGrid.ColumnDefinitions.Clear();
                // All four rows use the same star weight, so each row gets a quarter of the
                // height.
                ButtonsGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(cellRowProportion, GridUnitType.Star) });
                ButtonsGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(cellRowProportion, GridUnitType.Star) });
                ButtonsGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(cellRowProportion, GridUnitType.Star) });
                ButtonsGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(cellRowProportion, GridUnitType.Star) });
                // creo manualmente tutti i pulsanti previsti
                var BtnSite = new Button()
                {
                    Text = "VISITA IL NOSTRO SITO",
                    BackgroundColor = (Color)Application.Current.Resources["Primary"],
                    TextColor = (Color)Application.Current.Resources["PrimaryText"],
                    CornerRadius = 5,
                    Margin = new Thickness(0, 0, 0, 10),
                    CommandParameter = Application.Current.Resources["url_customer_website"].ToString()
                };
                // Only the path of the command is set here. It resolves against HomeViewModel once
                // the BindingContext is assigned at the end of the constructor.
                BtnSite.SetBinding(Button.CommandProperty, new Binding { Path = "GoToWebCommand" });
                var BtnBooking = new Button()
                {
                    Text = "PRENOTA ONLINE",
                    BackgroundColor = (Color)Application.Current.Resources["Primary"],
                    TextColor = (Color)Application.Current.Resources["PrimaryText"],
                    CornerRadius = 5,
                    Margin = new Thickness(0, 0, 0, 10),
                    CommandParameter = Application.Current.Resources["url_customer_extra1"].ToString()
                };
                BtnBooking.SetBinding(Button.CommandProperty, new Binding { Path = "GoToWebCommand" });
                var BtnPaz = new Button()
                {
                    Text = "AREA CLIENTE",
                    BackgroundColor = (Color)Application.Current.Resources["Primary"],
                    TextColor = (Color)Application.Current.Resources["PrimaryText"],
                    CornerRadius = 5,
                    Margin = new Thickness(0, 0, 0, 10),
                    CommandParameter = "//homepaz"
                };
                // Unlike the other three buttons, this one goes through the page navigation
                // command and passes a Shell route instead of a URL taken from resources.
                BtnPaz.SetBinding(Button.CommandProperty, new Binding { Path = "GoToPageCommand" });
                var BtnSite2 = new Button()
                {
                    Text = "I NOSTRI SERVIZI",
                    BackgroundColor = (Color)Application.Current.Resources["Primary"],
                    TextColor = (Color)Application.Current.Resources["PrimaryText"],
                    CornerRadius = 5,
                    Margin = new Thickness(0, 0, 0, 10),
                    CommandParameter = Application.Current.Resources["url_customer_modules"].ToString()
                };

                BtnSite2.SetBinding(Button.CommandProperty, new Binding { Path = "GoToWebCommand" });
                ButtonsGrid.Children.Add(BtnSite, 0, 0);
                ButtonsGrid.Children.Add(BtnBooking, 0, 1);
                ButtonsGrid.Children.Add(BtnPaz, 0, 2);
                // The second Children.Add argument is the column and the third is the row, so the
                // buttons stack top to bottom in the order site, booking, client area, services.
                ButtonsGrid.Children.Add(BtnSite2, 0, 3);
            }

            else
            {
                // tronco il valore delle percentuali a due cifre dopo la virgola per evitare gli outofboundalbe
                double cellRowProportion = Math.Truncate((100d / ((App)Xamarin.Forms.Application.Current).PreSets.LinksHomePage.Length)) / 100;
                // clean bottoni grid 
                ButtonsGrid.RowDefinitions.Clear();
                // There is one row per configured link and a single implicit column.
                ButtonsGrid.ColumnDefinitions.Clear();
                // Counts rows despite its name, because it is passed as the row argument of
                // Children.Add.
                int ColIndex = 0;
                foreach (LinkHomePage linkHomePage in ((App)Xamarin.Forms.Application.Current).PreSets.LinksHomePage)
                {
                    // Worked example: with 3 links, 100/3 = 33.33 is truncated to 33 and divided
                    // by 100, so each row weighs 0.33. The weights are equal, so the rows split
                    // the height evenly.
                    ButtonsGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(cellRowProportion, GridUnitType.Star) });
                    var button = new Button()
                    {
                        Text = linkHomePage.Text.ToUpper(),
                        BackgroundColor = linkHomePage.BackgroundColor,
                        TextColor = linkHomePage.TextColor,
                        CornerRadius = 5,
                        Margin = new Thickness(0, 0, 0, 10),
                        CommandParameter = linkHomePage.CommandParameter
                    };

                    // The binding path is the command name taken from configuration, so the link
                    // decides which view-model command it triggers.
                    button.SetBinding(Button.CommandProperty, new Binding { Path = linkHomePage.Command });
                    // The row index moves forward after each button, which keeps the buttons in
                    // the order of the configured links.
                    ButtonsGrid.Children.Add(button, 0, ColIndex++);

                    // logica di show/Hide del pulsante
                    if (!string.IsNullOrWhiteSpace(buttons_ShowHide) && buttons_ShowHide == button.Text.ToLower())
                    {
                        // A matching button has its command unbound and is hidden first. It comes
                        // back only if the background scan below finds a matching active service.
                        button.RemoveBinding(Button.CommandProperty);
                        button.SetValue(Button.IsVisibleProperty, false);
                        // The service list is scanned off the UI thread, and the constructor does
                        // not wait for the scan to finish.
                        _ = Task.Run(() =>
                        {
                            // The test is substring containment: the option text must contain the
                            // service description. Several services can match, and each match
                            // repeats the same UI updates.
                            foreach (TFenneraService fenneraService in AppFenneraServices.Instance.FenneraServices)
                            {
                                if (buttons_ShowHide.Contains(fenneraService.Descr.ToLower()) && fenneraService.IsActive)
                                {
                                    // Visibility and bindings of a view are changed on the main
                                    // thread, so these updates are sent there.
                                    Device.BeginInvokeOnMainThread(() =>
                                    {
                                        // The local value is cleared before it is set to true
                                        // again.
                                        button.ClearValue(Button.IsVisibleProperty);
                                        button.SetValue(Button.IsVisibleProperty, true);
                                        // This rebinds the same command path that was removed
                                        // above, using the link captured by the closure.
                                        button.SetBinding(Button.CommandProperty, new Binding { Path = linkHomePage.Command });
                                    });
                                }
                            }
                        });
                    }
                }
            }

            // Estrapolo i wel link nel caso siano presenti
            string website_url = ((App)Xamarin.Forms.Application.Current).PreSets.Options.GetOption<string>(Keyword.HOME_BUTTON_CUSTOMER_ICON_SITE);

            // Se è configurato gestisci il pulsante madre
            if (!string.IsNullOrWhiteSpace(website_url))
            {
                // clean colonne extra grid 
                ExtrasGrid.Children.Clear();
                // The seven star weights 23, 2, 23, 4, 23, 2, 23 add up to 100. Each button column
                // gets 23% of the width, and the narrow columns act as gaps.
                ExtrasGrid.ColumnDefinitions.Clear();
                ExtrasGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(23, GridUnitType.Star) });
                ExtrasGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(2, GridUnitType.Star) });
                ExtrasGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(23, GridUnitType.Star) });
                ExtrasGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(4, GridUnitType.Star) });
                ExtrasGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(23, GridUnitType.Star) });
                ExtrasGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(2, GridUnitType.Star) });
                ExtrasGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(23, GridUnitType.Star) });
                // A nested grid stacks the brand image above the app name. The image row takes the
                // free height and the label row sizes to its text.
                var ButtonCellGrid = new Grid()
                {
                    HorizontalOptions = LayoutOptions.CenterAndExpand,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    RowSpacing = 0
                };
                ButtonCellGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(80, GridUnitType.Star) });
                ButtonCellGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                var BtnBrandApp = new ImageButton()
                {
                    Source = new FileImageSource { File = "ic_logo" },
                    BackgroundColor = Color.Transparent,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    CommandParameter = website_url
                };
                BtnBrandApp.SetBinding(ImageButton.CommandProperty, new Binding { Path = "GoToWebCommand" });
                var AppNameLabel = new Label()
                {
                    Text = AppInfo.Name,
                    LineBreakMode = LineBreakMode.TailTruncation
                };
                // The style is applied first, and then the text color and font size set here take
                // precedence over it.
                AppNameLabel.Style = (Style)App.Current.Resources["LabelPageHeadingSmallStyle"];
                AppNameLabel.TextColor = (Color)Application.Current.Resources["ThemeTextColor"];
                AppNameLabel.FontSize = Device.GetNamedSize(NamedSize.Micro, AppNameLabel);
                ButtonCellGrid.Children.Add(BtnBrandApp, 0, 0);
                ButtonCellGrid.Children.Add(AppNameLabel, 0, 1);
                ExtrasGrid.Children.Add(ButtonCellGrid, 0, 0);
                // The three XAML buttons are placed in columns 2, 4 and 6, so the spacer columns
                // 1, 3 and 5 stay empty.
                ExtrasGrid.Children.Add(BtnEmail, 2, 0);
                ExtrasGrid.Children.Add(BtnLocation, 4, 0);
                ExtrasGrid.Children.Add(BtnFennera, 6, 0);
            }

            // Verifico se è stato configardo il pulsante posiozioni.
            BtnLocation.IsVisible = ((App)Xamarin.Forms.Application.Current).PreSets.Placemarks != null && ((App)Xamarin.Forms.Application.Current).PreSets.Placemarks.Length > 0;

            // The page and the carousel control are handed to the view model, and this assignment
            // is also what activates every command binding created above.
            BindingContext = viewModel = new HomeViewModel(this, HomeCarouselView);
        }

        /// <summary>
        /// The expiry check runs at most once for this page instance. The carousel is rebuilt on
        /// every appearance.
        /// </summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();

            // Controllo la scadenza
            if (FirstAppearing && viewModel.CheckExpiryCommand.CanExecute(null))
            {
                viewModel.CheckExpiryCommand.Execute(null);
                FirstAppearing = false;
            }

            RiCreateCarouselImgs();
        }

        /// <summary>
        /// Builds a new carousel only when none is present. When one is already present, it removes
        /// it and calls itself, and the second call then takes the first branch and builds a fresh
        /// control.
        /// </summary>
        private void RiCreateCarouselImgs()
        {
            if (HomeCarouselView == null && viewModel != null)
            {
                // The control is created in code so that it can be added to and removed from
                // CarouselGrid freely. A tap on it calls the view model's stop command.
                HomeCarouselView = new CarouselView.FormsPlugin.Abstractions.CarouselViewControl
                {
                    BackgroundColor = Color.Transparent,
                    ItemsSource = new System.Collections.ObjectModel.ObservableCollection<int>() { 1, 2, 3, 4, 5, 6, 7 },
                    ItemTemplate = previousCarouselDataTemplate,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    ShowIndicators = true,
                    IndicatorsTintColor = (Color)Application.Current.Resources["PrimaryDark"],
                    CurrentPageIndicatorTintColor = (Color)Application.Current.Resources["PrimaryLight"]
                };
                HomeCarouselView.GestureRecognizers.Add(new TapGestureRecognizer { NumberOfTapsRequired = 1, Command = viewModel.StopCarouselEngineCommand });
                List<string> imgs = new List<string>();
                // The first integer ItemsSource is replaced by the image list the view model
                // fills, and this happens before the control joins the grid and the engine starts.
                viewModel.FillCarouselImgs(imgs);
                HomeCarouselView.ItemsSource = imgs;

                CarouselGrid.Children.Add(HomeCarouselView);
                // The new control is passed to the start command, so the view model drives the
                // carousel that is actually shown.
                if (viewModel.StartCarouselEngineCommand.CanExecute(HomeCarouselView))
                {
                    viewModel.StartCarouselEngineCommand.Execute(HomeCarouselView);
                }
            }
            else
            {
                DestroyCarouselImgs();
                RiCreateCarouselImgs();
            }
        }

        /// <summary>
        /// Saves the template, then removes the control and sets the field to null, which makes the
        /// next RiCreateCarouselImgs call build a new control.
        /// </summary>
        private void DestroyCarouselImgs()
        {
            if (HomeCarouselView != null && viewModel != null)
            {
                previousCarouselDataTemplate = HomeCarouselView.ItemTemplate;
                CarouselGrid.Children.Remove(HomeCarouselView);
                HomeCarouselView = null;
            }
        }

        /// <summary>
        /// OnSizeAllocated can be called repeatedly with the same size. Comparing with the stored
        /// fields avoids rebuilding the layout each time.
        /// </summary>
        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);

            if (width != this.width || height != this.height)
            {
                this.width = width;
                this.height = height;

                // Width greater than height selects landscape. A square size falls to portrait.
                if (width > height)
                {
                    // landscape
                    this.HomeGrid.RowDefinitions.Clear();
                    this.HomeGrid.ColumnDefinitions.Clear();
                    // In landscape, a top row of 0.85 holds the carousel on the left and the
                    // buttons on the right, and a bottom row of 0.15 holds the extras.
                    this.HomeGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(0.85, GridUnitType.Star) });
                    this.HomeGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(0.15, GridUnitType.Star) });
                    this.HomeGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.5, GridUnitType.Star) });
                    this.HomeGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.5, GridUnitType.Star) });

                    // The children are removed before they are re-added at new positions, so none
                    // of them ends up in the grid twice.
                    HomeGrid.Children.Remove(ExtrasGrid);
                    HomeGrid.Children.Remove(ButtonsGrid);

                    // The carousel is destroyed before its container moves and is rebuilt only
                    // after CarouselGrid is back in HomeGrid.
                    this.DestroyCarouselImgs();
                    HomeGrid.Children.Remove(CarouselGrid);

                    HomeGrid.Children.Add(CarouselGrid, 0, 0);
                    this.RiCreateCarouselImgs();
                    HomeGrid.Children.Add(ButtonsGrid, 1, 0);
                    // The arguments are left, right, top and bottom, so the extras span both
                    // columns of the second row.
                    HomeGrid.Children.Add(ExtrasGrid, 0, 2, 1, 2);

                    CarouselGrid.Margin = new Thickness(20, 20, 0, 0);
                    ButtonsGrid.Padding = new Thickness(0, 20, 20, 0);
                    this.ExtrasGrid.Padding = new Thickness(20, 0, 20, 10);
                }
                else
                {
                    // Portrait
                    this.HomeGrid.RowDefinitions.Clear();
                    this.HomeGrid.ColumnDefinitions.Clear();
                    // Portrait uses three rows weighted 0.4, 0.5 and 0.1 and no column
                    // definitions, so each grid fills the full width.
                    this.HomeGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(0.4, GridUnitType.Star) });
                    this.HomeGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(0.50, GridUnitType.Star) });
                    this.HomeGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(0.10, GridUnitType.Star) });

                    HomeGrid.Children.Remove(ExtrasGrid);
                    HomeGrid.Children.Remove(ButtonsGrid);

                    this.DestroyCarouselImgs();
                    HomeGrid.Children.Remove(CarouselGrid);

                    HomeGrid.Children.Add(CarouselGrid, 0, 0);
                    this.RiCreateCarouselImgs();
                    HomeGrid.Children.Add(ButtonsGrid, 0, 1);
                    HomeGrid.Children.Add(ExtrasGrid, 0, 2);

                    CarouselGrid.Margin = new Thickness(20, 20, 20, 0);
                    ButtonsGrid.Padding = new Thickness(20, 0, 20, 0);
                    this.ExtrasGrid.Padding = new Thickness(20, 0, 20, 10);
                }
            }
        }

        /// <summary>
        /// While a popup is open, the login view is closed first, or else the login handler. The
        /// press is always consumed, even when neither flag is set.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            if (((App)Xamarin.Forms.Application.Current).IsPopupOpen())
            {
                if (viewModel.IsLogin)
                    viewModel.IsLogin = false;
                else if (viewModel.IsLoginHandlerShow)
                    viewModel.IsLoginHandlerShow = false;
                return true;
            }
            return base.OnBackButtonPressed();
        }
    }
}
