// Stand-in for Xamarin.Forms: layouts (Stack, Grid, Absolute, Relative), ContentView, Frame, ScrollView, ContentPresenter and BindableLayout.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms.Xaml;

namespace Xamarin.Forms
{
    public abstract class Layout : View
    {
        public static readonly BindableProperty PaddingProperty = BindableProperty.Create("Padding", typeof(Thickness), typeof(Layout), default(Thickness));
        public static readonly BindableProperty IsClippedToBoundsProperty = BindableProperty.Create("IsClippedToBounds", typeof(bool), typeof(Layout), false);
        public Thickness Padding { get => (Thickness)GetValue(PaddingProperty); set => SetValue(PaddingProperty, value); }
        public bool IsClippedToBounds { get => (bool)GetValue(IsClippedToBoundsProperty); set => SetValue(IsClippedToBoundsProperty, value); }
    }

    [ContentProperty("Children")]
    public abstract class Layout<T> : Layout where T : View
    {
        ElementCollection<T> _children;
        public IList<T> Children => _children ?? (_children = new ElementCollection<T>(this));
        internal override IEnumerable<Element> VisualChildren => (IEnumerable<Element>)_children ?? Enumerable.Empty<Element>();
    }

    public class StackLayout : Layout<View>
    {
        public static readonly BindableProperty OrientationProperty = BindableProperty.Create("Orientation", typeof(StackOrientation), typeof(StackLayout), StackOrientation.Vertical);
        public static readonly BindableProperty SpacingProperty = BindableProperty.Create("Spacing", typeof(double), typeof(StackLayout), 6d);
        public StackOrientation Orientation { get => (StackOrientation)GetValue(OrientationProperty); set => SetValue(OrientationProperty, value); }
        public double Spacing { get => (double)GetValue(SpacingProperty); set => SetValue(SpacingProperty, value); }
    }

    public sealed class RowDefinition : BindableObject
    {
        public static readonly BindableProperty HeightProperty = BindableProperty.Create("Height", typeof(GridLength), typeof(RowDefinition), GridLength.Star);
        public GridLength Height { get => (GridLength)GetValue(HeightProperty); set => SetValue(HeightProperty, value); }
    }

    public sealed class ColumnDefinition : BindableObject
    {
        public static readonly BindableProperty WidthProperty = BindableProperty.Create("Width", typeof(GridLength), typeof(ColumnDefinition), GridLength.Star);
        public GridLength Width { get => (GridLength)GetValue(WidthProperty); set => SetValue(WidthProperty, value); }
    }

    public sealed class RowDefinitionCollection : ObservableCollection<RowDefinition> { }
    public sealed class ColumnDefinitionCollection : ObservableCollection<ColumnDefinition> { }

    public class Grid : Layout<View>
    {
        public static readonly BindableProperty RowProperty = BindableProperty.CreateAttached("Row", typeof(int), typeof(Grid), 0);
        public static readonly BindableProperty ColumnProperty = BindableProperty.CreateAttached("Column", typeof(int), typeof(Grid), 0);
        /// <summary>
        /// Unlike Xamarin.Forms, this stub's Grid has no ColumnSpan attached property, so children
        /// can span rows but not columns.
        /// </summary>
        public static readonly BindableProperty RowSpanProperty = BindableProperty.CreateAttached("RowSpan", typeof(int), typeof(Grid), 1);
        public static readonly BindableProperty RowSpacingProperty = BindableProperty.Create("RowSpacing", typeof(double), typeof(Grid), 6d);
        public static readonly BindableProperty ColumnSpacingProperty = BindableProperty.Create("ColumnSpacing", typeof(double), typeof(Grid), 6d);
        public static readonly BindableProperty RowDefinitionsProperty = BindableProperty.Create("RowDefinitions", typeof(RowDefinitionCollection), typeof(Grid), null,
            defaultValueCreator: b => new RowDefinitionCollection());
        public static readonly BindableProperty ColumnDefinitionsProperty = BindableProperty.Create("ColumnDefinitions", typeof(ColumnDefinitionCollection), typeof(Grid), null,
            defaultValueCreator: b => new ColumnDefinitionCollection());

