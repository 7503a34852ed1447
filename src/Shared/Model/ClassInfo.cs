using System.ComponentModel;
using Newtonsoft.Json;

namespace RaldeVik.Shared.Model
{
    /// <summary>
    /// A class as teacher/class_list and class/info send it.
    /// </summary>
    public class ClassInfo : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public int Id { get; set; }

        [JsonProperty("course_id")]
        public int CourseId { get; set; }

        private string _className;
        [JsonProperty("class_name")]
        public string ClassName
        {
            get => _className;
            set
            {
                if (_className == value)
                    return;
                _className = value;
                RaisePropertyChanged(nameof(ClassName));
            }
        }

        [JsonProperty("school_name")]
        public string SchoolName { get; set; }

        [JsonProperty("current_book")]
        public string CurrentBook { get; set; }

        /// <summary>
        /// 1 for abacus courses, which have the class statistics.
        /// </summary>
        public int Course_type { get; set; }

        private double _gridHeight = -1;
        /// <summary>
        /// Height of the class card; -1 lets the card size itself.
        /// </summary>
        [JsonIgnore]
        public double GridHeight
        {
            get => _gridHeight;
            set
            {
                if (_gridHeight == value)
                    return;
                _gridHeight = value;
                RaisePropertyChanged(nameof(GridHeight));
            }
        }

        private void RaisePropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
