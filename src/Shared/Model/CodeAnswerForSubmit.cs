/*
 * Shapes submitted answers as a tree: a code holds title answers, and each title holds blank
 * answers whose Result boolean goes through ServerBoolConvert.
 */
using Newtonsoft.Json;
using RaldeVik.Shared.Service;
using System.Collections.Generic;

namespace RaldeVik.Shared.Model
{
    public class BlankAnswerForSubmit
    {
        public string Answer { get; set; } = string.Empty;
        [JsonConverter(typeof(ServerBoolConvert))]
        public bool Result { get; set; }
    }

    public class TitleAnswerForSubmit
    {
        public int Id { get; set; }
        public string GroupId { get; set; }
        /// <summary>
        /// Has no initializer, so it stays null until assigned, unlike TitleAnswers.
        /// </summary>
        public List<BlankAnswerForSubmit> BlankAnswers { get; set; }

    }

    public class CodeAnswerForSubmit
    {
        public string Code { get; set; }
        public List<TitleAnswerForSubmit> TitleAnswers { get; set; } = new List<TitleAnswerForSubmit>();
    }
}