        public static int GetRow(BindableObject bindable) => (int)bindable.GetValue(RowProperty);
        public static void SetRow(BindableObject bindable, int value) => bindable.SetValue(RowProperty, value);
        public static int GetColumn(BindableObject bindable) => (int)bindable.GetValue(ColumnProperty);
        public static void SetColumn(BindableObject bindable, int value) => bindable.SetValue(ColumnProperty, value);
        public static int GetRowSpan(BindableObject bindable) => (int)bindable.GetValue(RowSpanProperty);
        public static void SetRowSpan(BindableObject bindable, int value) => bindable.SetValue(RowSpanProperty, value);

        public double RowSpacing { get => (double)GetValue(RowSpacingProperty); set => SetValue(RowSpacingProperty, value); }
        public double ColumnSpacing { get => (double)GetValue(ColumnSpacingProperty); set => SetValue(ColumnSpacingProperty, value); }
        public RowDefinitionCollection RowDefinitions { get => (RowDefinitionCollection)GetValue(RowDefinitionsProperty); set => SetValue(RowDefinitionsProperty, value); }
        public ColumnDefinitionCollection ColumnDefinitions { get => (ColumnDefinitionCollection)GetValue(ColumnDefinitionsProperty); set => SetValue(ColumnDefinitionsProperty, value); }

        // reading order for the console: by row, then column
        internal override IEnumerable<Element> VisualChildren => Children.Select((c, i) => (c, i)).OrderBy(x => GetRow(x.c)).ThenBy(x => GetColumn(x.c)).ThenBy(x => x.i).Select(x => (Element)x.c);
    }

    public class AbsoluteLayout : Layout<View>
    {
        public interface IAbsoluteList<T> : IList<T> where T : View
        {
            void Add(View view, Rectangle bounds, AbsoluteLayoutFlags flags = AbsoluteLayoutFlags.None);
        }

        sealed class AbsoluteList : IAbsoluteList<View>
        {
            readonly IList<View> _inner;
            public AbsoluteList(IList<View> inner) { _inner = inner; }
            public void Add(View view, Rectangle bounds, AbsoluteLayoutFlags flags = AbsoluteLayoutFlags.None)
            {
                SetLayoutBounds(view, bounds); SetLayoutFlags(view, flags); _inner.Add(view);
            }
            public View this[int index] { get => _inner[index]; set => _inner[index] = value; }
            public int Count => _inner.Count;
            public bool IsReadOnly => false;
            public void Add(View item) => _inner.Add(item);
            public void Clear() => _inner.Clear();
            public bool Contains(View item) => _inner.Contains(item);
            public void CopyTo(View[] array, int arrayIndex) => _inner.CopyTo(array, arrayIndex);
            public IEnumerator<View> GetEnumerator() => _inner.GetEnumerator();
            public int IndexOf(View item) => _inner.IndexOf(item);
            public void Insert(int index, View item) => _inner.Insert(index, item);
            public bool Remove(View item) => _inner.Remove(item);
            public void RemoveAt(int index) => _inner.RemoveAt(index);
            IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
        }

        public static readonly BindableProperty LayoutBoundsProperty = BindableProperty.CreateAttached("LayoutBounds", typeof(Rectangle), typeof(AbsoluteLayout), new Rectangle(0, 0, AutoSize, AutoSize));
        public static readonly BindableProperty LayoutFlagsProperty = BindableProperty.CreateAttached("LayoutFlags", typeof(AbsoluteLayoutFlags), typeof(AbsoluteLayout), AbsoluteLayoutFlags.None);
        public static double AutoSize => -1;

