/*
 * Init takes a PopupWebPageData, builds one tab title per URL and shows the first page.
 * ShowPageCommand switches pages by title. The agree, decline and closed commands all end in
 * Close, which writes the answer into the data and pops the popup.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using FreshMvvm;
using RaldeVik.Shared.Service;

namespace RaldeVik.Teacher
{
    /// <summary>
    /// Popup of the pages a PopupWebPageData names, one at a time (a tab each when there are
    /// several). With AskForAgree the user must agree or decline; otherwise it just closes. The
    /// data goes back to the opener with Result true only when agreed.
    /// </summary>
    public class PopupWebPageViewModel : FreshBasePageModel
    {
        /// <summary>
        /// Tab titles for an Agreement popup, by position: the first two URLs get these, and any
        /// further one gets its number.
        /// </summary>
        private static readonly string[] AgreementTitles = { "用户服务协议", "隐私政策" };

        /// <summary>
        /// Set once in Init; ShowPage and Close read it without a null check, so they need Init to
        /// have run first.
        /// </summary>
        private PopupWebPageData _data;

        private List<string> _tabs = new List<string>();
        /// <summary>
        /// The title of each page, in the order of the data's URLs.
        /// </summary>
        public List<string> Tabs
        {
            get => _tabs;
            set
            {
                // List equality here is by reference, so assigning a new list with the same titles
                // still raises both notifications.
                if (Equals(_tabs, value))
                    return;
                _tabs = value;
                RaisePropertyChanged(nameof(Tabs));
                RaisePropertyChanged(nameof(HasTabs));
            }
        }

        /// <summary>
        /// True only for two or more pages, so a single page, or none, gets no tabs.
        /// </summary>
        public bool HasTabs => Tabs.Count > 1;

        public bool AskForAgree => _data != null && _data.AskForAgree;

        private string _pageTitle;
        public string PageTitle
        {
            get => _pageTitle;
            set
            {
                if (string.Equals(_pageTitle, value, StringComparison.Ordinal))
                    return;
                _pageTitle = value;
                RaisePropertyChanged(nameof(PageTitle));
            }
        }

        private string _url;
        public string Url
        {
            get => _url;
            set
            {
                if (string.Equals(_url, value, StringComparison.Ordinal))
                    return;
                _url = value;
                RaisePropertyChanged(nameof(Url));
            }
        }

        public override void Init(object initData)
        {
            base.Init(initData);
            _data = (PopupWebPageData)initData;
            string[] urls = _data.Urls ?? new string[0];
            // For an Agreement with three URLs the titles are the two AgreementTitles and then
            // "3"; any other type with two URLs gives "1" and "2".
            Tabs = urls.Select((url, i) => _data.Type == PopupWebPageType.Agreement && i < AgreementTitles.Length ? AgreementTitles[i] : (i + 1).ToString()).ToList();
            // AskForAgree is computed from _data and has no setter, so its change has to be
            // announced here by hand.
            RaisePropertyChanged(nameof(AskForAgree));
            ShowPage(0);
        }

        private void ShowPage(int index)
        {
            // Also covers the -1 that IndexOf gives for an unknown title; the current page then
            // stays.
            if (index < 0 || index >= _data.Urls.Length)
                return;
            Url = _data.Urls[index];
            PageTitle = Tabs[index];
        }

        /// <summary>
        /// Parameter: the title of the page to show.
        /// </summary>
        public ICommand ShowPageCommand
        {
            get
            {
                return new FreshAwaitCommand((title, tcs) =>
                {
                    // A non-string parameter or an unknown title changes nothing; where two titles
                    // are the same, the first page wins.
                    ShowPage(Tabs.IndexOf(title as string));
                    tcs.SetResult(true);
                });
            }
        }

        public ICommand AgreeCommand
        {
            get
            {
                return new FreshAwaitCommand(async (obj, tcs) =>
                {
                    await Close(true);
                    tcs.SetResult(true);
                });
            }
        }

        public ICommand DeclineCommand
        {
            get
            {
                return new FreshAwaitCommand(async (obj, tcs) =>
                {
                    await Close(false);
                    tcs.SetResult(true);
                });
            }
        }

        /// <summary>
        /// Gives the same false Result as DeclineCommand, so the opener cannot tell a plain close
        /// from a decline; the page's back button runs this one.
        /// </summary>
        public ICommand ClosedCommand
        {
            get
            {
                return new FreshAwaitCommand(async (obj, tcs) =>
                {
                    await Close(false);
                    tcs.SetResult(true);
                });
            }
        }

        private Task Close(bool result)
        {
            // Written before the pop so that the data handed back already carries the answer.
            _data.Result = result;
            return (CoreMethods as PopupablePageModelCoreMethods).PopPopupPageModel(_data);
        }
    }
}
