/*
 * Renders AbacusMainTabbedPage with a custom BottomBar in place of the stock tab strip. On a new
 * element it builds a two-tab bar from the first two child pages and shows the second page first.
 * Tab clicks reach OnTabSelected, which moves the highlight and shows the matching page. Page
 * renderers are created on first visit, kept in the view tree and switched by visibility. OnLayout
 * puts the bar at the bottom and gives the current page the space above it. The element's
 * CurrentChnangingRequested event selects a tab from code.
 */
using Android.Content;
using Android.Views;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using System.Linq;
using BottomNavigationBar;
using BottomNavigationBar.Listeners;
using Android.Graphics;
using System.Collections.Generic;
using Color = Android.Graphics.Color;

[assembly: ExportRenderer(typeof(RaldeVik.Teacher.AbacusMainTabbedPage), typeof(RaldeVik.Teacher.Droid.AbacusMainPageRenderer))]
namespace RaldeVik.Teacher.Droid
{
    internal partial class AbacusMainPageRenderer : VisualElementRenderer<AbacusMainTabbedPage>, IOnTabClickListener
    {
        /// <summary>
        /// Background of the bar's item container.
        /// </summary>
        private static Color BACKGROUND_COLOR = Color.ParseColor("#F9B437");

        /// <summary>
        /// Background that marks the selected tab item.
        /// </summary>
        private static Color SELECTED_COLOR = Color.ParseColor("#3969B5");

        private BottomBar _bottomBar;

        public Page CurrentPage { get; set; }

        /// <summary>
        /// Index of the tab whose page is shown; -1 means none yet. ShowPage uses it to skip
        /// reloading the same tab, and OnTabSelected uses it to clear the old highlight.
        /// </summary>
        private int _lastSelectedTabIndex = -1;

        public AbacusMainPageRenderer(Context context) : base(context)
        {
            // With AutoPackage off, the base renderer does not add views for the page's children
            // itself; LoadCurrentPage adds page views as they are first shown.
            AutoPackage = false;
        }

        public void OnTabSelected(int position)
        {
            // The old highlight is cleared before LoadPageContent, because ShowPage overwrites
            // _lastSelectedTabIndex with the new position.
            if (_lastSelectedTabIndex >= 0)
            {
                _bottomBar.ItemContainer.GetChildAt(_lastSelectedTabIndex).Background = null;
            }
            LoadPageContent(position);
            _bottomBar.ItemContainer.GetChildAt(position).SetBackgroundColor(SELECTED_COLOR);
        }

        /// <summary>
        /// Tapping the tab that is already selected does nothing.
        /// </summary>
        public void OnTabReSelected(int position)
        {
        }

        protected override void OnElementChanged(ElementChangedEventArgs<AbacusMainTabbedPage> e)
        {
            base.OnElementChanged(e);

            if (e.OldElement != null)
            {
                ClearElement(e.OldElement);
            }
            if (e.NewElement != null)
            {
                InitializeElement(e.NewElement);
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Disposing releases the current page renderer and the bar through the same path
                // as an element swap.
                ClearElement(Element);
            }
            base.Dispose(disposing);
        }

        private bool _changed;
        private int _l;
        private int _t;
        private int _r;
        private int _b;

        protected override void OnLayout(bool changed, int l, int t, int r, int b)
        {
            if (Element == null) return;

            _changed = changed;
            _l = l;
            _t = t;
            _r = r;
            _b = b;

            var width = r - l;
            var height = b - t;
            // The first pass, with height limited to AtMost, lets the item container report its
            // natural height; the second pass fixes the bar to exactly that height.
            _bottomBar.Measure(MeasureSpec.MakeMeasureSpec(width, MeasureSpecMode.Exactly), MeasureSpec.MakeMeasureSpec(height, MeasureSpecMode.AtMost));
            _bottomBar.Measure(MeasureSpec.MakeMeasureSpec(width, MeasureSpecMode.Exactly), MeasureSpec.MakeMeasureSpec(_bottomBar.ItemContainer.MeasuredHeight, MeasureSpecMode.Exactly));
            var tabbedContainerHeight = _bottomBar.ItemContainer.MeasuredHeight;

            // The bar fills the full width at the bottom, ending at b.
            _bottomBar.Layout(0, b - tabbedContainerHeight, width, b);

            var density = Android.Content.Res.Resources.System.DisplayMetrics.Density;
            // Page sizes are converted from pixels to Forms units; for example width 1080, height
            // 1920, bar 168 and density 3 give a page of 360 by 584.
            double rendererWidth = width / density;
            double rendererHeight = (height - tabbedContainerHeight) / density;

            if (CurrentPage != null)
            {
                var pageRenderer = Xamarin.Forms.Platform.Android.Platform.GetRenderer(CurrentPage);

                // The page is measured and laid out in Forms units, then its native view is
                // refreshed to match.
                pageRenderer.Element.Measure(rendererWidth, rendererHeight);
                pageRenderer.Element.Layout(new Rectangle(0, 0, rendererWidth, rendererHeight));
                pageRenderer.UpdateLayout();
            }
        }
        private void InitializeElement(AbacusMainTabbedPage element)
        {
            PopulateChildren(element);
            element.CurrentChnangingRequested += MainTab_CurrentChnangingRequested;
        }

