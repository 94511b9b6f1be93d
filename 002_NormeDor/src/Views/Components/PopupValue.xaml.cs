/*
 * A Xamarin.Forms Grid popup that shows a title and an editable value and exposes two-way bindable
 * properties for the title, the value, an open flag and save and close commands. A page or view
 * model binds to these properties to read back edits and to react to the buttons. Reading
 * PopupValueIsOpen also copies the flag onto the running App's IsPopupLoginOpen. OnSizeAllocated
 * rebuilds the row proportions of the generated PopupValueComponent and valueContentGrid fields
 * whenever the allocated size changes, using one layout for landscape and another for portrait.
 */
using NormeDor.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace NormeDor.Views.Components
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PopupValue : Grid
    {
        /// <summary>
        /// These hold the last size handled by OnSizeAllocated. Both start at 0, so the first
        /// non-zero allocation always builds the rows.
        /// </summary>
        private double width;
        private double height;

        public static readonly BindableProperty PopupValueIsOpenProperty =
            BindableProperty.Create(
            "PopupValueIsOpen",
            typeof(bool),
            typeof(PopupValue),
            false,
            BindingMode.TwoWay,
            null);
        public bool PopupValueIsOpen
        {
            // The app-wide flag is refreshed only when this getter runs, not when the value
            // changes through SetValue or a binding.
            get
            {
                bool isOpen = (bool)GetValue(PopupValueIsOpenProperty);
                (Xamarin.Forms.Application.Current as App).IsPopupLoginOpen = isOpen;
                return isOpen;
            }
            set
            {
                SetValue(PopupValueIsOpenProperty, value);
            }
        }

        public static readonly BindableProperty PopupValueTitleProperty =
            BindableProperty.Create(
            "PopupValueTitle",
            typeof(string),
            typeof(PopupValue),
			null,
            BindingMode.TwoWay,
            null);
        public string PopupValueTitle
        {
            get
            {
                return (string)GetValue(PopupValueTitleProperty);
            }
            set
            {
                SetValue(PopupValueTitleProperty, value);
            }
        }

        public static readonly BindableProperty PopupValueValueProperty =
          BindableProperty.Create(
          "PopupValueValue",
          typeof(string),
          typeof(PopupValue),
          null,
          BindingMode.TwoWay,
          null);
        public string PopupValueValue
        {
            get
            {
                return (string)GetValue(PopupValueValueProperty);
            }
            set
            {
                SetValue(PopupValueValueProperty, value);
            }
        }

        /// <summary>
        /// Because the property is typed as Command rather than ICommand, any bound value must be a
        /// Command instance.
        /// </summary>
        public static readonly BindableProperty PopupValueSaveCommandProperty =
			    BindableProperty.Create(
			    "PopupValueSaveCommand",
			    typeof(Command),
			    typeof(PopupValue),
			    null,
			    BindingMode.TwoWay,
			    null);
        public Command PopupValueSaveCommand
        {
            get
            {
                return (Command)GetValue(PopupValueSaveCommandProperty);
            }
            set
            {
                SetValue(PopupValueSaveCommandProperty, value);
            }
        }

        public static readonly BindableProperty PopupValueSaveCommandParameterProperty =
          BindableProperty.Create(
          "PopupValueSaveCommandParameter",
          typeof(string),
          typeof(PopupValue),
          null,
          BindingMode.TwoWay,
          null);
        public string PopupValueSaveCommandParameter
        {
            get
            {
                return (string)GetValue(PopupValueSaveCommandParameterProperty);
            }
            set
            {
                SetValue(PopupValueSaveCommandParameterProperty, value);
            }
        }

        public static readonly BindableProperty PopupValueCloseCommandProperty =
			    BindableProperty.Create(
			    "PopupValueCloseCommand",
			    typeof(Command),
			    typeof(PopupValue),
			    null,
			    BindingMode.TwoWay,
			    null);
        public Command PopupValueCloseCommand
        {
            get
            {
                return (Command)GetValue(PopupValueCloseCommandProperty);
            }
            set
            {
                SetValue(PopupValueCloseCommandProperty, value);
            }
        }

        public PopupValue()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The rows are star-sized, so each row's share is its weight divided by the sum of the
        /// weights. In landscape the outer weights 0.2, 0.96 and 0.2 sum to 1.36, so on a height of
        /// 400 the middle row gets about 282 and each outer row about 59. In portrait the weights
        /// sum to 1, which gives 15%, 50% and 35%.
        /// </summary>
        protected override void OnSizeAllocated(double width, double height)
        {
            // The base call runs first so the Grid keeps its normal size handling before the rows
            // are changed.
            base.OnSizeAllocated(width, height);
            // Replacing the RowDefinitions starts a new layout. Without this check, the rows would
            // be rebuilt on every layout pass even when the size has not changed.
            if (width != this.width || height != this.height)
            {
                this.width = width;
                this.height = height;
                // A square allocation, where width equals height, takes the portrait branch.
                if (width > height)
                {
                    // Clearing the old rows before adding new ones keeps exactly three rows after
                    // each change in orientation.
                    this.PopupValueComponent.RowDefinitions.Clear();
                    this.PopupValueComponent.RowDefinitions.Add(new RowDefinition { Height = new GridLength(0.2, GridUnitType.Star) });
                    this.PopupValueComponent.RowDefinitions.Add(new RowDefinition { Height = new GridLength(0.96, GridUnitType.Star) });
                    this.PopupValueComponent.RowDefinitions.Add(new RowDefinition { Height = new GridLength(0.2, GridUnitType.Star) });

                    // In landscape the inner grid's rows split 20%, 60% and 20%, because the
                    // weights sum to 1.
                    this.valueContentGrid.RowDefinitions.Clear();
                    this.valueContentGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(0.2, GridUnitType.Star) });
                    this.valueContentGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(0.6, GridUnitType.Star) });
                    this.valueContentGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(0.2, GridUnitType.Star) });
                }
                else
                {
                    this.PopupValueComponent.RowDefinitions.Clear();
                    this.PopupValueComponent.RowDefinitions.Add(new RowDefinition { Height = new GridLength(0.15, GridUnitType.Star) });
                    this.PopupValueComponent.RowDefinitions.Add(new RowDefinition { Height = new GridLength(0.5, GridUnitType.Star) });
                    this.PopupValueComponent.RowDefinitions.Add(new RowDefinition { Height = new GridLength(0.35, GridUnitType.Star) });

                    // In portrait the inner grid's rows split 10%, 50% and 40%.
                    this.valueContentGrid.RowDefinitions.Clear();
                    this.valueContentGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(0.1, GridUnitType.Star) });
                    this.valueContentGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(0.5, GridUnitType.Star) });
                    this.valueContentGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(0.4, GridUnitType.Star) });
                }
            }
        }
    }
}
