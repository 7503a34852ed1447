using RaldeVik.Shared.Model;

namespace RaldeVik.Shared.Interface
{
    public interface IZhifuCallback
    {
        /// <summary>
        /// result is the platform's answer (the Alipay result JSON; "0" for a paid WeChat order).
        /// </summary>
        void OnResult(string result, ZhiFuPlatform platform);
    }
}
