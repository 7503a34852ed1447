/*
 * Runs a payment popup for a list of goods items and reports the outcome to the page that opened
 * it as a PayResult. Init receives the class name and the item list and computes the displayed
 * total. PurchaseCommand sets IsLoading, asks the server for a batch order, stores the returned
 * order id in _payingOrder and passes the payment payload to the IZhiFuManager dependency service
 * with this page model as callback. OnResult later verifies the receipt with the server, or
 * reports the order as failed through FailOrder, and then clears IsLoading.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows.Input;
using FreshMvvm;
using Newtonsoft.Json;
using RaldeVik.Shared;
using RaldeVik.Shared.Interface;
using RaldeVik.Shared.Model;
using RaldeVik.Shared.Service;
using Xamarin.Forms;

namespace RaldeVik.Teacher
{
	public class AbacusZFPageViewModel : FreshBasePageModel, IZhifuCallback
	{
		/// <summary>
		/// Order id from the last successful batch-order request. FailOrder sends it, and the
		/// WechatPay branch of OnResult uses it as the receipt. It stays empty until a batch order
		/// succeeds.
		/// </summary>
		private string _payingOrder = string.Empty;

		private bool _isLoading;
		/// <summary>
		/// Set true by PurchaseCommand and cleared on each failure path of Alipay and WechatPay and
		/// at the end of OnResult. While it is true, purchase and close taps do nothing, and a
		/// change also notifies PurchaseCommand so bindings re-read it.
		/// </summary>
		public bool IsLoading
		{
			get { return _isLoading; }
			set
			{
				if (_isLoading == value)
					return;

				_isLoading = value;
				RaisePropertyChanged("PurchaseCommand");
				RaisePropertyChanged("IsLoading");
			}
		}

		private int _selectedPayType = 1;
		/// <summary>
		/// Holds a ZhiFuPlatform value as an int, cast back in PurchaseCommand; the default of 1 is
		/// the preselected platform.
		/// </summary>
		public int SelectedPayType
		{
			get { return _selectedPayType; }
			set
			{
				if (_selectedPayType == value)
					return;

				_selectedPayType = value;
				RaisePropertyChanged("PurchaseCommand");
				RaisePropertyChanged("SelectedPayType");
			}
		}

		private string _className;
		public string ClassName
		{
			get { return _className; }
			set
			{
				if (string.Equals(_className, value, StringComparison.Ordinal))
					return;

				_className = value;
				RaisePropertyChanged("ClassName");
			}
		}

		private string _totalPrice;
		public string TotalPrice
		{
			get { return _totalPrice; }
			set
			{
				if (string.Equals(_totalPrice, value, StringComparison.Ordinal))
					return;

				_totalPrice = value;
				RaisePropertyChanged("TotalPrice");
			}
		}

		private List<GoodsItemForDisplay> _subContentList;
		public List<GoodsItemForDisplay> SubContentList
		{
			get { return _subContentList; }
			set
			{
				// object.Equals compares the lists by reference, so assigning a new list with the
				// same items still raises the change.
				if (Equals(SubContentList, value))
					return;

				_subContentList = value;
				RaisePropertyChanged("SubContentList");
			}
		}

		/// <summary>
		/// Ignored while a payment is in flight, so the popup cannot close mid-payment; otherwise
		/// it closes with Result false.
		/// </summary>
		public ICommand CloseCommand { get { return new FreshAwaitCommand(async (obj, tcs) => { if (!IsLoading) await (CoreMethods as PopupablePageModelCoreMethods).PopPopupPageModel(new PayResult() { Result = false }, true); tcs.SetResult(true); }); } }

		public ICommand PurchaseCommand
		{
			get
			{
				// Alipay and WechatPay are async void and are not awaited, so tcs completes as
				// soon as the order request starts; only IsLoading blocks repeat taps until the
				// platform callback arrives.
				return new FreshAwaitCommand((obj, tcs) =>
				{
					if (IsLoading)
					{
						tcs.SetResult(true);
						return;
					}

					IsLoading = true;

					switch ((ZhiFuPlatform)SelectedPayType)
					{
						case ZhiFuPlatform.Alipay:
							Alipay();
							break;
						case ZhiFuPlatform.WechatPay:
							WechatPay();
							break;
					}
					tcs.SetResult(true);
				});
			}
		}

		public ICommand ZhifuTypeCommand
		{
			get
			{
				return new Command((param) =>
				{
					// The parameter is converted with Convert.ToInt32, so a numeric string from a
					// binding works; a non-numeric value throws FormatException.
					SelectedPayType = Convert.ToInt32(param);
				});
			}
		}

		/// <summary>
		/// initData must be an object array with the class name at index 0 and a
		/// List&lt;GoodsItemForDisplay&gt; at index 1. For example, items with TotalPrice 12.5 and
		/// 7 give "19.50元".
		/// </summary>
		public override void Init(object initData)
		{
			base.Init(initData);
			object[] arrayData = initData as object[];
			SubContentList = arrayData[1] as List<GoodsItemForDisplay>;
			TotalPrice = $"{SubContentList.Sum(x => x.TotalPrice):F2}元";
			ClassName = arrayData[0].ToString();
		}

		/// <summary>
		/// Called by the platform manager once payment ends. "ERROR" or an empty result means the
		/// payment did not complete. Otherwise a receipt is chosen per platform and posted to that
		/// platform's verify endpoint.
		/// </summary>
		public async void OnResult(string result, ZhiFuPlatform platform)
		{
			if (result == "ERROR" || string.IsNullOrEmpty(result))
			{
				await CoreMethods.DisplayAlert("提示", "支付未成功(01)", "确定");
				FailOrder(platform);
			}
			else if (!string.IsNullOrEmpty(result))
			{
				string path = string.Empty;
				string order = string.Empty;
				bool isError = false;

				switch (platform)
				{
					case ZhiFuPlatform.Alipay:
						JsonSerializerSettings setting = new JsonSerializerSettings();
						setting.NullValueHandling = NullValueHandling.Ignore;
						setting.MissingMemberHandling = MissingMemberHandling.Ignore;
						// The result is parsed as the Alipay response JSON. Only code 10000 counts
						// as paid; a missing body or any other code sets isError.
						AlipayResponse alipayResp = JsonConvert.DeserializeObject<AlipayResponse>(result);
						if (alipayResp == null || alipayResp.AlipayTradeAppPayResponse == null || alipayResp.AlipayTradeAppPayResponse.Code != 10000)
							isError = true;
						// The null-conditional chain yields a null order instead of throwing when
						// the response body is missing.
						order = alipayResp?.AlipayTradeAppPayResponse?.OutTradeNo;
						path = "alipay_verify";
						break;
					case ZhiFuPlatform.WechatPay:
						path = "wxpay_verify";
						// The WeChat result text is not parsed; the receipt is the order id saved
						// when the batch order was created.
						order = _payingOrder;
						break;
					default:
						IsLoading = false;
						return;
				}

				if (isError)
				{
					await CoreMethods.DisplayAlert("错误", "支付失败(02)", "确定");
					FailOrder(platform);
				}
				else
				{
					// The server's verification decides success. On Success the popup closes with
					// Result true; otherwise the server's message is shown and the order is
					// reported as failed.
					var verifyResult = await RestService.SendRequest(new Dictionary<string, string> {
						{ "receipt", order }
					}, "purchase", path);
					if (verifyResult.Code == RequestResultCode.Success)
					{
						await CoreMethods.DisplayAlert("提示", "支付成功", "确定");
						await (CoreMethods as PopupablePageModelCoreMethods).PopPopupPageModel(new PayResult() { Result = true}, true);
					}
					else
					{
						await CoreMethods.DisplayAlert("错误", verifyResult.Data.ToString(), "确定");
						FailOrder(platform);
					}
				}
			}
			// Reached on every path except the default case, which clears the flag itself, so
			// purchasing is enabled again.
			IsLoading = false;
		}

		/// <summary>
		/// Fire-and-forget report of a failed order, whose response is ignored. The platform is
		/// sent as the upper-cased first letter of the enum name, e.g. Alipay gives "A" and
		/// WechatPay gives "W".
		/// </summary>
		private async void FailOrder(ZhiFuPlatform platform)
		{
			await RestService.SendRequest(new Dictionary<string, string> {
				{ "order", _payingOrder },
				{ "platform", char.ToUpper(platform.ToString()[0]).ToString() }
			}, "purchase", "fail_order");
		}

		/// <summary>
		/// Maps only the fields OnResult reads, namely the response code and out_trade_no, under
		/// the alipay_trade_app_pay_response key.
		/// </summary>
		internal class AlipayResponse
		{
			[JsonProperty(PropertyName = "alipay_trade_app_pay_response")]
			public AlipayResponseDetails AlipayTradeAppPayResponse { get; set; }
		}

		internal class AlipayResponseDetails
		{
			public int Code { get; set; }
			[JsonProperty(PropertyName = "out_trade_no", NullValueHandling = NullValueHandling.Ignore)]
			public string OutTradeNo { get; set; }
		}

		/// <summary>
		/// Items are serialized as a JSON array of item_code and members, then UTF-8 encoded and
		/// Base64 encoded into the data field. On Success the response JSON holds order and data,
		/// and data goes to OnPay unchanged.
		/// </summary>
		private async void Alipay(bool force = false)
		{
			var data = JsonConvert.SerializeObject(SubContentList.Select(x => new QueryOrderData { item_code = x.Code, members = x.Students }).ToList());
			data = Convert.ToBase64String(Encoding.UTF8.GetBytes(data));
			var result = await RestService.SendRequest(new Dictionary<string, string> {
				{ "data", data },
				{ "force",  force ? "1" : "0" }
			}, "purchase", "alipay_batch_order");
			if (result.Code == RequestResultCode.Success)
			{
				var ret = new { order = string.Empty, data = string.Empty };
				var batch = JsonConvert.DeserializeAnonymousType(result.Data.ToString(), ret);
				_payingOrder = batch.order;
				DependencyService.Get<IZhiFuManager>().OnPay(batch.data, ZhiFuPlatform.Alipay, this);
			}
			else if (result.Code == RequestResultCode.NeeConfirm)
			{
				// The two-button alert returns true when the accept button is pressed. Accepting
				// reissues the request with force "1"; declining ends loading.
				if (await CoreMethods.DisplayAlert("提示", result.Data.ToString(), "订阅", "暂时不"))
				{
					Alipay(true);
				}
				else
				{
					IsLoading = false;
				}
			}
			else
			{
				await CoreMethods.DisplayAlert("错误", result.Data.ToString(), "确定");
				IsLoading = false;
			}
		}

		/// <summary>
		/// Builds the request the same way as Alipay but calls the WeChat endpoint. Unlike Alipay,
		/// the returned return_data is Base64-decoded to UTF-8 text before it reaches OnPay; the
		/// variable named base64 holds that decoded text.
		/// </summary>
		private async void WechatPay(bool force = false)
		{
			var data = JsonConvert.SerializeObject(SubContentList.Select(x => new QueryOrderData { item_code = x.Code, members = x.Students }).ToList());
			data = Convert.ToBase64String(Encoding.UTF8.GetBytes(data));
			var result = await RestService.SendRequest(new Dictionary<string, string> {
				{ "data", data },
				{ "force",  force ? "1" : "0" }
			}, "purchase", "wxpay_batch_order");
			if (result.Code == RequestResultCode.Success)
			{
				var ret = new { order = string.Empty, return_data = string.Empty };
				var batch = JsonConvert.DeserializeAnonymousType(result.Data.ToString(), ret);
				_payingOrder = batch.order;

				var dataByte = Convert.FromBase64String(batch.return_data);
				var base64 = Encoding.UTF8.GetString(dataByte, 0, dataByte.Length);
				DependencyService.Get<IZhiFuManager>().OnPay(base64, ZhiFuPlatform.WechatPay, this);
			}
			else if (result.Code == RequestResultCode.NeeConfirm)
			{
				if (await CoreMethods.DisplayAlert("提示", result.Data.ToString(), "订阅", "暂时不"))
				{
					WechatPay(true);
				}
				else
				{
					IsLoading = false;
				}
			}
			else
			{
				await CoreMethods.DisplayAlert("错误", result.Data.ToString(), "确定");
				IsLoading = false;
			}
		}
	}
}
