// Stand-in for Xamarin.Forms: Shell (items, flyout, attached properties, GoToAsync with //, relative and .. routes and query strings, Navigating/Navigated, per-section navigation stacks, back button).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using StandIn;

namespace Xamarin.Forms
{
    [ContentProperty("Items")]
    public class Shell : Page
    {
        public static readonly BindableProperty CurrentItemProperty = BindableProperty.Create(nameof(CurrentItem), typeof(ShellItem), typeof(Shell), null, BindingMode.TwoWay);
        public static readonly BindableProperty FlyoutBehaviorProperty = BindableProperty.CreateAttached("FlyoutBehavior", typeof(FlyoutBehavior), typeof(Shell), FlyoutBehavior.Flyout);
        public static readonly BindableProperty FlyoutIsPresentedProperty = BindableProperty.Create(nameof(FlyoutIsPresented), typeof(bool), typeof(Shell), false, BindingMode.TwoWay);
        public static readonly BindableProperty FlyoutHeaderProperty = BindableProperty.Create(nameof(FlyoutHeader), typeof(object), typeof(Shell), null,
            propertyChanged: (b, o, n) => ((Shell)b).flyoutHeaderView = null);
        public static readonly BindableProperty FlyoutHeaderTemplateProperty = BindableProperty.Create(nameof(FlyoutHeaderTemplate), typeof(DataTemplate), typeof(Shell), null,
            propertyChanged: (b, o, n) => ((Shell)b).flyoutHeaderView = null);
        public static readonly BindableProperty FlyoutFooterProperty = BindableProperty.Create(nameof(FlyoutFooter), typeof(object), typeof(Shell), null,
            propertyChanged: (b, o, n) => { if (o is Element oe && oe.Parent == b) oe.Parent = null; if (n is Element ne) ne.Parent = (Element)b; });
        public static readonly BindableProperty ItemTemplateProperty = BindableProperty.CreateAttached(nameof(ItemTemplate), typeof(DataTemplate), typeof(Shell), null);
        public static readonly BindableProperty MenuItemTemplateProperty = BindableProperty.CreateAttached(nameof(MenuItemTemplate), typeof(DataTemplate), typeof(Shell), null);
        public static readonly BindableProperty TitleViewProperty = BindableProperty.CreateAttached("TitleView", typeof(View), typeof(Shell), null,
            propertyChanged: (b, o, n) => { if (o is View ov && ov.Parent == b) ov.Parent = null; if (n is View nv && b is Element e) nv.Parent = e; });
        public static readonly BindableProperty BackButtonBehaviorProperty = BindableProperty.CreateAttached("BackButtonBehavior", typeof(BackButtonBehavior), typeof(Shell), null,
            propertyChanged: (b, o, n) => { if (n is BackButtonBehavior bb) SetInheritedBindingContext(bb, b.BindingContext); });
        public static readonly BindableProperty TabBarIsVisibleProperty = BindableProperty.CreateAttached("TabBarIsVisible", typeof(bool), typeof(Shell), true);
        public static readonly BindableProperty FlyoutItemIsVisibleProperty = BindableProperty.CreateAttached("FlyoutItemIsVisible", typeof(bool), typeof(Shell), true);

        readonly ShellElementCollection<ShellItem> items;
        readonly List<Page> modal = new List<Page>();
        View flyoutHeaderView;
        int navigationCount, inNavigating;

        public Shell()
        {
            items = new ShellElementCollection<ShellItem>(this,
                i => { if (CurrentItem == null && i.IsVisible) CurrentItem = i; },
                i => { if (CurrentItem == i) CurrentItem = items.FirstOrDefault(x => x.IsVisible); });
            NavigationImpl = new ShellNavigation(this);
        }

        public static Shell Current => Application.Current?.MainPage as Shell;

