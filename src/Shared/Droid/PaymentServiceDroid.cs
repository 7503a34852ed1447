/*
 * Takes an order string from shared code and hands it to the matching mobile payment SDK. The
 * SDK's result string comes back through IZhifuCallback, tagged with the platform. Alipay receives
 * the string unchanged. WeChat Pay expects it to be JSON, whose fields are copied into the static
 * WePayStatics before a separate activity is started. The assembly attribute registers the class
 * with the Xamarin.Forms DependencyService, so shared code reaches it through the interface.
 */
using Com.Only.Reot.Student.Callback;
using Com.Only.Reot.Student.Original;
using Newtonsoft.Json;
using RaldeVik.Shared.Interface;
using RaldeVik.Shared.Model;
using Xamarin.Essentials;

[assembly: Xamarin.Forms.Dependency(typeof(RaldeVik.Shared.Droid.PaymentServiceDroid))]
namespace RaldeVik.Shared.Droid
{
    public class PaymentServiceDroid : IZhiFuManager
    {
        public void OnPay(string data, ZhiFuPlatform platform, IZhifuCallback callback)
        {
            switch (platform)
            {
                case ZhiFuPlatform.Alipay:
                    Alipay(data, callback);
                    break;
                case ZhiFuPlatform.WechatPay:
                    Wechatpay(data, callback);
                    break;
                // Any other platform is ignored, and the callback is never called.
                default:
                    break;
            }
        }

        void Alipay(string data, IZhifuCallback callback)
        {
            // The SDK runs on the current activity from Xamarin.Essentials; its result arrives
            // later through AliPayCall.
            AliPay.Instance().Entry(data,
                             Platform.CurrentActivity,
                             new AliPayCall(callback));
        }

        void Wechatpay(string data, IZhifuCallback callback)
        {
            // The class carries no JSON attributes, so its properties match the JSON keys by name,
            // case-insensitively.
            var config = JsonConvert.DeserializeObject<WxpayServerData>(data);

            // The callback and order fields are static, so all of them are set before
            // StartActivity; starting a second payment overwrites the first one's values.
            WePayStatics.WepayCallback = new WePayCall(callback);
            //调起微信支付
            WePayStatics.OpenPay = true;
            WePayStatics.AppId = config.AppId;
            WePayStatics.PartnerId = config.PartnerId;
            WePayStatics.PrepayId = config.PrepayId;
            WePayStatics.Package = config.Package;
            WePayStatics.Nonce = config.NonceStr;
            WePayStatics.Timestamp = config.Timestamp;
            WePayStatics.Sign = config.Sign;

            Platform.CurrentActivity.StartActivity(typeof(com.only.raldevik.teacher.wxapi.WXPayEntryActivity));
        }



        internal class AliPayCall : AliPayCallback
        {
            IZhifuCallback _callback;

            public AliPayCall(IZhifuCallback callback)
            {
                _callback = callback;
            }

            public override void OnResult(string p0)
            {
                // A null callback makes the result go nowhere rather than throw.
                _callback?.OnResult(p0, ZhiFuPlatform.Alipay);
            }
        }

        internal class WePayCall : WePayCallback
        {
            IZhifuCallback _callback;

            public WePayCall(IZhifuCallback callback)
            {
                _callback = callback;
            }

            public override void OnResult(string p0)
            {
                // Same forwarding as AliPayCall, tagged as WeChat Pay.
                _callback?.OnResult(p0, ZhiFuPlatform.WechatPay);
            }
        }

        internal class WxpayServerData
        {
            public string AppId { get; set; }

            public string PartnerId { get; set; }

            public string PrepayId { get; set; }

            public string NonceStr { get; set; }

            public string Timestamp { get; set; }

            public string Package { get; set; }

            public string Sign { get; set; }
        }
    }
}
