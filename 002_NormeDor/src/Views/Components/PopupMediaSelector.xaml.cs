/*
 * Defines a reusable Grid-based popup control whose state comes entirely from bindable properties:
 * one bool for visibility and six Command slots for close, photo, video, audio, document and file
 * actions. Each CLR property is a thin wrapper that reads and writes its value through GetValue
 * and SetValue on the matching static BindableProperty. Because of this, a hosting page can
 * data-bind to each one, and changing a value raises the usual property-change notifications. The
 * constructor only loads the XAML markup, and nothing in this class invokes the commands or reacts
 * to visibility.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace NormeDor.Views.Components
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PopupMediaSelector : Xamarin.Forms.Grid
    {
        /// <summary>
        /// The registered name string must match the wrapper property name so that XAML bindings
        /// resolve. The default of false means the getter reads false until the value is set or
        /// bound.
        /// </summary>
        public static readonly BindableProperty PopupMediaSelectorIsVisibleProperty =
            BindableProperty.Create(
                propertyName: "PopupMediaSelectorIsVisible",
                returnType: typeof(bool),
                declaringType: typeof(PopupMediaSelector),
                defaultValue: false);

        public bool PopupMediaSelectorIsVisible
        {
            // Unboxes the stored object. The non-null default of false keeps this cast from
            // failing when no value has been set.
            get { return (bool)GetValue(PopupMediaSelectorIsVisibleProperty); }
            set { SetValue(PopupMediaSelectorIsVisibleProperty, value); }
        }

        /// <summary>
        /// Typed as Command rather than ICommand, so only Command instances or subclasses can be
        /// assigned or bound. The null default means an unbound getter returns null.
        /// </summary>
        public static readonly BindableProperty PopupMediaSelectorCloseCommandProperty =
            BindableProperty.Create(
                propertyName: "PopupMediaSelectorCloseCommand",
                returnType: typeof(Command),
                declaringType: typeof(PopupMediaSelector),
                defaultValue: null);

        public Command PopupMediaSelectorCloseCommand
        {
            // Casting null to Command yields null, so callers must null-check before calling
            // Execute or CanExecute.
            get { return (Command)GetValue(PopupMediaSelectorCloseCommandProperty); }
            set { SetValue(PopupMediaSelectorCloseCommandProperty, value); }
        }

        /// <summary>
        /// The photo, video, audio, document and file slots that follow repeat the close-command
        /// pattern: Command type, null default, and a name that matches the wrapper.
        /// </summary>
        public static readonly BindableProperty PopupMediaSelectorPhotoCommandProperty =
            BindableProperty.Create(
                propertyName: "PopupMediaSelectorPhotoCommand",
                returnType: typeof(Command),
                declaringType: typeof(PopupMediaSelector),
                defaultValue: null);

        public Command PopupMediaSelectorPhotoCommand
        {
            get { return (Command)GetValue(PopupMediaSelectorPhotoCommandProperty); }
            set { SetValue(PopupMediaSelectorPhotoCommandProperty, value); }
        }

        public static readonly BindableProperty PopupMediaSelectorVideoCommandProperty =
            BindableProperty.Create(
                propertyName: "PopupMediaSelectorVideoCommand",
                returnType: typeof(Command),
                declaringType: typeof(PopupMediaSelector),
                defaultValue: null);

        public Command PopupMediaSelectorVideoCommand
        {
            get { return (Command)GetValue(PopupMediaSelectorVideoCommandProperty); }
            set { SetValue(PopupMediaSelectorVideoCommandProperty, value); }
        }

        public static readonly BindableProperty PopupMediaSelectorAudioCommandProperty =
            BindableProperty.Create(
                propertyName: "PopupMediaSelectorAudioCommand",
                returnType: typeof(Command),
                declaringType: typeof(PopupMediaSelector),
                defaultValue: null);

        public Command PopupMediaSelectorAudioCommand
        {
            get { return (Command)GetValue(PopupMediaSelectorAudioCommandProperty); }
            set { SetValue(PopupMediaSelectorAudioCommandProperty, value); }
        }

        public static readonly BindableProperty PopupMediaSelectorDocumentCommandProperty =
            BindableProperty.Create(
                propertyName: "PopupMediaSelectorDocumentCommand",
                returnType: typeof(Command),
                declaringType: typeof(PopupMediaSelector),
                defaultValue: null);

        public Command PopupMediaSelectorDocumentCommand
        {
            get { return (Command)GetValue(PopupMediaSelectorDocumentCommandProperty); }
            set { SetValue(PopupMediaSelectorDocumentCommandProperty, value); }
        }

        public static readonly BindableProperty PopupMediaSelectorFileCommandProperty =
            BindableProperty.Create(
                propertyName: "PopupMediaSelectorFileCommand",
                returnType: typeof(Command),
                declaringType: typeof(PopupMediaSelector),
                defaultValue: null);

        /// <summary>
        /// The file command is the last of the six command slots, and it has the same null-default
        /// behaviour as the others.
        /// </summary>
        public Command PopupMediaSelectorFileCommand
        {
            get { return (Command)GetValue(PopupMediaSelectorFileCommandProperty); }
            set { SetValue(PopupMediaSelectorFileCommandProperty, value); }
        }

        public PopupMediaSelector()
        {
            // Loads the markup that the XamlCompilation attribute compiled. The bindable-property
            // defaults come from static fields, so they already apply before this call.
            InitializeComponent();
        }
    }
}
