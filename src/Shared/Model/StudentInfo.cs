using Newtonsoft.Json;

namespace RaldeVik.Shared.Model
{
    /// <summary>
    /// A student of a class as class/info (op 2) sends it.
    /// </summary>
    public class StudentInfo : SelectableObject
    {
        public string Id { get; set; }

        public string Username { get; set; }

        /// <summary>
        /// The name the class shows for the student.
        /// </summary>
        public string Remark { get; set; }

        /// <summary>
        /// A null head_url in the JSON is ignored, so the default avatar stays.
        /// </summary>
        [JsonProperty(PropertyName = "head_url", NullValueHandling = NullValueHandling.Ignore)]
        public string HeadImage { get; set; } = "default_avatar.png";

        public int Points { get; set; }

        [JsonIgnore]
        public string PointsFormat => $"{Points}积分";
    }
}
