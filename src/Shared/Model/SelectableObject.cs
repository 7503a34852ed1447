using System.Collections.Generic;
using System.ComponentModel;

namespace RaldeVik.Shared.Model
{
    /// <summary>
    /// A list item that can be selected, or stand as the "add" tile of a list.
    /// </summary>
    public class SelectableObject : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        private bool _isSelected;
        public bool IsSelected
        {
            get => _isSelected;
            set => Set(ref _isSelected, value, nameof(IsSelected));
        }

        private bool _isAdd;
        public bool IsAdd
        {
            get => _isAdd;
            set => Set(ref _isAdd, value, nameof(IsAdd));
        }

        /// <summary>
        /// Stores the value and raises PropertyChanged when it differs.
        /// </summary>
        protected bool Set<T>(ref T field, T value, string propertyName)
        {
            if (EqualityComparer<T>.Default.Equals(field, value))
            {
                return false;
            }
            field = value;
            RaisePropertyChanged(propertyName);
            return true;
        }

        protected void RaisePropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