        AbsoluteList _list;
        public new IAbsoluteList<View> Children => _list ?? (_list = new AbsoluteList(base.Children));

        public static Rectangle GetLayoutBounds(BindableObject bindable) => (Rectangle)bindable.GetValue(LayoutBoundsProperty);
        public static void SetLayoutBounds(BindableObject bindable, Rectangle bounds) => bindable.SetValue(LayoutBoundsProperty, bounds);
        public static AbsoluteLayoutFlags GetLayoutFlags(BindableObject bindable) => (AbsoluteLayoutFlags)bindable.GetValue(LayoutFlagsProperty);
        public static void SetLayoutFlags(BindableObject bindable, AbsoluteLayoutFlags flags) => bindable.SetValue(LayoutFlagsProperty, flags);
    }

    public sealed class Constraint
    {
        readonly Func<RelativeLayout, double> _measure;
        Constraint(Func<RelativeLayout, double> measure) { _measure = measure; }
        public static Constraint Constant(double size) => new Constraint(_ => size);
        public static Constraint RelativeToParent(Func<RelativeLayout, double> measure) => new Constraint(measure);
        public static Constraint RelativeToView(View view, Func<RelativeLayout, View, double> measure) => new Constraint(p => measure(p, view));
        internal double Compute(RelativeLayout parent) => _measure(parent);
    }

    public class ConstraintExpression : IMarkupExtension<Constraint>
    {
        public double Constant { get; set; }
        public string ElementName { get; set; }
        public double Factor { get; set; }
        public string Property { get; set; }
        public ConstraintType Type { get; set; }

        public Constraint ProvideValue(IServiceProvider serviceProvider)
        {
            // Only the name "Height" reads Height; any other Property, such as "X" or "Y", reads
            // Width in this stub, whereas Xamarin.Forms reads the named property of the element.
            double Of(VisualElement v) => Property == "Height" ? v.Height : v.Width;
            switch (Type)
            {
                case ConstraintType.Constant: return Constraint.Constant(Constant);
                case ConstraintType.RelativeToParent: return Constraint.RelativeToParent(p => Of(p) * Factor + Constant);
                default:
                    var view = (serviceProvider?.GetService(typeof(IReferenceProvider)) as IReferenceProvider)?.FindByName(ElementName) as View;
                    return Constraint.RelativeToView(view, (p, v) => Of(v) * Factor + Constant);
            }
        }

        object IMarkupExtension.ProvideValue(IServiceProvider serviceProvider) => ProvideValue(serviceProvider);
    }

    /// <summary>
    /// Unlike Xamarin.Forms, whose RelativeLayout.Children offers Add overloads that take
    /// constraints, this stub keeps the plain Layout&lt;View&gt; children list, so constraints can
    /// be set only through the attached properties.
    /// </summary>
    public class RelativeLayout : Layout<View>
    {
        public static readonly BindableProperty XConstraintProperty = BindableProperty.CreateAttached("XConstraint", typeof(Constraint), typeof(RelativeLayout), null);
        public static readonly BindableProperty YConstraintProperty = BindableProperty.CreateAttached("YConstraint", typeof(Constraint), typeof(RelativeLayout), null);
        public static readonly BindableProperty WidthConstraintProperty = BindableProperty.CreateAttached("WidthConstraint", typeof(Constraint), typeof(RelativeLayout), null);
        public static readonly BindableProperty HeightConstraintProperty = BindableProperty.CreateAttached("HeightConstraint", typeof(Constraint), typeof(RelativeLayout), null);

