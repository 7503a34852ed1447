using FreshMvvm;

namespace RaldeVik.Teacher
{
    /// <summary>
    /// The page model of a page shown as a tab of the main tabbed page.
    /// </summary>
    public class TabbedPageViewModel : FreshBasePageModel
    {
    }
}
