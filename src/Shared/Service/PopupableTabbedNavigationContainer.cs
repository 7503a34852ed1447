using FreshMvvm;
using Xamarin.Forms;

namespace RaldeVik.Shared.Service
{
    /// <summary>
    /// The navigation of the main tabs: its root is the tabbed page, whose tabs are the pages of
    /// their page models, unwrapped.
    /// </summary>
    public class PopupableTabbedNavigationContainer : PopupableNavigationContainer
    {
        public TabbedPage FirstTabbedPage { get; }

        public PopupableTabbedNavigationContainer(string titleOfFirstTab, string navigationServiceName, TabbedPage firstTabbedPage)
            : base(firstTabbedPage, navigationServiceName)
        {
            FirstTabbedPage = firstTabbedPage;
            FirstTabbedPage.Title = titleOfFirstTab;
        }

        /// <summary>
        /// Adds the page of T as a tab at defaultTabIndex, or last when it's -1.
        /// </summary>
        public Page AddTab<T>(string title, string icon = null, object data = null, int defaultTabIndex = -1) where T : FreshBasePageModel
        {
            Page page = PopupablePageModelResolver.ResolvePageModel<T>(data);
            page.Title = title;
            if (!string.IsNullOrEmpty(icon))
            {
                page.IconImageSource = icon;
            }
            if (defaultTabIndex < 0)
            {
                FirstTabbedPage.Children.Add(page);
            }
            else
            {
                FirstTabbedPage.Children.Insert(defaultTabIndex, page);
            }
            return page;
        }
    }
}
