/*
 * Page model for WebPage: Init takes the URL string as its data and offers it as the bindable Url,
 * and BackCommand pops the page.
 */
using System;
using System.Windows.Input;
using FreshMvvm;

namespace RaldeVik.Teacher
{
    /// <summary>
    /// A web page opened from a message or a link; its data is the URL.
    /// </summary>
    public class WebPageViewModel : FreshBasePageModel
    {
        private string _url;
        public string Url
        {
            get => _url;
            set
            {
                // Ordinal compare, so setting the same URL again raises no PropertyChanged.
                if (string.Equals(_url, value, StringComparison.Ordinal))
                    return;
                _url = value;
                RaisePropertyChanged(nameof(Url));
            }
        }

        public override void Init(object initData)
        {
            base.Init(initData);
            // Data that is not a string leaves Url null instead of throwing.
            Url = initData as string;
        }

        public ICommand BackCommand
        {
            get
            {
                return new FreshAwaitCommand(async (obj, tcs) =>
                {
                    await CoreMethods.PopPageModel();
                    tcs.SetResult(true);
                });
            }
        }
    }
}
