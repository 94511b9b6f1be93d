/*
 * Provides a Grid-based menu button whose text, icon, colours, a main command with a string
 * parameter, an info command with its own parameter and a login-required flag are set through
 * bindable properties. All of these properties use two-way binding mode. The constructor first
 * loads the XAML-defined children, then adjusts them. On iOS it resizes and flattens the info and
 * login-needed buttons. When a stored app option is set, it fixes the label's font size and
 * truncates long text.
 */
using static NormeDor.Models.Options;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace NormeDor.Views.Components
{
   [XamlCompilation(XamlCompilationOptions.Compile)]
   public partial class ButtonMenu : Grid
    {

        #region PROPERTIES



        /// <summary>
        /// Defaults to null, so the label gets no text until a value is assigned or bound.
        /// </summary>
        public static readonly BindableProperty ButtonMenuTextProperty =
            BindableProperty.Create(nameof(ButtonMenuText),
                                   typeof(string), typeof(ButtonMenu), null, BindingMode.TwoWay);
        public string ButtonMenuText
        {
            get { return (string)GetValue(ButtonMenuTextProperty); }

            set { SetValue(ButtonMenuTextProperty, value); }
        }

        /// <summary>
        /// A plain boolean that defaults to false, meaning a new button is treated as not requiring
        /// login unless this is set.
        /// </summary>
        public static readonly BindableProperty ButtonMenuNeedLoginProperty =
            BindableProperty.Create(nameof(ButtonMenuNeedLogin),
                                   typeof(bool), typeof(ButtonMenu), false, BindingMode.TwoWay);
        public bool ButtonMenuNeedLogin
        {
            get { return (bool)GetValue(ButtonMenuNeedLoginProperty); }

            set { SetValue(ButtonMenuNeedLoginProperty, value); }
        }



        public static readonly BindableProperty ButtonMenuIconSourceProperty =
            BindableProperty.Create(nameof(ButtonMenuIconSource),
                                   typeof(string), typeof(ButtonMenu), null, BindingMode.TwoWay);
        public string ButtonMenuIconSource
        {
            get { return (string)GetValue(ButtonMenuIconSourceProperty); }

            set { SetValue(ButtonMenuIconSourceProperty, value); }
        }

        /// <summary>
        /// The default is read from the application resources when ButtonMenu's static fields are
        /// initialized. Application.Current must already exist with a "ThemeColor" entry before the
        /// type is first used, or initialization throws.
        /// </summary>
        public static readonly BindableProperty ButtonMenuButtonColorProperty =
            BindableProperty.Create(nameof(ButtonMenuButtonColor),
                                   typeof(Color), typeof(ButtonMenu), (Color)Application.Current.Resources["ThemeColor"], BindingMode.TwoWay);
        public Color ButtonMenuButtonColor
        {
            get { return (Color)GetValue(ButtonMenuButtonColorProperty); }

            set { SetValue(ButtonMenuButtonColorProperty, value); }
        }

        /// <summary>
        /// Like the button colour, this default needs a "ThemeTextColor" resource to be present at
        /// type initialization.
        /// </summary>
        public static readonly BindableProperty ButtonMenuTextColorProperty =
            BindableProperty.Create(nameof(ButtonMenuTextColor),
                                   typeof(Color), typeof(ButtonMenu), (Color)Application.Current.Resources["ThemeTextColor"], BindingMode.TwoWay);
        public Color ButtonMenuTextColor
        {
            get { return (Color)GetValue(ButtonMenuTextColorProperty); }

            set { SetValue(ButtonMenuTextColorProperty, value); }
        }

        /// <summary>
        /// Typed as Command rather than ICommand, so only Command instances (or subclasses) can be
        /// assigned or bound here.
        /// </summary>
        public static readonly BindableProperty ButtonMenuCommandProperty =
            BindableProperty.Create(nameof(ButtonMenuCommand),
                                   typeof(Command), typeof(ButtonMenu), null, BindingMode.TwoWay);
        public Command ButtonMenuCommand
        {
            get { return (Command)GetValue(ButtonMenuCommandProperty); }

            set { SetValue(ButtonMenuCommandProperty, value); }
        }

        /// <summary>
        /// The parameter is a string, separate from the command itself, so the two can be bound
        /// independently.
        /// </summary>
        public static readonly BindableProperty ButtonMenuCommandParameterProperty =
           BindableProperty.Create(nameof(ButtonMenuCommandParameter),
                                  typeof(string), typeof(ButtonMenu), null, BindingMode.TwoWay);
        public string ButtonMenuCommandParameter
        {
            get { return (string)GetValue(ButtonMenuCommandParameterProperty); }

            set { SetValue(ButtonMenuCommandParameterProperty, value); }
        }

        /// <summary>
        /// A second command, kept apart from the main one, with its own string parameter below.
        /// </summary>
        public static readonly BindableProperty ButtonMenuInfoCommandProperty =
           BindableProperty.Create(nameof(ButtonMenuInfoCommand),
                                  typeof(Command), typeof(ButtonMenu), null, BindingMode.TwoWay);
        public Command ButtonMenuInfoCommand
        {
            get { return (Command)GetValue(ButtonMenuInfoCommandProperty); }

            set { SetValue(ButtonMenuInfoCommandProperty, value); }
        }

        public static readonly BindableProperty ButtonMenuInfoCommandParameterProperty =
           BindableProperty.Create(nameof(ButtonMenuInfoCommandParameter),
                                  typeof(string), typeof(ButtonMenu), null, BindingMode.TwoWay);
        public string ButtonMenuInfoCommandParameter
        {
            get { return (string)GetValue(ButtonMenuInfoCommandParameterProperty); }

            set { SetValue(ButtonMenuInfoCommandParameterProperty, value); }
        }




        #endregion 


        /// <summary>
        /// The order matters: InitializeComponent must run first so that BtnInfo, BtnLoginNeed and
        /// LblButtonMenu exist before the platform and option adjustments touch them.
        /// </summary>
        public ButtonMenu()
        {
            InitializeComponent();

            // On iOS both small buttons are forced to a 30 by 30 square with no visible border and
            // square corners; other platforms keep the XAML settings.
            if (Device.RuntimePlatform == Device.iOS)
            {
                BtnInfo.HeightRequest = 30;
                BtnInfo.WidthRequest = 30;
                BtnInfo.BorderColor = Color.Transparent;
                BtnInfo.CornerRadius = 0;

                BtnLoginNeed.HeightRequest = 30;
                BtnLoginNeed.WidthRequest = 30;
                BtnLoginNeed.BorderColor = Color.Transparent;
                BtnLoginNeed.CornerRadius = 0;
            }

            // Application.Current is cast to App to reach its PreSets options, and Keyword comes
            // from the static import of Options. When the option is true, the font size becomes 18
            // and overflowing text is cut at the end instead of wrapping.
            if (((App)Application.Current).PreSets.Options.GetOption<bool>(Keyword.BUTTON_MENU_FONT_TAIL_TRUNC))
            {
                LblButtonMenu.FontSize = 18;
                LblButtonMenu.LineBreakMode = LineBreakMode.TailTruncation;
            }
        }
    }
}
