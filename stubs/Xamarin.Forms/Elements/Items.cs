// Stand-in for Xamarin.Forms: ListView and cells, SelectableItemsView, CarouselView, IndicatorView; each realizes one templated element per item (RealizedItems) with BindingContext = the item.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Windows.Input;

namespace Xamarin.Forms
{
    public enum ListViewCachingStrategy { RetainElement = 0, RecycleElement = 1, RecycleElementAndDataTemplate = 3 }
    public enum ListViewSelectionMode { None, Single }
    public enum SeparatorVisibility { Default, None }
    public enum SelectionMode { None, Single, Multiple }

    public class ItemTappedEventArgs : EventArgs
    {
        public ItemTappedEventArgs(object group, object item, int itemIndex) { Group = group; Item = item; ItemIndex = itemIndex; }
        public object Group { get; }
        public object Item { get; }
        public int ItemIndex { get; }
    }

    public class SelectedItemChangedEventArgs : EventArgs
    {
        public SelectedItemChangedEventArgs(object selectedItem, int selectedItemIndex) { SelectedItem = selectedItem; SelectedItemIndex = selectedItemIndex; }
        public object SelectedItem { get; }
        public int SelectedItemIndex { get; }
    }

    public class SelectionChangedEventArgs : EventArgs
    {
        public SelectionChangedEventArgs(IReadOnlyList<object> previousSelection, IReadOnlyList<object> currentSelection) { PreviousSelection = previousSelection; CurrentSelection = currentSelection; }
        public IReadOnlyList<object> PreviousSelection { get; }
        public IReadOnlyList<object> CurrentSelection { get; }
    }

    public class ItemsViewScrolledEventArgs : EventArgs
    {
        public int FirstVisibleItemIndex { get; set; }
        public int CenterItemIndex { get; set; }
        public int LastVisibleItemIndex { get; set; }
    }

    public class PositionChangedEventArgs : EventArgs
    {
        public PositionChangedEventArgs(int previousPosition, int currentPosition) { PreviousPosition = previousPosition; CurrentPosition = currentPosition; }
        public int PreviousPosition { get; }
        public int CurrentPosition { get; }
    }

    public class CurrentItemChangedEventArgs : EventArgs
    {
        public CurrentItemChangedEventArgs(object previousItem, object currentItem) { PreviousItem = previousItem; CurrentItem = currentItem; }
        public object PreviousItem { get; }
        public object CurrentItem { get; }
    }

    // Keeps one realized element per item of an ItemsSource, following INotifyCollectionChanged.
    internal sealed class ItemRealizer
    {
        readonly Element owner;
        readonly Func<object, Element> create;
        readonly object gate = new object();
        IEnumerable source;
        List<object> items = new List<object>();
        List<Element> realized = new List<Element>();

        public ItemRealizer(Element owner, Func<object, Element> create) { this.owner = owner; this.create = create; }
        public event Action Changed;

        public IReadOnlyList<object> Items { get { lock (gate) return items.ToArray(); } }
        public IReadOnlyList<Element> Realized { get { lock (gate) return realized.ToArray(); } }

        public void SetSource(IEnumerable value)
        {
            if (source is INotifyCollectionChanged o) o.CollectionChanged -= OnCollectionChanged;
            source = value;
            if (source is INotifyCollectionChanged n) n.CollectionChanged += OnCollectionChanged;
            Rebuild();
        }

        public void Rebuild()
        {
            lock (gate)
            {
                foreach (var e in realized) Release(e);
                items = source == null ? new List<object>() : source.Cast<object>().ToList();
                realized = items.Select(Make).ToList();
            }
            Changed?.Invoke();
        }

        Element Make(object item)
        {
            var e = create(item);
            if (e != null)
            {
                e.BindingContext = item;
                e.Parent = owner;
            }
            return e;
        }

        void Release(Element e) { if (e != null && e.Parent == owner) e.Parent = null; }