        private void PopulateChildren(AbacusMainTabbedPage element)
        {
            // Any earlier bar is removed first so that two bars are never stacked in the view.
            _bottomBar?.RemoveFromParent();
            _bottomBar = CreateBottomBar(element.Children);
            AddView(_bottomBar);

            // The second page is shown first; ShowPage records index 1, so a later
            // OnTabSelected(1) will not load it again.
            LoadPageContent(1);
            _bottomBar.SetDefaultTabPosition(1);
        }

        private void ClearElement(AbacusMainTabbedPage element)
        {
            if (CurrentPage != null)
            {
                var mainRenderer = Xamarin.Forms.Platform.Android.Platform.GetRenderer(CurrentPage);
                if (mainRenderer != null)
                {
                    mainRenderer.View.RemoveFromParent();
                    mainRenderer.View.Dispose();
                    mainRenderer.Dispose();
                    // The bar is released only when a current page exists.
                    CurrentPage = null;
                }
                if (_bottomBar != null)
                {
                    _bottomBar.RemoveFromParent();
                    _bottomBar.Dispose();
                    _bottomBar = null;
                }
            }

            // A new element shows its first page again, with no highlight of the old bar to clear.
            _lastSelectedTabIndex = -1;
            // Unsubscribing stops a replaced element from driving the bar of this renderer.
            if (element != null)
            {
                element.CurrentChnangingRequested -= MainTab_CurrentChnangingRequested;
            }
        }

        private BottomBar CreateBottomBar(IEnumerable<Page> pageIntents)
        {
            var bar = new BottomBar(this.Context);
            bar.SetOnTabClickListener(this);
            // The bar is set to fixed mode with set active and inactive icon colours before its
            // items are added.
            bar.UseFixedMode();
            bar.SetActiveTabColor(Color.ParseColor("#F9B437"));
            bar.SetFixedInactiveIconColor(Color.ParseColor("#C46215"));
            bar.NoTabletGoodness();
            PopulateBottomBarItems(bar, pageIntents);
            bar.ItemContainer.SetBackgroundColor(BACKGROUND_COLOR);
            return bar;
        }

        private void PopulateBottomBarItems(BottomBar bar, IEnumerable<Page> pages)
        {
            List<BottomBarTab> tabs = new List<BottomBarTab>();
            // Exactly two tabs are built, from the titles of the first two pages; ElementAt throws
            // if the page has fewer than two children. The numbers are passed as the tabs' icon
            // resources.
            tabs.Add(new BottomBarTab(2130838152, pages.ElementAt(0).Title));
            tabs.Add(new BottomBarTab(2130838151, pages.ElementAt(1).Title));
            bar.SetItems(tabs.ToArray());
        }

        private void LoadPageContent(int position)
        {
            ShowPage(position);
        }

        /// <summary>
        /// The page shown before is hidden and the new one is shown in its place.
        /// </summary>
        private void LoadPageContent(Page page)
        {
            UnloadCurrentPage();
            CurrentPage = page;
            LoadCurrentPage();
        }

        private void ShowPage(int position)
        {
            // Selecting the tab already shown does not reload its page, but the index is still
            // recorded.
            if (position != _lastSelectedTabIndex)
            {
                // Setting Element.CurrentPage keeps the Forms element in step with the tab shown.
                Element.CurrentPage = Element.Children[position];
                if (Element.CurrentPage != null)
                {
                    LoadPageContent(Element.CurrentPage);
                }
            }
            _lastSelectedTabIndex = position;
        }

        private void LoadCurrentPage()
        {
            var pageRenderer = Xamarin.Forms.Platform.Android.Platform.GetRenderer(CurrentPage);
            // On a page's first visit its renderer is created with this context, registered for
            // the page and added as a child view; it stays in the tree afterwards.
            if (pageRenderer == null)
            {
                pageRenderer = Xamarin.Forms.Platform.Android.Platform.CreateRendererWithContext(CurrentPage, Context);
                Xamarin.Forms.Platform.Android.Platform.SetRenderer(CurrentPage, pageRenderer);
                AddView(pageRenderer.View);
            }
            else
            {
                (CurrentPage as BaseContentPage)?.RaiseAppearing();
            }
            pageRenderer.View.Visibility = ViewStates.Visible;
        }

        private void UnloadCurrentPage()
        {
            if (CurrentPage != null)
            {
                (CurrentPage as BaseContentPage)?.RaiseDisappearing();
                var pageRenderer = Xamarin.Forms.Platform.Android.Platform.GetRenderer(CurrentPage);
                if (pageRenderer != null)
                {
                    // The view is made Invisible rather than removed, so the page keeps its native
                    // view and state for the next visit.
                    pageRenderer.View.Visibility = ViewStates.Invisible;
                }
            }
        }

        private void MainTab_CurrentChnangingRequested(int obj)
        {
            // Selects the requested tab on the bar, if a bar exists, when the element asks for a
            // tab change.
            _bottomBar?.SelectTabAtPosition(obj, false);
        }
    }
}
