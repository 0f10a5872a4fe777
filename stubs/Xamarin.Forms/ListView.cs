// Stand-in for Xamarin.Forms: ListView with rows realized from templates (grouping, header/footer, selection and taps) and cells.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;

namespace Xamarin.Forms
{
    public abstract class Cell : Element
    {
        public double Height { get; set; } = -1;

        // for the console: the item this row shows, and whether it is a group header
        internal object Item { get; set; }
        internal bool IsGroupHeader { get; set; }
        internal object Group { get; set; }
    }

    [ContentProperty("View")]
    public class ViewCell : Cell
    {
        View _view;
        public View View
        {
            get => _view;
            set { if (_view == value) return; RemoveLogicalChild(_view); _view = value; AddLogicalChild(value); OnPropertyChanged(); }
        }
    }

    public abstract class ItemsView<TVisual> : View where TVisual : BindableObject
    {
        public static readonly BindableProperty ItemsSourceProperty = BindableProperty.Create("ItemsSource", typeof(IEnumerable), typeof(ItemsView<TVisual>), null,
            propertyChanged: (b, o, n) => ((ItemsView<TVisual>)b).OnItemsSourceChanged((IEnumerable)o, (IEnumerable)n));
        public static readonly BindableProperty ItemTemplateProperty = BindableProperty.Create("ItemTemplate", typeof(DataTemplate), typeof(ItemsView<TVisual>), null,
            propertyChanged: (b, o, n) => ((ItemsView<TVisual>)b).Refresh(true));

        internal ItemsView() { }
        public IEnumerable ItemsSource { get => (IEnumerable)GetValue(ItemsSourceProperty); set => SetValue(ItemsSourceProperty, value); }
        public DataTemplate ItemTemplate { get => (DataTemplate)GetValue(ItemTemplateProperty); set => SetValue(ItemTemplateProperty, value); }

        internal abstract void OnItemsSourceChanged(IEnumerable oldSource, IEnumerable newSource);
        internal abstract void Refresh(bool reset = false);
    }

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

    public class ListView : ItemsView<Cell>
    {
        public static readonly BindableProperty SelectedItemProperty = BindableProperty.Create("SelectedItem", typeof(object), typeof(ListView), null, BindingMode.OneWayToSource,
            propertyChanged: (b, o, n) => ((ListView)b).ItemSelected?.Invoke(b, new SelectedItemChangedEventArgs(n, ((ListView)b).IndexOf(n))));
        public static readonly BindableProperty SelectionModeProperty = BindableProperty.Create("SelectionMode", typeof(ListViewSelectionMode), typeof(ListView), ListViewSelectionMode.Single);
        public static readonly BindableProperty HasUnevenRowsProperty = BindableProperty.Create("HasUnevenRows", typeof(bool), typeof(ListView), false);
        public static readonly BindableProperty RowHeightProperty = BindableProperty.Create("RowHeight", typeof(int), typeof(ListView), -1);
        public static readonly BindableProperty IsGroupingEnabledProperty = BindableProperty.Create("IsGroupingEnabled", typeof(bool), typeof(ListView), false,
            propertyChanged: (b, o, n) => ((ListView)b).Refresh(true));
        public static readonly BindableProperty GroupHeaderTemplateProperty = BindableProperty.Create("GroupHeaderTemplate", typeof(DataTemplate), typeof(ListView), null,
            propertyChanged: (b, o, n) => ((ListView)b).Refresh(true));
        public static readonly BindableProperty HeaderProperty = BindableProperty.Create("Header", typeof(object), typeof(ListView), null,
            propertyChanged: (b, o, n) => ((ListView)b).UpdateHeader());
        public static readonly BindableProperty FooterProperty = BindableProperty.Create("Footer", typeof(object), typeof(ListView), null,
            propertyChanged: (b, o, n) => ((ListView)b).UpdateFooter());
        public static readonly BindableProperty SeparatorColorProperty = BindableProperty.Create("SeparatorColor", typeof(Color), typeof(ListView), Color.Default);
        public static readonly BindableProperty SeparatorVisibilityProperty = BindableProperty.Create("SeparatorVisibility", typeof(SeparatorVisibility), typeof(ListView), SeparatorVisibility.Default);

        readonly List<Cell> _rows = new List<Cell>();
        readonly List<INotifyCollectionChanged> _watched = new List<INotifyCollectionChanged>();
        View _headerView, _footerView;

        public object SelectedItem { get => GetValue(SelectedItemProperty); set => SetValue(SelectedItemProperty, value); }
        public ListViewSelectionMode SelectionMode { get => (ListViewSelectionMode)GetValue(SelectionModeProperty); set => SetValue(SelectionModeProperty, value); }
        public bool HasUnevenRows { get => (bool)GetValue(HasUnevenRowsProperty); set => SetValue(HasUnevenRowsProperty, value); }
        public int RowHeight { get => (int)GetValue(RowHeightProperty); set => SetValue(RowHeightProperty, value); }
        public bool IsGroupingEnabled { get => (bool)GetValue(IsGroupingEnabledProperty); set => SetValue(IsGroupingEnabledProperty, value); }
        public DataTemplate GroupHeaderTemplate { get => (DataTemplate)GetValue(GroupHeaderTemplateProperty); set => SetValue(GroupHeaderTemplateProperty, value); }
        /// <summary>
        /// This stub has no HeaderTemplate or FooterTemplate, while Xamarin.Forms can apply those
        /// to a Header or Footer value.
        /// </summary>
        public object Header { get => GetValue(HeaderProperty); set => SetValue(HeaderProperty, value); }
        public object Footer { get => GetValue(FooterProperty); set => SetValue(FooterProperty, value); }
        public Color SeparatorColor { get => (Color)GetValue(SeparatorColorProperty); set => SetValue(SeparatorColorProperty, value); }
        public SeparatorVisibility SeparatorVisibility { get => (SeparatorVisibility)GetValue(SeparatorVisibilityProperty); set => SetValue(SeparatorVisibilityProperty, value); }
        public ListViewCachingStrategy CachingStrategy { get; set; }

