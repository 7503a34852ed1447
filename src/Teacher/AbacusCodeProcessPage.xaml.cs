/*
 * Code-behind for a page that opens a full-screen QR scanner, either when the user taps or when
 * the bound view model raises PageLoading, and passes the decoded text back to that view model.
 * Both routes go through ToScanPage, which checks camera permission before building a ZXing
 * scanner page. The scanner is shown modally with a dimmed overlay that leaves a clear square
 * window. The overlay Grid is built once and kept in a field, so every later scanner page reuses
 * the same overlay.
 */
using System;
using System.Collections.Generic;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using FFImageLoading.Forms;
using FreshMvvm;
using RaldeVik.Shared.Control;
using RaldeVik.Shared.Interfaces;
using RaldeVik.Shared.Service;
using ZXing;
using ZXing.Mobile;
using ZXing.Net.Mobile.Forms;

namespace RaldeVik.Teacher
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AbacusCodeProcessPage : BaseContentPage
    {
        AbacusCodeProcessPageViewModel _vm;
        public AbacusCodeProcessPage()
        {
            InitializeComponent();
            // Keeps the title at least 25 units below the top edge, or lower when the safe-area
            // margin is larger.
            _title.Margin = new Thickness(0, Math.Max(RaldeVikApp.SafeTopMargin, 25), 0, 15);
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            // The cast yields null for any other binding context, and the handler is then not
            // attached.
            _vm = BindingContext as AbacusCodeProcessPageViewModel;
            if (_vm != null)
            {
                // Removing the handler before adding it keeps the same view model from calling it
                // twice when the binding context is set again.
                _vm.PageLoading -= _vm_PageLoading;
                _vm.PageLoading += _vm_PageLoading;
            }
        }

        /// <summary>
        /// The view model can open the scanner without a tap; this follows the same permission
        /// check as Scan_Tapped.
        /// </summary>
        private void _vm_PageLoading()
        {
            ToScanPage();
        }

        void Scan_Tapped(object sender, EventArgs e)
        {
            ToScanPage();
        }

        private void ToScanPage()
        {
            // When IsCameraPermissionMissing returns true, only a permission request is made and the
            // scanner stays closed; the scanner opens only when it returns false.
            if (DependencyService.Get<INativeFunctions>().IsCameraPermissionMissing())
            {
                DependencyService.Get<INativeFunctions>().RequestCameraPermission();
            }
            else
            {
                ShowScanPage();
            }
        }

        /// <summary>
        /// Built on the first ShowScanPage call and reused afterwards, so its SizeChanged handler
        /// is attached only once.
        /// </summary>
        Grid _overlay;
        private void ShowScanPage()
        {
            // Only QR codes are decoded; the delays are in milliseconds, before the first frame is
            // analysed and between scans.
            var options = new MobileBarcodeScanningOptions
            {
                PossibleFormats = new List<BarcodeFormat>()
                {
                    BarcodeFormat.QR_CODE
                },
                InitialDelayBeforeAnalyzingFrames = 100,
                DelayBetweenContinuousScans = 200
            };

            if (_overlay == null)
            {
                _overlay = new Grid
                {
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    RowSpacing = 0,
                    ColumnSpacing = 0
                };
                // Three rows: dimmed top, the scan window, and dimmed bottom. The middle row's
                // height is set later in SizeChanged.
                _overlay.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
                _overlay.RowDefinitions.Add(new RowDefinition());
                _overlay.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
                _overlay.Children.Add(new BoxView
                {
                    VerticalOptions = LayoutOptions.Fill,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    BackgroundColor = Color.Black,
                    Opacity = 0.7,
                    Margin = 0
                },0,0);
                _overlay.Children.Add(new BoxView
                {
                    VerticalOptions = LayoutOptions.Fill,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    BackgroundColor = Color.Black,
                    Opacity = 0.7,
                    Margin = 0
                }, 0, 2);
                // The middle row is split 0.4 : 1 : 0.4, so the clear centre column gets 1/1.8 of
                // the width; for a width of 360 that is 80, 200 and 80.
                var grid = new Grid
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    RowSpacing = 0,
                    ColumnSpacing = 0,
                    Margin=0
                };

                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.4, GridUnitType.Star) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.4, GridUnitType.Star) });
                // With no row or column given, this dims column 0 of the middle row.
                grid.Children.Add(new BoxView
                {
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    BackgroundColor = Color.Black,
                    Opacity = 0.7,
                    Margin = 0
                });
                grid.Children.Add(new BoxView
                {
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    BackgroundColor = Color.Black,
                    Opacity = 0.7,
                    Margin = 0
                }, 2, 0);

                // A 3-unit red line centred vertically in the clear column serves as the aiming
                // line.
                grid.Children.Add(new BoxView
                {
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    HeightRequest = 3,
                    BackgroundColor = Color.Red,
                    Opacity = 0.6
                }, 1, 0);

                _overlay.Children.Add(grid, 0, 1);

                _overlay.Children.Add(new Label
                {
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.Center,
                    TextColor = Color.White,
                    Text = "请将二维码置于扫描框内",
                    FontSize=Device.GetNamedSize(NamedSize.Medium, typeof(Label))
                }, 0, 0);

                // Tapping this bottom-row label closes the scanner. tcs.SetResult completes the
                // command so FreshAwaitCommand can finish.
                _overlay.Children.Add(new Label
                {
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.Center,
                    TextColor = Color.White,
                    Text = "点击返回",
                    FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                    GestureRecognizers =
                    {
                        new TapGestureRecognizer
                        {
                            Command = new FreshAwaitCommand(async (obj,tcs)=>{
                                await Navigation.PopModalAsync(false);
                                tcs.SetResult(true);
                            })
                        }
                    }
                }, 0, 2);

                _overlay.SizeChanged += (s, e) =>
                {
                    // Width is this page's width, and it stays at -1 until layout has run. The
                    // guard keeps a negative height off the row.
                    if (Width > 0)
                    {
                        // Width / 1.8 matches the centre column's width when the overlay is as
                        // wide as this page, so the window is square; for a width of 360 both come
                        // to 200.
                        _overlay.RowDefinitions[1].Height = (Width / 18) * 10;
                    }
                };
            }
            

            // A new scanner page is made for each call, while the overlay is shared between them.
            var scanPage = new ZXingScannerPage(options, _overlay);
            scanPage.OnScanResult += (result) =>
            {
                // Stopping scanning first keeps further results from firing while the page closes.
                scanPage.IsScanning = false;
                // The result callback can run off the UI thread, so the modal pop is marshalled to
                // the main thread.
                Device.BeginInvokeOnMainThread(() =>
                {
                    Navigation.PopModalAsync(false);
                });
                // The text is handed to the view model at once, without waiting for the pop to
                // finish.
                _vm?.SetScanResult(result.Text);
            };
            // The push is not awaited, so ShowScanPage returns before the scanner appears.
            Navigation.PushModalAsync(scanPage, false);
        }
    }
}
