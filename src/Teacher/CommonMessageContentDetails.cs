/*
 * Holds one piece of message content for JSON: an integer type code, text to display, and an
 * attached data string.
 */
using System;
using Newtonsoft.Json;

namespace RaldeVik.Teacher
{
    public class CommonMessageContentDetails
    {
        /// <summary>
        /// Values meant for ContentType; nothing here checks that ContentType holds one of them.
        /// </summary>
        public const int TYPE_TEXT = 0;
        public const int TYPE_URL = 1;
        public const int TYPE_IMAGE = 2;

        [JsonProperty(PropertyName = "content_type", NullValueHandling = NullValueHandling.Ignore)]
        public int ContentType { get; set; }
        /// <summary>
        /// Defaults to empty, so these fields are written; they are omitted only if set to null.
        /// </summary>
        [JsonProperty(PropertyName = "display_content", NullValueHandling = NullValueHandling.Ignore)]
        public String DisplayContent { get; set; } = String.Empty;
        [JsonProperty(PropertyName = "attach_data", NullValueHandling = NullValueHandling.Ignore)]
        public String AttachData { get; set; } = String.Empty;
    }
}