        public IList<ShellItem> Items => items;
        public ShellItem CurrentItem { get => (ShellItem)GetValue(CurrentItemProperty); set => SetValue(CurrentItemProperty, value); }
        public FlyoutBehavior FlyoutBehavior { get => (FlyoutBehavior)GetValue(FlyoutBehaviorProperty); set => SetValue(FlyoutBehaviorProperty, value); }
        public bool FlyoutIsPresented { get => (bool)GetValue(FlyoutIsPresentedProperty); set => SetValue(FlyoutIsPresentedProperty, value); }
        public object FlyoutHeader { get => GetValue(FlyoutHeaderProperty); set => SetValue(FlyoutHeaderProperty, value); }
        public DataTemplate FlyoutHeaderTemplate { get => (DataTemplate)GetValue(FlyoutHeaderTemplateProperty); set => SetValue(FlyoutHeaderTemplateProperty, value); }
        public object FlyoutFooter { get => GetValue(FlyoutFooterProperty); set => SetValue(FlyoutFooterProperty, value); }
        public DataTemplate ItemTemplate { get => (DataTemplate)GetValue(ItemTemplateProperty); set => SetValue(ItemTemplateProperty, value); }
        public DataTemplate MenuItemTemplate { get => (DataTemplate)GetValue(MenuItemTemplateProperty); set => SetValue(MenuItemTemplateProperty, value); }
        public ShellNavigationState CurrentState => new ShellNavigationState(Location());

        public static View GetTitleView(BindableObject obj) => (View)obj.GetValue(TitleViewProperty);
        public static BackButtonBehavior GetBackButtonBehavior(BindableObject obj) => (BackButtonBehavior)obj.GetValue(BackButtonBehaviorProperty);
        public static void SetBackButtonBehavior(BindableObject obj, BackButtonBehavior value) => obj.SetValue(BackButtonBehaviorProperty, value);
        public static bool GetTabBarIsVisible(BindableObject obj) => (bool)obj.GetValue(TabBarIsVisibleProperty);
        public static bool GetFlyoutItemIsVisible(BindableObject obj) => (bool)obj.GetValue(FlyoutItemIsVisibleProperty);

        public event EventHandler<ShellNavigatingEventArgs> Navigating;
        public event EventHandler<ShellNavigatedEventArgs> Navigated;
        protected virtual void OnNavigating(ShellNavigatingEventArgs args) { }
        protected virtual void OnNavigated(ShellNavigatedEventArgs args) { }

        // ---- stand-in hooks for the phone and the tests ----

        ShellSection CurrentSection => CurrentItem?.CurrentItem;

        // The page on screen: a modal page, else the top of the current section's stack, else the current content's page.
        public Page CurrentPage
        {
            get
            {
                if (modal.Count > 0) return modal[modal.Count - 1];
                var section = CurrentSection;
                if (section == null) return null;
                if (section.Pushed.Count > 0) return section.Pushed[section.Pushed.Count - 1];
                return section.CurrentItem?.GetOrCreatePage();
            }
        }

        // What the flyout lists, in order (items, or their sections/contents when shown AsMultipleItems).
        public IEnumerable<BaseShellItem> FlyoutItems
        {
            get
            {
                foreach (var item in items.ToList())
                {
                    if (!item.IsVisible || !GetFlyoutItemIsVisible(item)) continue;
                    if (item.FlyoutDisplayOptions == FlyoutDisplayOptions.AsSingleItem) { if (item.Items.Any(s => s.HasVisibleContent)) yield return item; continue; }
                    foreach (var section in item.Items.ToList())
                    {
                        if (!section.HasVisibleContent || !GetFlyoutItemIsVisible(section)) continue;
                        if (section.FlyoutDisplayOptions == FlyoutDisplayOptions.AsSingleItem) { yield return section; continue; }
                        foreach (var content in section.Items.Where(c => c.IsVisible && GetFlyoutItemIsVisible(c))) yield return content;
                    }
                }
            }
        }

        // The flyout header as a view (FlyoutHeader, or FlyoutHeaderTemplate realized with the Shell's BindingContext).
        public View FlyoutHeaderView
        {
            get
            {
                if (flyoutHeaderView != null) return flyoutHeaderView;
                var header = FlyoutHeader;
                var template = FlyoutHeaderTemplate;
                var view = header as View ?? (template != null ? template.SelectDataTemplate(header, this).CreateContent() as View : null);
                if (view != null)
                {
                    if (header != null && !(header is View)) view.BindingContext = header;
                    if (view.Parent == null) view.Parent = this;
                }
                return flyoutHeaderView = view;
            }
        }

