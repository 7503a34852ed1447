// Replaces Syncfusion.DataSource's DataSource: the view of a list's source that a list shows,
// filtered by Filter and grouped by the first GroupDescriptor. It follows the source's
// INotifyCollectionChanged; Filter takes effect on RefreshFilter().
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using Syncfusion.DataSource.Extensions;

namespace Syncfusion.DataSource
{
    public class DataSource
    {
        private IEnumerable _source;
        private List<object> _items = new List<object>();
        private List<GroupResult> _groups = new List<GroupResult>();

        public DataSource()
        {
            GroupDescriptors.CollectionChanged += (s, e) => Refresh();
        }

        /// <summary>
        /// The items shown, as the list's ItemsSource gives them.
        /// </summary>
        public IEnumerable Source
        {
            get => _source;
            set
            {
                if (_source is INotifyCollectionChanged oldSource)
                {
                    oldSource.CollectionChanged -= OnSourceCollectionChanged;
                }
                _source = value;
                if (_source is INotifyCollectionChanged newSource)
                {
                    newSource.CollectionChanged += OnSourceCollectionChanged;
                }
                Refresh();
            }
        }

        public ObservableCollection<GroupDescriptor> GroupDescriptors { get; } = new ObservableCollection<GroupDescriptor>();

        public Predicate<object> Filter { get; set; }

        /// <summary>
        /// The source items that pass the filter, in display order (grouped when grouping).
        /// </summary>
        public IReadOnlyList<object> Items => _items;

        public IReadOnlyList<GroupResult> Groups => _groups;

        /// <summary>
        /// The rows a list shows: each group's header (its GroupResult) followed by its items while
        /// expanded; the filtered items alone when not grouping.
        /// </summary>
        public ObservableCollection<object> DisplayItems { get; } = new ObservableCollection<object>();

        public void RefreshFilter()
        {
            Refresh();
        }

        private void OnSourceCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            Refresh();
        }

        private void Refresh()
        {
            var filter = Filter;
            var items = (_source?.Cast<object>() ?? Enumerable.Empty<object>()).Where(item => filter == null || filter(item)).ToList();
            var propertyName = GroupDescriptors.FirstOrDefault()?.PropertyName;
            foreach (var group in _groups)
            {
                group.PropertyChanged -= OnGroupPropertyChanged;
            }
            var groups = new List<GroupResult>();
            if (!string.IsNullOrEmpty(propertyName))
            {
                foreach (var item in items)
                {
                    var key = item?.GetType().GetProperty(propertyName)?.GetValue(item);
                    var group = groups.FirstOrDefault(g => Equals(g.Key, key));
                    if (group == null)
                    {
                        // A group keeps its expanded state across refreshes.
                        group = new GroupResult(key) { IsExpand = _groups.FirstOrDefault(g => Equals(g.Key, key))?.IsExpand ?? true };
                        groups.Add(group);
                    }
                    group.Items.Add(item);
                }
                items = groups.SelectMany(g => g.Items).ToList();
            }
            foreach (var group in groups)
            {
                group.PropertyChanged += OnGroupPropertyChanged;
            }
            _items = items;
            _groups = groups;
            UpdateDisplayItems();
        }

        private void OnGroupPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            UpdateDisplayItems();
        }

        private void UpdateDisplayItems()
        {
            DisplayItems.Clear();
            if (string.IsNullOrEmpty(GroupDescriptors.FirstOrDefault()?.PropertyName))
            {
                _items.ForEach(DisplayItems.Add);
                return;
            }
            foreach (var group in _groups)
            {
                DisplayItems.Add(group);
                if (group.IsExpand)
                {
                    group.Items.ForEach(DisplayItems.Add);
                }
            }
        }
    }
}
