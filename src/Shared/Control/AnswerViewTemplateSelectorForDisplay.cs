using RaldeVik.Shared.Model;
using Xamarin.Forms;

namespace RaldeVik.Shared.Control
{
    /// <summary>
    /// Shows an answer row (an item with a RightAnswer) as a formula or as text.
    /// </summary>
    public class AnswerViewTemplateSelectorForDisplay : DataTemplateSelector
    {
        public DataTemplate LatexTemplate { get; set; }

        public DataTemplate TextTemplate { get; set; }

        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            // The row type belongs to the app, so its RightAnswer is read by name.
            var answer = item?.GetType().GetProperty("RightAnswer")?.GetValue(item) as AnswerBlankItem;
            return answer != null && answer.AnswerType == ContentType.Latex ? LatexTemplate : TextTemplate;
        }
    }
}
