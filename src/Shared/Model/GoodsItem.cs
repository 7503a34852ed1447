using Newtonsoft.Json;

namespace RaldeVik.Shared.Model
{
    /// <summary>
    /// Goods sold for a course (purchase/goods_list).
    /// </summary>
    public class GoodsItem
    {
        public int Id { get; set; }

        public string Code { get; set; }

        public string Name { get; set; }

        /// <summary>
        /// A bundle of other goods.
        /// </summary>
        [JsonProperty("is_suit")]
        public bool IsSuit { get; set; }

        /// <summary>
        /// Days one purchase lasts.
        /// </summary>
        [JsonProperty("valid_time")]
        public int ValidTime { get; set; }
    }
}
