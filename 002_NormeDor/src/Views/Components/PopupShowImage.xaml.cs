/*
 * A Grid-based popup control that exposes seven bindable properties: a visibility flag, title,
 * description, image source, a button command with a string parameter, and a close command. Each
 * CLR property simply reads or writes its BindableProperty through GetValue and SetValue, so
 * bindings and code share one stored value.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace NormeDor.Views.Components
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PopupShowImage : Grid
    {
        /// <summary>
        /// Every property here is registered with BindingMode.OneWay as its default, so values flow
        /// from the binding source into the control and changes made inside the control are not
        /// pushed back. The flag defaults to false.
        /// </summary>
        public static readonly BindableProperty PopupShowImageIsShowProperty = BindableProperty.Create(nameof(PopupShowImageIsShow), typeof(bool), typeof(PopupShowImage), default(bool), BindingMode.OneWay);
        public static readonly BindableProperty PopupShowImageTitleProperty = BindableProperty.Create(nameof(PopupShowImageTitle), typeof(string), typeof(PopupShowImage), default(string), BindingMode.OneWay);
        public static readonly BindableProperty PopupShowImageDescriptionProperty = BindableProperty.Create(nameof(PopupShowImageDescription), typeof(string), typeof(PopupShowImage), default(string), BindingMode.OneWay);
        /// <summary>
        /// Typed as FileImageSource, so a value must be a file-based source. The untyped default
        /// passed here is null.
        /// </summary>
        public static readonly BindableProperty PopupShowImageSourceProperty = BindableProperty.Create(nameof(PopupShowImageSource), typeof(FileImageSource), typeof(PopupShowImage), default, BindingMode.OneWay);
        /// <summary>
        /// The command properties are typed as Command rather than ICommand, so only Command
        /// instances or subclasses can be assigned.
        /// </summary>
        public static readonly BindableProperty PopupShowImageButtonCommandProperty = BindableProperty.Create(nameof(PopupShowImageButtonCommand), typeof(Command), typeof(PopupShowImage), default(Command), BindingMode.OneWay);
        /// <summary>
        /// The parameter is stored as a string and defaults to null when nothing is bound.
        /// </summary>
        public static readonly BindableProperty PopupShowImageButtonCommandParameterProperty = BindableProperty.Create(nameof(PopupShowImageButtonCommandParameter), typeof(string), typeof(PopupShowImage), default(string), BindingMode.OneWay);
        public static readonly BindableProperty PopupShowImageCloseCommandProperty = BindableProperty.Create(nameof(PopupShowImageCloseCommand), typeof(Command), typeof(PopupShowImage), default(Command), BindingMode.OneWay);

        public bool PopupShowImageIsShow
        {
            // The cast is safe from null because GetValue returns the registered default of false
            // when no value is set.
            get => (bool)GetValue(PopupShowImageIsShowProperty);
            set => SetValue(PopupShowImageIsShowProperty, value);
        }

        public string PopupShowImageTitle
        {
            get => (string)GetValue(PopupShowImageTitleProperty);
            set => SetValue(PopupShowImageTitleProperty, value);
        }

        public string PopupShowImageDescription
        {
            get => (string)GetValue(PopupShowImageDescriptionProperty);
            set => SetValue(PopupShowImageDescriptionProperty, value);
        }

        public FileImageSource PopupShowImageSource
        {
            get => (FileImageSource)GetValue(PopupShowImageSourceProperty);
            set => SetValue(PopupShowImageSourceProperty, value);
        }

        public Command PopupShowImageButtonCommand
        {
            get => (Command)GetValue(PopupShowImageButtonCommandProperty);
            set => SetValue(PopupShowImageButtonCommandProperty, value);
        }

        public string PopupShowImageButtonCommandParameter
        {
            get => (string)GetValue(PopupShowImageButtonCommandParameterProperty);
            set => SetValue(PopupShowImageButtonCommandParameterProperty, value);
        }

        public Command PopupShowImageCloseCommand
        {
            get => (Command)GetValue(PopupShowImageCloseCommandProperty);
            set => SetValue(PopupShowImageCloseCommandProperty, value);
        }

        public PopupShowImage()
        {
            // Builds the visual tree declared in the paired XAML, which the XamlCompilation
            // attribute compiles at build time.
            InitializeComponent();
        }
    }
}
