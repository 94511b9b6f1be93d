/*
 * Defines a reusable Grid-based control that exposes text, icon image, command and command
 * parameter as bindable properties, so a page can set or bind them in XAML. Each CLR property only
 * reads or writes its BindableProperty, so bound values and direct assignments share one store.
 * The constructor builds the layout from the XAML part of this partial class.
 */
using NormeDor.Services;
using Xamarin.Forms;

namespace NormeDor.Views.Components
{
    public partial class ButtonAction : Grid
    {
        /// <summary>
        /// One-way binding carries changes from the source into the control only; with the null
        /// default the text reads null until set.
        /// </summary>
        public static readonly BindableProperty ButtonActionTextProperty = BindableProperty.Create("ButtonActionText", typeof(string), typeof(ButtonAction), default(string), BindingMode.OneWay, null, null, null);
        public string ButtonActionText
        {
            get => (string)GetValue(ButtonActionTextProperty);
            set => SetValue(ButtonActionTextProperty, value);
        }

        public static readonly BindableProperty ButtonActionIconSourceProperty = BindableProperty.Create("ButtonActionIconSource", typeof(ImageSource), typeof(ButtonAction), default(ImageSource), BindingMode.OneWay, null, null, null);
        public ImageSource ButtonActionIconSource
        {
            get => (ImageSource)GetValue(ButtonActionIconSourceProperty);
            set => SetValue(ButtonActionIconSourceProperty, value);
        }

        /// <summary>
        /// Typed as Command, not ICommand, so values must be a Command or a derived type.
        /// </summary>
        public static readonly BindableProperty ButtonActionCommandProperty = BindableProperty.Create("ButtonActionCommand", typeof(Command), typeof(ButtonAction), default(Command), BindingMode.OneWay, null, null, null);
        public Command ButtonActionCommand
        {
            get => (Command)GetValue(ButtonActionCommandProperty);
            set => SetValue(ButtonActionCommandProperty, value);
        }

        /// <summary>
        /// The parameter is string-typed, so only string values fit it.
        /// </summary>
        public static readonly BindableProperty ButtonActionCommandParameterProperty = BindableProperty.Create("ButtonActionCommandParameter", typeof(string), typeof(ButtonAction), default(string), BindingMode.OneWay, null, null, null);
        public string ButtonActionCommandParameter
        {
            get => (string)GetValue(ButtonActionCommandParameterProperty);
            set => SetValue(ButtonActionCommandParameterProperty, value);
        }

        /// <summary>
        /// InitializeComponent must run before any element declared in the XAML can be used.
        /// </summary>
        public ButtonAction()
        {
            InitializeComponent();
        }
    }
}
