// Stand-in for Xamarin.Forms: VisualElement (appearance/layout properties, Style and implicit styles, Triggers, Resources, focus, size allocation, Navigation) and INavigation.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Threading.Tasks;

namespace Xamarin.Forms
{
    public interface INavigation
    {
        IReadOnlyList<Page> ModalStack { get; }
        IReadOnlyList<Page> NavigationStack { get; }
        void InsertPageBefore(Page page, Page before);
        Task<Page> PopAsync();
        Task<Page> PopAsync(bool animated);
        Task<Page> PopModalAsync();
        Task<Page> PopModalAsync(bool animated);
        Task PopToRootAsync();
        Task PopToRootAsync(bool animated);
        Task PushAsync(Page page);
        Task PushAsync(Page page, bool animated);
        Task PushModalAsync(Page page);
        Task PushModalAsync(Page page, bool animated);
        void RemovePage(Page page);
    }

    public class FocusEventArgs : EventArgs
    {
        public FocusEventArgs(VisualElement visualElement, bool isFocused) { VisualElement = visualElement; IsFocused = isFocused; }
        public bool IsFocused { get; }
        public VisualElement VisualElement { get; }
    }

    public class VisualElement : Element
    {
        static readonly List<WeakReference<VisualElement>> all = new List<WeakReference<VisualElement>>();
        static VisualElement focused;

        public static readonly BindableProperty IsVisibleProperty = BindableProperty.Create(nameof(IsVisible), typeof(bool), typeof(VisualElement), true);
        public static readonly BindableProperty IsEnabledProperty = BindableProperty.Create(nameof(IsEnabled), typeof(bool), typeof(VisualElement), true);
        public static readonly BindableProperty OpacityProperty = BindableProperty.Create(nameof(Opacity), typeof(double), typeof(VisualElement), 1d, coerceValue: (b, v) => Math.Min(1, Math.Max(0, (double)v)));
        public static readonly BindableProperty BackgroundColorProperty = BindableProperty.Create(nameof(BackgroundColor), typeof(Color), typeof(VisualElement), Color.Default);
        public static readonly BindableProperty WidthRequestProperty = BindableProperty.Create(nameof(WidthRequest), typeof(double), typeof(VisualElement), -1d);
        public static readonly BindableProperty HeightRequestProperty = BindableProperty.Create(nameof(HeightRequest), typeof(double), typeof(VisualElement), -1d);
        public static readonly BindableProperty TranslationXProperty = BindableProperty.Create(nameof(TranslationX), typeof(double), typeof(VisualElement), 0d);
        public static readonly BindableProperty InputTransparentProperty = BindableProperty.Create(nameof(InputTransparent), typeof(bool), typeof(VisualElement), false);
        public static readonly BindableProperty StyleProperty = BindableProperty.Create(nameof(Style), typeof(Style), typeof(VisualElement), null,
            propertyChanged: (b, o, n) => ((VisualElement)b).UpdateStyle());
        static readonly BindablePropertyKey WidthPropertyKey = BindableProperty.CreateReadOnly(nameof(Width), typeof(double), typeof(VisualElement), -1d);
        public static readonly BindableProperty WidthProperty = WidthPropertyKey.BindableProperty;
        static readonly BindablePropertyKey HeightPropertyKey = BindableProperty.CreateReadOnly(nameof(Height), typeof(double), typeof(VisualElement), -1d);
        public static readonly BindableProperty HeightProperty = HeightPropertyKey.BindableProperty;
        static readonly BindablePropertyKey IsFocusedPropertyKey = BindableProperty.CreateReadOnly(nameof(IsFocused), typeof(bool), typeof(VisualElement), false);
        public static readonly BindableProperty IsFocusedProperty = IsFocusedPropertyKey.BindableProperty;

        ResourceDictionary resources;
        ObservableCollection<TriggerBase> triggers;
        Style appliedStyle, implicitStyle;
        internal INavigation NavigationImpl;

        public VisualElement() { lock (all) all.Add(new WeakReference<VisualElement>(this)); }

