// Replaces Syncfusion's SfListView: a Xamarin.Forms CollectionView over its DataSource's rows
// (filtered, grouped under group headers that expand and collapse on a tap), in one column or a
// GridLayout, with header and footer, selection, a right swipe template (a SwipeView) and the item
// events. RaiseItemTapped, RaiseSwipeStarted and RaiseItemAppearing do what a finger and scrolling
// do on a phone.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Syncfusion.DataSource.Extensions;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace Syncfusion.ListView.XForms
{
    public class SfListView : ContentView
    {
        public static readonly BindableProperty ItemsSourceProperty = BindableProperty.Create(nameof(ItemsSource), typeof(IEnumerable), typeof(SfListView), null,
            propertyChanged: (b, o, n) => ((SfListView)b).DataSource.Source = (IEnumerable)n);

        public static readonly BindableProperty SelectedItemProperty = BindableProperty.Create(nameof(SelectedItem), typeof(object), typeof(SfListView), null, BindingMode.TwoWay,
            propertyChanged: (b, o, n) => ((SfListView)b).OnSelectedItemChanged(n));

        private readonly CollectionView _view;
        private readonly List<object> _selectedItems = new List<object>();
        private DataSource.DataSource _dataSource;
        private GridLayout _layoutManager;
        private DataTemplate _headerTemplate, _footerTemplate;
        private double _headerSize, _footerSize;
        private SwipeView _openSwipe;
        private int _firstVisible, _lastVisible = -1;

        public SfListView()
        {
            _view = new CollectionView
            {
                SelectionMode = Xamarin.Forms.SelectionMode.None,
                ItemTemplate = new DataTemplate(() => new ListItemCell(this))
            };
            _view.Scrolled += OnScrolled;
            Content = _view;
            DataSource = new DataSource.DataSource();
        }

        public event EventHandler<ItemTappedEventArgs> ItemTapped;
        public event EventHandler<ItemAppearingEventArgs> ItemAppearing;
        public event EventHandler<ItemDisappearingEventArgs> ItemDisappearing;
        public event EventHandler<SwipeStartedEventArgs> SwipeStarted;

        /// <summary>
        /// This is internal only; Syncfusion's list raises public SelectionChanging and
        /// SelectionChanged events with the added and removed items, and this list never raises
        /// them.
        /// </summary>
        internal event Action SelectionChanged;

        public IEnumerable ItemsSource
        {
            get => (IEnumerable)GetValue(ItemsSourceProperty);
            set => SetValue(ItemsSourceProperty, value);
        }

        public object SelectedItem
        {
            get => GetValue(SelectedItemProperty);
            set => SetValue(SelectedItemProperty, value);
        }

        /// <summary>
        /// What the list shows of ItemsSource; never null.
        /// </summary>
        public DataSource.DataSource DataSource
        {
            get => _dataSource;
            set
            {
                if (_dataSource != null)
                {
                    _dataSource.Source = null;
                }
                _dataSource = value ?? new DataSource.DataSource();
                _dataSource.Source = ItemsSource;
                _view.ItemsSource = _dataSource.DisplayItems;
            }
        }

        public SelectionMode SelectionMode { get; set; } = SelectionMode.Single;
        public Color SelectionBackgroundColor { get; set; } = Color.FromHex("#E4E4E4");
        public DataTemplate ItemTemplate { get; set; }
        public DataTemplate SelectedItemTemplate { get; set; }
        public DataTemplate GroupHeaderTemplate { get; set; }
        public DataTemplate RightSwipeTemplate { get; set; }
        public double ItemSize { get; set; } = 40;
        public Thickness ItemSpacing { get; set; }
        public double GroupHeaderSize { get; set; } = 40;
        public bool AllowGroupExpandCollapse { get; set; }
        public bool AllowSwiping { get; set; }
        public double SwipeThreshold { get; set; }
        public double SwipeOffset { get; set; } = 100;

        /// <summary>
        /// Kept for the markup; the header and footer scroll with the items here.
        /// </summary>
        public bool IsStickyHeader { get; set; }
        public bool IsStickyFooter { get; set; }

        public bool IsScrollBarVisible
        {
            get => _view.VerticalScrollBarVisibility != ScrollBarVisibility.Never;
            set => _view.VerticalScrollBarVisibility = value ? ScrollBarVisibility.Default : ScrollBarVisibility.Never;
        }

        /// <summary>
        /// Null lays the items out in one column.
        /// </summary>
        public GridLayout LayoutManager
        {
            get => _layoutManager;
            set
            {
                _layoutManager = value;
                _view.ItemsLayout = value == null ? (IItemsLayout)LinearItemsLayout.Vertical : new GridItemsLayout(Math.Max(1, value.SpanCount), ItemsLayoutOrientation.Vertical);
            }
        }

        public DataTemplate HeaderTemplate
        {
            get => _headerTemplate;
            set => _view.Header = CreateSized(_headerTemplate = value, _headerSize);
        }

        public DataTemplate FooterTemplate
        {
            get => _footerTemplate;
            set => _view.Footer = CreateSized(_footerTemplate = value, _footerSize);
        }

        public double HeaderSize
        {
            get => _headerSize;
            set => SetSize(_view.Header, _headerSize = value);
        }

        public double FooterSize
        {
            get => _footerSize;
            set => SetSize(_view.Footer, _footerSize = value);
        }

        /// <summary>
        /// A tap on a row: a group header expands or collapses its group (AllowGroupExpandCollapse);
        /// an item is selected (toggled in Multiple mode), then ItemTapped is raised.
        /// </summary>
        public void RaiseItemTapped(object item)
        {
            if (item is GroupResult group)
            {
                if (AllowGroupExpandCollapse)
                {
                    group.IsExpand = !group.IsExpand;
                }
                // A tap on a group header ends here without ItemTapped, while Syncfusion raises
                // ItemTapped for group headers too, with the GroupResult as the item data.
                return;
            }
            if (SelectionMode == SelectionMode.Multiple)
            {
                if (!_selectedItems.Remove(item))
                {
                    _selectedItems.Add(item);
                }
                SelectedItem = _selectedItems.LastOrDefault();
                SelectionChanged?.Invoke();
            }
            else
            {
                // Every mode other than Multiple lands here and selects the tapped item, while
                // Syncfusion's None mode selects nothing and its SingleDeselect mode deselects on
                // a second tap.
                SelectedItem = item;
            }
            ItemTapped?.Invoke(this, new ItemTappedEventArgs(item));
        }

        /// <summary>
        /// A swipe starting on the row at index; returns true when it does not go on (swiping is
        /// off, or a SwipeStarted handler cancelled it).
        /// </summary>
        public bool RaiseSwipeStarted(int index)
        {
            var rows = DataSource.DisplayItems;
            if (!AllowSwiping || index < 0 || index >= rows.Count || rows[index] is GroupResult)
            {
                return true;
            }
            var args = new SwipeStartedEventArgs(index, rows[index]);
            SwipeStarted?.Invoke(this, args);
            return args.Cancel;
        }

        public void RaiseItemAppearing(object item)
        {
            ItemAppearing?.Invoke(this, new ItemAppearingEventArgs(item));
        }

        /// <summary>
        /// Closes the item that is swiped open.
        /// </summary>
        public void ResetSwipe(bool animate = true)
        {
            _openSwipe?.Close(animate);
            _openSwipe = null;
        }

        internal bool IsSelected(object item)
        {
            return SelectionMode == SelectionMode.Multiple ? _selectedItems.Contains(item) : item != null && Equals(SelectedItem, item);
        }

        internal DataTemplate TemplateFor(object item, bool selected)
        {
            var template = item is GroupResult ? GroupHeaderTemplate : selected && SelectedItemTemplate != null ? SelectedItemTemplate : ItemTemplate;
            return template is DataTemplateSelector selector ? selector.SelectTemplate(item, this) : template;
        }

        internal View WrapInSwipeView(View itemView, BindableObject row)
        {
            var actions = CreateView(RightSwipeTemplate) ?? new ContentView();
            actions.WidthRequest = SwipeOffset;
            var swipe = new SwipeView
            {
                Content = itemView,
                Threshold = SwipeThreshold,
                RightItems = new SwipeItems { new SwipeItemView { Content = actions } }
            };
            swipe.SwipeStarted += (s, e) =>
            {
                if (RaiseSwipeStarted(DataSource.DisplayItems.IndexOf(row.BindingContext)))
                {
                    swipe.Close(false);
                    return;
                }
                if (_openSwipe != swipe)
                {
                    ResetSwipe();
                    _openSwipe = swipe;
                }
            };
            return swipe;
        }

        /// <summary>
        /// The template's view; an empty template gives none.
        /// </summary>
        internal static View CreateView(DataTemplate template)
        {
#pragma warning disable CS0612 // IDataTemplate is the only public way to see an empty template.
            var content = ((IDataTemplate)template)?.LoadTemplate == null ? null : template.CreateContent();
#pragma warning restore CS0612
            return content as View ?? (content as ViewCell)?.View;
        }

        /// <summary>
        /// A header or footer view, bound like the list itself (to the page's model).
        /// </summary>
        private View CreateSized(DataTemplate template, double size)
        {
            var view = CreateView(template);
            SetSize(view, size);
            if (view != null)
            {
                SetInheritedBindingContext(view, BindingContext);
            }
            return view;
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            foreach (var view in new[] { _view.Header, _view.Footer }.OfType<View>())
            {
                SetInheritedBindingContext(view, BindingContext);
            }
        }

        private static void SetSize(object view, double size)
        {
            if (view is View v && size > 0)
            {
                v.HeightRequest = size;
            }
        }

        private void OnSelectedItemChanged(object item)
        {
            if (SelectionMode == SelectionMode.Multiple && item == null)
            {
                _selectedItems.Clear();
            }
            SelectionChanged?.Invoke();
        }

        /// <summary>
        /// Raises ItemAppearing and ItemDisappearing for the items that scroll into and out of view.
        /// </summary>
        private void OnScrolled(object sender, ItemsViewScrolledEventArgs e)
        {
            var rows = DataSource.DisplayItems;
            for (int i = _firstVisible; i <= _lastVisible && i < rows.Count; i++)
            {
                if ((i < e.FirstVisibleItemIndex || i > e.LastVisibleItemIndex) && !(rows[i] is GroupResult))
                {
                    ItemDisappearing?.Invoke(this, new ItemDisappearingEventArgs(rows[i]));
                }
            }
            for (int i = Math.Max(0, e.FirstVisibleItemIndex); i <= e.LastVisibleItemIndex && i < rows.Count; i++)
            {
                if ((i < _firstVisible || i > _lastVisible) && !(rows[i] is GroupResult))
                {
                    RaiseItemAppearing(rows[i]);
                }
            }
            _firstVisible = e.FirstVisibleItemIndex;
            _lastVisible = e.LastVisibleItemIndex;
        }

        /// <summary>
        /// One row of the list: the item's (or group header's) template view, sized, spaced, shaded
        /// when selected, and tappable.
        /// </summary>
        private sealed class ListItemCell : ContentView
        {
            private readonly SfListView _list;
            private DataTemplate _template;

            public ListItemCell(SfListView list)
            {
                _list = list;
                _list.SelectionChanged += Refresh;
                GestureRecognizers.Add(new TapGestureRecognizer { Command = new Command(() => _list.RaiseItemTapped(BindingContext)) });
            }

            protected override void OnBindingContextChanged()
            {
                base.OnBindingContextChanged();
                Refresh();
            }

            private void Refresh()
            {
                var item = BindingContext;
                var isGroup = item is GroupResult;
                var selected = !isGroup && _list.IsSelected(item);
                var template = _list.TemplateFor(item, selected);
                if (template != _template || Content == null)
                {
                    _template = template;
                    var view = CreateView(template) ?? new ContentView();
                    Content = isGroup || _list.RightSwipeTemplate == null ? view : _list.WrapInSwipeView(view, this);
                }
                // Rows always take the fixed ItemSize or GroupHeaderSize, while Syncfusion's
                // AutoFitMode can size a row to its content.
                HeightRequest = isGroup ? _list.GroupHeaderSize : _list.ItemSize;
                Padding = isGroup ? new Thickness(0) : _list.ItemSpacing;
                BackgroundColor = selected ? _list.SelectionBackgroundColor : Color.Transparent;
            }
        }
    }
}
