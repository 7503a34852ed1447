/*
 * Picks a list row's template per item: entries flagged IsAdd get the add-button template and all
 * others get the normal one.
 */
using Xamarin.Forms;
using RaldeVik.Shared.Model;

namespace RaldeVik.Teacher
{
    public class AdditableListDataTemplateSelector : DataTemplateSelector
    {
        public DataTemplate NormalTemplate { get; set; }
        public DataTemplate AddButtonTemplate { get; set; }

        protected override DataTemplate OnSelectTemplate (object item, BindableObject container)
        {
            // The cast expects every bound item to be a SelectableObject, since IsAdd is read from
            // it on the next line.
            SelectableObject selectableObject = item as SelectableObject;

            return selectableObject.IsAdd ? AddButtonTemplate : NormalTemplate;
        }
    }
}
