/*
 * Payment platforms with fixed codes: none, Alipay, WeChat Pay and iOS in-app purchase.
 */
namespace RaldeVik.Shared.Model
{
    public enum ZhiFuPlatform
    {
        None = 0,
        Alipay = 1,
        WechatPay = 2,
        iOSIap = 3
    }
}
