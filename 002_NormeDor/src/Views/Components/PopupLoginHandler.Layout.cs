/*
 * Builds the login popup's visual tree in code rather than XAML. The popup is a full-screen
 * translucent overlay with a themed content card holding two identical areas: operator (suffix
 * "OP") and client (suffix "Paz"). Every binding uses this control as its source, so each area
 * reads its own properties by composing names from its suffix. For example,
 * "PopupLoginHandlerUsername" + "OP" becomes "PopupLoginHandlerUsernameOP". InitializeComponent
 * must register the converters in Resources before calling CreateAreaGrid, because CreateAreaGrid
 * looks them up there.
 */
using NormeDor.Services;
using NormeDor.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace NormeDor.Views.Components
{
    // ReSharper disable once RedundantExtendsListEntry
    public partial class PopupLoginHandler : Grid
    {
        private PopupLoginHandler PopupLoginHandlerComponent;
        private Grid loginContentGrid;
        private Grid GridOperatore;
        private Grid GridCliente;

        /// <summary>
        /// Rows are 80* and 20*. The overlay spans both rows, so it covers the whole control, while
        /// the card sits in the top row only. Tapping the overlay outside the card runs the close
        /// command.
        /// </summary>
        private void InitializeComponent()
        {
            PopupLoginHandlerComponent = this;

            Resources = new ResourceDictionary
            {
                { "usernameToLoginCaptionConverter", new UsernameToLoginCaptionConverter() },
                { "isStringNotEmptyConverter", new IsStringNotEmptyConverter() }
            };

            SetBinding(IsVisibleProperty, new Binding("PopupLoginHandlerIsShow", source: this));
            RowDefinitions.Add(StarRow(80));
            RowDefinitions.Add(StarRow(20));

            var overlay = new BoxView { Opacity = 0.5 };
            Grid.SetRow(overlay, 0);
            Grid.SetRowSpan(overlay, 2);
            overlay.SetDynamicResource(BackgroundColorProperty, "ThemeColor");
            var closeTap = new TapGestureRecognizer();
            closeTap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("PopupLoginHandlerCloseCommand", source: this));
            overlay.GestureRecognizers.Add(closeTap);
            Children.Add(overlay);

            loginContentGrid = new Grid
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Start,
                Padding = new Thickness(0, 0, 0, 0),
                Margin = new Thickness(20, 0, 20, 0),
                RowSpacing = 0
            };
            Grid.SetRow(loginContentGrid, 0);
            loginContentGrid.SetDynamicResource(BackgroundColorProperty, "ThemeColor");
            loginContentGrid.RowDefinitions.Add(StarRow(50));
            loginContentGrid.RowDefinitions.Add(StarRow(50));

            GridOperatore = CreateAreaGrid("Area Operatore", "OP", new Thickness(16, 16, 0, 0), 60, false);
            Grid.SetRow(GridOperatore, 0);
            loginContentGrid.Children.Add(GridOperatore);

            GridCliente = CreateAreaGrid("Area Cliente", "Paz", new Thickness(16, 0, 0, 16), 65, true);
            Grid.SetRow(GridCliente, 1);
            loginContentGrid.Children.Add(GridCliente);

            Children.Add(loginContentGrid);
        }

        /// <summary>
        /// Builds one area as three star rows: 15* for the header, contentRowStars for the user
        /// block, and 25* for the actions. With contentRowStars 60, the header gets 15/100 of the
        /// height. With 65, it gets 15/105. The suffix selects which set of this control's
        /// properties the area binds to.
        /// </summary>
        private Grid CreateAreaGrid(string title, string suffix, Thickness margin, double contentRowStars, bool expandImage)
        {
            // The casts and indexer throw if InitializeComponent has not yet registered these
            // keys, which is why the resource dictionary is filled first.
            var isStringNotEmptyConverter = (IValueConverter)Resources["isStringNotEmptyConverter"];
            var usernameToLoginCaptionConverter = (IValueConverter)Resources["usernameToLoginCaptionConverter"];

            var areaGrid = new Grid
            {
                ColumnSpacing = 0,
                BackgroundColor = Color.Transparent,
                Margin = margin
            };
            areaGrid.RowDefinitions.Add(StarRow(15));
            areaGrid.RowDefinitions.Add(StarRow(contentRowStars));
            areaGrid.RowDefinitions.Add(StarRow(25));

            // Heading with underline
            var headerGrid = new Grid
            {
                RowSpacing = 2,
                ColumnSpacing = 0,
                Margin = new Thickness(0)
            };
            Grid.SetRow(headerGrid, 0);
            headerGrid.RowDefinitions.Add(StarRow(98));
            headerGrid.RowDefinitions.Add(StarRow(2));

            var titleLabel = new Label
            {
                Text = title,
                TextColor = GetStaticColor("ThemeTextColor"),
                HorizontalTextAlignment = TextAlignment.Start,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            // The colour is read once through GetStaticColor and will not follow a theme change.
            // The style, by contrast, is a dynamic resource and will update.
            Grid.SetRow(titleLabel, 0);
            titleLabel.SetDynamicResource(StyleProperty, "LabelPageHeadingMediumStyle");
            headerGrid.Children.Add(titleLabel);

            var underline = new BoxView
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                HeightRequest = 2,
                BackgroundColor = GetStaticColor("ThemeTextColor")
            };
            Grid.SetRow(underline, 1);
            headerGrid.Children.Add(underline);
            areaGrid.Children.Add(headerGrid);

            // Signed-in user
            var userGrid = new Grid
            {
                BackgroundColor = Color.Transparent,
                Margin = new Thickness(16, 0, 0, 0)
            };
            Grid.SetRow(userGrid, 1);
            userGrid.RowDefinitions.Add(StarRow(50));
            userGrid.RowDefinitions.Add(StarRow(50));
            userGrid.ColumnDefinitions.Add(StarColumn(20));
            userGrid.ColumnDefinitions.Add(StarColumn(80));

            var accountIcon = new Image { Source = ImageSource.FromFile("ic_account_circle") };
            Grid.SetRow(accountIcon, 0);
            Grid.SetColumn(accountIcon, 0);
            Grid.SetRowSpan(accountIcon, 2);
            // Only the client area passes true, so only its icon stretches to fill its two-row
            // cell.
            if (expandImage)
            {
                accountIcon.VerticalOptions = LayoutOptions.FillAndExpand;
                accountIcon.HorizontalOptions = LayoutOptions.FillAndExpand;
            }
            // The icon is shown only while the area's username property converts to true through
            // the non-empty-string converter.
            accountIcon.SetBinding(IsVisibleProperty, new Binding("PopupLoginHandlerUsername" + suffix, converter: isStringNotEmptyConverter, source: this));
            // Sets the attached colour property of the icon effect from a theme colour resolved
            // once at build time.
            accountIcon.SetValue(IcColorEffect.ColorProperty, GetStaticColor("PrimaryIcColor"));
            userGrid.Children.Add(accountIcon);

            var aliasLabel = new Label
            {
                HorizontalTextAlignment = TextAlignment.Start,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                VerticalTextAlignment = TextAlignment.End
            };
            aliasLabel.SetBinding(Label.TextProperty, new Binding("PopupLoginHandlerAlias" + suffix, source: this));
            Grid.SetRow(aliasLabel, 0);
            Grid.SetColumn(aliasLabel, 1);
            aliasLabel.SetDynamicResource(StyleProperty, "LabelPageHeadingSmallStyle");
            userGrid.Children.Add(aliasLabel);

            var usernameLabel = new Label
            {
                LineBreakMode = LineBreakMode.TailTruncation,
                HorizontalTextAlignment = TextAlignment.Start,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                VerticalTextAlignment = TextAlignment.Start
            };
            usernameLabel.SetBinding(Label.TextProperty, new Binding("PopupLoginHandlerUsername" + suffix, source: this));
            Grid.SetRow(usernameLabel, 1);
            Grid.SetColumn(usernameLabel, 1);
            usernameLabel.SetDynamicResource(StyleProperty, "LabelPageHeadingSmallStyle");
            // The explicit font family and size are local values, so they take precedence over the
            // matching setters of the dynamic style applied above.
            usernameLabel.FontFamily = "segoe_ui_italic.ttf#Segoe-UI-Italic";
            usernameLabel.FontSize = Device.GetNamedSize(NamedSize.Micro, typeof(Label));
            userGrid.Children.Add(usernameLabel);
            areaGrid.Children.Add(userGrid);

            // Biometrics toggle and login/logout button
            var actionsGrid = new Grid { Margin = new Thickness(0) };
            Grid.SetRow(actionsGrid, 2);

            var actionsStack = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.End
            };

            var biometricsLabel = new Label
            {
                LineBreakMode = LineBreakMode.WordWrap,
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Center,
                HorizontalTextAlignment = TextAlignment.Start
            };
            // The label text is per area, but its visibility below binds to a single unsuffixed
            // property. That one flag therefore shows or hides the biometrics controls in both
            // areas together.
            biometricsLabel.SetBinding(Label.TextProperty, new Binding("PopupLoginHandlerLabelBiometrics" + suffix, source: this));
            biometricsLabel.SetDynamicResource(StyleProperty, "LabelPageHeadingSmallStyle");
            biometricsLabel.SetBinding(IsVisibleProperty, new Binding("PopupLoginHandlerBiometricsActive", source: this));
            actionsStack.Children.Add(biometricsLabel);

            var biometricsSwitch = new Switch
            {
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.Center
            };
            // The toggle binds to each area's own biometrics property. For example, the client
            // area binds to PopupLoginHandlerBiometricsPaz.
            biometricsSwitch.SetBinding(Switch.IsToggledProperty, new Binding("PopupLoginHandlerBiometrics" + suffix, source: this));
            biometricsSwitch.SetBinding(IsVisibleProperty, new Binding("PopupLoginHandlerBiometricsActive", source: this));
            actionsStack.Children.Add(biometricsSwitch);

            var loginLogoutButton = new Button
            {
                HorizontalOptions = LayoutOptions.EndAndExpand,
                VerticalOptions = LayoutOptions.Center,
                WidthRequest = 100,
                Margin = new Thickness(0, 0, 16, 0)
            };
            // The button caption is derived from the same username property through the caption
            // converter. The caption therefore changes with the sign-in state rather than being
            // fixed text.
            loginLogoutButton.SetBinding(Button.TextProperty, new Binding("PopupLoginHandlerUsername" + suffix, converter: usernameToLoginCaptionConverter, source: this));
            loginLogoutButton.SetDynamicResource(StyleProperty, "ButtonStyle");
            loginLogoutButton.SetDynamicResource(BackgroundColorProperty, "PrimaryDark");
            // The command and its parameter are resolved by composed names. For the operator area
            // these are PopupLoginHandlerLoginLogoutOPCommand and
            // PopupLoginHandlerLoginLogoutOPCommandParameter.
            loginLogoutButton.SetBinding(Button.CommandProperty, new Binding("PopupLoginHandlerLoginLogout" + suffix + "Command", source: this));
            loginLogoutButton.SetBinding(Button.CommandParameterProperty, new Binding("PopupLoginHandlerLoginLogout" + suffix + "CommandParameter", source: this));
            actionsStack.Children.Add(loginLogoutButton);

            actionsGrid.Children.Add(actionsStack);
            areaGrid.Children.Add(actionsGrid);

            return areaGrid;
        }

        /// <summary>
        /// Looks in the control's own resources first, then falls back to the application
        /// resources. The fallback indexer throws for an unknown key, and the cast throws if the
        /// stored value is not a Color.
        /// </summary>
        private Color GetStaticColor(string key)
        {
            if (Resources.TryGetValue(key, out var value))
                return (Color)value;
            return (Color)Application.Current.Resources[key];
        }

        /// <summary>
        /// Converts a relative weight into a proportional row height. Rows of 80* and 20* split the
        /// available height 80:20.
        /// </summary>
        private static RowDefinition StarRow(double stars)
        {
            return new RowDefinition { Height = new GridLength(stars, GridUnitType.Star) };
        }

        private static ColumnDefinition StarColumn(double stars)
        {
            return new ColumnDefinition { Width = new GridLength(stars, GridUnitType.Star) };
        }
    }
}
