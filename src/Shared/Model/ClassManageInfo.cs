using Newtonsoft.Json;

namespace RaldeVik.Shared.Model
{
    /// <summary>
    /// A pending class request as class/man_request lists it for the dean's badge.
    /// </summary>
    public class ClassManageInfo
    {
        public int Id { get; set; }

        [JsonProperty("op_code")]
        public int OPCode { get; set; }

        [JsonProperty("class_id")]
        public int ClassId { get; set; }
    }
}
