using RaldeVik.Shared.Model;

namespace RaldeVik.Shared.Interface
{
    /// <summary>
    /// The payment service: pays an order the server prepared and reports to the callback.
    /// </summary>
    public interface IZhiFuManager
    {
        void OnPay(string data, ZhiFuPlatform platform, IZhifuCallback callback);
    }
}
