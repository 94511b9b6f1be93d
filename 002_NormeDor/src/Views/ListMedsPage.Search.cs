/*
 * Shows the medicine list for the page, searches it by name and shows a loading animation while
 * data loads. OnAppearing creates the shared meds collection, fills it from App.Database.Get and
 * binds it through a MedsViewModel. The search button and the text-change handler then change that
 * same instance, so the bound view follows their changes. Both handlers assume OnAppearing has
 * already run.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using NormeDor.Services;
using NormeDor.Models;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Newtonsoft.Json;
using NormeDor.ViewModels;
using Plugin.Connectivity;
using System.Collections.Generic;
using Expandable;
using NormeDor.Views;
using MediaManager.Forms;
using MediaManager;

namespace NormeDor.Views
{
	public partial class ListMedsPage : ContentPage
	{
		public bool isEmpty = false;
		/// <summary>
		/// Null until OnAppearing assigns it, and a new instance is made on each appearance.
		/// </summary>
		ObservableCollection<MedicinaClass> meds;

		private async void Handle_Clicked(object sender, System.EventArgs e)
		{
			/*Make sure we do not have an empty field*/
			if(SearchMedicina.Text == null || SearchMedicina.Text == "")
			{
				await DisplayAlert("Campo nominativo vuoto", "Non puoi avviare la ricerca con un campo vuoto. Perfavore digita un nominativo", "Si");
				return;
			}
			try
			{
				/*LoadOperations*/
				mediLoader.IsVisible = true;
				mediLoader.Play();
				/*Clear the observable collection*/
				meds.Clear();
				/*Take the datas of medication from database*/
				List<MedicinaClass> found = await App.Database.SearchByName(SearchMedicina.Text);
				// The database results are filtered again by a case-insensitive substring match,
				// so the search text "SPIR" keeps "Aspirina".
				var filter = found.Where(i => i.Name.ToLowerInvariant().Contains(SearchMedicina.Text.ToLowerInvariant())).ToList();
				/*Add to the collection items*/
				meds.Replace(filter);
				/*Stop Load Operations*/
				mediLoader.Pause();
				mediLoader.IsVisible = false;
			}
			catch(Exception ex)
			{
				// Hiding the loader here stops it from running on after a failed search.
				mediLoader.Pause();
				mediLoader.IsVisible = false;
				await DisplayAlert("Contattare supporto tecnico", ex.Message, "Si");
			}
		}

        void ListView_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            if (e == null)
                return; // has been set to null, do not 'process' tapped event
            ((ListView)sender).SelectedItem = null; // de-select the row
        }

        private async void Handle_OnTextChangedAsync(object sender, TextChangedEventArgs e)
         {
            // Only an empty box reloads the full list, and typed text is not searched until the
            // button is clicked.
            if(string.IsNullOrEmpty(SearchMedicina.Text))
            {
                mediLoader.Play();
                mediLoader.IsVisible = true;
				if (meds != null)
					meds.Clear();
				List<MedicinaClass> all = await App.Database.Get();
                meds.Replace(all);
				mediLoader.Pause();
                mediLoader.IsVisible = false;
            }
        }

		private static DataTemplate CreateOrthopedicsDoctorsTemplate()
		{
			// Each use of the template builds a new layout whose label text is fixed rather than
			// bound. The style and colour come from dynamic resources, so later changes to those
			// resources apply to it.
			return new DataTemplate(() =>
			{
				var doctorLabel = new Label { Text = "Dott. Bianchi Mario" };
				doctorLabel.SetDynamicResource(VisualElement.StyleProperty, "LabelItemExpanderSecondaryStyle");
				var doctorBox = new ContentView { Padding = new Thickness(10), Content = doctorLabel };
				doctorBox.SetDynamicResource(VisualElement.BackgroundColorProperty, "PrimaryLight");
				var container = new StackLayout { Spacing = 10, Padding = new Thickness(20, 0) };
				container.Children.Add(doctorBox);
				return container;
			});
		}

		protected override async void OnAppearing()
		{
			base.OnAppearing();
			List<MedicinaClass> sortedMeds = null;
			try
			{
				meds = new ObservableCollection<MedicinaClass>();
				meds.Clear();
				mediLoader.IsVisible = true;
				mediLoader.Play();
				sortedMeds = await App.Database.Get();
				this.meds.Replace(sortedMeds);
				// The context is set after loading, so the view model receives the filled
				// collection.
				this.BindingContext = new MedsViewModel(this.meds);
				mediLoader.Pause();
				mediLoader.IsVisible = false;

			}
			catch (Exception ex)
			{
				await DisplayAlert("OopsP", ex.Message, "Si");
			}
		}
	}
}
