using Newtonsoft.Json;
using RaldeVik.Shared.Model.DB;

namespace RaldeVik.Shared.Model
{
    /// <summary>
    /// A message the server keeps (common/message).
    /// </summary>
    public class ServerCommonMessage
    {
        public int Id { get; set; }

        public ServerMessageType Type { get; set; }

        [JsonProperty("from_user")]
        public string FromUser { get; set; }

        /// <summary>
        /// Unix seconds.
        /// </summary>
        [JsonProperty("send_time")]
        public long SendTime { get; set; }

        /// <summary>
        /// Plain text, or the JSON of the details the message carries.
        /// </summary>
        public string Content { get; set; }
    }
}
