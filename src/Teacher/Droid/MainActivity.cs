/*
 * Android entry activity: it records the screen size in dp into shared RaldeVikApp state, makes
 * the status bar translucent and sets a fixed top margin, then starts the image caching, popup,
 * Forms and barcode scanning libraries before loading the shared Forms App. Permission results go
 * on to Xamarin.Essentials, and back presses go through the popup plugin first.
 */
using System;

using Android.App;
using Android.Content.PM;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Android.OS;
using Xamarin.Essentials;
using RaldeVik.Shared;
using Java.Security;
using ZXing.Net.Mobile.Android;
using FFImageLoading.Forms.Platform;
using FFImageLoading.Config;
using FFImageLoading;
using RaldeVik.Shared.Service;
using RaldeVik.Shared.Interface;
using Android.Content;
using Xamarin.Forms;
using Android.Graphics;

namespace RaldeVik.Teacher.Droid
{
    [Activity(Label = "星河教育教师端", Icon = "@drawable/icon", Theme = "@style/MainTheme", MainLauncher = true, ConfigurationChanges = ConfigChanges.Orientation | ConfigChanges.ScreenSize)]
    public class MainActivity : global::Xamarin.Forms.Platform.Android.FormsAppCompatActivity
    {
        protected override void OnCreate(Bundle bundle)
        {
            // Size is read from Resources, which is usable before base.OnCreate, so shared code
            // sees these values before any page is built.
            RaldeVikApp.ScreenWidth = ConvertPixelsToDp(Resources.DisplayMetrics.WidthPixels);
            RaldeVikApp.ScreenHeight = ConvertPixelsToDp(Resources.DisplayMetrics.HeightPixels);
            Window.AddFlags(WindowManagerFlags.TranslucentStatus);
            // The fixed top margin is set after the translucent flag, since content can then lie
            // under the status bar.
            RaldeVikApp.SafeTopMargin = 30;

            base.OnCreate(bundle);
            
            CachedImageRenderer.Init(true);
            // All verbose FFImageLoading log categories are off, and ImageService.Instance gets
            // this config before any page loads an image.
            var config = new Configuration()
            {
                VerboseLogging = false,
                VerbosePerformanceLogging = false,
                VerboseMemoryCacheLogging = false,
                VerboseLoadingCancelledLogging = false
            };
            ImageService.Instance.Initialize(config);

            // Each plugin and Forms must be set up before LoadApplication, because pages built by
            // App use them straight away.
            Rg.Plugins.Popup.Popup.Init(this, bundle);
            Forms.Init(this, bundle);
            ZXing.Net.Mobile.Forms.Android.Platform.Init();

            LoadApplication(new App());
        }
        
        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Android.Content.PM.Permission[] grantResults)
        {
            // Essentials permission requests only finish once their results come back through
            // here.
            Xamarin.Essentials.Platform.OnRequestPermissionsResult(requestCode, permissions, grantResults);

            base.OnRequestPermissionsResult(requestCode, permissions, grantResults);
        }

        /// <summary>
        /// Divides by the display density and truncates: 1080 px at density 3.0 gives 360, and 1081
        /// px also gives 360.
        /// </summary>
        int ConvertPixelsToDp(float pixelValue)
        {
            return (int)(pixelValue / Resources.DisplayMetrics.Density);
        }

        public override void OnBackPressed()
        {
            // The lambda runs the default back behavior only when the popup plugin does not use
            // the press itself.
            Rg.Plugins.Popup.Popup.SendBackPressed(() => base.OnBackPressed());
        }

        void SetSafeMargin()
        {
            if (Build.VERSION.SdkInt >= BuildVersionCodes.P)
            {
                Android.Views.View decorView = Window.DecorView;

                var windowInsets = decorView?.RootWindowInsets;

                if (windowInsets != null)
                {
                    var cutout = windowInsets.DisplayCutout;
                    if (cutout != null)
                    {
                        RaldeVikApp.SafeTopMargin = cutout.SafeInsetTop;
                        RaldeVikApp.SafeBottomMargin = cutout.SafeInsetBottom;
                        RaldeVikApp.SafeLeftMargin = cutout.SafeInsetLeft;
                        RaldeVikApp.SafeRightMargin = cutout.SafeInsetRight;
                    }
                }
            }

            if (RaldeVikApp.SafeTopMargin == 0)
            {
                RaldeVikApp.SafeTopMargin = 30;
            }

        }
    }
}