        // A tap on a flyout entry: navigates there (with Navigating/Navigated) and closes the flyout.
        public Task SelectFlyoutItem(BaseShellItem entry)
        {
            FlyoutIsPresented = false;
            return Run(() => Navigate(() => PlanFor(entry) ?? throw new ArgumentException("Not a flyout item of this Shell", nameof(entry))));
        }

        // ---- lifecycle ----

        public override void SendAppearing()
        {
            base.SendAppearing();
            CurrentPage?.SendAppearing();
        }

        public override void SendDisappearing()
        {
            CurrentPage?.SendDisappearing();
            base.SendDisappearing();
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            var bb = GetBackButtonBehavior(this);
            if (bb != null) SetInheritedBindingContext(bb, BindingContext);
        }

        protected override bool OnBackButtonPressed()
        {
            var page = CurrentPage;
            if (page != null && page != this && page.SendBackButtonPressed()) return true;
            if (modal.Count > 0) { NavigationImpl.PopModalAsync(); return true; }
            var section = CurrentSection;
            if (section != null && section.Pushed.Count > 0) { GoToAsync(".."); return true; }
            var args = new ShellNavigatingEventArgs(CurrentState, CurrentState, ShellNavigationSource.Pop, true);
            Navigating?.Invoke(this, args);
            OnNavigating(args);
            return args.Cancelled;
        }

        // ---- navigation ----

        public Task GoToAsync(ShellNavigationState state) => GoToAsync(state, true);

        public Task GoToAsync(ShellNavigationState state, bool animate)
        {
            if (state?.Location == null) throw new ArgumentNullException(nameof(state));
            var uri = state.Location.OriginalString;
            return Run(() => Navigate(() => Plan(uri)));
        }

        // On the UI thread the navigation completes before this returns (Navigating handlers may .Wait() on a nested GoToAsync).
        static Task<Page> Run(Func<Page> navigate) => UiThread.InvokeAsync(navigate);

        sealed class NavPlan
        {
            public ShellItem Item; public ShellSection Section; public ShellContent Content;
            public bool ClearStack; public int Pops; public bool QueryOnly;
            public readonly List<string> PushRoutes = new List<string>();
            public Page PushPage;
            public Dictionary<string, string> Query = new Dictionary<string, string>();
            public ShellNavigationSource Source;
        }

        // Runs one navigation to completion on the calling (UI) thread; returns the page removed by a pop.
        Page Navigate(Func<NavPlan> makePlan)
        {
            int generation = ++navigationCount;
            var plan = makePlan();
            var previous = CurrentState;
            // A navigation started by a Navigating handler runs at once, without raising Navigating again (no endless redirects).
            if (inNavigating == 0)
            {
                var args = new ShellNavigatingEventArgs(previous, new ShellNavigationState(TargetLocation(plan)), plan.Source, true);
                inNavigating++;
                try { Navigating?.Invoke(this, args); OnNavigating(args); }
                finally { inNavigating--; }
                if (args.Cancelled) return null;
                if (generation != navigationCount) { plan = makePlan(); previous = CurrentState; }
            }
            var popped = Apply(plan);
            var done = new ShellNavigatedEventArgs(previous, CurrentState, plan.Source);
            OnNavigated(done);
            Navigated?.Invoke(this, done);
            return popped;
        }

