/*
 * Shows a user-information popup page with a medal list and a QR identity code. The code view is
 * built once, on the first binding-context change, from the view model's QRCodeValue. It is then
 * inserted at the front of the code container, and the view model's loading flag is cleared.
 */
using RaldeVik.Shared.Control;
using ZXing;
using ZXing.Net.Mobile.Forms;

namespace RaldeVik.Teacher
{
    /// <summary>
    /// 用户信息页面
    /// </summary>
    public partial class AbacusUserInformationsPage : CustomPopupPage
    {
        private AbacusUserInformationsPageViewModel _vm;

        private ZXingBarcodeImageView _zxing;

        /// <summary>
        /// 构造函数
        /// </summary>
        public AbacusUserInformationsPage()
        {
            InitializeComponent();
            // The template is set here because _medalList exists only after InitializeComponent
            // has loaded the XAML.
            _medalList.ItemTemplate = MedalItemTemplate;
        }

        /// <summary>
        /// 当前页的BindingContext发生改变时的操作
        /// </summary>
        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();

            _vm = BindingContext as AbacusUserInformationsPageViewModel;

            //设置身份码
            if (_zxing == null)
            {
                // BindingContext can change more than once, so this check keeps the page to a
                // single code view.
                SetQrCode();
            }
        }

        /// <summary>
        /// 设置身份码
        /// </summary>
        private void SetQrCode()
        {
            if (_zxing != null) 
                return;

            _zxing = new ZXingBarcodeImageView
            {
                HorizontalOptions = Xamarin.Forms.LayoutOptions.Center,
                VerticalOptions = Xamarin.Forms.LayoutOptions.Center,
                BarcodeFormat = BarcodeFormat.QR_CODE,
                Aspect = Xamarin.Forms.Aspect.AspectFit,
                BarcodeValue = "null"
            };
            _zxing.BarcodeOptions.Margin = 1;
            // The image is generated at 600 by 600 pixels and shown at 300 or 200, which keeps it
            // sharp when scaled down.
            _zxing.BarcodeOptions.Width = 600; //设置十分大，生成分辨率极高的二维码
            _zxing.BarcodeOptions.Height = 600;

            if (Xamarin.Forms.Device.Idiom == Xamarin.Forms.TargetIdiom.Tablet)
            {
                _zxing.HeightRequest = 300;
                _zxing.WidthRequest = 300;
            }
            else
            {
                _zxing.HeightRequest = 200;
                _zxing.WidthRequest = 200;
            }

            //设置二维码
            if (!string.IsNullOrEmpty(_vm.QRCodeValue))
            {
                _zxing.BarcodeValue = _vm.QRCodeValue;
            }

            // Index 0 places the code ahead of any other children of the container.
            _codeContainer.Children.Insert(0, _zxing);

            _vm.IsLoading = false;
        }
    }
}
