using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using RaldeVik.Shared.Model;

namespace RaldeVik.Shared
{
    /// <summary>
    /// Calls the server: POST {URL_SERVER_DOMAIN}mobileqysw.php?m=restqysw&amp;c={controller}&amp;a={action}
    /// with the data as form fields; the reply is {"code": N, "data": ...}. It never throws: a
    /// failed call comes back as Error with a readable message. Callers block on Result, even on
    /// the UI thread, so nothing here resumes on the caller's context.
    /// </summary>
    public static class RestService
    {
        /// <summary>
        /// The one session: the login's cookie rides on every later call and is copied into web views.
        /// </summary>
        private static readonly CookieContainer _cookie = new CookieContainer();

        private static HttpClient _client;

        public static void Init()
        {
            if (_client == null)
            {
                _client = new HttpClient(new HttpClientHandler { CookieContainer = _cookie, UseCookies = true });
            }
        }

        public static CookieContainer GetCookie()
        {
            return _cookie;
        }

        public static Task<RequestResult> SendRequest(string controller, string action)
        {
            return SendRequest(null, controller, action);
        }

        /// <summary>
        /// flag, state and flag2 are passed by a few callers (false; null; true for the crash
        /// report, which then waits for the reply); they change nothing here and the server never
        /// sees them.
        /// </summary>
        public static Task<RequestResult> SendRequest(Dictionary<string, string> data, string controller, string action, bool flag = true, object state = null, bool flag2 = false)
        {
            return Post(new FormUrlEncodedContent(data ?? new Dictionary<string, string>()), controller, action);
        }

        /// <summary>
        /// A multipart form: items with FileContent become file parts under their Key, the others
        /// text parts, in the callers' order (file1..n, then data).
        /// </summary>
        public static Task<RequestResult> PostForm(List<HttpFormItem> items, string controller, string action)
        {
            var content = new MultipartFormDataContent();
            foreach (var item in items)
            {
                if (item.FileContent != null)
                {
                    content.Add(new StreamContent(item.FileContent), item.Key, item.FileName);
                }
                else
                {
                    content.Add(new StringContent(item.Value ?? string.Empty), item.Key);
                }
            }
            return Post(content, controller, action);
        }

        private static async Task<RequestResult> Post(HttpContent content, string controller, string action)
        {
            Init();
            string url = $"{CommonConstant.URL_SERVER_DOMAIN}mobileqysw.php?m=restqysw&c={controller}&a={action}";
            string text;
            try
            {
                using (var response = await _client.PostAsync(url, content).ConfigureAwait(false))
                {
                    text = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                    if (!response.IsSuccessStatusCode)
                    {
                        return new RequestResult { Code = RequestResultCode.Error, Data = $"网络错误：{(int)response.StatusCode} {response.ReasonPhrase}" };
                    }
                }
            }
            catch (Exception ex)
            {
                return new RequestResult { Code = RequestResultCode.Error, Data = "网络错误：" + ex.GetBaseException().Message };
            }

            try
            {
                JObject reply = JObject.Parse(text);
                JToken data = reply["data"];
                return new RequestResult
                {
                    Code = (RequestResultCode)reply.Value<int>("code"),
                    Data = data == null ? string.Empty : data.Type == JTokenType.String ? data.Value<string>() : data.ToString(Formatting.None)
                };
            }
            catch (Exception)
            {
                return new RequestResult { Code = RequestResultCode.Error, Data = "服务器返回数据错误" };
            }
        }
    }
}