        Page Apply(NavPlan plan)
        {
            var before = HasAppeared ? CurrentPage : null;
            Page popped = null;
            var section = plan.Section;
            if (!plan.QueryOnly && plan.Item != null)
            {
                if (CurrentItem != plan.Item) CurrentItem = plan.Item;
                if (plan.Item.CurrentItem != section) plan.Item.CurrentItem = section;
                if (section.CurrentItem != plan.Content) section.CurrentItem = plan.Content;
            }
            if (plan.ClearStack) while (section.Pushed.Count > 0) popped = Remove(section, section.Pushed.Count - 1);
            for (int i = 0; i < plan.Pops && section.Pushed.Count > 0; i++) popped = Remove(section, section.Pushed.Count - 1);
            Page target = null;
            foreach (var route in plan.PushRoutes)
            {
                var type = Routing.GetRouteType(route) ?? throw new ArgumentException($"unable to figure out route for: {route}");
                var page = Activator.CreateInstance(type) as Page ?? throw new InvalidOperationException($"Route \"{route}\" does not create a Page");
                Routing.SetRoute(page, route);
                page.Parent = section;
                section.Pushed.Add(page);
                target = page;
            }
            if (plan.PushPage != null)
            {
                plan.PushPage.Parent = section;
                section.Pushed.Add(plan.PushPage);
                target = plan.PushPage;
            }
            if (plan.Query.Count > 0) ApplyQuery(target ?? CurrentPage, plan.Query);
            if (HasAppeared)
            {
                var after = CurrentPage;
                if (before != after) { before?.SendDisappearing(); after?.SendAppearing(); }
            }
            return popped;
        }

        static Page Remove(ShellSection section, int index)
        {
            var page = section.Pushed[index];
            section.Pushed.RemoveAt(index);
            if (page.Parent == section) page.Parent = null;
            return page;
        }

        static void ApplyQuery(Page page, Dictionary<string, string> query)
        {
            if (page == null) return;
            ApplyQueryTo(page, query);
            var bc = page.BindingContext;
            if (bc != null && bc != page) ApplyQueryTo(bc, query);
        }

