// Replaces Syncfusion.DataSource's GroupResult: one group of a DataSource, the binding context of a
// list's group header (Key, IsExpand).
using System.Collections.Generic;
using System.ComponentModel;

namespace Syncfusion.DataSource.Extensions
{
    public class GroupResult : INotifyPropertyChanged
    {
        private bool _isExpand = true;

        public GroupResult(object key)
        {
            Key = key;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The grouped property's value shared by the group's items.
        /// </summary>
        public object Key { get; }

        public List<object> Items { get; } = new List<object>();

        /// <summary>
        /// A collapsed group shows its header only.
        /// </summary>
        public bool IsExpand
        {
            get => _isExpand;
            set
            {
                if (_isExpand == value)
                {
                    return;
                }
                _isExpand = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsExpand)));
            }
        }
    }
}
