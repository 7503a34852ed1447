using System.ComponentModel;

namespace RaldeVik.Teacher
{
    /// <summary>
    /// A goods item of the batch subscription. NoSubscribe stays true until the student is found
    /// to have it; only those items can be unchecked and bought.
    /// </summary>
    public class SubcribeGoodsItem : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public int GoodsId { get; set; }

        public string GoodsCode { get; set; }

        public string GoodsName { get; set; }

        private bool _noSubscribe = true;
        public bool NoSubscribe
        {
            get => _noSubscribe;
            set
            {
                if (_noSubscribe == value)
                    return;
                _noSubscribe = value;
                RaisePropertyChanged(nameof(NoSubscribe));
            }
        }

        private bool _selected;
        public bool Selected
        {
            get => _selected;
            set
            {
                if (_selected == value)
                    return;
                _selected = value;
                RaisePropertyChanged(nameof(Selected));
            }
        }

        private void RaisePropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
