// Replaces the small types of Syncfusion's SfListView: the selection modes, the grid layout and the
// event arguments of its item events.
using System;
using System.ComponentModel;

namespace Syncfusion.ListView.XForms
{
    public enum SelectionMode
    {
        Single,
        Multiple
    }

    /// <summary>
    /// Lays the items out SpanCount to a row.
    /// </summary>
    public class GridLayout
    {
        public int SpanCount { get; set; } = 1;
    }

    public class ItemTappedEventArgs : EventArgs
    {
        public ItemTappedEventArgs(object itemData)
        {
            ItemData = itemData;
        }

        public object ItemData { get; }
    }

    public class ItemAppearingEventArgs : EventArgs
    {
        public ItemAppearingEventArgs(object itemData)
        {
            ItemData = itemData;
        }

        public object ItemData { get; }
    }

    public class ItemDisappearingEventArgs : EventArgs
    {
        public ItemDisappearingEventArgs(object itemData)
        {
            ItemData = itemData;
        }

        public object ItemData { get; }
    }

    /// <summary>
    /// Setting Cancel keeps the item from swiping open.
    /// </summary>
    public class SwipeStartedEventArgs : CancelEventArgs
    {
        public SwipeStartedEventArgs(int itemIndex, object itemData)
        {
            ItemIndex = itemIndex;
            ItemData = itemData;
        }

        /// <summary>
        /// The item's index among the rows shown.
        /// </summary>
        public int ItemIndex { get; }

        public object ItemData { get; }
    }
}
