using System.Collections.Generic;

namespace RaldeVik.Teacher
{
    /// <summary>
    /// One student of the batch subscription, with a check box per goods item.
    /// </summary>
    public class BatchSubscribeItem
    {
        public string Name { get; set; }

        public string HeadImage { get; set; }

        public string StudentId { get; set; }

        public int GoodsCount { get; set; }

        public List<SubcribeGoodsItem> GoodsList { get; set; }
    }
}