        public bool IsVisible { get => (bool)GetValue(IsVisibleProperty); set => SetValue(IsVisibleProperty, value); }
        public bool IsEnabled { get => (bool)GetValue(IsEnabledProperty); set => SetValue(IsEnabledProperty, value); }
        public double Opacity { get => (double)GetValue(OpacityProperty); set => SetValue(OpacityProperty, value); }
        public Color BackgroundColor { get => (Color)GetValue(BackgroundColorProperty); set => SetValue(BackgroundColorProperty, value); }
        public double WidthRequest { get => (double)GetValue(WidthRequestProperty); set => SetValue(WidthRequestProperty, value); }
        public double HeightRequest { get => (double)GetValue(HeightRequestProperty); set => SetValue(HeightRequestProperty, value); }
        public double TranslationX { get => (double)GetValue(TranslationXProperty); set => SetValue(TranslationXProperty, value); }
        public bool InputTransparent { get => (bool)GetValue(InputTransparentProperty); set => SetValue(InputTransparentProperty, value); }
        public Style Style { get => (Style)GetValue(StyleProperty); set => SetValue(StyleProperty, value); }
        public double Width => (double)GetValue(WidthProperty);
        public double Height => (double)GetValue(HeightProperty);
        public bool IsFocused => (bool)GetValue(IsFocusedProperty);

        public event EventHandler<FocusEventArgs> Focused, Unfocused;

        public ResourceDictionary Resources
        {
            get => resources ?? (resources = new ResourceDictionary());
            set
            {
                resources = value;
                NotifyResourcesChanged(null);
            }
        }

        internal override ResourceDictionary ResourcesIfAny => resources;

        public IList<TriggerBase> Triggers
        {
            get
            {
                if (triggers == null)
                {
                    triggers = new ObservableCollection<TriggerBase>();
                    triggers.CollectionChanged += (s, e) =>
                    {
                        if (e.OldItems != null) foreach (TriggerBase t in e.OldItems) t.Detach(this);
                        if (e.NewItems != null) foreach (TriggerBase t in e.NewItems) t.Attach(this);
                    };
                }
                return triggers;
            }
        }

        public INavigation Navigation
        {
            get
            {
                for (Element e = this; e != null; e = e.Parent)
                    if (e is VisualElement ve && ve.NavigationImpl != null) return ve.NavigationImpl;
                return Application.Current?.MainPage is VisualElement m && m != this ? m.NavigationImpl : null;
            }
            internal set => NavigationImpl = value;
        }

        // styles
        void UpdateStyle()
        {
            var explicitStyle = Style;
            var want = explicitStyle ?? implicitStyle;
            if (want == appliedStyle) return;
            appliedStyle?.Unapply(this);
            appliedStyle = want;
            want?.Apply(this);
        }

        internal void UpdateImplicitStyle()
        {
            Style found = null;
            for (var t = GetType(); t != null && t != typeof(Element); t = t.BaseType)
                if (TryFindResource(t.FullName, out var o) && o is Style s && (t == GetType() || s.ApplyToDerivedTypes)) { found = s; break; }
            if (found == implicitStyle) return;
            implicitStyle = found;
            UpdateStyle();
        }

        internal override void OnTreeChanged() => UpdateImplicitStyle();

        internal static void RefreshImplicitStyles()
        {
            List<VisualElement> live = new List<VisualElement>();
            lock (all)
            {
                all.RemoveAll(w => !w.TryGetTarget(out _));
                foreach (var w in all) if (w.TryGetTarget(out var v)) live.Add(v);
            }
            foreach (var v in live) v.UpdateImplicitStyle();
        }

        // focus
        public bool Focus()
        {
            if (IsFocused) return true;
            if (!IsEnabled) return false;
            var prev = focused;
            if (prev != null && prev != this) prev.Unfocus();
            focused = this;
            SetValue(IsFocusedPropertyKey, true);
            Focused?.Invoke(this, new FocusEventArgs(this, true));
            return true;
        }

        public void Unfocus()
        {
            if (!IsFocused) return;
            if (focused == this) focused = null;
            SetValue(IsFocusedPropertyKey, false);
            Unfocused?.Invoke(this, new FocusEventArgs(this, false));
        }

        // layout
        protected virtual void OnSizeAllocated(double width, double height) { }
    }
}
