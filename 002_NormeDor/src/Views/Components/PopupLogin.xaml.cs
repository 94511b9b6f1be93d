/*
 * A login popup built on a Grid that exposes its title, placeholder, credentials and commands as
 * bindable properties, so a page can bind them to its view model. Its open flag is copied into the
 * app object whenever that flag changes and again whenever it is read. On each real size change it
 * rebuilds the row proportions of two grids named in the XAML, choosing a landscape or portrait
 * layout. Two handlers adjust the username: one uppercases it while typing under one exact title,
 * and one trims it on the login button click.
 */
using NormeDor.Services;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace NormeDor.Views.Components {
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PopupLogin : Grid {
        /// <summary>
        /// Each change of this flag is copied into the app-wide IsPopupLoginOpen, so other code can
        /// tell whether the popup is showing without a reference to it. The callback runs only on a
        /// real change, so the default false never triggers it.
        /// </summary>
        public static readonly BindableProperty PopupLoginIsLoginProperty =
            BindableProperty.Create(
                propertyName: "PopupLoginIsLogin",
                returnType: typeof(bool),
                declaringType: typeof(PopupLogin),
                defaultValue: false,
                defaultBindingMode: BindingMode.OneWay,
                propertyChanged: (bindable, oldValue, newValue) => ((App)Application.Current).IsPopupLoginOpen = (bool)newValue);

        public static readonly BindableProperty PopupLoginTitleProperty =
            BindableProperty.Create(
                propertyName: "PopupLoginTitle",
                returnType: typeof(string),
                declaringType: typeof(PopupLogin),
                defaultValue: "Login",
                defaultBindingMode: BindingMode.OneWay);

        public static readonly BindableProperty PopupLoginUsernamePlaceholderProperty =
            BindableProperty.Create(
                propertyName: "PopupLoginUsernamePlaceholder",
                returnType: typeof(string),
                declaringType: typeof(PopupLogin),
                defaultValue: "Username",
                defaultBindingMode: BindingMode.OneWay);

        /// <summary>
        /// Two-way, so text typed into the bound entry flows back to the source; it stays null
        /// until the user types or the source sets it.
        /// </summary>
        public static readonly BindableProperty PopupLoginUsernameProperty =
            BindableProperty.Create(
                propertyName: "PopupLoginUsername",
                returnType: typeof(string),
                declaringType: typeof(PopupLogin),
                defaultValue: null,
                defaultBindingMode: BindingMode.TwoWay);

        public static readonly BindableProperty PopupLoginPasswordProperty =
            BindableProperty.Create(
                propertyName: "PopupLoginPassword",
                returnType: typeof(string),
                declaringType: typeof(PopupLogin),
                defaultValue: null,
                defaultBindingMode: BindingMode.TwoWay);

        /// <summary>
        /// Typed as Command rather than ICommand, so a bound value must be a Command or a subclass
        /// of it.
        /// </summary>
        public static readonly BindableProperty PopupLoginLoginCommandProperty =
            BindableProperty.Create(
                propertyName: "PopupLoginLoginCommand",
                returnType: typeof(Command),
                declaringType: typeof(PopupLogin),
                defaultValue: default(Command),
                defaultBindingMode: BindingMode.OneWay);

        public static readonly BindableProperty PopupLoginLoginCommandParameterProperty =
            BindableProperty.Create(
                propertyName: "PopupLoginLoginCommandParameter",
                returnType: typeof(string),
                declaringType: typeof(PopupLogin),
                defaultValue: default(string),
                defaultBindingMode: BindingMode.OneWay);

        public static readonly BindableProperty PopupLoginCloseCommandProperty =
            BindableProperty.Create(
                propertyName: "PopupLoginCloseCommand",
                returnType: typeof(Command),
                declaringType: typeof(PopupLogin),
                defaultValue: default(Command),
                defaultBindingMode: BindingMode.OneWay);

        public bool PopupLoginIsLogin {
            get {
                // Reading the property also writes the app flag, so a read re-syncs
                // IsPopupLoginOpen even if that flag was changed elsewhere.
                bool val = (bool)GetValue(PopupLoginIsLoginProperty);
                ((App)Application.Current).IsPopupLoginOpen = val;
                return val;
            }
            set {
                SetValue(PopupLoginIsLoginProperty, value);
            }
        }

        public string PopupLoginTitle {
            get => (string)GetValue(PopupLoginTitleProperty);
            set => SetValue(PopupLoginTitleProperty, value);
        }

        public string PopupLoginUsernamePlaceholder {
            get => (string)GetValue(PopupLoginUsernamePlaceholderProperty);
            set => SetValue(PopupLoginUsernamePlaceholderProperty, value);
        }

        public string PopupLoginUsername {
            get => (string)GetValue(PopupLoginUsernameProperty);
            set => SetValue(PopupLoginUsernameProperty, value);
        }

        public string PopupLoginPassword {
            get => (string)GetValue(PopupLoginPasswordProperty);
            set => SetValue(PopupLoginPasswordProperty, value);
        }

        public Command PopupLoginLoginCommand {
            get => (Command)GetValue(PopupLoginLoginCommandProperty);
            set => SetValue(PopupLoginLoginCommandProperty, value);
        }

        public string PopupLoginLoginCommandParameter {
            get => (string)GetValue(PopupLoginLoginCommandParameterProperty);
            set => SetValue(PopupLoginLoginCommandParameterProperty, value);
        }

        public Command PopupLoginCloseCommand {
            get => (Command)GetValue(PopupLoginCloseCommandProperty);
            set => SetValue(PopupLoginCloseCommandProperty, value);
        }

        /// <summary>
        /// Last size seen by OnSizeAllocated; both start at 0, so the first non-zero allocation
        /// always builds the rows.
        /// </summary>
        double width;
        double height;

        public PopupLogin() {
            InitializeComponent();
        }

        protected override void OnSizeAllocated(double width, double height) {
            base.OnSizeAllocated(width, height);

            // Size allocation can repeat with the same size; this check skips rebuilding the row
            // definitions unless width or height has changed.
            if (width != this.width || height != this.height) {
                this.width = width;
                this.height = height;

                // Only a strictly wider size counts as landscape; a square size, such as 500 by
                // 500, takes the portrait branch.
                if (width > height) {
                    //Landscape
                    PopupLoginComponent.RowDefinitions.Clear();
                    // Star heights are relative weights, not fractions. These three sum to 1.36,
                    // so at 400 units high the rows get about 58.8, 282.4 and 58.8, and the middle
                    // row takes about 70.6%.
                    PopupLoginComponent.RowDefinitions.Add(new RowDefinition { Height = new GridLength(.20, GridUnitType.Star) });
                    PopupLoginComponent.RowDefinitions.Add(new RowDefinition { Height = new GridLength(.96, GridUnitType.Star) });
                    PopupLoginComponent.RowDefinitions.Add(new RowDefinition { Height = new GridLength(.2, GridUnitType.Star) });

                    loginContentGrid.RowDefinitions.Clear();
                    // Weights sum to 1.0, so the content rows split the height 20/30/30/20
                    // percent, with the two middle rows equal.
                    loginContentGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(.2, GridUnitType.Star) });
                    loginContentGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(.3, GridUnitType.Star) });
                    loginContentGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(.3, GridUnitType.Star) });
                    loginContentGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(.2, GridUnitType.Star) });
                }
                else {
                    //Portrait
                    PopupLoginComponent.RowDefinitions.Clear();
                    // Weights sum to 1.0; the middle row takes half the height, and the bottom row
                    // (35%) is larger than the top row (15%), so that row sits above the center.
                    PopupLoginComponent.RowDefinitions.Add(new RowDefinition { Height = new GridLength(.15, GridUnitType.Star) });
                    PopupLoginComponent.RowDefinitions.Add(new RowDefinition { Height = new GridLength(.50, GridUnitType.Star) });
                    PopupLoginComponent.RowDefinitions.Add(new RowDefinition { Height = new GridLength(.35, GridUnitType.Star) });

                    loginContentGrid.RowDefinitions.Clear();
                    // The portrait split is 15/25/25/35 percent, which leaves the last content row
                    // the largest.
                    loginContentGrid.RowDefinitions.Add(new RowDefinition{ Height = new GridLength(.15, GridUnitType.Star) });
                    loginContentGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(.25, GridUnitType.Star) });
                    loginContentGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(.25, GridUnitType.Star) });
                    loginContentGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(.35, GridUnitType.Star) });
                }
            }
        }

        /// <summary>
        /// The title check is an exact, case-sensitive string match, so any other title leaves the
        /// typed text unchanged. ToUpper uses the current culture, and uppercasing text that is
        /// already uppercase gives the same string.
        /// </summary>
        private void EntryPopupLoginUsername_TextChanged(object sender, TextChangedEventArgs e) {
            if (PopupLoginTitle == "Login Area Cliente") {
                PopupLoginUsername = e.NewTextValue.ToUpper();
            }
        }

        /// <summary>
        /// Only leading and trailing whitespace is removed; the null-conditional keeps a null
        /// username null instead of throwing.
        /// </summary>
        private void ButtonLogin_Clicked(object sender, EventArgs e) {
            PopupLoginUsername = PopupLoginUsername?.Trim();
        }
    }
}
