/*
 * Exercises RestService and LoginInfo.DoLogin against the shared test server. A signed-out call
 * yields the server's error text, and a login stores a session cookie that later calls carry. An
 * unreachable server gives an error result rather than an exception. A login started on the main
 * thread still completes.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Newtonsoft.Json;
using RaldeVik.Shared;
using RaldeVik.Shared.Model;
using RaldeVik.Stubs.Host;
using Xunit;

namespace RaldeVik.Tests
{
    [Collection(ServerCollection.Name)]
    public class RestServiceTests
    {
        [Fact]
        public async Task Failure_GivesTheServersMessage_AndTheLoginSessionRidesOnLaterCalls()
        {
            // Logging out first clears any session left by an earlier test in the collection.
            await RestService.SendRequest(null, "common", "logout");

            var signedOut = await RestService.SendRequest("teacher", "is_admin");
            Assert.Equal(RequestResultCode.Error, signedOut.Code);
            Assert.Equal("请先登录", signedOut.Data);

            Assert.Equal(RequestResultCode.Success, LoginInfo.DoLogin("13800000001", "abc123", false).Code);
            var cookies = RestService.GetCookie().GetCookies(new Uri(CommonConstant.URL_SERVER_DOMAIN));
            // The login leaves its session cookie in RestService's container, which is what lets
            // the next call pass.
            Assert.NotNull(cookies["PHPSESSID"]);

            var signedIn = await RestService.SendRequest("teacher", "is_admin");
            Assert.Equal(RequestResultCode.Success, signedIn.Code);
            Assert.Equal("1", signedIn.Data);
        }

        [Fact]
        public async Task NoServer_GivesAnErrorResult_WithoutThrowing()
        {
            string domain = CommonConstant.URL_SERVER_DOMAIN;
            // Nothing listens on port 1 of the loopback address, so the request fails to connect.
            CommonConstant.URL_SERVER_DOMAIN = "http://127.0.0.1:1/";
            try
            {
                var result = await RestService.SendRequest(new Dictionary<string, string> { { "op", "0" } }, "class", "man_request");

                Assert.Equal(RequestResultCode.Error, result.Code);
                Assert.StartsWith("网络错误：", (string)result.Data);
            }
            finally
            {
                // URL_SERVER_DOMAIN is a static setting the other tests read, so it is restored
                // even when an assertion fails.
                CommonConstant.URL_SERVER_DOMAIN = domain;
            }
        }

        /// <summary>
        /// The app signs in on the UI thread and blocks on the reply, so the call must not need
        /// that thread to finish.
        /// </summary>
        [Fact]
        public async Task DoLogin_OnTheMainThread_ReturnsTheAccount_OrTheRefusal()
        {
            HostPlatform.Init();

            // WaitAsync bounds each call at ten seconds, so a blocked main thread fails the test
            // instead of hanging it.
            var ok = await HostPlatform.InvokeAsync(() => LoginInfo.DoLogin("13800000001", "abc123", true)).WaitAsync(TimeSpan.FromSeconds(10));
            var refused = await HostPlatform.InvokeAsync(() => LoginInfo.DoLogin("13800000001", "wrong1", false)).WaitAsync(TimeSpan.FromSeconds(10));

            Assert.Equal(RequestResultCode.Success, ok.Code);
            // Data holds the account as JSON text, which is parsed back into a LoginInfo.
            var info = JsonConvert.DeserializeObject<LoginInfo>(ok.Data.ToString());
            Assert.False(string.IsNullOrEmpty(info.Id));
            Assert.True(info.Actived);
            Assert.Equal(RequestResultCode.Error, refused.Code);
            Assert.Equal("账号或密码错误", refused.Data);
        }
    }
}
