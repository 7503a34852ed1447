/*
 * Every property writes through the base class's Set with its own name. Only HeadImage and
 * SchoolName carry JSON names; the others match the JSON keys by property name.
 */
using Newtonsoft.Json;
using RaldeVik.Shared.Model;

namespace RaldeVik.Shared
{
    /// <summary>
    /// A teacher as teacher/info, teacher/search and the team lists send it.
    /// </summary>
    public class TeacherInfo : SelectableObject
    {
        private string _id;
        public string Id
        {
            get => _id;
            set => Set(ref _id, value, nameof(Id));
        }

        private string _name;
        public string Name
        {
            get => _name;
            set => Set(ref _name, value, nameof(Name));
        }

        private string _username;
        public string Username
        {
            get => _username;
            set => Set(ref _username, value, nameof(Username));
        }

        /// <summary>
        /// Only null is skipped: an empty head_url from the server still replaces this default.
        /// </summary>
        private string _headImage = "default_avatar.png";
        /// <summary>
        /// A null head_url in the JSON is ignored, so the default avatar stays.
        /// </summary>
        [JsonProperty(PropertyName = "head_url", NullValueHandling = NullValueHandling.Ignore)]
        public string HeadImage
        {
            get => _headImage;
            set => Set(ref _headImage, value, nameof(HeadImage));
        }

        private string _schoolName;
        [JsonProperty("school_name")]
        public string SchoolName
        {
            get => _schoolName;
            set => Set(ref _schoolName, value, nameof(SchoolName));
        }

        private string _role;
        /// <summary>
        /// Read by name from JSON when present; the classes page also sets it to mark the logged-in
        /// teacher.
        /// </summary>
        public string Role
        {
            get => _role;
            set => Set(ref _role, value, nameof(Role));
        }

        private int _points;
        public int Points
        {
            get => _points;
            set => Set(ref _points, value, nameof(Points));
        }
    }
}
