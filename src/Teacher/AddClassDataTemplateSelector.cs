/*
 * Chooses a data template for each list item: items whose IsNoClass flag is set get the new-class
 * template, and every other item gets the normal class template.
 */
using Xamarin.Forms;

namespace RaldeVik.Teacher
{
    public class AddClassDataTemplateSelector : DataTemplateSelector
    {
        //班级数据模版
        public DataTemplate NormalTemplate { get; set; }

        //新建班级模版
        public DataTemplate NoClassTemplate { get; set; }

        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            var info = item as ClassInfoWithTeacher;

            // Only this flag decides the template.
            if (info.IsNoClass)
            {
                return this.NoClassTemplate;
            }
            else
            {
                return this.NormalTemplate;
            }
        }
    }
}
