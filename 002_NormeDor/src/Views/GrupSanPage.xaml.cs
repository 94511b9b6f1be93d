/*
 * Lets the user pick an ABO group and an Rh factor from two pickers, then shows two rows of icons
 * listing the types to give to and receive from for that pair. Each picker handler copies one
 * field into the shared SelItemGrupSan, and whenever that item then reports IsComplete,
 * CalcCompatibilita runs again. CalcCompatibilita clears both grids and their counters, then calls
 * AddToDonA and AddToRicDa once per listed type. Each of those calls appends a star-width column
 * and places one image in it, so the counters must be reset together with the grids. The hardware
 * back button and the toolbar item both go to the home route through Shell.
 */
using NormeDor.Models;
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace NormeDor.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class GrupSanPage : ContentPage
    {
        /// <summary>
        /// Holds the current selection across both pickers. It is filled one field per picker
        /// event, so until both pickers have been used, the other field holds whatever the
        /// parameterless constructor set.
        /// </summary>
        private ItemGrupSan SelItemGrupSan;
        /// <summary>
        /// Options for the group picker; only Gruppo is read from a chosen entry.
        /// </summary>
        private List<ItemGrupSan> ListGrupSan;
        private List<ItemGrupSan> ListRh;
        /// <summary>
        /// Next free column index in GridDonA, equal to the number of images placed there since the
        /// last clear.
        /// </summary>
        private int numItemsDonA;
        /// <summary>
        /// Next free column index in GridRicDa, kept separately so the two rows number their
        /// columns independently.
        /// </summary>
        private int numItemsRicDa;

        public GrupSanPage()
        {
            InitializeComponent();
            numItemsDonA = 0;
            numItemsRicDa = 0;
            // Created once here, not on each selection, so the two handlers can each write their
            // own field into the same instance.
            SelItemGrupSan = new ItemGrupSan();
            ListGrupSan = new List<ItemGrupSan>();
            // The order here sets the order of the picker entries. The group texts are the exact
            // strings CalcCompatibilita compares against, so changing a text here means changing
            // those comparisons too.
            ListGrupSan.Add(new ItemGrupSan("A", ""));
            ListGrupSan.Add(new ItemGrupSan("B", ""));
            ListGrupSan.Add(new ItemGrupSan("AB", ""));
            ListGrupSan.Add(new ItemGrupSan("0", ""));
            PickerGrupSan.ItemsSource = ListGrupSan;
            ListRh = new List<ItemGrupSan>();
            // The Rh texts must likewise match the Positivo and Negativo literals tested in
            // CalcCompatibilita.
            ListRh.Add(new ItemGrupSan("", "Positivo"));
            ListRh.Add(new ItemGrupSan("", "Negativo"));
            PickerFattRh.ItemsSource = ListRh;
        }

        /// <summary>
        /// Returning true marks the back press as handled, which suppresses the default pop and
        /// leaves the Shell route change as the only navigation. The GoToAsync task is not awaited,
        /// so the method returns before navigation finishes.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            // Shell ha precedenza su navigation
            Shell.Current.GoToAsync("//home");
            return true;
        }

        void PickerGrupSan_SelectedIndexChanged(object sender, System.EventArgs e)
        {
            // The sender is the picker that raised the event, and its SelectedItem is cast back to
            // the list item type. A null result, for example when the selection is cleared, ends
            // the handler without touching the stored selection.
            var selectedItem = (sender as Picker).SelectedItem as ItemGrupSan;
            if (selectedItem == null)
                return;
            SelItemGrupSan.Gruppo = selectedItem.Gruppo;
            // Recomputes only when IsComplete reports true; otherwise the grids keep what they
            // last showed.
            if(SelItemGrupSan.IsComplete())
              CalcCompatibilita(SelItemGrupSan);
        }

        void PickerFattRh_SelectedIndexChanged(object sender, System.EventArgs e)
        {
            var selectedItem = (sender as Picker).SelectedItem as ItemGrupSan;
            if (selectedItem == null)
                return;
            // Only Rh is copied here, so the group chosen earlier is kept.
            SelItemGrupSan.Rh = selectedItem.Rh;
            if (SelItemGrupSan.IsComplete())
                CalcCompatibilita(SelItemGrupSan);
        }

        /// <summary>
        /// Pops this page from the navigation stack. Because it is an async void event handler,
        /// exceptions from PopAsync do not reach a caller.
        /// </summary>
        async void GoBackOnePage(object sender, System.EventArgs e)
        {
            await Navigation.PopAsync();
        }

        /// <summary>
        /// Rebuilds both icon rows for the given selection from fixed lists per branch, so adding a
        /// type means adding a call in the matching branch. Example: A with Positivo makes two
        /// AddToDonA calls, placing images in GridDonA columns 0 and 1, and four AddToRicDa calls,
        /// filling GridRicDa columns 0 to 3. A Gruppo or Rh outside the tested strings matches no
        /// branch, which leaves both grids empty while the labels stay visible.
        /// </summary>
        private void CalcCompatibilita(ItemGrupSan aItemGrupSan)
        {
            // Both labels become visible on the first complete selection; nothing on this page
            // hides them again.
            LblDonA.IsVisible = LblRicDa.IsVisible = true;

            // Children, column definitions and counter are reset together. If a counter kept its
            // old value, new images would land at column indexes beyond the freshly added
            // definitions.
            numItemsDonA = 0;
            GridDonA.Children.Clear();
            GridDonA.ColumnDefinitions.Clear();
            numItemsRicDa = 0;
            GridRicDa.Children.Clear();
            GridRicDa.ColumnDefinitions.Clear();

            if (aItemGrupSan.Gruppo == "A")
            {
                if (aItemGrupSan.Rh == "Positivo")
                {
                    AddToDonA("APositivo");
                    AddToDonA("ABPositivo");
                    AddToRicDa("APositivo");
                    AddToRicDa("ANegativo");
                    AddToRicDa("0Positivo");
                    AddToRicDa("0Negativo");
                }
                else if (aItemGrupSan.Rh == "Negativo")
                {
                    AddToDonA("APositivo");
                    AddToDonA("ANegativo");
                    AddToDonA("ABPositivo");
                    AddToDonA("ABNegativo");
                    AddToRicDa("ANegativo");
                    AddToRicDa("0Negativo");
                }
            }
            else if(aItemGrupSan.Gruppo == "B")
            {
                if (aItemGrupSan.Rh == "Positivo")
                {
                    AddToDonA("BPositivo");
                    AddToDonA("ABPositivo");
                    AddToRicDa("BPositivo");
                    AddToRicDa("BNegativo");
                    AddToRicDa("0Positivo");
                    AddToRicDa("0Negativo");
                }
                else if (aItemGrupSan.Rh == "Negativo")
                {
                    AddToDonA("BPositivo");
                    AddToDonA("BNegativo");
                    AddToDonA("ABPositivo");
                    AddToDonA("ABNegativo");
                    AddToRicDa("BNegativo");
                    AddToRicDa("0Negativo");
                }
            }
            else if (aItemGrupSan.Gruppo == "AB")
            {
                if (aItemGrupSan.Rh == "Positivo")
                {
                    AddToDonA("ABPositivo");
                    AddToRicDa("APositivo");
                    AddToRicDa("ANegativo");
                    AddToRicDa("BPositivo");
                    AddToRicDa("BNegativo");
                    AddToRicDa("ABPositivo");
                    AddToRicDa("ABNegativo");
                    AddToRicDa("0Positivo");
                    AddToRicDa("0Negativo");
                }
                else if (aItemGrupSan.Rh == "Negativo")
                {
                    AddToDonA("ABPositivo");
                    AddToDonA("ABNegativo");
                    AddToRicDa("ANegativo");
                    AddToRicDa("BNegativo");
                    AddToRicDa("ABNegativo");
                    AddToRicDa("0Negativo");
                }
            }
            else if (aItemGrupSan.Gruppo == "0")
            {
                // For 0 with Negativo, the give row lists all eight types and the receive row
                // lists only 0Negativo.
                if (aItemGrupSan.Rh == "Positivo")
                {
                    AddToDonA("APositivo");
                    AddToDonA("BPositivo");
                    AddToDonA("ABPositivo");
                    AddToDonA("0Positivo");
                    AddToRicDa("0Positivo");
                    AddToRicDa("0Negativo");
                }
                else if (aItemGrupSan.Rh == "Negativo")
                {
                    AddToDonA("APositivo");
                    AddToDonA("ANegativo");
                    AddToDonA("BPositivo");
                    AddToDonA("BNegativo");
                    AddToDonA("ABPositivo");
                    AddToDonA("ABNegativo");
                    AddToDonA("0Positivo");
                    AddToDonA("0Negativo");
                    AddToRicDa("0Negativo");
                }
            }
        }

        /// <summary>
        /// Appends one star-width column to GridDonA, places the icon for the given type in row 0
        /// at column numItemsDonA, then advances the counter. Successive calls therefore fill
        /// columns left to right, and all columns share the width equally. An unrecognized string
        /// falls to default and adds neither a column nor an image.
        /// </summary>
        private void AddToDonA(string aGrupSan)
        {
            switch (aGrupSan)
            {
                case "APositivo":
                    GridDonA.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                    // The image source is a resource name. This Children.Add overload takes the
                    // column index first and the row index second.
                    GridDonA.Children.Add(new Image { Source = "ic_blood_a_p" }, numItemsDonA, 0);
                    numItemsDonA++;
                    break;
                case "ANegativo":
                    GridDonA.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                    GridDonA.Children.Add(new Image { Source = "ic_blood_a_n" }, numItemsDonA, 0);
                    numItemsDonA++;
                    break;
                case "BPositivo":
                    GridDonA.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                    GridDonA.Children.Add(new Image { Source = "ic_blood_b_p" }, numItemsDonA, 0);
                    numItemsDonA++;
                    break;
                case "BNegativo":
                    GridDonA.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                    GridDonA.Children.Add(new Image { Source = "ic_blood_b_n" }, numItemsDonA, 0);
                    numItemsDonA++;
                    break;
                case "ABPositivo":
                    GridDonA.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                    GridDonA.Children.Add(new Image { Source = "ic_blood_ab_p" }, numItemsDonA, 0);
                    numItemsDonA++;
                    break;
                case "ABNegativo":
                    GridDonA.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                    GridDonA.Children.Add(new Image { Source = "ic_blood_ab_n" }, numItemsDonA, 0);
                    numItemsDonA++;
                    break;
                case "0Positivo":
                    GridDonA.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                    GridDonA.Children.Add(new Image { Source = "ic_blood_z_p" }, numItemsDonA, 0);
                    numItemsDonA++;
                    break;
                case "0Negativo":
                    GridDonA.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                    GridDonA.Children.Add(new Image { Source = "ic_blood_z_n" }, numItemsDonA, 0);
                    numItemsDonA++;
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Same layout as AddToDonA, but it writes to GridRicDa and advances numItemsRicDa instead.
        /// </summary>
        private void AddToRicDa(string aGrupSan)
        {
            switch (aGrupSan)
            {
                case "APositivo":
                    GridRicDa.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                    GridRicDa.Children.Add(new Image { Source = "ic_blood_a_p" }, numItemsRicDa, 0);
                    numItemsRicDa++;
                    break;
                case "ANegativo":
                    GridRicDa.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                    GridRicDa.Children.Add(new Image { Source = "ic_blood_a_n" }, numItemsRicDa, 0);
                    numItemsRicDa++;
                    break;
                case "BPositivo":
                    GridRicDa.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                    GridRicDa.Children.Add(new Image { Source = "ic_blood_b_p" }, numItemsRicDa, 0);
                    numItemsRicDa++;
                    break;
                case "BNegativo":
                    GridRicDa.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                    GridRicDa.Children.Add(new Image { Source = "ic_blood_b_n" }, numItemsRicDa, 0);
                    numItemsRicDa++;
                    break;
                case "ABPositivo":
                    GridRicDa.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                    GridRicDa.Children.Add(new Image { Source = "ic_blood_ab_p" }, numItemsRicDa, 0);
                    numItemsRicDa++;
                    break;
                case "ABNegativo":
                    GridRicDa.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                    GridRicDa.Children.Add(new Image { Source = "ic_blood_ab_n" }, numItemsRicDa, 0);
                    numItemsRicDa++;
                    break;
                case "0Positivo":
                    GridRicDa.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                    GridRicDa.Children.Add(new Image { Source = "ic_blood_z_p" }, numItemsRicDa, 0);
                    numItemsRicDa++;
                    break;
                case "0Negativo":
                    GridRicDa.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                    GridRicDa.Children.Add(new Image { Source = "ic_blood_z_n" }, numItemsRicDa, 0);
                    numItemsRicDa++;
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Goes to the same Shell route as the hardware back button, and likewise does not await
        /// the navigation.
        /// </summary>
        private void ToolbarItemHome_Clicked(object sender, EventArgs e)
        {
            // Shell ha precedenza su navigation
            Shell.Current.GoToAsync("//home");
        }
    }
}
