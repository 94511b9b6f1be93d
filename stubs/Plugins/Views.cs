// Stand-in for Lottie.Forms, MagicGradients, FFImageLoading.Forms, CarouselView.FormsPlugin and ExpandableView: the views without pixels, keeping their state.
using System;
using System.Collections;
using System.Linq;
using System.Windows.Input;
using Xamarin.Forms;

namespace Lottie.Forms
{
    public class AnimationView : View
    {
        public static readonly BindableProperty AnimationProperty = BindableProperty.Create(nameof(Animation), typeof(string), typeof(AnimationView), null);
        public static readonly BindableProperty IsPlayingProperty = BindableProperty.Create(nameof(IsPlaying), typeof(bool), typeof(AnimationView), false, BindingMode.TwoWay);
        public static readonly BindableProperty LoopProperty = BindableProperty.Create(nameof(Loop), typeof(bool), typeof(AnimationView), false);
        public static readonly BindableProperty ClickedCommandProperty = BindableProperty.Create(nameof(ClickedCommand), typeof(ICommand), typeof(AnimationView), null);

        public string Animation { get => (string)GetValue(AnimationProperty); set => SetValue(AnimationProperty, value); }
        public bool IsPlaying { get => (bool)GetValue(IsPlayingProperty); set => SetValue(IsPlayingProperty, value); }
        public bool Loop { get => (bool)GetValue(LoopProperty); set => SetValue(LoopProperty, value); }
        public ICommand ClickedCommand { get => (ICommand)GetValue(ClickedCommandProperty); set => SetValue(ClickedCommandProperty, value); }

        public void Play() => IsPlaying = true;
        public void Pause() => IsPlaying = false;
    }
}

namespace MagicGradients
{
    public abstract class GradientSource : BindableObject { }

    [ContentProperty(nameof(Stylesheet))]
    public class CssGradientSource : GradientSource
    {
        public static readonly BindableProperty StylesheetProperty = BindableProperty.Create(nameof(Stylesheet), typeof(string), typeof(CssGradientSource), null);
        public string Stylesheet { get => (string)GetValue(StylesheetProperty); set => SetValue(StylesheetProperty, value); }
        public override string ToString() => Stylesheet;
    }

    public class GradientView : View
    {
        public static readonly BindableProperty GradientSourceProperty = BindableProperty.Create(nameof(GradientSource), typeof(GradientSource), typeof(GradientView), null);
        public GradientSource GradientSource { get => (GradientSource)GetValue(GradientSourceProperty); set => SetValue(GradientSourceProperty, value); }
    }
}

namespace FFImageLoading.Forms
{
    public class CachedImage : Image
    {
        public static readonly BindableProperty FadeAnimationEnabledProperty = BindableProperty.Create(nameof(FadeAnimationEnabled), typeof(bool), typeof(CachedImage), true);
        public static readonly BindableProperty DownsampleToViewSizeProperty = BindableProperty.Create(nameof(DownsampleToViewSize), typeof(bool), typeof(CachedImage), false);
        public static readonly BindableProperty DownsampleWidthProperty = BindableProperty.Create(nameof(DownsampleWidth), typeof(double), typeof(CachedImage), 0d);

        public bool FadeAnimationEnabled { get => (bool)GetValue(FadeAnimationEnabledProperty); set => SetValue(FadeAnimationEnabledProperty, value); }
        public bool DownsampleToViewSize { get => (bool)GetValue(DownsampleToViewSizeProperty); set => SetValue(DownsampleToViewSizeProperty, value); }
        public double DownsampleWidth { get => (double)GetValue(DownsampleWidthProperty); set => SetValue(DownsampleWidthProperty, value); }
    }
}

namespace CarouselView.FormsPlugin.Abstractions
{
    public class PositionSelectedEventArgs : EventArgs { public int NewValue { get; set; } }

    public class CarouselViewControl : View
    {
        public static readonly BindableProperty ItemsSourceProperty = BindableProperty.Create(nameof(ItemsSource), typeof(IEnumerable), typeof(CarouselViewControl), null, propertyChanged: (b, o, n) => ((CarouselViewControl)b).Rebuild());
        public static readonly BindableProperty ItemTemplateProperty = BindableProperty.Create(nameof(ItemTemplate), typeof(DataTemplate), typeof(CarouselViewControl), null, propertyChanged: (b, o, n) => ((CarouselViewControl)b).Rebuild());
        public static readonly BindableProperty PositionProperty = BindableProperty.Create(nameof(Position), typeof(int), typeof(CarouselViewControl), 0, BindingMode.TwoWay, propertyChanged: (b, o, n) => ((CarouselViewControl)b).OnPositionChanged((int)n));
        public static readonly BindableProperty ShowIndicatorsProperty = BindableProperty.Create(nameof(ShowIndicators), typeof(bool), typeof(CarouselViewControl), false);
        public static readonly BindableProperty IndicatorsTintColorProperty = BindableProperty.Create(nameof(IndicatorsTintColor), typeof(Color), typeof(CarouselViewControl), default(Color));
        public static readonly BindableProperty CurrentPageIndicatorTintColorProperty = BindableProperty.Create(nameof(CurrentPageIndicatorTintColor), typeof(Color), typeof(CarouselViewControl), default(Color));

