/*
 * A tabbed page with its navigation bar hidden that copies the selected tab's title onto itself,
 * lets callers broadcast a requested tab index through an event, and routes the back button to a
 * messaging service.
 */
using System;
using RaldeVik.Shared.Interface;
using Xamarin.Forms;

namespace RaldeVik.Teacher
{
    public class AbacusMainTabbedPage : TabbedPage
    {
        public event Action<int> CurrentChnangingRequested;

        public AbacusMainTabbedPage()
        {
            NavigationPage.SetHasNavigationBar(this, false);
        }

        public void RaiseCurrentChnangingRequested(int index)
        {
            CurrentChnangingRequested?.Invoke(index);
        }

        protected override void OnCurrentPageChanged()
        {
            base.OnCurrentPageChanged();
            Title = CurrentPage?.Title;

        }

        protected override bool OnBackButtonPressed()
        {
            DependencyService.Get<IMessagingManager>().BackApplication();
            // Returning true marks the press as handled, so Xamarin.Forms skips its default back
            // navigation.
            return true;
        }
    }
}
