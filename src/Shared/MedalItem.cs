/*
 * A bindable view model whose MedalOpacity follows IsGetted, so a view can bind to either.
 */
using System.ComponentModel;

namespace RaldeVik.Shared
{
    /// <summary>
    /// One medal of the user's page: faded until it is earned.
    /// </summary>
    public class MedalItem : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public string MedalImage { get; set; }

        private bool _isGetted;
        public bool IsGetted
        {
            get => _isGetted;
            set
            {
                if (_isGetted == value)
                    return;
                _isGetted = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsGetted)));
                // MedalOpacity has no setter, so its change is raised here: false gives 0.3, true
                // gives 1.
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(MedalOpacity)));
            }
        }

        public double MedalOpacity => IsGetted ? 1 : 0.3;
    }
}
