/*
 * Receives WeChat SDK payment results and passes them to WePayStatics.WepayCallback, "0" for
 * success and an empty string otherwise. OnCreate does setup only while WePayStatics.OpenPay is
 * set: it clears the flag, registers the app id from the "wepay_appid" extra, hands the intent to
 * the SDK and starts payment. Later intents reach OnNewIntent and go to the same handler.
 */
using System;

using Android.App;
using Android.Content;
using Android.OS;
using Com.Only.Reot.Student.Original;
using Com.Tencent.MM.Opensdk.Modelbase;
using Com.Tencent.MM.Opensdk.Openapi;
using Xamarin.Essentials;

namespace com.only.raldevik.teacher.wxapi
{
    /// <summary>
    /// SingleTask launch mode makes a later launch deliver its intent to OnNewIntent on the running
    /// instance instead of creating another one.
    /// </summary>
    [Activity(Label = "WXPayEntryActivity", Name = "com.only.raldevik.teacher.wxapi.WXPayEntryActivity", Exported = true, LaunchMode = Android.Content.PM.LaunchMode.SingleTask)]
    public class WXPayEntryActivity : Activity, IWXAPIEventHandler
    {
        IWXAPI iwxapi;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetContentView(RaldeVik.Teacher.Droid.Resource.Layout.wxentry);

            // The flag is cleared before payment starts, so a later OnCreate skips setup and
            // payment.
            if (WePayStatics.OpenPay)
            {
                //微信支付初始化
                WePayStatics.OpenPay = false;
                iwxapi = WXAPIFactory.CreateWXAPI(this, null);
                iwxapi.RegisterApp(Intent.GetStringExtra("wepay_appid"));
                iwxapi.HandleIntent(Intent, this);
                WePayStatics.StartPay(this);
            }
        }

        protected override void OnNewIntent(Intent intent)
        {
            base.OnNewIntent(intent);
            // Replacing Intent makes the property return the newest intent.
            Intent = intent;
            iwxapi.HandleIntent(intent, this);
        }

        public void OnReq(BaseReq p0)
        {
        }

        public void OnResp(BaseResp resp)
        {
            //获取调用微信支付的结果
            if (resp.Type == ConstantsAPI.CommandPayByWx)
            {
                // Only error code 0 counts as success; any other code reports an empty string.
                if (resp.errCode == 0)
                {
                    //支付成功
                    WePayStatics.WepayCallback.OnResult("0");
                }
                else
                {
                    //支付失败
                    WePayStatics.WepayCallback.OnResult("");
                }
                // The activity closes only after a pay response; other response types leave it
                // open.
                this.Finish();
            }
        }
    }
}
