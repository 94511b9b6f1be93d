/*
 * A reusable popup, built on a Grid, for looking up and picking a birthplace. The hosting page
 * binds busy and open flags, an array of Birthplace results, and search, done and close commands
 * to it through bindable properties. Search bar edits are passed to the search command. A list
 * selection is stored as the done command's parameter, so the chosen Birthplace is ready when that
 * command runs.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using NormeDor.Models;

namespace NormeDor.Views.Components
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PopupBirthplaces : Grid
    {
        /// <summary>
        /// InitializeComponent loads the compiled XAML markup and creates its named elements, so it
        /// must run before any of them are touched.
        /// </summary>
        public PopupBirthplaces()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Defaults to false; OneWay means the bound source drives the flag and the control never
        /// writes it back.
        /// </summary>
        public static readonly BindableProperty PopupBirthplacesIsBusyProperty =
            BindableProperty.Create("PopupBirthplacesIsBusy", typeof(bool), typeof(PopupBirthplaces), false, BindingMode.OneWay);

        public static readonly BindableProperty PopupBirthplacesIsOpenProperty =
            BindableProperty.Create("PopupBirthplacesIsOpen", typeof(bool), typeof(PopupBirthplaces), false, BindingMode.OneWay);

        /// <summary>
        /// Results shown in the list; null by default until the source supplies an array.
        /// </summary>
        public static readonly BindableProperty PopupBirthplacesItemsSourceProperty =
            BindableProperty.Create("PopupBirthplacesItemsSource", typeof(Birthplace[]), typeof(PopupBirthplaces), default(Birthplace[]), BindingMode.OneWay);

        /// <summary>
        /// Receives the raw search text on every change; see SearchBar_TextChanged.
        /// </summary>
        public static readonly BindableProperty PopupBirthplacesPerformSearchCommandProperty =
            BindableProperty.Create("PopupBirthplacesPerformSearchCommand", typeof(Command), typeof(PopupBirthplaces), default(Command), BindingMode.OneWay);

        public static readonly BindableProperty PopupBirthplacesDoneCommandProperty =
            BindableProperty.Create("PopupBirthplacesDoneCommand", typeof(Command), typeof(PopupBirthplaces), default(Command), BindingMode.OneWay);

        /// <summary>
        /// Holds the last Birthplace picked in the list and stays null until the first selection.
        /// </summary>
        public static readonly BindableProperty PopupBirthplacesDoneCommandParameterProperty =
            BindableProperty.Create("PopupBirthplacesDoneCommandParameter", typeof(Birthplace), typeof(PopupBirthplaces), null, BindingMode.OneWay);

        public static readonly BindableProperty PopupBirthplacesCloseCommandProperty =
            BindableProperty.Create("PopupBirthplacesCloseCommand", typeof(Command), typeof(PopupBirthplaces), null, BindingMode.OneWay);

        public bool PopupBirthplacesIsBusy
        {
            get { return (bool)GetValue(PopupBirthplacesIsBusyProperty); }
            set { SetValue(PopupBirthplacesIsBusyProperty, value); }
        }

        public bool PopupBirthplacesIsOpen
        {
            get { return (bool)GetValue(PopupBirthplacesIsOpenProperty); }
            set { SetValue(PopupBirthplacesIsOpenProperty, value); }
        }

        public Birthplace[] PopupBirthplacesItemsSource
        {
            get { return (Birthplace[])GetValue(PopupBirthplacesItemsSourceProperty); }
            set { SetValue(PopupBirthplacesItemsSourceProperty, value); }
        }

        public Command PopupBirthplacesPerformSearchCommand
        {
            get { return (Command)GetValue(PopupBirthplacesPerformSearchCommandProperty); }
            set { SetValue(PopupBirthplacesPerformSearchCommandProperty, value); }
        }

        public Command PopupBirthplacesDoneCommand
        {
            get { return (Command)GetValue(PopupBirthplacesDoneCommandProperty); }
            set { SetValue(PopupBirthplacesDoneCommandProperty, value); }
        }

        public Birthplace PopupBirthplacesDoneCommandParameter
        {
            get { return (Birthplace)GetValue(PopupBirthplacesDoneCommandParameterProperty); }
            set { SetValue(PopupBirthplacesDoneCommandParameterProperty, value); }
        }

        public Command PopupBirthplacesCloseCommand
        {
            get { return (Command)GetValue(PopupBirthplacesCloseCommandProperty); }
            set { SetValue(PopupBirthplacesCloseCommandProperty, value); }
        }

        /// <summary>
        /// The command's own CanExecute predicate decides which texts start a search. Typing "Pa"
        /// passes "Pa" to CanExecute, and only on true is Execute called with that same text.
        /// </summary>
        private void SearchBar_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (PopupBirthplacesPerformSearchCommand.CanExecute(e.NewTextValue))
            {
                PopupBirthplacesPerformSearchCommand.Execute(e.NewTextValue);
            }
        }

        private void ListView_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            // Clearing a selection raises this event with a null item and index -1. That case is
            // skipped, so the previously chosen Birthplace stays as the done parameter.
            if (e.SelectedItem is Birthplace item && e.SelectedItemIndex > -1)
            {
                PopupBirthplacesDoneCommandParameter = item;
            }
        }
    }
}
