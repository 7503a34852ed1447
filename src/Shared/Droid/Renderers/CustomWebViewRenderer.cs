/*
 * Renders CustomWebView with the Android WebView renderer and adds two things. On each element
 * change it moves the Unloading subscription from the old element to the new one. It then replaces
 * every cookie in the WebView's CookieManager with the cookies RestService holds for the server
 * domain. Raising Unloading loads a blank page in the native control.
 */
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
        /// <summary>
        /// The base renderer is built on the context from GetFixedContext, so the wrapping applies
        /// before the WebView exists.
        /// </summary>
        public CustomWebViewRenderer(Context context) : base(GetFixedContext(context))
        {
        }

        /// <summary>
        /// The wrapping applies only to SDK levels from Lollipop up to, but not including, M; every
        /// other level gets the context unchanged.
        /// </summary>
        public static Context GetFixedContext(Context context)
        {
            // Return a wrapped context for certain versions of Android that prevent the WebChromeClient and/or other callbacks from firing
            // https://forums.xamarin.com/discussion/82387/cant-make-input-type-file-work-in-android-webview
            if (Build.VERSION.SdkInt >= BuildVersionCodes.Lollipop && Build.VERSION.SdkInt < BuildVersionCodes.M)
                return context.CreateConfigurationContext(new Configuration());
            return context;
        }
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
            // The cookie sync runs on every OnElementChanged, including when the new element is
            // null.
            var cookieManager = CookieManager.Instance;
            cookieManager.SetAcceptCookie(true);
            // All existing WebView cookies are cleared first, so only the cookies copied below
            // remain.
            cookieManager.RemoveAllCookie();
            //获取app所有cookie数据
            System.Net.CookieCollection cookies = RestService.GetCookie().GetCookies(new Uri(CommonConstant.URL_SERVER_DOMAIN));

            //将cookie设置到WebView
            for (int i = 0; i < cookies.Count; i++)
            {
                string cookieValue = cookies[i].Value;
                string domain = cookies[i].Domain;
                // The cookie manager takes "name=value" for that cookie's domain.
                string name = cookies[i].Name;
                // For example, a cookie named "sid" with value "42" is set as "sid=42" under that
                // cookie's own domain.
                cookieManager.SetCookie(domain, name + "=" + cookieValue);
            }
        }

        /// <summary>
        /// Loading about:blank replaces whatever page the WebView was showing once the element
        /// reports that it is unloading.
        /// </summary>
        private void NewElement_Unloading()
        {
            Control?.LoadUrl("about:blank");
        }
    }
}
