/*
 * A reusable Grid component for a login popup. It exposes bindable properties for two parallel
 * sets of fields (username, alias, biometrics label and flag, and a login/logout command with its
 * parameter), plus values for showing, closing and biometrics being active. Reading the show flag
 * also copies it into the App instance. Each time the allotted size changes, the component
 * rebuilds the row definitions of three named inner grids. It picks the star proportions by
 * whether the area is wider than it is tall.
 */
using NormeDor.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace NormeDor.Views.Components
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PopupLoginHandler : Grid
    {
        #region default component grid height
        /// <summary>
        /// These hold the last size handled by OnSizeAllocated. Because they start at 0, the first
        /// allocation with any non-zero side always counts as a change and lays out the rows.
        /// </summary>
        double width = 0;
        double height = 0;
        #endregion

        #region Bindable Property
        public bool PopupLoginHandlerIsShow
        {
            // The getter has a side effect: it writes the current value into
            // App.IsPopupLoginHandlerOpen. Bindings and SetValue change the bindable property
            // without calling this getter, so the App flag is only as fresh as the last read of
            // this CLR property.
            get { 
                bool myValue = (bool)GetValue(PopupLoginHandlerIsShowProperty);

                // This is a hard cast. It throws InvalidCastException if Application.Current is
                // another Application type. If Current is null, the next line throws
                // NullReferenceException.
                App application = (App)Application.Current;
                application.IsPopupLoginHandlerOpen = myValue;

                return myValue;
            }
           
            // Setting the value does not update the App flag; the flag is synced only on the next
            // read through the getter.
            set { SetValue(PopupLoginHandlerIsShowProperty, value); }
        }

        public string PopupLoginHandlerUsernameOP
        {
            get { return (string)GetValue(PopupLoginHandlerUsernameOPProperty); }
            set { SetValue(PopupLoginHandlerUsernameOPProperty, value); }
        }

        public string PopupLoginHandlerUsernamePaz
        {
            get { return (string)GetValue(PopupLoginHandlerUsernamePazProperty); }
            set { SetValue(PopupLoginHandlerUsernamePazProperty, value); }
        }

        public string PopupLoginHandlerAliasOP
        {
            get { return (string)GetValue(PopupLoginHandlerAliasOPProperty); }
            set { SetValue(PopupLoginHandlerAliasOPProperty, value); }
        }

        public string PopupLoginHandlerAliasPaz
        {
            get { return (string)GetValue(PopupLoginHandlerAliasPazProperty); }
            set { SetValue(PopupLoginHandlerAliasPazProperty, value); }
        }

        public string PopupLoginHandlerLabelBiometricsOP
        {
            get { return (string)GetValue(PopupLoginHandlerLabelBiometricsOPProperty); }
            set { SetValue(PopupLoginHandlerLabelBiometricsOPProperty, value); }
        }

        public string PopupLoginHandlerLabelBiometricsPaz
        {
            get { return (string)GetValue(PopupLoginHandlerLabelBiometricsPazProperty); }
            set { SetValue(PopupLoginHandlerLabelBiometricsPazProperty, value); }
        }

        public bool PopupLoginHandlerBiometricsOP
        {
            get { return (bool)GetValue(PopupLoginHandlerBiometricsOPProperty); }
            set { SetValue(PopupLoginHandlerBiometricsOPProperty, value); }
        }

        public bool PopupLoginHandlerBiometricsPaz
        {
            get { return (bool)GetValue(PopupLoginHandlerBiometricsPazProperty); }
            set { SetValue(PopupLoginHandlerBiometricsPazProperty, value); }
        }

        /// <summary>
        /// The getter casts to Command, so reading it throws if a different ICommand implementation
        /// has been stored. The parameter to pass with it comes from the string property that
        /// follows.
        /// </summary>
        public Command PopupLoginHandlerLoginLogoutOPCommand
        {
            get { return (Command)GetValue(PopupLoginHandlerLoginLogoutOPCommandProperty); }
            set { SetValue(PopupLoginHandlerLoginLogoutOPCommandProperty, value); }
        }

        public string PopupLoginHandlerLoginLogoutOPCommandParameter
        {
            get { return (string)GetValue(PopupLoginHandlerLoginLogoutOPCommandParameterProperty); }
            set { SetValue(PopupLoginHandlerLoginLogoutOPCommandParameterProperty, value); }
        }

        public Command PopupLoginHandlerLoginLogoutPazCommand
        {
            get { return (Command)GetValue(PopupLoginHandlerLoginLogoutPazCommandProperty); }
            set { SetValue(PopupLoginHandlerLoginLogoutPazCommandProperty, value); }
        }

        public string PopupLoginHandlerLoginLogoutPazCommandParameter
        {
            get { return (string)GetValue(PopupLoginHandlerLoginLogoutPazCommandParameterProperty); }
            set { SetValue(PopupLoginHandlerLoginLogoutPazCommandParameterProperty, value); }
        }

        public Command PopupLoginHandlerCloseCommand
        {
            get { return (Command)GetValue(PopupLoginHandlerCloseCommandProperty); }
            set { SetValue(PopupLoginHandlerCloseCommandProperty, value); }
        }

        public bool PopupLoginHandlerBiometricsActive
        {
            get { return (bool)GetValue(PopupLoginHandlerBiometricsActiveProperty); }
            set { SetValue(PopupLoginHandlerBiometricsActiveProperty, value); }
        }
        #endregion

        public PopupLoginHandler()
        {
            // This builds the XAML tree, including PopupLoginHandlerComponent, GridOperatore and
            // GridCliente, which OnSizeAllocated rewrites.
            InitializeComponent();
        }

        // Metodo per il ridimensionamento
        protected override void OnSizeAllocated(double width, double height)
        {
            // The base call comes first so that Grid keeps its own handling of the new size.
            base.OnSizeAllocated(width, height);

            // OnSizeAllocated can be called again with an unchanged size. Replacing the rows every
            // time would invalidate the layout again for no change, so rows are rebuilt only when
            // a dimension differs from the cached one.
            if (width != this.width || height != this.height)
            {
                this.width = width;
                this.height = height;

                // Only a strictly wider area takes this branch; a square area, including equal
                // placeholder sizes, uses the else branch.
                if(width > height)
                {
                    //Main Grid
                    PopupLoginHandlerComponent.RowDefinitions.Clear();
                    // Each grid's rows are cleared before new ones are added, so repeated size
                    // changes replace the definitions instead of piling them up. Star heights are
                    // relative: 0.98 and 0.2 give the top row 0.98/1.18, about 83% of the height,
                    // and the bottom row about 17%.
                    PopupLoginHandlerComponent.RowDefinitions.Add(new RowDefinition { Height = new GridLength(0.98, GridUnitType.Star) });
                    PopupLoginHandlerComponent.RowDefinitions.Add(new RowDefinition { Height = new GridLength(0.2, GridUnitType.Star) });

                    //Grid Operator
                    GridOperatore.RowDefinitions.Clear();
                    // These three weights sum to 1.0, so the rows take 25%, 50% and 25% of the
                    // inner grid's height.
                    GridOperatore.RowDefinitions.Add(new RowDefinition { Height = new GridLength(0.25, GridUnitType.Star) }); 
                    GridOperatore.RowDefinitions.Add(new RowDefinition { Height = new GridLength(0.50, GridUnitType.Star) });
                    GridOperatore.RowDefinitions.Add(new RowDefinition { Height = new GridLength(0.25, GridUnitType.Star) });

                    //Grid Client TAB
                    GridCliente.RowDefinitions.Clear();
                    // This uses the same 25/50/25 split as GridOperatore, so both inner grids line
                    // up row for row.
                    GridCliente.RowDefinitions.Add(new RowDefinition { Height = new GridLength(0.25, GridUnitType.Star) });
                    GridCliente.RowDefinitions.Add(new RowDefinition { Height = new GridLength(0.50, GridUnitType.Star) });
                    GridCliente.RowDefinitions.Add(new RowDefinition { Height = new GridLength(0.25, GridUnitType.Star) });
                }
                else
                {
                    //Main Grid
                    PopupLoginHandlerComponent.RowDefinitions.Clear();
                    // Here 0.8 and 0.2 sum to 1.0, giving an 80/20 split. Against the 0.98/0.2
                    // branch, only the top row's weight changes.
                    PopupLoginHandlerComponent.RowDefinitions.Add(new RowDefinition { Height = new GridLength(0.8, GridUnitType.Star) });
                    PopupLoginHandlerComponent.RowDefinitions.Add(new RowDefinition { Height = new GridLength(0.2, GridUnitType.Star) });

                    //Grid Operator
                    GridOperatore.RowDefinitions.Clear();
                    // The middle row gets more height (15%, 60%, 25%). The last row stays at 25%
                    // in both orientations.
                    GridOperatore.RowDefinitions.Add(new RowDefinition { Height = new GridLength(0.15, GridUnitType.Star) });
                    GridOperatore.RowDefinitions.Add(new RowDefinition { Height = new GridLength(0.6, GridUnitType.Star) });
                    GridOperatore.RowDefinitions.Add(new RowDefinition { Height = new GridLength(0.25, GridUnitType.Star) });

                    //Grid Client TAB
                    GridCliente.RowDefinitions.Clear();
                    // This mirrors GridOperatore's 15/60/25 split, so the two inner grids stay
                    // aligned in this orientation too.
                    GridCliente.RowDefinitions.Add(new RowDefinition { Height = new GridLength(0.15, GridUnitType.Star) });
                    GridCliente.RowDefinitions.Add(new RowDefinition { Height = new GridLength(0.6, GridUnitType.Star) });
                    GridCliente.RowDefinitions.Add(new RowDefinition { Height = new GridLength(0.25, GridUnitType.Star) });
                }
            }
        }
    }
}
