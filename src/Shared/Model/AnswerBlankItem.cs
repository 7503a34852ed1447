/*
 * Holds one answer blank read from JSON. Tag, FullAnswerText and AnswerType are left out of
 * serialization, and AnswerType classifies the blank for display.
 */
using Newtonsoft.Json;
using RaldeVik.Shared.Service;
using System;

namespace RaldeVik.Shared.Model
{
    public class AnswerBlankItem
    {
        [JsonConverter(typeof(ServerBoolConvert))]
        public bool Editable { get; set; }
        public string ContentType { get; set; } = "1";
        public string Prefix { get; set; } = string.Empty;
        public string Suffix { get; set; } = string.Empty;
        public string Content { get; set; } = string.Empty;

        [JsonIgnore]
        public string Tag { get; set; } = string.Empty;

        [JsonIgnore]
        public string FullAnswerText => Prefix + " " + Content + " " + Suffix;
        [JsonIgnore]
        public ContentType AnswerType
        {
            get
            {
                if (ContentType == "2")
                    return Model.ContentType.Image;

                // Any other ContentType falls back on the content itself: a backslash or caret
                // marks it as Latex, so "x^2" is Latex and "42" is Text.
                if (!Content.Contains(@"\") && !Content.Contains("^"))
                    return Model.ContentType.Text;
                else
                    return Model.ContentType.Latex;
            }
        }
    }
}
