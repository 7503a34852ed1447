/*
 * Runs a scanning popup: Init takes a QRCodeType and sets the tip text and a square scan-frame
 * size from the screen dimensions. A scan pops the popup with a CodeResult holding the scanned
 * text and the same type, and BackCommand pops it with null.
 */
using System.Windows.Input;
using FreshMvvm;
using RaldeVik.Shared.Service;
using Xamarin.Forms;
using ZXing;

namespace RaldeVik.Teacher
{
	public class CodeScanPopupPageViewModel : FreshBasePageModel
	{
		private string _tipMessage = "请将二维码置于扫描框内";
		public string TipMessage
		{
			get { return _tipMessage; }
			set
			{
				if (string.Equals(_tipMessage, value, System.StringComparison.Ordinal))
					return;

				_tipMessage = value;
				RaisePropertyChanged("TipMessage");
			}
		}

		private double _scanViewWidth;
		public double ScanViewWidth
		{
			get { return _scanViewWidth; }
			set
			{
				if (_scanViewWidth == value)
					return;

				_scanViewWidth = value;
				RaisePropertyChanged("ScanViewWidth");
			}
		}

		private double _scanViewHeight;
		public double ScanViewHeight
		{
			get { return _scanViewHeight; }
			set
			{
				if (_scanViewHeight == value)
					return;

				_scanViewHeight = value;
				RaisePropertyChanged("ScanViewHeight");
			}
		}

		private QRCodeType _scanningType;

		public override void Init(object initData)
		{
			base.Init(initData);
			// initData must be a boxed QRCodeType. A Card scan uses 70% of the screen width, so
			// 400 gives a 280 by 280 frame. Other types use ScreenHeight / 2.5, so 800 gives 320
			// by 320, and keep the default tip.
			_scanningType = (QRCodeType)initData;
			if (_scanningType == QRCodeType.Card)
			{
				TipMessage = "请将充值卡条形码正置于扫描框内";
				ScanViewWidth = RaldeVikApp.ScreenWidth * 0.7;
				ScanViewHeight = ScanViewWidth;
			}
			else
			{
				ScanViewWidth = ScanViewHeight = RaldeVikApp.ScreenHeight / 2.5;
			}
		}

		public ICommand BackCommand { get { return new FreshAwaitCommand(async (obj, tcs) => { await (CoreMethods as PopupablePageModelCoreMethods).PopPopupPageModel(null, true); tcs.SetResult(true); }); } }

		public ICommand ScanResultCommand
		{
			get
			{
				return new Command<Result>((result) =>
				{
					// Navigation has to run on the UI thread, so popping is queued with
					// BeginInvokeOnMainThread instead of running inside the scanner callback.
					Device.BeginInvokeOnMainThread(async () =>
					{
						await (CoreMethods as PopupablePageModelCoreMethods).PopPopupPageModel(new CodeResult() { CodeType = _scanningType, CodeContent = result.Text }, true);
					});
				});
			}
		}
	}
}
