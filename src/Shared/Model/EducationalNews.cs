using Newtonsoft.Json;

namespace RaldeVik.Shared.Model
{
    /// <summary>
    /// A class request waiting for the dean (class/man_request).
    /// </summary>
    public class EducationalNews
    {
        public int Id { get; set; }

        /// <summary>
        /// 1 upgrade, 2 transfer, 3 delete.
        /// </summary>
        [JsonProperty("op_code")]
        public int OPCode { get; set; }

        [JsonProperty("news_detail")]
        public string NewsDetail { get; set; }

        /// <summary>
        /// Unix seconds.
        /// </summary>
        [JsonProperty("send_time")]
        public long SendTime { get; set; }
    }
}