        public static Constraint GetXConstraint(BindableObject bindable) => (Constraint)bindable.GetValue(XConstraintProperty);
        public static void SetXConstraint(BindableObject bindable, Constraint value) => bindable.SetValue(XConstraintProperty, value);
        public static Constraint GetYConstraint(BindableObject bindable) => (Constraint)bindable.GetValue(YConstraintProperty);
        public static void SetYConstraint(BindableObject bindable, Constraint value) => bindable.SetValue(YConstraintProperty, value);
        public static Constraint GetWidthConstraint(BindableObject bindable) => (Constraint)bindable.GetValue(WidthConstraintProperty);
        public static void SetWidthConstraint(BindableObject bindable, Constraint value) => bindable.SetValue(WidthConstraintProperty, value);
        public static Constraint GetHeightConstraint(BindableObject bindable) => (Constraint)bindable.GetValue(HeightConstraintProperty);
        public static void SetHeightConstraint(BindableObject bindable, Constraint value) => bindable.SetValue(HeightConstraintProperty, value);
    }

    [ContentProperty("Content")]
    public class ContentView : Layout
    {
        public static readonly BindableProperty ContentProperty = BindableProperty.Create("Content", typeof(View), typeof(ContentView), null,
            propertyChanged: (b, o, n) => { ((Element)b).RemoveLogicalChild((Element)o); ((Element)b).AddLogicalChild((Element)n); });
        public View Content { get => (View)GetValue(ContentProperty); set => SetValue(ContentProperty, value); }
    }

    public class Frame : ContentView
    {
        public static readonly BindableProperty BorderColorProperty = BindableProperty.Create("BorderColor", typeof(Color), typeof(Frame), Color.Default);
        public static readonly BindableProperty HasShadowProperty = BindableProperty.Create("HasShadow", typeof(bool), typeof(Frame), true);
        public static readonly BindableProperty CornerRadiusProperty = BindableProperty.Create("CornerRadius", typeof(float), typeof(Frame), -1f);
        public Frame() { Padding = new Thickness(20); }
        public Color BorderColor { get => (Color)GetValue(BorderColorProperty); set => SetValue(BorderColorProperty, value); }
        public bool HasShadow { get => (bool)GetValue(HasShadowProperty); set => SetValue(HasShadowProperty, value); }
        public float CornerRadius { get => (float)GetValue(CornerRadiusProperty); set => SetValue(CornerRadiusProperty, value); }
    }

    public class ScrolledEventArgs : EventArgs
    {
        public ScrolledEventArgs(double x, double y) { ScrollX = x; ScrollY = y; }
        public double ScrollX { get; }
        public double ScrollY { get; }
    }

    [ContentProperty("Content")]
    public class ScrollView : Layout
    {
        public static readonly BindableProperty ContentProperty = BindableProperty.Create("Content", typeof(View), typeof(ScrollView), null,
            propertyChanged: (b, o, n) => { ((Element)b).RemoveLogicalChild((Element)o); ((Element)b).AddLogicalChild((Element)n); });
        public static readonly BindableProperty OrientationProperty = BindableProperty.Create("Orientation", typeof(ScrollOrientation), typeof(ScrollView), ScrollOrientation.Vertical);
        public static readonly BindableProperty HorizontalScrollBarVisibilityProperty = BindableProperty.Create("HorizontalScrollBarVisibility", typeof(ScrollBarVisibility), typeof(ScrollView), ScrollBarVisibility.Default);

        public View Content { get => (View)GetValue(ContentProperty); set => SetValue(ContentProperty, value); }
        public ScrollOrientation Orientation { get => (ScrollOrientation)GetValue(OrientationProperty); set => SetValue(OrientationProperty, value); }
        public ScrollBarVisibility HorizontalScrollBarVisibility { get => (ScrollBarVisibility)GetValue(HorizontalScrollBarVisibilityProperty); set => SetValue(HorizontalScrollBarVisibilityProperty, value); }
        /// <summary>
        /// Nothing in this stub raises Scrolled, while Xamarin.Forms raises it as the content
        /// scrolls; ScrollToAsync is also absent here.
        /// </summary>
        public event EventHandler<ScrolledEventArgs> Scrolled;
    }

