/*
 * Builds the medicine search page in code. A gradient background spans both grid rows, the logo
 * sits in the top row, and the lower row scrolls a column holding a search entry, a button, a
 * hidden loader, a list bound to "Meds", and one expander per specialty. Each expander gets its
 * body from a factory that is wrapped in a DataTemplate.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Newtonsoft.Json;
using MagicGradients;
using Expandable;
using Lottie.Forms;

namespace NormeDor.Views
{
    public partial class ListMedsPage : ContentPage
    {
        private Entry SearchMedicina;
        private AnimationView mediLoader;

        /// <summary>
        /// Star heights 10 and 90 split the grid's height in that ratio: on an 800-unit screen, row
        /// 0 gets 80 and row 1 gets 720.
        /// </summary>
        private void InitializeComponent()
        {
            SetValue(Xamarin.Forms.PlatformConfiguration.iOSSpecific.Page.UseSafeAreaProperty, true);
            Title = "Elenco Medici";
            SetDynamicResource(StyleProperty, "ContentPageStyle");

            var homeItem = new ToolbarItem
            {
                Text = "Home",
                IconImageSource = "ic_home",
                Order = ToolbarItemOrder.Primary,
                Priority = 0
            };
            homeItem.Clicked += ToolbarItemHome_Clicked;
            ToolbarItems.Add(homeItem);

            var grid = new Grid();
            grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(10, GridUnitType.Star) });
            grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(90, GridUnitType.Star) });

            var background = new GradientView
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                GradientSource = new CssGradientSource
                {
                    Stylesheet = (string)Application.Current.Resources["BackgroundGradient"]
                }
            };
            Grid.SetRow(background, 0);
            Grid.SetRowSpan(background, 2);
            grid.Children.Add(background);

            var logo = new Image
            {
                Source = "logo",
                BackgroundColor = Color.Transparent,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                Margin = new Thickness(0, 0, 10, 0)
            };
            Grid.SetRow(logo, 0);
            grid.Children.Add(logo);

            var specialties = new StackLayout
            {
                Spacing = 10,
                Padding = new Thickness(20, 0)
            };
            SearchMedicina = new Entry { Placeholder = "Nome del medicinale" };
            SearchMedicina.SetDynamicResource(StyleProperty, "EntryStyle");
            SearchMedicina.TextChanged += Handle_OnTextChangedAsync;
            specialties.Children.Add(SearchMedicina);

            var searchButton = new Button { Text = "Cerca" };
            searchButton.SetDynamicResource(StyleProperty, "ButtonStyle");
            searchButton.Clicked += Handle_Clicked;
            specialties.Children.Add(searchButton);

            mediLoader = new AnimationView { IsVisible = false, HeightRequest = 50 };
            specialties.Children.Add(mediLoader);

            var medsListView = new ListView { HasUnevenRows = true, ItemTemplate = new DataTemplate(() =>
            {
                var medLabel = new Label { Margin = new Thickness(10) };
                medLabel.SetBinding(Label.TextProperty, "Name");
                return new ViewCell { View = medLabel };
            }) };
            medsListView.SetBinding(ListView.ItemsSourceProperty, "Meds");
            medsListView.ItemTapped += ListView_ItemTapped;
            specialties.Children.Add(medsListView);

            specialties.Children.Add(CreateSpecialtyExpander("Cardiologia", LoadCardiologyTemplate));
            specialties.Children.Add(CreateSpecialtyExpander("Chirurgia Generale", LoadGeneralSurgeryTemplate));
            specialties.Children.Add(CreateSpecialtyExpander("Chirurgia Vascolare", LoadVascularSurgeryTemplate));
            specialties.Children.Add(CreateSpecialtyExpander("Dermatologia", LoadDermatologyTemplate));
            specialties.Children.Add(CreateSpecialtyExpander("Ecografia", LoadUltrasoundTemplate));
            specialties.Children.Add(CreateSpecialtyExpander("Fisiatria", LoadPhysiatryTemplate));
            specialties.Children.Add(CreateSpecialtyExpander("Ginecologia", LoadGynecologyTemplate));
            specialties.Children.Add(CreateSpecialtyExpander("Neurochirurgia", LoadNeurosurgeryTemplate));
            specialties.Children.Add(CreateSpecialtyExpander("Neurologia", LoadNeurologyTemplate));
            specialties.Children.Add(CreateSpecialtyExpander("Oculistica", LoadOphthalmologyTemplate));
            specialties.Children.Add(CreateSpecialtyExpander("Ortopedia", LoadOrthopedicsTemplate));
            specialties.Children.Add(CreateSpecialtyExpander("Otorinolaringoiatria", LoadOtolaryngologyTemplate));
            specialties.Children.Add(CreateSpecialtyExpander("Radiologia", LoadRadiologyTemplate));
            specialties.Children.Add(CreateSpecialtyExpander("Urologia", LoadUrologyTemplate));

            var scroll = new ScrollView { Content = specialties };
            Grid.SetRow(scroll, 1);
            grid.Children.Add(scroll);

            Content = grid;
        }

        /// <summary>
        /// A DataTemplate built from a Func calls the factory each time CreateContent runs, so
        /// doctor views are built on demand rather than with the page.
        /// </summary>
        private ExpandableView CreateSpecialtyExpander(string specialty, Func<object> loadDoctorsTemplate)
        {
            var header = new Label { Text = specialty };
            header.SetDynamicResource(StyleProperty, "LabelItemExpanderPrimaryStyle");

            var headerView = new ContentView
            {
                Padding = new Thickness(10),
                Content = header
            };
            headerView.SetDynamicResource(BackgroundColorProperty, "Primary");

            return new ExpandableView
            {
                PrimaryView = headerView,
                SecondaryViewTemplate = new DataTemplate(loadDoctorsTemplate)
            };
        }

        private void ToolbarItemHome_Clicked(object sender, EventArgs e)
        {
            // The leading "//" makes this an absolute Shell route.
            Shell.Current.GoToAsync("//home");
        }

        #region DOCTORS TEMPLATES

        private object LoadCardiologyTemplate()
        {
            var assembly = typeof(ListMedsPage).Assembly;
            // Array.Find yields null when no manifest resource name ends with this suffix.
            var resourceName = Array.Find(assembly.GetManifestResourceNames(), (name) => name.EndsWith("NormeDor.Views.ListMedsPage.xaml"));
            using (var reader = new System.IO.StreamReader(assembly.GetManifestResourceStream(resourceName)))
            {
                var xamlPage = new ContentPage().LoadFromXaml(reader.ReadToEnd());
                // The casts require the parsed XAML's root content to be a StackLayout whose first
                // child is an ExpandableView.
                return ((ExpandableView)((StackLayout)xamlPage.Content).Children[0]).SecondaryViewTemplate.CreateContent();
            }
        }

        /// <summary>
        /// Each loader returns a new view, either built directly or created from a template.
        /// </summary>
        private object LoadGeneralSurgeryTemplate() => CreateGeneralSurgeryDoctors();
        private object LoadVascularSurgeryTemplate() => CreateVascularSurgeryDoctorsTemplate().CreateContent();
        private object LoadDermatologyTemplate() => CreateDermatologyDoctors();
        private object LoadUltrasoundTemplate() => CreateUltrasoundDoctorsTemplate().CreateContent();
        private object LoadPhysiatryTemplate() => PhysiatryDoctorsTemplate.CreateContent();
        private object LoadGynecologyTemplate() => GynecologyDoctorsTemplate.CreateContent();
        private object LoadNeurosurgeryTemplate() => new NeurosurgeryDoctorsTemplate().LoadDataTemplate();
        private object LoadNeurologyTemplate() => CreateNeurologyDoctorsTemplate().CreateContent();
        private object LoadOphthalmologyTemplate() => CreateOphthalmologyDoctorsTemplate().CreateContent();
        private object LoadOrthopedicsTemplate() => CreateOrthopedicsDoctorsTemplate().CreateContent();
        private object LoadOtolaryngologyTemplate() => CreateOtolaryngologyDoctors();
        private object LoadRadiologyTemplate() => CreateRadiologyDoctors();
        private object LoadUrologyTemplate() => CreateUrologyDoctors();

        #endregion
    }
}
