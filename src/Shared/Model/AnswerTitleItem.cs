/*
 * Groups one title's blanks. Code is excluded from JSON, and Blanks starts as an empty list rather
 * than null.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace RaldeVik.Shared.Model
{
    public class AnswerTitleItem
    {
        public List<AnswerBlankItem> Blanks { get; set; } = new List<AnswerBlankItem>();

        [JsonIgnore]
        public string Code { get; set; }
        public int Id { get; set; }
        public string GroupId { get; set; }
    }
}
