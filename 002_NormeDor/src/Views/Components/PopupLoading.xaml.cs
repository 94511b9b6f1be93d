/*
 * A Xamarin.Forms grid that shows a loading message and exposes two bindable properties. When Text
 * changes, whether by binding or by code, TextPropertyChanged copies the new value into the
 * LoadingText element declared in XAML. The close command is only stored, with no change callback,
 * for bindings to read or set.
 */
namespace NormeDor.Views.Components
{
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;


    #region PopupLoading xaml

    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PopupLoading : Grid
    {
        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        public Command PopupLoadingCloseCommand
        {
            get { return (Command)GetValue(PopupLoadingCloseCommandProperty); }
            set { SetValue(PopupLoadingCloseCommandProperty, value); }
        }

        public PopupLoading()
        {
            // Builds the XAML tree, creating the LoadingText element that TextPropertyChanged
            // writes to.
            InitializeComponent();        
        }

        /// <summary>
        /// OneWay by default, so the text follows its bound source but never writes back to it.
        /// </summary>
        public static readonly BindableProperty TextProperty =
            BindableProperty.Create(
                "Text",
                typeof(string),
                typeof(PopupLoading),
                defaultValue: default(string),
                defaultBindingMode: BindingMode.OneWay,
                propertyChanged: TextPropertyChanged);

        /// <summary>
        /// With ?. a null value clears the label instead of throwing.
        /// </summary>
        private static void TextPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            ((PopupLoading)bindable).LoadingText.Text = newValue?.ToString();
        }

        /// <summary>
        /// TwoWay by default, so a command assigned on the control flows back to the bound source.
        /// </summary>
        public static readonly BindableProperty PopupLoadingCloseCommandProperty =
            BindableProperty.Create(
                "PopupLoadingCloseCommand",
                typeof(Command),
                typeof(PopupLoading),
                defaultValue: default(Command),
                defaultBindingMode: BindingMode.TwoWay,
                propertyChanged: default(BindableProperty.BindingPropertyChangedDelegate)
                );

    }
    #endregion PopupLoading xaml
}
