using Android.Content;
using Android.Content.Res;
using Android.OS;
using Android.Webkit;
using RaldeVik.Shared.Control;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: ExportRenderer(typeof(CustomWebView), typeof(RaldeVik.Shared.Droid.Renderers.CustomWebViewRenderer))]
namespace RaldeVik.Shared.Droid.Renderers
{
    public class CustomWebViewRenderer : WebViewRenderer
    {
        public CustomWebViewRenderer(Context context) : base(GetFixedContext(context))
        {
        }

        public static Context GetFixedContext(Context context)
        {
            // Return a wrapped context for certain versions of Android that prevent the WebChromeClient and/or other callbacks from firing
            // https://forums.xamarin.com/discussion/82387/cant-make-input-type-file-work-in-android-webview
            if ((int)Build.VERSION.SdkInt >= 21 && (int)Build.VERSION.SdkInt < 23)
                return context.CreateConfigurationContext(new Configuration());
            return context;
        }
        /// <summary>
        /// Every element change clears the WebView cookie store and copies in the app's cookies for
        /// the server domain, so pages load with the same login session as the REST calls.
        /// </summary>
        protected override void OnElementChanged(ElementChangedEventArgs<Xamarin.Forms.WebView> e)
        {
            base.OnElementChanged(e);
            if (e.OldElement != null)
            {
                (e.OldElement as CustomWebView).Unloading -= NewElement_Unloading;
            }
            if (e.NewElement != null)
            {
                (e.NewElement as CustomWebView).Unloading += NewElement_Unloading;
            }
            var cookieManager = CookieManager.Instance;
            cookieManager.SetAcceptCookie(true);
            // Cleared first so cookies left by an earlier session or another user never reach the
            // page.
            cookieManager.RemoveAllCookie();
            //获取app所有cookie数据
            System.Net.CookieCollection cc = RestService.GetCookie().GetCookies(new Uri(CommonConstant.URL_SERVER_DOMAIN));

            //将cookie设置到WebView
            for (int i = 0; i < cc.Count; i++)
            {
                string cookieValue = cc[i].Value;
                string domain = cc[i].Domain;
                // The cookie name is held in a variable named path; the string handed to the
                // cookie manager is "name=value" for that cookie's domain.
                string path = cc[i].Name;
                cookieManager.SetCookie(domain, path + "=" + cookieValue);
            }
        }

        /// <summary>
        /// Loading a blank page on unload stops the old page's scripts and media from running after
        /// the view leaves the screen.
        /// </summary>
        private void NewElement_Unloading()
        {
            var u = Control;
            if (u != null)
            {
                u.LoadUrl("about:blank");
            }
        }
    }
}
