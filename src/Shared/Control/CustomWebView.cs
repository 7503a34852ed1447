using System;
using Xamarin.Forms;

namespace RaldeVik.Shared.Control
{
    /// <summary>
    /// A web view that carries the REST session (the platform renderer copies its cookies) and
    /// is told when its page goes away.
    /// </summary>
    public class CustomWebView : WebView
    {
        public event Action Unloading;

        /// <summary>
        /// Called by the page that leaves, so the renderer can stop the loaded page.
        /// </summary>
        public void RaiseUnloading()
        {
            Unloading?.Invoke();
        }
    }
}