        public IEnumerable ItemsSource { get => (IEnumerable)GetValue(ItemsSourceProperty); set => SetValue(ItemsSourceProperty, value); }
        public DataTemplate ItemTemplate { get => (DataTemplate)GetValue(ItemTemplateProperty); set => SetValue(ItemTemplateProperty, value); }
        public bool ShowIndicators { get => (bool)GetValue(ShowIndicatorsProperty); set => SetValue(ShowIndicatorsProperty, value); }
        public Color IndicatorsTintColor { get => (Color)GetValue(IndicatorsTintColorProperty); set => SetValue(IndicatorsTintColorProperty, value); }
        public Color CurrentPageIndicatorTintColor { get => (Color)GetValue(CurrentPageIndicatorTintColorProperty); set => SetValue(CurrentPageIndicatorTintColorProperty, value); }
        public int Position
        {
            get => (int)GetValue(PositionProperty);
            set { if (StandIn.UiThread.IsCurrent) SetValue(PositionProperty, value); else StandIn.UiThread.Post(() => SetValue(PositionProperty, value)); }
        }
        public event EventHandler<PositionSelectedEventArgs> PositionSelected;

        public int Count => ItemsSource?.Cast<object>().Count() ?? 0;
        public object CurrentItem => ItemsSource?.Cast<object>().ElementAtOrDefault(Position);
        public View CurrentView { get; private set; }

        void OnPositionChanged(int position)
        {
            Rebuild();
            PositionSelected?.Invoke(this, new PositionSelectedEventArgs { NewValue = position });
        }

        void Rebuild()
        {
            if (CurrentView != null) CurrentView.Parent = null;
            CurrentView = null;
            var item = CurrentItem;
            if (ItemTemplate == null || item == null) return;
            var template = ItemTemplate is DataTemplateSelector s ? s.SelectTemplate(item, this) : ItemTemplate;
            if (template?.CreateContent() is View v)
            {
                v.BindingContext = item;
                v.Parent = this;
                CurrentView = v;
            }
        }
    }
}

namespace Expandable
{
    public class ExpandableView : StackLayout
    {
        public static readonly BindableProperty PrimaryViewProperty = BindableProperty.Create(nameof(PrimaryView), typeof(View), typeof(ExpandableView), null, propertyChanged: (b, o, n) => ((ExpandableView)b).OnPrimaryViewChanged((View)o, (View)n));
        public static readonly BindableProperty SecondaryViewTemplateProperty = BindableProperty.Create(nameof(SecondaryViewTemplate), typeof(DataTemplate), typeof(ExpandableView), null, propertyChanged: (b, o, n) => ((ExpandableView)b).DropSecondaryView());
        public static readonly BindableProperty IsExpandedProperty = BindableProperty.Create(nameof(IsExpanded), typeof(bool), typeof(ExpandableView), false, BindingMode.TwoWay, propertyChanged: (b, o, n) => ((ExpandableView)b).OnIsExpandedChanged());
        public static readonly BindableProperty CommandProperty = BindableProperty.Create(nameof(Command), typeof(ICommand), typeof(ExpandableView), null);
        public static readonly BindableProperty CommandParameterProperty = BindableProperty.Create(nameof(CommandParameter), typeof(object), typeof(ExpandableView), null);

        readonly TapGestureRecognizer tap;
        public ExpandableView()
        {
            Spacing = 0;
            tap = new TapGestureRecognizer();
            tap.Tapped += (s, e) => Toggle();
        }

        public View PrimaryView { get => (View)GetValue(PrimaryViewProperty); set => SetValue(PrimaryViewProperty, value); }
        public DataTemplate SecondaryViewTemplate { get => (DataTemplate)GetValue(SecondaryViewTemplateProperty); set => SetValue(SecondaryViewTemplateProperty, value); }
        public bool IsExpanded { get => (bool)GetValue(IsExpandedProperty); set => SetValue(IsExpandedProperty, value); }
        public ICommand Command { get => (ICommand)GetValue(CommandProperty); set => SetValue(CommandProperty, value); }
        public object CommandParameter { get => GetValue(CommandParameterProperty); set => SetValue(CommandParameterProperty, value); }
        public View SecondaryView { get; private set; }
        public event EventHandler StatusChanged;

        public void Toggle()
        {
            if (Command?.CanExecute(CommandParameter) == true) Command.Execute(CommandParameter);
            IsExpanded = !IsExpanded;
        }

        void OnPrimaryViewChanged(View old, View now)
        {
            if (old != null) { old.GestureRecognizers.Remove(tap); Children.Remove(old); }
            if (now != null) { now.GestureRecognizers.Add(tap); Children.Insert(0, now); }
        }

        void DropSecondaryView()
        {
            if (SecondaryView != null) Children.Remove(SecondaryView);
            SecondaryView = null;
            if (IsExpanded) OnIsExpandedChanged();
        }

        void OnIsExpandedChanged()
        {
            if (IsExpanded && SecondaryView == null && SecondaryViewTemplate?.CreateContent() is View v)
            {
                SecondaryView = v;
                Children.Add(v);
            }
            if (SecondaryView != null) SecondaryView.IsVisible = IsExpanded;
            StatusChanged?.Invoke(this, EventArgs.Empty);
        }
    }
}