    // shows the templated page's Content inside its ControlTemplate
    public class ContentPresenter : Layout
    {
        public static readonly BindableProperty ContentProperty = BindableProperty.Create("Content", typeof(View), typeof(ContentPresenter), null);
        public View Content { get => (View)GetValue(ContentProperty); set => SetValue(ContentProperty, value); }

        internal override IEnumerable<Element> VisualChildren
        {
            get
            {
                // With no Content set, only ContentPage ancestors are searched, so a
                // ControlTemplate on a ContentView shows nothing here; in Xamarin.Forms, Content
                // is bound through a TemplateBinding to the templated parent's Content.
                var shown = Content;
                if (shown == null)
                    for (var e = Parent; e != null && shown == null; e = e.Parent)
                        if (e is ContentPage page) shown = page.Content;
                return shown != null ? new Element[] { shown } : Enumerable.Empty<Element>();
            }
        }
    }

    // ItemsSource/ItemTemplate on any Layout<View>: children made from the template, following the collection
    public static class BindableLayout
    {
        /// <summary>
        /// Unlike Xamarin.Forms, this stub has no EmptyView or ItemTemplateSelector attached
        /// properties, though a DataTemplateSelector given as ItemTemplate is still applied to each
        /// item.
        /// </summary>
        public static readonly BindableProperty ItemsSourceProperty = BindableProperty.CreateAttached("ItemsSource", typeof(IEnumerable), typeof(BindableLayout), null,
            propertyChanged: (b, o, n) => Controller(b).SetSource((IEnumerable)o, (IEnumerable)n));
        public static readonly BindableProperty ItemTemplateProperty = BindableProperty.CreateAttached("ItemTemplate", typeof(DataTemplate), typeof(BindableLayout), null,
            propertyChanged: (b, o, n) => Controller(b).Rebuild());
        static readonly BindableProperty ControllerProperty = BindableProperty.CreateAttached("BindableLayoutController", typeof(LayoutController), typeof(BindableLayout), null);

        public static IEnumerable GetItemsSource(BindableObject b) => (IEnumerable)b.GetValue(ItemsSourceProperty);
        public static void SetItemsSource(BindableObject b, IEnumerable value) => b.SetValue(ItemsSourceProperty, value);
        public static DataTemplate GetItemTemplate(BindableObject b) => (DataTemplate)b.GetValue(ItemTemplateProperty);
        public static void SetItemTemplate(BindableObject b, DataTemplate value) => b.SetValue(ItemTemplateProperty, value);

        static LayoutController Controller(BindableObject b)
        {
            var c = (LayoutController)b.GetValue(ControllerProperty);
            if (c == null) b.SetValue(ControllerProperty, c = new LayoutController((Layout<View>)b));
            return c;
        }

        sealed class LayoutController
        {
            readonly Layout<View> _layout;
            IEnumerable _source;
            public LayoutController(Layout<View> layout) { _layout = layout; }

            public void SetSource(IEnumerable oldSource, IEnumerable newSource)
            {
                if (oldSource is INotifyCollectionChanged o) o.CollectionChanged -= Changed;
                _source = newSource;
                if (newSource is INotifyCollectionChanged n) n.CollectionChanged += Changed;
                Rebuild();
            }

            void Changed(object sender, NotifyCollectionChangedEventArgs e) => Device.OnMainThread(Rebuild);

            public void Rebuild()
            {
                // Each call clears and recreates every child, so any collection change replaces
                // all item views; Xamarin.Forms applies adds, removes and moves only to the
                // affected children.
                _layout.Children.Clear();
                if (_source == null) return;
                foreach (var item in _source.Cast<object>().ToList()) _layout.Children.Add(Create(item));
            }

            View Create(object item)
            {
                DataTemplate template = GetItemTemplate(_layout);
                if (template is DataTemplateSelector sel) template = sel.SelectTemplate(item, _layout);
                View view = template?.CreateContent() as View ?? new Label { Text = item?.ToString() };
                view.BindingContext = item;
                return view;
            }
        }
    }
}