        static void ApplyQueryTo(object target, Dictionary<string, string> query)
        {
            var type = target.GetType();
            foreach (var qp in type.GetCustomAttributes<QueryPropertyAttribute>(true))
            {
                if (!query.TryGetValue(qp.QueryId, out var value)) continue;
                var prop = type.GetProperty(qp.Name, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
                if (prop == null || prop.GetSetMethod(true) == null) continue;
                prop.SetValue(target, TypeConversion.Convert(value, prop.PropertyType));
            }
        }

        // ---- planning ----

        IEnumerable<(ShellItem item, ShellSection section, ShellContent content)> Targets()
        {
            foreach (var i in items.ToList())
            {
                if (!i.IsVisible) continue;
                foreach (var s in i.Items.ToList())
                {
                    if (!s.IsVisible) continue;
                    foreach (var c in s.Items.ToList()) if (c.IsVisible) yield return (i, s, c);
                }
            }
        }

        static List<string> RoutesOf(ShellItem i, ShellSection s, ShellContent c) =>
            new[] { i.ExplicitRoute, s.ExplicitRoute, c.ExplicitRoute }.Where(r => !string.IsNullOrEmpty(r)).ToList();

        NavPlan Plan(string uri)
        {
            var plan = new NavPlan();
            var path = uri;
            var q = uri.IndexOf('?');
            if (q >= 0)
            {
                path = uri.Substring(0, q);
                foreach (var pair in uri.Substring(q + 1).Split(new[] { '&' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    var eq = pair.IndexOf('=');
                    var key = Uri.UnescapeDataString(eq < 0 ? pair : pair.Substring(0, eq));
                    plan.Query[key] = eq < 0 ? "" : Uri.UnescapeDataString(pair.Substring(eq + 1).Replace('+', ' '));
                }
            }
            var cur = (item: CurrentItem, section: CurrentSection, content: CurrentSection?.CurrentItem);
            if (path.StartsWith("//"))
            {
                var segments = path.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries).ToList();
                var shellRoute = Routing.GetRoute(this);
                if (segments.Count > 0 && shellRoute != null && segments[0] == shellRoute) segments.RemoveAt(0);
                int best = 0; (ShellItem, ShellSection, ShellContent)? found = null; bool bestIsCurrent = false;
                foreach (var t in Targets())
                {
                    var routes = RoutesOf(t.item, t.section, t.content);
                    int k = 0;
                    for (int start = 0; start < routes.Count; start++)
                    {
                        int n = 0;
                        while (start + n < routes.Count && n < segments.Count && routes[start + n] == segments[n]) n++;
                        k = Math.Max(k, n);
                    }
                    bool isCurrent = t.item.CurrentItem == t.section && t.section.CurrentItem == t.content;
                    if (k > best || (k == best && k > 0 && isCurrent && !bestIsCurrent)) { best = k; found = t; bestIsCurrent = isCurrent; }
                }
                if (found == null) throw new ArgumentException($"unable to figure out route for: {uri}", nameof(uri));
                (plan.Item, plan.Section, plan.Content) = found.Value;
                plan.ClearStack = true;
                plan.PushRoutes.AddRange(segments.Skip(best));
                plan.Source = plan.Item != cur.item ? ShellNavigationSource.ShellItemChanged
                    : plan.Section != cur.section ? ShellNavigationSource.ShellSectionChanged
                    : plan.Content != cur.content ? ShellNavigationSource.ShellContentChanged
                    : plan.PushRoutes.Count > 0 ? ShellNavigationSource.Push
                    : plan.Section.Pushed.Count > 0 ? ShellNavigationSource.PopToRoot
                    : ShellNavigationSource.Unknown;
            }
            else
            {
                if (cur.section == null) throw new InvalidOperationException("The Shell has no current item to navigate from");
                (plan.Item, plan.Section, plan.Content) = (cur.item, cur.section, cur.content);
                var segments = path.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
                if (segments.Length == 0) plan.QueryOnly = true;
                foreach (var seg in segments)
                {
                    if (seg == "..") { if (plan.PushRoutes.Count > 0) plan.PushRoutes.RemoveAt(plan.PushRoutes.Count - 1); else plan.Pops++; }
                    else if (seg == ".") continue;
                    else if (Routing.GetRouteType(seg) != null) plan.PushRoutes.Add(seg);
                    else if (Targets().Any(t => RoutesOf(t.item, t.section, t.content).Contains(seg))) return Plan("//" + path.TrimStart('/') + (q >= 0 ? uri.Substring(q) : ""));
                    else throw new ArgumentException($"unable to figure out route for: {uri}", nameof(uri));
                }
                plan.Pops = Math.Min(plan.Pops, cur.section.Pushed.Count);
                plan.Source = plan.PushRoutes.Count > 0 ? ShellNavigationSource.Push : plan.Pops > 0 ? ShellNavigationSource.Pop : ShellNavigationSource.Unknown;
            }
            foreach (var r in plan.PushRoutes)
                if (Routing.GetRouteType(r) == null) throw new ArgumentException($"unable to figure out route for: {uri}", nameof(uri));
            return plan;
        }

        NavPlan PlanFor(BaseShellItem entry)
        {
            foreach (var t in Targets())
            {
                bool hit = entry == t.content ? true
                    : entry == t.section ? t.section.CurrentItem == t.content
                    : entry == t.item && t.item.CurrentItem == t.section && t.section.CurrentItem == t.content;
                if (!hit) continue;
                var plan = new NavPlan { Item = t.item, Section = t.section, Content = t.content, ClearStack = true };
                plan.Source = t.item != CurrentItem ? ShellNavigationSource.ShellItemChanged
                    : t.section != CurrentSection ? ShellNavigationSource.ShellSectionChanged
                    : t.content != CurrentSection?.CurrentItem ? ShellNavigationSource.ShellContentChanged
                    : ShellNavigationSource.PopToRoot;
                return plan;
            }
            return null;
        }

        NavPlan PlanPush(Page page) => new NavPlan { Item = CurrentItem, Section = CurrentSection ?? throw new InvalidOperationException("The Shell has no current item"),
            Content = CurrentSection.CurrentItem, PushPage = page, Source = ShellNavigationSource.Push };

        NavPlan PlanPop(bool toRoot)
        {
            var s = CurrentSection ?? throw new InvalidOperationException("The Shell has no current item");
            return new NavPlan { Item = CurrentItem, Section = s, Content = s.CurrentItem, Pops = toRoot ? s.Pushed.Count : Math.Min(1, s.Pushed.Count),
                Source = toRoot ? ShellNavigationSource.PopToRoot : ShellNavigationSource.Pop };
        }

        // Locations: "//" + the explicit routes of item/section/content, then one segment per pushed page.
        string Location() => Location(CurrentItem, CurrentSection, CurrentSection?.CurrentItem, CurrentSection?.Pushed.Select(RouteOf));

        static string RouteOf(Page p) => Routing.GetRoute(p) ?? p.GetType().Name;

        static string Location(ShellItem i, ShellSection s, ShellContent c, IEnumerable<string> pushed)
        {
            if (i == null || s == null || c == null) return "//";
            var parts = RoutesOf(i, s, c);
            if (parts.Count == 0) parts.Add(c.Route ?? s.Route ?? i.Route ?? "");
            if (pushed != null) parts.AddRange(pushed);
            return "//" + string.Join("/", parts);
        }

        string TargetLocation(NavPlan plan)
        {
            if (plan.Section == null) return Location();
            var stack = plan.ClearStack ? new List<string>() : plan.Section.Pushed.Select(RouteOf).ToList();
            for (int i = 0; i < plan.Pops && stack.Count > 0; i++) stack.RemoveAt(stack.Count - 1);
            stack.AddRange(plan.PushRoutes);
            if (plan.PushPage != null) stack.Add(RouteOf(plan.PushPage));
            var loc = Location(plan.Item, plan.Section, plan.Content, stack);
            if (plan.Query.Count > 0) loc += "?" + string.Join("&", plan.Query.Select(kv => Uri.EscapeDataString(kv.Key) + "=" + Uri.EscapeDataString(kv.Value)));
            return loc;
        }

        // INavigation of the Shell: push/pop on the current section's stack, modal pages above everything.
        sealed class ShellNavigation : INavigation
        {
            readonly Shell shell;
            public ShellNavigation(Shell shell) { this.shell = shell; }

            public IReadOnlyList<Page> ModalStack => shell.modal.ToList();
            public IReadOnlyList<Page> NavigationStack => shell.CurrentSection?.Stack ?? new List<Page> { null };

            public Task PushAsync(Page page) => PushAsync(page, true);
            public Task PushAsync(Page page, bool animated)
            {
                if (page == null) throw new ArgumentNullException(nameof(page));
                return Run(() => shell.Navigate(() => shell.PlanPush(page)));
            }
            public Task<Page> PopAsync() => PopAsync(true);
            public Task<Page> PopAsync(bool animated) => Run(() => shell.Navigate(() => shell.PlanPop(false)));
            public Task PopToRootAsync() => PopToRootAsync(true);
            public Task PopToRootAsync(bool animated) => Run(() => shell.Navigate(() => shell.PlanPop(true)));

            public Task PushModalAsync(Page page) => PushModalAsync(page, true);
            public Task PushModalAsync(Page page, bool animated) => Run(() =>
            {
                var before = shell.HasAppeared ? shell.CurrentPage : null;
                page.Parent = shell;
                shell.modal.Add(page);
                if (shell.HasAppeared) { before?.SendDisappearing(); page.SendAppearing(); }
                return page;
            });
            public Task<Page> PopModalAsync() => PopModalAsync(true);
            public Task<Page> PopModalAsync(bool animated) => Run(() =>
            {
                if (shell.modal.Count == 0) throw new InvalidOperationException("PopModalAsync failed because the ModalStack is empty");
                var page = shell.modal[shell.modal.Count - 1];
                shell.modal.RemoveAt(shell.modal.Count - 1);
                if (page.Parent == shell) page.Parent = null;
                if (shell.HasAppeared) { page.SendDisappearing(); shell.CurrentPage?.SendAppearing(); }
                return page;
            });

            public void InsertPageBefore(Page page, Page before)
            {
                var s = shell.CurrentSection ?? throw new InvalidOperationException("The Shell has no current item");
                var i = s.Pushed.IndexOf(before);
                if (i < 0) throw new ArgumentException("before must be a pushed page of the current section", nameof(before));
                page.Parent = s;
                s.Pushed.Insert(i, page);
            }

            public void RemovePage(Page page)
            {
                var s = shell.CurrentSection ?? throw new InvalidOperationException("The Shell has no current item");
                var i = s.Pushed.IndexOf(page);
                if (i < 0) throw new ArgumentException("page is not on the current section's stack", nameof(page));
                var top = i == s.Pushed.Count - 1;
                Remove(s, i);
                if (top && shell.HasAppeared) { page.SendDisappearing(); shell.CurrentPage?.SendAppearing(); }
            }
        }
    }
}
