/*
 * Every property change rebuilds the whole grid through Build. Build clears children and
 * definitions, adds one star column per column and appends a row whenever an item starts a new
 * one. Items fill left to right, then top to bottom. Each view is made from the template with the
 * item as its binding context. The source is enumerated once per build, so edits to the collection
 * show only after one of the properties is set again.
 */
using System.Collections;
using Xamarin.Forms;

namespace RaldeVik.Shared.Control
{
    /// <summary>
    /// Lays the items out row by row in ColumnCount equal columns, each from ItemTemplate, rows
    /// RowHeight high (or sized to their items when it's not set).
    /// </summary>
    public class ListWithGridLayout : Grid
    {
        public static readonly BindableProperty ColumnCountProperty = BindableProperty.Create("ColumnCount", typeof(int), typeof(ListWithGridLayout), 1, propertyChanged: OnLayoutChanged);
        public static readonly BindableProperty ItemsSourceProperty = BindableProperty.Create("ItemsSource", typeof(IEnumerable), typeof(ListWithGridLayout), null, propertyChanged: OnLayoutChanged);
        public static readonly BindableProperty ItemTemplateProperty = BindableProperty.Create("ItemTemplate", typeof(DataTemplate), typeof(ListWithGridLayout), null, propertyChanged: OnLayoutChanged);
        public static readonly BindableProperty RowHeightProperty = BindableProperty.Create("RowHeight", typeof(double), typeof(ListWithGridLayout), -1d, propertyChanged: OnLayoutChanged);

        public int ColumnCount
        {
            get => (int)GetValue(ColumnCountProperty);
            set => SetValue(ColumnCountProperty, value);
        }

        public IEnumerable ItemsSource
        {
            get => (IEnumerable)GetValue(ItemsSourceProperty);
            set => SetValue(ItemsSourceProperty, value);
        }

        public DataTemplate ItemTemplate
        {
            get => (DataTemplate)GetValue(ItemTemplateProperty);
            set => SetValue(ItemTemplateProperty, value);
        }

        public double RowHeight
        {
            get => (double)GetValue(RowHeightProperty);
            set => SetValue(RowHeightProperty, value);
        }

        private static void OnLayoutChanged(BindableObject bindable, object oldValue, object newValue)
        {
            ((ListWithGridLayout)bindable).Build();
        }

        private void Build()
        {
            // Clearing first means a null source or template leaves an empty grid, not the
            // previous items.
            Children.Clear();
            ColumnDefinitions.Clear();
            RowDefinitions.Clear();
            if (ItemsSource == null || ItemTemplate == null)
            {
                return;
            }
            // A zero or negative count falls back to one column, which also keeps the modulo and
            // division below from dividing by zero.
            int columns = ColumnCount > 0 ? ColumnCount : 1;
            for (int c = 0; c < columns; c++)
            {
                ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            }
            int i = 0;
            foreach (object item in ItemsSource)
            {
                // A new row starts at every multiple of the column count; with 5 items and 2
                // columns, rows are added at items 0, 2 and 4.
                if (i % columns == 0)
                {
                    // Only a positive RowHeight is used; the default -1 gives auto-sized rows.
                    RowDefinitions.Add(new RowDefinition { Height = RowHeight > 0 ? new GridLength(RowHeight) : GridLength.Auto });
                }
                // The template's root must be a View, or the cast throws.
                var view = (View)ItemTemplate.CreateContent();
                view.BindingContext = item;
                // Column is i % columns and row is i / columns, so item 3 in a two-column layout
                // lands in column 1, row 1.
                Children.Add(view, i % columns, i / columns);
                i++;
            }
        }
    }
}