        public event EventHandler<SelectedItemChangedEventArgs> ItemSelected;
        public event EventHandler<ItemTappedEventArgs> ItemTapped;

        internal View HeaderView => _headerView;
        internal View FooterView => _footerView;
        // the realized rows in display order (group headers included)
        internal IReadOnlyList<Cell> Rows => _rows;

        internal override IEnumerable<Element> VisualChildren
        {
            get
            {
                if (_headerView != null) yield return _headerView;
                foreach (var r in _rows) yield return r;
                if (_footerView != null) yield return _footerView;
            }
        }

        int IndexOf(object item)
        {
            int i = 0;
            foreach (var c in _rows.Where(r => !r.IsGroupHeader)) { if (Equals(c.Item, item)) return i; i++; }
            return -1;
        }

        internal override void OnItemsSourceChanged(IEnumerable oldSource, IEnumerable newSource) => Refresh(true);

        void Watch(object o)
        {
            if (o is INotifyCollectionChanged n && !_watched.Contains(n)) { n.CollectionChanged += SourceChanged; _watched.Add(n); }
        }

        void SourceChanged(object s, NotifyCollectionChangedEventArgs e) => Device.OnMainThread(() => Refresh(e.Action == NotifyCollectionChangedAction.Reset));

        // rows are kept for items still shown, unless the templates or the whole source changed (reset)
        internal override void Refresh(bool reset = false)
        {
            foreach (var n in _watched) n.CollectionChanged -= SourceChanged;
            _watched.Clear();
            var old = _rows.ToList();
            if (reset) { foreach (var c in old) RemoveLogicalChild(c); old.Clear(); }
            _rows.Clear();
            var source = ItemsSource;
            if (source != null)
            {
                Watch(source);
                foreach (var item in source.Cast<object>().ToList())
                {
                    if (IsGroupingEnabled)
                    {
                        _rows.Add(Realize(old, item, item, true));
                        Watch(item);
                        if (item is IEnumerable group && !(item is string))
                            foreach (var child in group.Cast<object>().ToList()) _rows.Add(Realize(old, child, item, false));
                    }
                    else _rows.Add(Realize(old, item, null, false));
                }
            }
            foreach (var c in old.Where(c => !_rows.Contains(c))) RemoveLogicalChild(c);
        }

        // a row is kept for an item it already shows, otherwise made from the (selected) template
        Cell Realize(List<Cell> old, object item, object group, bool header)
        {
            var existing = old.FirstOrDefault(c => ReferenceEquals(c.Item, item) && c.IsGroupHeader == header && ReferenceEquals(c.Group, group));
            if (existing != null) { old.Remove(existing); return existing; }
            DataTemplate template = header ? GroupHeaderTemplate : ItemTemplate;
            if (template is DataTemplateSelector sel) template = sel.SelectTemplate(item, this);
            object content = template?.CreateContent();
            Cell cell = content as Cell;
            // A template that yields a View is wrapped in a ViewCell here, whereas in
            // Xamarin.Forms a ListView item template has to produce a Cell.
            if (cell == null && content is View v) cell = new ViewCell { View = v };
            // With no template, this stub shows a ViewCell that holds a Label, where Xamarin.Forms
            // makes a TextCell whose Text is the item's string.
            if (cell == null) cell = new ViewCell { View = new Label { Text = item?.ToString() } };
            cell.Item = item; cell.Group = group; cell.IsGroupHeader = header;
            cell.BindingContext = item;
            AddLogicalChild(cell);
            return cell;
        }

        // a header or footer that is not a view is shown as its text
        View MakeHeaderFooter(object value, View old)
        {
            if (old != null) RemoveLogicalChild(old);
            View view = value as View ?? (value != null ? new Label { Text = value.ToString() } : null);
            if (view != null) AddLogicalChild(view);
            return view;
        }

        void UpdateHeader() => _headerView = MakeHeaderFooter(Header, _headerView);
        void UpdateFooter() => _footerView = MakeHeaderFooter(Footer, _footerView);

        // a tap on a row, as the phone reports it: selection (ItemSelected) then ItemTapped
        internal bool TapRow(Cell cell)
        {
            if (!IsEnabled || cell == null || cell.IsGroupHeader || !_rows.Contains(cell)) return false;
            if (SelectionMode != ListViewSelectionMode.None) SetValueFromPlatform(SelectedItemProperty, cell.Item);
            ItemTapped?.Invoke(this, new ItemTappedEventArgs(cell.Group, cell.Item, IndexOf(cell.Item)));
            return true;
        }
    }
}
