// Stand-in for Xamarin.Forms: View, Layout, Layout<T>, ContentView, ScrollView, Frame, StackLayout, AbsoluteLayout (no pixels: children, padding and attached values only).
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Xamarin.Forms
{
    public enum StackOrientation { Vertical, Horizontal }
    public enum ScrollBarVisibility { Default, Always, Never }
    public enum ScrollToPosition { MakeVisible, Start, Center, End }
    [Flags] public enum AbsoluteLayoutFlags { None = 0, XProportional = 1, YProportional = 2, WidthProportional = 4, HeightProportional = 8, PositionProportional = 3, SizeProportional = 12, All = ~0 }

    // Children list of an element: adding sets Parent (BindingContext and resources follow), removing clears it.
    internal class ElementCollection<T> : ObservableCollection<T> where T : class
    {
        readonly Element owner;
        public ElementCollection(Element owner) { this.owner = owner; }
        protected override void InsertItem(int index, T item)
        {
            if (item == null) throw new ArgumentNullException(nameof(item));
            if (item is Element e && e.Parent is Layout old && old != owner) old.RemoveLogical(e);
            base.InsertItem(index, item);
            Adopt(item);
        }
        protected override void RemoveItem(int index)
        {
            var item = this[index];
            base.RemoveItem(index);
            Release(item);
        }
        protected override void SetItem(int index, T item)
        {
            var old = this[index];
            base.SetItem(index, item);
            Release(old); Adopt(item);
        }
        protected override void ClearItems()
        {
            var items = new List<T>(this);
            base.ClearItems();
            foreach (var i in items) Release(i);
        }
        void Adopt(T item) { if (item is Element e) e.Parent = owner; }
        void Release(T item) { if (item is Element e && e.Parent == owner && !Contains(item)) e.Parent = null; }
    }

    public class View : VisualElement
    {
        public static readonly BindableProperty HorizontalOptionsProperty = BindableProperty.Create(nameof(HorizontalOptions), typeof(LayoutOptions), typeof(View), LayoutOptions.Fill);
        public static readonly BindableProperty VerticalOptionsProperty = BindableProperty.Create(nameof(VerticalOptions), typeof(LayoutOptions), typeof(View), LayoutOptions.Fill);
        public static readonly BindableProperty MarginProperty = BindableProperty.Create(nameof(Margin), typeof(Thickness), typeof(View), default(Thickness));

        ElementCollection<IGestureRecognizer> gestures;

        public LayoutOptions HorizontalOptions { get => (LayoutOptions)GetValue(HorizontalOptionsProperty); set => SetValue(HorizontalOptionsProperty, value); }
        public LayoutOptions VerticalOptions { get => (LayoutOptions)GetValue(VerticalOptionsProperty); set => SetValue(VerticalOptionsProperty, value); }
        public Thickness Margin { get => (Thickness)GetValue(MarginProperty); set => SetValue(MarginProperty, value); }
        public IList<IGestureRecognizer> GestureRecognizers => gestures ??= new ElementCollection<IGestureRecognizer>(this);
    }

    public abstract class Layout : View
    {
        public static readonly BindableProperty PaddingProperty = BindableProperty.Create(nameof(Padding), typeof(Thickness), typeof(Layout), default(Thickness));

        public Thickness Padding { get => (Thickness)GetValue(PaddingProperty); set => SetValue(PaddingProperty, value); }

        internal virtual void RemoveLogical(Element child) { if (child.Parent == this) child.Parent = null; }
    }

    public abstract class Layout<T> : Layout where T : View
    {
        readonly ElementCollection<T> children;
        protected Layout()
        {
            children = new ElementCollection<T>(this);
            children.CollectionChanged += (s, e) =>
            {
                if (e.NewItems != null) foreach (T v in e.NewItems) OnAdded(v);
                if (e.OldItems != null) foreach (T v in e.OldItems) OnRemoved(v);
            };
        }
        public IList<T> Children => children;
        internal ElementCollection<T> InternalChildren => children;
        internal override void RemoveLogical(Element child) { if (child is T t) children.Remove(t); else base.RemoveLogical(child); }
        protected virtual void OnAdded(T view) { }
        protected virtual void OnRemoved(T view) { }
    }

    [ContentProperty("Content")]
    public class ContentView : Layout
    {
        public static readonly BindableProperty ContentProperty = BindableProperty.Create(nameof(Content), typeof(View), typeof(ContentView), null,
            propertyChanged: (b, o, n) => { if (o is View ov && ov.Parent == b) ov.Parent = null; if (n is View nv) nv.Parent = (Element)b; });
        public View Content { get => (View)GetValue(ContentProperty); set => SetValue(ContentProperty, value); }
        internal override void RemoveLogical(Element child) { if (child == Content) Content = null; else base.RemoveLogical(child); }
    }

    public class Frame : ContentView
    {
        public static readonly BindableProperty BorderColorProperty = BindableProperty.Create(nameof(BorderColor), typeof(Color), typeof(Frame), Color.Default);
        public static readonly BindableProperty HasShadowProperty = BindableProperty.Create(nameof(HasShadow), typeof(bool), typeof(Frame), true);
        public static readonly BindableProperty CornerRadiusProperty = BindableProperty.Create(nameof(CornerRadius), typeof(float), typeof(Frame), -1.0f);
        public Frame() { Padding = new Thickness(20); }
        public Color BorderColor { get => (Color)GetValue(BorderColorProperty); set => SetValue(BorderColorProperty, value); }
        public bool HasShadow { get => (bool)GetValue(HasShadowProperty); set => SetValue(HasShadowProperty, value); }
        public float CornerRadius { get => (float)GetValue(CornerRadiusProperty); set => SetValue(CornerRadiusProperty, value); }
    }

    [ContentProperty("Content")]
    public class ScrollView : Layout
    {
        public static readonly BindableProperty ContentProperty = BindableProperty.Create(nameof(Content), typeof(View), typeof(ScrollView), null,
            propertyChanged: (b, o, n) => { if (o is View ov && ov.Parent == b) ov.Parent = null; if (n is View nv) nv.Parent = (Element)b; });

        public View Content { get => (View)GetValue(ContentProperty); set => SetValue(ContentProperty, value); }
        internal override void RemoveLogical(Element child) { if (child == Content) Content = null; else base.RemoveLogical(child); }
    }

    public class StackLayout : Layout<View>
    {
        public static readonly BindableProperty OrientationProperty = BindableProperty.Create(nameof(Orientation), typeof(StackOrientation), typeof(StackLayout), StackOrientation.Vertical);
        public static readonly BindableProperty SpacingProperty = BindableProperty.Create(nameof(Spacing), typeof(double), typeof(StackLayout), 6d);
        public StackOrientation Orientation { get => (StackOrientation)GetValue(OrientationProperty); set => SetValue(OrientationProperty, value); }
        public double Spacing { get => (double)GetValue(SpacingProperty); set => SetValue(SpacingProperty, value); }
    }

    public class AbsoluteLayout : Layout<View>
    {
        public static double AutoSize => -1;
        public static readonly BindableProperty LayoutBoundsProperty = BindableProperty.CreateAttached("LayoutBounds", typeof(Rectangle), typeof(AbsoluteLayout), new Rectangle(0, 0, AutoSize, AutoSize));
        public static readonly BindableProperty LayoutFlagsProperty = BindableProperty.CreateAttached("LayoutFlags", typeof(AbsoluteLayoutFlags), typeof(AbsoluteLayout), AbsoluteLayoutFlags.None);
        public static Rectangle GetLayoutBounds(BindableObject bindable) => (Rectangle)bindable.GetValue(LayoutBoundsProperty);
        public static AbsoluteLayoutFlags GetLayoutFlags(BindableObject bindable) => (AbsoluteLayoutFlags)bindable.GetValue(LayoutFlagsProperty);
    }
}
