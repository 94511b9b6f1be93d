// Stand-in for Xamarin.Forms: Shell's building blocks (BaseShellItem, ShellItem/FlyoutItem, ShellSection, ShellContent), Routing, ShellNavigationState and navigation event args, QueryPropertyAttribute, BackButtonBehavior.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;

namespace Xamarin.Forms
{
    public enum FlyoutBehavior { Disabled, Flyout, Locked }
    public enum FlyoutDisplayOptions { AsSingleItem, AsMultipleItems }
    public enum ShellNavigationSource { Unknown, Push, Pop, PopToRoot, Insert, Remove, ShellItemChanged, ShellSectionChanged, ShellContentChanged }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = true)]
    public class QueryPropertyAttribute : Attribute
    {
        public QueryPropertyAttribute(string name, string queryId) { Name = name; QueryId = queryId; }
        public string Name { get; }
        public string QueryId { get; }
    }

    public class ShellNavigationState
    {
        public ShellNavigationState() { }
        public ShellNavigationState(string location) { Location = new Uri(location ?? "", UriKind.RelativeOrAbsolute); }
        public ShellNavigationState(Uri location) { Location = location; }
        public Uri Location { get; set; }
        public static implicit operator ShellNavigationState(string location) => new ShellNavigationState(location);
        public static implicit operator ShellNavigationState(Uri location) => new ShellNavigationState(location);
        public override string ToString() => Location?.OriginalString ?? "";
    }

    public class ShellNavigatingEventArgs : EventArgs
    {
        public ShellNavigatingEventArgs(ShellNavigationState current, ShellNavigationState target, ShellNavigationSource source, bool canCancel)
        { Current = current; Target = target; Source = source; CanCancel = canCancel; }
        public ShellNavigationState Current { get; }
        public ShellNavigationState Target { get; }
        public ShellNavigationSource Source { get; }
        public bool CanCancel { get; }
        public bool Cancelled { get; private set; }
        public bool Cancel()
        {
            if (!CanCancel) return false;
            Cancelled = true;
            return true;
        }
    }

    public class ShellNavigatedEventArgs : EventArgs
    {
        public ShellNavigatedEventArgs(ShellNavigationState previous, ShellNavigationState current, ShellNavigationSource source) { Previous = previous; Current = current; Source = source; }
        public ShellNavigationState Previous { get; }
        public ShellNavigationState Current { get; }
        public ShellNavigationSource Source { get; }
    }

    public static class Routing
    {
        static readonly Dictionary<string, Type> routes = new Dictionary<string, Type>();

        public static readonly BindableProperty RouteProperty = BindableProperty.CreateAttached("Route", typeof(string), typeof(Routing), null);
        public static string GetRoute(BindableObject obj) => (string)obj.GetValue(RouteProperty);
        public static void SetRoute(BindableObject obj, string value) => obj.SetValue(RouteProperty, value);

        public static void RegisterRoute(string route, Type type)
        {
            if (string.IsNullOrWhiteSpace(route)) throw new ArgumentNullException(nameof(route), "Route cannot be an empty string");
            if (type == null) throw new ArgumentNullException(nameof(type));
            if (route.Contains("//") || route.StartsWith("/")) throw new ArgumentException($"Route \"{route}\" cannot contain \"/\" at its start", nameof(route));
            lock (routes)
            {
                if (routes.TryGetValue(route, out var existing) && existing != type) throw new ArgumentException($"Duplicated Route: \"{route}\"");
                routes[route] = type;
            }
        }

        public static void UnRegisterRoute(string route) { lock (routes) routes.Remove(route); }

        internal static Type GetRouteType(string route) { lock (routes) return routes.TryGetValue(route, out var t) ? t : null; }
    }

    public class BackButtonBehavior : BindableObject
    {
        public static readonly BindableProperty CommandProperty = BindableProperty.Create(nameof(Command), typeof(ICommand), typeof(BackButtonBehavior), null);
        public static readonly BindableProperty CommandParameterProperty = BindableProperty.Create(nameof(CommandParameter), typeof(object), typeof(BackButtonBehavior), null);
        public static readonly BindableProperty IconOverrideProperty = BindableProperty.Create(nameof(IconOverride), typeof(ImageSource), typeof(BackButtonBehavior), null);
        public static readonly BindableProperty IsEnabledProperty = BindableProperty.Create(nameof(IsEnabled), typeof(bool), typeof(BackButtonBehavior), true);
        public static readonly BindableProperty TextOverrideProperty = BindableProperty.Create(nameof(TextOverride), typeof(string), typeof(BackButtonBehavior), null);
        public ICommand Command { get => (ICommand)GetValue(CommandProperty); set => SetValue(CommandProperty, value); }
        public object CommandParameter { get => GetValue(CommandParameterProperty); set => SetValue(CommandParameterProperty, value); }
        public ImageSource IconOverride { get => (ImageSource)GetValue(IconOverrideProperty); set => SetValue(IconOverrideProperty, value); }
        public bool IsEnabled { get => (bool)GetValue(IsEnabledProperty); set => SetValue(IsEnabledProperty, value); }
        public string TextOverride { get => (string)GetValue(TextOverrideProperty); set => SetValue(TextOverrideProperty, value); }
    }

    public class BaseShellItem : Element
    {
        public static readonly BindableProperty TitleProperty = BindableProperty.Create(nameof(Title), typeof(string), typeof(BaseShellItem), null);
        public static readonly BindableProperty IconProperty = BindableProperty.Create(nameof(Icon), typeof(ImageSource), typeof(BaseShellItem), null,
            propertyChanged: (b, o, n) => { var i = (BaseShellItem)b; if (!i.explicitFlyoutIcon) i.SetValue(FlyoutIconProperty, n); });
        public static readonly BindableProperty FlyoutIconProperty = BindableProperty.Create(nameof(FlyoutIcon), typeof(ImageSource), typeof(BaseShellItem), null);
        public static readonly BindableProperty IsVisibleProperty = BindableProperty.Create(nameof(IsVisible), typeof(bool), typeof(BaseShellItem), true);
        public static readonly BindableProperty IsEnabledProperty = BindableProperty.Create(nameof(IsEnabled), typeof(bool), typeof(BaseShellItem), true);

        bool explicitFlyoutIcon;
        internal bool IsImplicit;

        public string Title { get => (string)GetValue(TitleProperty); set => SetValue(TitleProperty, value); }
        public ImageSource Icon { get => (ImageSource)GetValue(IconProperty); set => SetValue(IconProperty, value); }
        public ImageSource FlyoutIcon { get => (ImageSource)GetValue(FlyoutIconProperty); set { explicitFlyoutIcon = true; SetValue(FlyoutIconProperty, value); } }
        public bool IsVisible { get => (bool)GetValue(IsVisibleProperty); set => SetValue(IsVisibleProperty, value); }
        public bool IsEnabled { get => (bool)GetValue(IsEnabledProperty); set => SetValue(IsEnabledProperty, value); }
        public string Route { get => Routing.GetRoute(this); set => Routing.SetRoute(this, value); }

        // Route as it shows in locations: explicit routes only.
        internal string ExplicitRoute => IsImplicit ? null : Route;
    }

    public class ShellGroupItem : BaseShellItem
    {
        public static readonly BindableProperty FlyoutDisplayOptionsProperty = BindableProperty.Create(nameof(FlyoutDisplayOptions), typeof(FlyoutDisplayOptions), typeof(ShellGroupItem), FlyoutDisplayOptions.AsSingleItem);
        public FlyoutDisplayOptions FlyoutDisplayOptions { get => (FlyoutDisplayOptions)GetValue(FlyoutDisplayOptionsProperty); set => SetValue(FlyoutDisplayOptionsProperty, value); }
    }

    // Children of a shell element; the first one added becomes current.
    public sealed class ShellElementCollection<T> : ObservableCollection<T> where T : BaseShellItem
    {
        readonly Element owner;
        readonly Action<T> onAdded, onRemoved;
        internal ShellElementCollection(Element owner, Action<T> onAdded, Action<T> onRemoved) { this.owner = owner; this.onAdded = onAdded; this.onRemoved = onRemoved; }
        protected override void InsertItem(int index, T item)
        {
            if (item == null) throw new ArgumentNullException(nameof(item));
            base.InsertItem(index, item);
            item.Parent = owner;
            onAdded(item);
        }
        protected override void RemoveItem(int index)
        {
            var item = this[index];
            base.RemoveItem(index);
            if (item.Parent == owner) item.Parent = null;
            onRemoved(item);
        }
        protected override void ClearItems()
        {
            var items = this.ToList();
            base.ClearItems();
            foreach (var i in items) { if (i.Parent == owner) i.Parent = null; onRemoved(i); }
        }
    }

    [ContentProperty("Items")]
    public class ShellItem : ShellGroupItem
    {
        public static readonly BindableProperty CurrentItemProperty = BindableProperty.Create(nameof(CurrentItem), typeof(ShellSection), typeof(ShellItem), null, BindingMode.TwoWay);
        readonly ShellElementCollection<ShellSection> items;

        public ShellItem()
        {
            items = new ShellElementCollection<ShellSection>(this,
                s => { if (CurrentItem == null) CurrentItem = s; },
                s => { if (CurrentItem == s) CurrentItem = items.FirstOrDefault(); });
        }

        public ShellSection CurrentItem { get => (ShellSection)GetValue(CurrentItemProperty); set => SetValue(CurrentItemProperty, value); }
        public IList<ShellSection> Items => items;

        public static implicit operator ShellItem(ShellSection shellSection)
        {
            var item = new ShellItem { IsImplicit = true };
            item.Route = "D_FAULT_" + (shellSection.Route ?? "ShellItem");
            item.Title = shellSection.Title;
            item.Icon = shellSection.Icon;
            item.Items.Add(shellSection);
            return item;
        }
        public static implicit operator ShellItem(ShellContent shellContent) => (ShellSection)shellContent;
        public static implicit operator ShellItem(TemplatedPage page) => (ShellSection)(ShellContent)page;
    }

    public class FlyoutItem : ShellItem { }

    [ContentProperty("Items")]
    public class ShellSection : ShellGroupItem
    {
        public static readonly BindableProperty CurrentItemProperty = BindableProperty.Create(nameof(CurrentItem), typeof(ShellContent), typeof(ShellSection), null, BindingMode.TwoWay);
        readonly ShellElementCollection<ShellContent> items;
        internal readonly List<Page> Pushed = new List<Page>();

        public ShellSection()
        {
            items = new ShellElementCollection<ShellContent>(this,
                c => { if (CurrentItem == null) CurrentItem = c; },
                c => { if (CurrentItem == c) CurrentItem = items.FirstOrDefault(); });
        }

        public ShellContent CurrentItem { get => (ShellContent)GetValue(CurrentItemProperty); set => SetValue(CurrentItemProperty, value); }
        public IList<ShellContent> Items => items;

        // As in Xamarin: the root (the content page) is null, then the pages pushed on this section.
        public IReadOnlyList<Page> Stack => new Page[] { null }.Concat(Pushed).ToList();

        internal bool HasVisibleContent => IsVisible && items.Any(c => c.IsVisible);

        public static implicit operator ShellSection(ShellContent shellContent)
        {
            var section = new ShellSection { IsImplicit = true };
            section.Route = "IMPL_" + (shellContent.Route ?? "ShellContent");
            section.Title = shellContent.Title;
            section.Icon = shellContent.Icon;
            section.SetBinding(TitleProperty, new Binding(nameof(Title), BindingMode.OneWay, source: shellContent));
            section.SetBinding(IconProperty, new Binding(nameof(Icon), BindingMode.OneWay, source: shellContent));
            section.SetBinding(IsVisibleProperty, new Binding(nameof(IsVisible), BindingMode.OneWay, source: shellContent));
            section.Items.Add(shellContent);
            return section;
        }
        public static implicit operator ShellSection(TemplatedPage page) => (ShellContent)page;
    }

    [ContentProperty("Content")]
    public class ShellContent : BaseShellItem
    {
        public static readonly BindableProperty ContentProperty = BindableProperty.Create(nameof(Content), typeof(object), typeof(ShellContent), null,
            propertyChanged: (b, o, n) => ((ShellContent)b).OnContentChanged(o, n));
        public static readonly BindableProperty ContentTemplateProperty = BindableProperty.Create(nameof(ContentTemplate), typeof(DataTemplate), typeof(ShellContent), null);

        Page created;

        public object Content { get => GetValue(ContentProperty); set => SetValue(ContentProperty, value); }
        public DataTemplate ContentTemplate { get => (DataTemplate)GetValue(ContentTemplateProperty); set => SetValue(ContentTemplateProperty, value); }

        void OnContentChanged(object oldValue, object newValue)
        {
            if (oldValue is Page op && op.Parent == this) op.Parent = null;
            if (newValue is Page np) np.Parent = this;
        }

        // The page shown for this content, created from ContentTemplate the first time it is needed.
        internal Page Page => Content as Page ?? created;
        internal Page GetOrCreatePage()
        {
            if (Content is Page p) return p;
            if (created == null && ContentTemplate != null)
            {
                var o = ContentTemplate.SelectDataTemplate(null, this).CreateContent();
                created = o as Page ?? throw new InvalidOperationException("ShellContent.ContentTemplate must create a Page");
                created.Parent = this;
            }
            return created;
        }

        public static implicit operator ShellContent(TemplatedPage page)
        {
            var content = new ShellContent { IsImplicit = true, Content = page };
            content.Route = "IMPL_" + page.GetType().Name;
            content.SetBinding(TitleProperty, new Binding(nameof(Page.Title), BindingMode.OneWay, source: page));
            return content;
        }
    }
}
