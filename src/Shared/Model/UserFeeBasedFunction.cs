/*
 * A plain JSON record; Enabled has no attribute, so Json.NET matches it by the property name.
 */
using Newtonsoft.Json;

namespace RaldeVik.Shared.Model
{
    /// <summary>
    /// Goods a student holds (class/student_granted_func).
    /// </summary>
    public class UserFeeBasedFunction
    {
        [JsonProperty("user_id")]
        public string UserId { get; set; }

        [JsonProperty("goods_id")]
        public int GoodsId { get; set; }

        public bool Enabled { get; set; }
    }
}