        void OnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            bool done = false;
            lock (gate)
            {
                if (e.Action == NotifyCollectionChangedAction.Add && e.NewStartingIndex >= 0 && e.NewStartingIndex <= items.Count)
                {
                    int i = e.NewStartingIndex;
                    foreach (var item in e.NewItems) { items.Insert(i, item); realized.Insert(i, Make(item)); i++; }
                    done = true;
                }
                else if (e.Action == NotifyCollectionChangedAction.Remove && e.OldStartingIndex >= 0 && e.OldStartingIndex + e.OldItems.Count <= items.Count)
                {
                    for (int k = 0; k < e.OldItems.Count; k++) { Release(realized[e.OldStartingIndex]); items.RemoveAt(e.OldStartingIndex); realized.RemoveAt(e.OldStartingIndex); }
                    done = true;
                }
            }
            if (done) Changed?.Invoke(); else Rebuild();
        }

        public int IndexOf(object item) { lock (gate) return items.IndexOf(item); }
        public int Count { get { lock (gate) return items.Count; } }
    }

    // ---- ListView and cells ----

    public abstract class Cell : Element
    {
        public static readonly BindableProperty IsEnabledProperty = BindableProperty.Create(nameof(IsEnabled), typeof(bool), typeof(Cell), true);
        readonly ElementCollection<MenuItem> contextActions;
        protected Cell() { contextActions = new ElementCollection<MenuItem>(this); }
        public bool IsEnabled { get => (bool)GetValue(IsEnabledProperty); set => SetValue(IsEnabledProperty, value); }
        public IList<MenuItem> ContextActions => contextActions;
        public event EventHandler Tapped;
        protected virtual void OnTapped() => Tapped?.Invoke(this, EventArgs.Empty);
        internal void SendTapped() => OnTapped();
    }

    [ContentProperty("View")]
    public class ViewCell : Cell
    {
        View view;
        public View View
        {
            get => view;
            set
            {
                if (view == value) return;
                OnPropertyChanging();
                if (view != null && view.Parent == this) view.Parent = null;
                view = value;
                if (view != null) view.Parent = this;
                OnPropertyChanged();
            }
        }
    }

    public class ListView : View
    {
        public static readonly BindableProperty ItemsSourceProperty = BindableProperty.Create(nameof(ItemsSource), typeof(IEnumerable), typeof(ListView), null,
            propertyChanged: (b, o, n) => ((ListView)b).realizer.SetSource((IEnumerable)n));
        public static readonly BindableProperty ItemTemplateProperty = BindableProperty.Create(nameof(ItemTemplate), typeof(DataTemplate), typeof(ListView), null,
            propertyChanged: (b, o, n) => ((ListView)b).realizer.Rebuild());
        public static readonly BindableProperty SelectedItemProperty = BindableProperty.Create(nameof(SelectedItem), typeof(object), typeof(ListView), null, BindingMode.OneWayToSource,
            propertyChanged: (b, o, n) => ((ListView)b).OnSelectedItemChanged(n));
        public static readonly BindableProperty SelectionModeProperty = BindableProperty.Create(nameof(SelectionMode), typeof(ListViewSelectionMode), typeof(ListView), ListViewSelectionMode.Single);
        public static readonly BindableProperty HasUnevenRowsProperty = BindableProperty.Create(nameof(HasUnevenRows), typeof(bool), typeof(ListView), false);
        public static readonly BindableProperty IsPullToRefreshEnabledProperty = BindableProperty.Create(nameof(IsPullToRefreshEnabled), typeof(bool), typeof(ListView), false);
        public static readonly BindableProperty IsRefreshingProperty = BindableProperty.Create(nameof(IsRefreshing), typeof(bool), typeof(ListView), false, BindingMode.TwoWay);
        public static readonly BindableProperty RefreshCommandProperty = BindableProperty.Create(nameof(RefreshCommand), typeof(ICommand), typeof(ListView), null);
        public static readonly BindableProperty RefreshControlColorProperty = BindableProperty.Create(nameof(RefreshControlColor), typeof(Color), typeof(ListView), Color.Default);
        public static readonly BindableProperty SeparatorColorProperty = BindableProperty.Create(nameof(SeparatorColor), typeof(Color), typeof(ListView), Color.Default);
        public static readonly BindableProperty SeparatorVisibilityProperty = BindableProperty.Create(nameof(SeparatorVisibility), typeof(SeparatorVisibility), typeof(ListView), SeparatorVisibility.Default);
        public static readonly BindableProperty HorizontalScrollBarVisibilityProperty = BindableProperty.Create(nameof(HorizontalScrollBarVisibility), typeof(ScrollBarVisibility), typeof(ListView), ScrollBarVisibility.Default);
        public static readonly BindableProperty VerticalScrollBarVisibilityProperty = BindableProperty.Create(nameof(VerticalScrollBarVisibility), typeof(ScrollBarVisibility), typeof(ListView), ScrollBarVisibility.Default);

        readonly ItemRealizer realizer;

        public ListView() : this(ListViewCachingStrategy.RetainElement) { }
        public ListView(ListViewCachingStrategy cachingStrategy)
        {
            CachingStrategy = cachingStrategy;
            realizer = new ItemRealizer(this, CreateCell);
        }

        public ListViewCachingStrategy CachingStrategy { get; }
        public IEnumerable ItemsSource { get => (IEnumerable)GetValue(ItemsSourceProperty); set => SetValue(ItemsSourceProperty, value); }
        public DataTemplate ItemTemplate { get => (DataTemplate)GetValue(ItemTemplateProperty); set => SetValue(ItemTemplateProperty, value); }
        public object SelectedItem { get => GetValue(SelectedItemProperty); set => SetValue(SelectedItemProperty, value); }
        public ListViewSelectionMode SelectionMode { get => (ListViewSelectionMode)GetValue(SelectionModeProperty); set => SetValue(SelectionModeProperty, value); }
        public bool HasUnevenRows { get => (bool)GetValue(HasUnevenRowsProperty); set => SetValue(HasUnevenRowsProperty, value); }
        public bool IsPullToRefreshEnabled { get => (bool)GetValue(IsPullToRefreshEnabledProperty); set => SetValue(IsPullToRefreshEnabledProperty, value); }
        public bool IsRefreshing { get => (bool)GetValue(IsRefreshingProperty); set => SetValue(IsRefreshingProperty, value); }
        public ICommand RefreshCommand { get => (ICommand)GetValue(RefreshCommandProperty); set => SetValue(RefreshCommandProperty, value); }
        public Color RefreshControlColor { get => (Color)GetValue(RefreshControlColorProperty); set => SetValue(RefreshControlColorProperty, value); }
        public Color SeparatorColor { get => (Color)GetValue(SeparatorColorProperty); set => SetValue(SeparatorColorProperty, value); }
        public SeparatorVisibility SeparatorVisibility { get => (SeparatorVisibility)GetValue(SeparatorVisibilityProperty); set => SetValue(SeparatorVisibilityProperty, value); }
        public ScrollBarVisibility HorizontalScrollBarVisibility { get => (ScrollBarVisibility)GetValue(HorizontalScrollBarVisibilityProperty); set => SetValue(HorizontalScrollBarVisibilityProperty, value); }
        public ScrollBarVisibility VerticalScrollBarVisibility { get => (ScrollBarVisibility)GetValue(VerticalScrollBarVisibilityProperty); set => SetValue(VerticalScrollBarVisibilityProperty, value); }

        public event EventHandler<ItemTappedEventArgs> ItemTapped;
        public event EventHandler<SelectedItemChangedEventArgs> ItemSelected;
        public event EventHandler Refreshing;

        // Stand-in hooks: the realized cells (one per item, BindingContext = item, in ItemsSource order) and the items.
        public IReadOnlyList<Element> RealizedItems => realizer.Realized;
        public IReadOnlyList<object> Items => realizer.Items;

        Element CreateCell(object item)
        {
            var template = ItemTemplate;
            object content = template != null ? template.SelectDataTemplate(item, this).CreateContent() : new Label { Text = item?.ToString() };
            if (content is Cell c) return c;
            if (content is View v) return new ViewCell { View = v };
            throw new InvalidOperationException("ListView ItemTemplate must produce a Cell");
        }

        void OnSelectedItemChanged(object item) => ItemSelected?.Invoke(this, new SelectedItemChangedEventArgs(item, item == null ? -1 : realizer.IndexOf(item)));

        // Stand-in hook: the user taps the row of this item.
        public void SendItemTapped(object item)
        {
            if (!IsEnabled) return;
            int index = realizer.IndexOf(item);
            if (index < 0) throw new ArgumentException("Item is not in the ListView", nameof(item));
            var cell = RealizedItems[index] as Cell;
            if (cell != null && !cell.IsEnabled) return;
            if (SelectionMode != ListViewSelectionMode.None) SelectedItem = item;
            cell?.SendTapped();
            ItemTapped?.Invoke(this, new ItemTappedEventArgs(null, item, index));
        }

        // Stand-in hook: the user pulls to refresh.
        public void SendRefreshing()
        {
            if (!IsEnabled || !IsPullToRefreshEnabled) return;
            IsRefreshing = true;
            var cmd = RefreshCommand;
            if (cmd != null && cmd.CanExecute(null)) cmd.Execute(null);
            Refreshing?.Invoke(this, EventArgs.Empty);
        }
    }

    // ---- ItemsView family ----

    public abstract class ItemsView : View
    {
        public static readonly BindableProperty ItemsSourceProperty = BindableProperty.Create(nameof(ItemsSource), typeof(IEnumerable), typeof(ItemsView), null,
            propertyChanged: (b, o, n) => ((ItemsView)b).realizer.SetSource((IEnumerable)n));
        public static readonly BindableProperty ItemTemplateProperty = BindableProperty.Create(nameof(ItemTemplate), typeof(DataTemplate), typeof(ItemsView), null,
            propertyChanged: (b, o, n) => ((ItemsView)b).realizer.Rebuild());
        public static readonly BindableProperty EmptyViewProperty = BindableProperty.Create(nameof(EmptyView), typeof(object), typeof(ItemsView), null);

        internal readonly ItemRealizer realizer;

        protected ItemsView()
        {
            realizer = new ItemRealizer(this, CreateItemView);
            realizer.Changed += OnItemsChanged;
        }

        public IEnumerable ItemsSource { get => (IEnumerable)GetValue(ItemsSourceProperty); set => SetValue(ItemsSourceProperty, value); }
        public DataTemplate ItemTemplate { get => (DataTemplate)GetValue(ItemTemplateProperty); set => SetValue(ItemTemplateProperty, value); }
        public object EmptyView { get => GetValue(EmptyViewProperty); set => SetValue(EmptyViewProperty, value); }

        // Stand-in hooks: one realized view per item (BindingContext = item), and the items themselves.
        public IReadOnlyList<Element> RealizedItems => realizer.Realized;
        public IReadOnlyList<object> Items => realizer.Items;

        public event EventHandler<ItemsViewScrolledEventArgs> Scrolled;

        public virtual void ScrollTo(int index, int groupIndex = -1, ScrollToPosition position = ScrollToPosition.MakeVisible, bool animate = true)
            => SendScrolled(index, index, index);

        protected void SendScrolled(int first, int center, int last) =>
            Scrolled?.Invoke(this, new ItemsViewScrolledEventArgs { FirstVisibleItemIndex = first, CenterItemIndex = center, LastVisibleItemIndex = last });

        internal virtual void OnItemsChanged() { }

        Element CreateItemView(object item)
        {
            var template = ItemTemplate;
            if (template == null) return new Label { Text = item?.ToString() };
            var content = template.SelectDataTemplate(item, this).CreateContent();
            return content as View ?? throw new InvalidOperationException("ItemTemplate must produce a View");
        }
    }

    public abstract class SelectableItemsView : ItemsView
    {
        public static readonly BindableProperty SelectionModeProperty = BindableProperty.Create(nameof(SelectionMode), typeof(SelectionMode), typeof(SelectableItemsView), SelectionMode.None);
        public static readonly BindableProperty SelectedItemProperty = BindableProperty.Create(nameof(SelectedItem), typeof(object), typeof(SelectableItemsView), null, BindingMode.TwoWay,
            propertyChanged: (b, o, n) => ((SelectableItemsView)b).RaiseSelection(o == null ? new object[0] : new[] { o }, n == null ? new object[0] : new[] { n }));
        public static readonly BindableProperty SelectedItemsProperty = BindableProperty.Create(nameof(SelectedItems), typeof(IList<object>), typeof(SelectableItemsView), null, BindingMode.OneWay,
            defaultValueCreator: b => new ObservableCollection<object>());
        public static readonly BindableProperty SelectionChangedCommandProperty = BindableProperty.Create(nameof(SelectionChangedCommand), typeof(ICommand), typeof(SelectableItemsView), null);
        public static readonly BindableProperty SelectionChangedCommandParameterProperty = BindableProperty.Create(nameof(SelectionChangedCommandParameter), typeof(object), typeof(SelectableItemsView), null);

        public SelectionMode SelectionMode { get => (SelectionMode)GetValue(SelectionModeProperty); set => SetValue(SelectionModeProperty, value); }
        public object SelectedItem { get => GetValue(SelectedItemProperty); set => SetValue(SelectedItemProperty, value); }
        public IList<object> SelectedItems { get => (IList<object>)GetValue(SelectedItemsProperty); set => SetValue(SelectedItemsProperty, value); }
        public ICommand SelectionChangedCommand { get => (ICommand)GetValue(SelectionChangedCommandProperty); set => SetValue(SelectionChangedCommandProperty, value); }
        public object SelectionChangedCommandParameter { get => GetValue(SelectionChangedCommandParameterProperty); set => SetValue(SelectionChangedCommandParameterProperty, value); }

        public event EventHandler<SelectionChangedEventArgs> SelectionChanged;

        void RaiseSelection(IReadOnlyList<object> previous, IReadOnlyList<object> current)
        {
            SelectionChanged?.Invoke(this, new SelectionChangedEventArgs(previous, current));
            var cmd = SelectionChangedCommand; var p = SelectionChangedCommandParameter;
            if (cmd != null && cmd.CanExecute(p)) cmd.Execute(p);
        }

        // Stand-in hook: the user taps the item (selects it, or toggles it in Multiple mode).
        public void SendItemTapped(object item)
        {
            if (!IsEnabled) return;
            switch (SelectionMode)
            {
                case SelectionMode.Single: SelectedItem = item; break;
                case SelectionMode.Multiple:
                    var list = SelectedItems;
                    if (list == null) SelectedItems = list = new ObservableCollection<object>();
                    var previous = list.ToArray();
                    if (list.Contains(item)) list.Remove(item); else list.Add(item);
                    RaiseSelection(previous, list.ToArray());
                    break;
            }
        }
    }

    public class CarouselView : ItemsView
    {
        public static readonly BindableProperty PositionProperty = BindableProperty.Create(nameof(Position), typeof(int), typeof(CarouselView), 0, BindingMode.TwoWay,
            propertyChanged: (b, o, n) => ((CarouselView)b).OnPositionChanged((int)o, (int)n));
        public static readonly BindableProperty CurrentItemProperty = BindableProperty.Create(nameof(CurrentItem), typeof(object), typeof(CarouselView), null, BindingMode.TwoWay,
            propertyChanged: (b, o, n) => ((CarouselView)b).OnCurrentItemChanged(o, n));
        public static readonly BindableProperty IsSwipeEnabledProperty = BindableProperty.Create(nameof(IsSwipeEnabled), typeof(bool), typeof(CarouselView), true);
        public static readonly BindableProperty IndicatorViewProperty = BindableProperty.Create(nameof(IndicatorView), typeof(IndicatorView), typeof(CarouselView), null,
            propertyChanged: (b, o, n) => ((CarouselView)b).LinkIndicator((IndicatorView)o, (IndicatorView)n));

        int scrollingFrom = -1;

        public int Position { get => (int)GetValue(PositionProperty); set => SetValue(PositionProperty, value); }
        public object CurrentItem { get => GetValue(CurrentItemProperty); set => SetValue(CurrentItemProperty, value); }
        public bool IsSwipeEnabled { get => (bool)GetValue(IsSwipeEnabledProperty); set => SetValue(IsSwipeEnabledProperty, value); }
        public IndicatorView IndicatorView { get => (IndicatorView)GetValue(IndicatorViewProperty); set => SetValue(IndicatorViewProperty, value); }

        public event EventHandler<PositionChangedEventArgs> PositionChanged;
        public event EventHandler<CurrentItemChangedEventArgs> CurrentItemChanged;

        // Scrolling from one item to another: one Scrolled while two items show (the target at the centre), then one when it has settled.
        // As on the phone, the scroll happens after the caller has returned (posted to the UI thread).
        public override void ScrollTo(int index, int groupIndex = -1, ScrollToPosition position = ScrollToPosition.MakeVisible, bool animate = true)
        {
            var count = realizer.Count;
            if (index < 0 || index >= count) return;
            if (index == Position) { StandIn.UiThread.Post(() => SendScrolled(index, index, index)); return; }
            StandIn.UiThread.Post(() => Position = index);
        }

        void OnPositionChanged(int oldValue, int newValue)
        {
            var items = realizer.Items;
            var item = newValue >= 0 && newValue < items.Count ? items[newValue] : null;
            if (!Equals(CurrentItem, item)) { scrollingFrom = newValue; CurrentItem = item; scrollingFrom = -1; }
            if (newValue > oldValue) SendScrolled(oldValue, newValue, newValue);
            else SendScrolled(newValue, newValue, oldValue);
            SendScrolled(newValue, newValue, newValue);
            PositionChanged?.Invoke(this, new PositionChangedEventArgs(oldValue, newValue));
            if (IndicatorView != null) IndicatorView.Position = newValue;
        }

        void OnCurrentItemChanged(object oldItem, object newItem)
        {
            if (scrollingFrom < 0)
            {
                var i = realizer.IndexOf(newItem);
                if (i >= 0 && i != Position) Position = i;
            }
            CurrentItemChanged?.Invoke(this, new CurrentItemChangedEventArgs(oldItem, newItem));
        }

        internal override void OnItemsChanged()
        {
            var items = realizer.Items;
            if (IndicatorView != null) IndicatorView.Count = items.Count;
            if (items.Count == 0) return;
            if (Position >= items.Count) Position = items.Count - 1;
            else if (!Equals(CurrentItem, items[Position])) { scrollingFrom = Position; CurrentItem = items[Position]; scrollingFrom = -1; }
        }

        void LinkIndicator(IndicatorView old, IndicatorView indicator)
        {
            if (indicator == null) return;
            indicator.Count = realizer.Count;
            indicator.Position = Position;
        }
    }

    public class IndicatorView : View
    {
        public static readonly BindableProperty IndicatorColorProperty = BindableProperty.Create(nameof(IndicatorColor), typeof(Color), typeof(IndicatorView), Color.Default);
        public static readonly BindableProperty SelectedIndicatorColorProperty = BindableProperty.Create(nameof(SelectedIndicatorColor), typeof(Color), typeof(IndicatorView), Color.Default);
        public static readonly BindableProperty PositionProperty = BindableProperty.Create(nameof(Position), typeof(int), typeof(IndicatorView), 0, BindingMode.TwoWay);
        public static readonly BindableProperty CountProperty = BindableProperty.Create(nameof(Count), typeof(int), typeof(IndicatorView), 0);
        public Color IndicatorColor { get => (Color)GetValue(IndicatorColorProperty); set => SetValue(IndicatorColorProperty, value); }
        public Color SelectedIndicatorColor { get => (Color)GetValue(SelectedIndicatorColorProperty); set => SetValue(SelectedIndicatorColorProperty, value); }
        public int Position { get => (int)GetValue(PositionProperty); set => SetValue(PositionProperty, value); }
        public int Count { get => (int)GetValue(CountProperty); set => SetValue(CountProperty, value); }
    }
}
