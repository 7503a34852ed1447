using RaldeVik.Shared.Model;

namespace RaldeVik.Teacher
{
    /// <summary>
    /// One blank of a scanned code's answers: its number on the sheet and the right answer (a row
    /// of the scan tab's answer list).
    /// </summary>
    public class CodeAnswerItem
    {
        /// <summary>
        /// The title's number, e.g. "2", or "2(1)" for the first of its several blanks.
        /// </summary>
        public string Id { get; set; }

        public AnswerBlankItem RightAnswer { get; set; }
    }
}
