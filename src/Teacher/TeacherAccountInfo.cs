/*
 * A bindable row for one teacher account in the resubscribe list, which can be selected through
 * its SelectableObject base. The JSON keys head_url and term_date map to HeadImage and TermDate,
 * and the other properties map by their own names.
 */
using Newtonsoft.Json;
using RaldeVik.Shared.Model;

namespace RaldeVik.Teacher
{
    public class TeacherAccountInfo : SelectableObject
    {
        string _id;
        string _headImage = "default_avatar.png";
        string _username;
        string _name;
        string _termDate;

        public string Id
        {
            get => _id;
            set => Set(ref _id, value, nameof(Id));
        }

        /// <summary>
        /// A null in the JSON is skipped, so the default avatar stays when the server sends none.
        /// </summary>
        [JsonProperty(PropertyName = "head_url", NullValueHandling = NullValueHandling.Ignore)]
        public string HeadImage
        {
            get => _headImage;
            set => Set(ref _headImage, value, nameof(HeadImage));
        }

        public string UserName
        {
            get => _username;
            set => Set(ref _username, value, nameof(UserName));
        }

        public string Name
        {
            get => _name;
            set => Set(ref _name, value, nameof(Name));
        }

        [JsonProperty(PropertyName = "term_date")]
        public string TermDate
        {
            get => _termDate;
            set => Set(ref _termDate, value, nameof(TermDate));
        }
    }
}
