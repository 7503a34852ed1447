// Stand-in for the page renderers of a phone screen: it shows the app's pages, enables them (so their
// alerts go out) and raises Appearing/Disappearing as they come and go.
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;

namespace RaldeVik.Stubs.Host
{
    public static class HostScreen
    {
        static Application _app;
        static readonly HashSet<Element> _hooked = new HashSet<Element>();
        static List<Page> _shown = new List<Page>();
        static Page _lastTop;

        public static void Attach(Application app)
        {
            _app = app;
            _shown = new List<Page>();
            app.PropertyChanged += (s, e) =>
            {
                if (e.PropertyName == nameof(Application.MainPage))
                {
                    Refresh();
                }
            };
            app.ModalPushed += (s, e) => Refresh();
            app.ModalPopped += (s, e) => Refresh();
            app.DescendantAdded += (s, e) => Hook(e.Element);
            Refresh();
        }

        /// <summary>The page a user sees on top: the last popup, else the last modal, else the main page's.</summary>
        public static Page TopPage
        {
            get
            {
                Page popup = Popups().LastOrDefault();
                return popup ?? Leaf(_app?.MainPage?.Navigation.ModalStack.LastOrDefault() ?? _app?.MainPage);
            }
        }

        static IEnumerable<Page> Popups() => PopupTracker.Stack;

        static Page Leaf(Page page)
        {
            while (page is IPageContainer<Page> container && container.CurrentPage != null)
            {
                page = container.CurrentPage;
            }
            return page;
        }

        static IEnumerable<Page> Chain(Page page)
        {
            while (page != null)
            {
                yield return page;
                page = (page as IPageContainer<Page>)?.CurrentPage;
            }
        }

        public static void Refresh()
        {
            if (_app?.MainPage == null)
            {
                return;
            }
            Hook(_app.MainPage);
            var modals = _app.MainPage.Navigation.ModalStack;
            foreach (Page modal in modals)
            {
                Hook(modal);
            }
            List<Page> visible = Chain(modals.Count > 0 ? modals.Last() : _app.MainPage).ToList();
            foreach (Page gone in _shown.Except(visible).Reverse())
            {
                gone.SendDisappearing();
            }
            foreach (Page come in visible.Except(_shown))
            {
                come.SendAppearing();
            }
            _shown = visible;
            PrintTop();
        }

        internal static void PrintTop()
        {
            Page top = TopPage;
            if (top != null && top != _lastTop)
            {
                _lastTop = top;
                Console.WriteLine($"[screen] {top.GetType().Name}" + (string.IsNullOrEmpty(top.Title) ? "" : $" \"{top.Title}\""));
            }
        }

        static void Hook(Element element)
        {
            foreach (Element e in new[] { element }.Concat(element.Descendants()))
            {
                if (!_hooked.Add(e))
                {
                    continue;
                }
                if (e is VisualElement visual && e is Page)
                {
                    // Only pages are enabled; on a phone every element that gets a renderer is
                    // enabled, so other views here keep IsPlatformEnabled false.
                    visual.IsPlatformEnabled = true;
                }
                if (e is NavigationPage navigation)
                {
                    navigation.Pushed += (s, a) => Refresh();
                    navigation.Popped += (s, a) => Refresh();
                    navigation.PoppedToRoot += (s, a) => Refresh();
                }
                if (e is MultiPage<Page> multi)
                {
                    multi.CurrentPageChanged += (s, a) => Refresh();
                }
            }
        }
    }
}
