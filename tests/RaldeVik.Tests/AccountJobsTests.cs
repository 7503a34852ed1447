using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Threading;
using System.Windows.Input;
using RaldeVik.Shared;
using RaldeVik.Shared.Interface;
using RaldeVik.Shared.Service;
using RaldeVik.Stubs.Host;
using RaldeVik.Stubs.Messaging;
using RaldeVik.Teacher;
using StubServer;
using Xamarin.Forms;
using Xunit;

namespace RaldeVik.Tests
{
    using static AppDriver;

    // The account jobs (automatic and manual sign-in, register, get back password, the
    // agreement, back), through the app as the host starts it and the server replacement. Accounts
    // that a job changes are made by the test itself.
    [Collection(ServerCollection.Name)]
    public class AccountJobsTests : IDisposable
    {
        /// <summary>
        /// Comes from the collection fixture, so every test class in ServerCollection shares this
        /// server and whatever State earlier tests left in it.
        /// </summary>
        readonly ServerHost _server;

        public AccountJobsTests(ServerFixture fixture)
        {
            _server = fixture.Server;
        }

        /// <summary>
        /// xUnit builds a new instance for each test and disposes it afterwards, so this undoes a
        /// forced IM failure a test may have left set, and the unreachable domain one test points
        /// the app at.
        /// </summary>
        public void Dispose()
        {
            StandInMessagingManager.NextLoginFailure = null;
            CommonConstant.URL_SERVER_DOMAIN = _server.BaseUrl;
        }

        // ---- the jobs ----

        [Fact]
        public void AutoSignIn_ShowsLoadingWhileTheImSignsIn_ThenTheScanAndClassTabs_OnTheClassTab()
        {
            App app = null;
            // The console is captured during the whole sign-in, so the order of the "[screen]"
            // lines shows the order in which pages came up.
            string printed = Printed(() => app = AppDriver.SignIn());

            // InRange(loading, 0, classPage) fails if the loading line is missing (-1) or comes
            // after the class page line. If the class page line is missing, the upper bound is -1
            // and the check fails as well.
            int loading = printed.IndexOf("[screen] LoadingPage");
            Assert.InRange(loading, 0, printed.IndexOf("[screen] AbacusToClassPage"));
            var tabs = AppDriver.OnMain(() => ((PopupableTabbedNavigationContainer)app.MainPage).FirstTabbedPage);
            Assert.IsType<AbacusCodeProcessPage>(tabs.Children[0]);
            Assert.IsType<AbacusToClassPage>(tabs.Children[1]);
            // The second tab, the class page, is the one selected, not the scan tab at index 0.
            Assert.Same(tabs.Children[1], tabs.CurrentPage);
            Assert.Equal("1001", RaldeVikApp.LoginInfo.Id);
        }

        [Fact]
        public void ManualSignIn_WrongPasswordShowsTheServersMessage_RightOneOpensTheTabs_AndSavesTheSwitches()
        {
            var login = StartOnLogin();
            OnMain(() => { login.UsernameText = "13800000002"; login.PasswordText = "wrong1"; });
            // Alert counts only dialogs that appear after the command runs, so an older dialog
            // with the same text can't satisfy it.
            Alert(login.LoginCommnand, "账号或密码错误");

            // Only AutoLoginSwitch is turned on. The check below expects RememberPassword to be
            // saved as true too, which follows from the switch rule tested in LoginSwitches_….
            OnMain(() => { login.PasswordText = "abc123"; login.AutoLoginSwitch = true; });
            Run(login.LoginCommnand);
            AppDriver.WaitFor<AbacusToClassPage>();
            Assert.True(Settings.AutoLogin && Settings.RememberPassword);
            Assert.Equal(("13800000002", "abc123"), (Settings.LastUsername, Settings.LastPassword));
        }

        [Fact]
        public void Register_VerifiedPhoneAndDetails_ReturnToLoginWithThePhone_WhichThenSignsIn()
        {
            var login = StartOnLogin();
            var reg = OpenRegister(login);
            // A phone built from a fresh id, so it isn't registered yet. For example, id 7 gives
            // "1370000" + "0007" = "13700000007".
            string phone = NewPhone();
            OnMain(() => { reg.AcceptSwitch = true; reg.PhoneNumber = phone; });
            string code = SentCode(reg.SendCodeCommand, phone);
            // Right after a send, the button shows a countdown and sending is disabled.
            Assert.Matches(@"^\d+秒后重新发送$", AppDriver.OnMain(() => reg.SendText));
            Assert.False(AppDriver.OnMain(() => reg.IsSendable));

            OnMain(() => reg.ValidText = code);
            Run(reg.VerifyCodeCommand);
            Until(() => reg.IsDetailsVisible);
            OnMain(() => { reg.UserName = "新老师"; reg.NewPassword = "pass123"; reg.ConfirmNewPassword = "pass123"; });
            Run(reg.RegisterCommand);
            AppDriver.SawDialog("注册成功，请登录");
            AppDriver.WaitFor<Login>();
            // Back on Login, the registered phone is filled in and the password field is empty.
            Until(() => login.UsernameText == phone && login.PasswordText == "");

            OnMain(() => login.PasswordText = "pass123");
            Run(login.LoginCommnand);
            AppDriver.WaitFor<AbacusToClassPage>();
        }

        [Fact]
        public void GetBackPassword_VerifiedCodeResetsIt_LoginShowsThePhone_OnlyTheNewPasswordSignsIn()
        {
            Account a = NewTeacher();
            var login = StartOnLogin();
            var gb = OpenGetBack(login, a.Phone);
            // OpenGetBack typed the phone on Login, and the get-back page took it over as its
            // phone number.
            Assert.Equal(a.Phone, AppDriver.OnMain(() => gb.PhoneNumber));
            string code = SentCode(gb.SendCodeCommand, a.Phone);
            AppDriver.SawDialog("验证码发送成功");

            OnMain(() => gb.ValidText = code);
            Run(gb.VerifyCodeCommand);
            Until(() => gb.IsModifyVisible);
            OnMain(() => { gb.NewPassword = "newpass1"; gb.ConfirmNewPassword = "newpass1"; });
            Run(gb.ConfirmCommand);
            AppDriver.SawDialog("密码重置成功，请登录");
            AppDriver.WaitFor<Login>();
            Until(() => login.UsernameText == a.Phone && login.PasswordText == "");

            OnMain(() => login.PasswordText = "abc123");
            // The old password must now be refused.
            Alert(login.LoginCommnand, "账号或密码错误");
            OnMain(() => login.PasswordText = "newpass1");
            Run(login.LoginCommnand);
            AppDriver.WaitFor<AbacusToClassPage>();
        }

        [Fact]
        public void Agreement_AskedOverLoginUntilAccepted_AndTheRegisterLinkOpensTheServersPage()
        {
            AppDriver.Start();
            AppDriver.WaitFor<Login>();
            // Start() runs without the version and agreement setup that StartOnLogin adds, so the
            // agreement popup comes up over Login.
            var popup = Vm<PopupWebPageViewModel>(AppDriver.WaitFor<PopupWebPage>());
            Assert.True(AppDriver.OnMain(() => popup.AskForAgree));
            Assert.Equal(CommonConstant.URL_USER_AGREEMENT, AppDriver.OnMain(() => popup.Url));
            // Passing the privacy title switches the popup to the privacy policy URL.
            OnMain(() => popup.ShowPageCommand.Execute("隐私政策"));
            Assert.Equal(CommonConstant.URL_PRIVACY_POLICY, AppDriver.OnMain(() => popup.Url));
            Run(popup.AgreeCommand);
            var login = Vm<LoginViewModel>(AppDriver.WaitFor<Login>());
            Assert.True(Settings.ShownUserAgreement);

            var reg = OpenRegister(login);
            Run(reg.AcceptCommand);
            var web = Vm<WebPageViewModel>(AppDriver.WaitFor<WebPage>());
            string url = AppDriver.OnMain(() => web.Url);
            // The register page's agreement link must point at the server's page. The URL is then
            // fetched directly to check that the server serves text containing "协议", blocking on
            // .Result.
            Assert.Equal(_server.BaseUrl + "mobileqysw.php?m=restqysw&c=share&a=teacher_agreement", url);
            using (var http = new HttpClient())
            {
                Assert.Contains("协议", http.GetStringAsync(url).Result);
            }
            Run(web.BackCommand);
            AppDriver.WaitFor<RegisterAccount>();
        }

        [Fact]
        public void Back_OnLoginAndOnTheTabs_HandsOverToTheImService()
        {
            StartOnLogin();
            Assert.Contains("[im] back", Printed(() => HostTouch.Run("back")));
            Assert.IsType<Login>(AppDriver.Top);

            AppDriver.SignIn();
            Assert.Contains("[im] back", Printed(() => HostTouch.Run("back")));
            Assert.IsType<AbacusToClassPage>(AppDriver.Top);
        }

        // ---- the rules they rest on ----

        [Fact]
        public void AutoSignIn_WrongSavedPassword_ImFailureOrServerDown_ShowsLogin()
        {
            // Three failing auto sign-ins, each of which must end on Login: a wrong saved
            // password, a forced IM failure with code 500, and a domain on a local port where no
            // server is expected. Dispose restores the domain.
            AppDriver.Start(() => { SavedAutoLogin(); Settings.LastPassword = "wrong1"; });
            AppDriver.WaitFor<Login>();

            StandInMessagingManager.NextLoginFailure = 500;
            AppDriver.Start(() => SavedAutoLogin());
            AppDriver.WaitFor<Login>();

            AppDriver.Start(() => { SavedAutoLogin(); CommonConstant.URL_SERVER_DOMAIN = "http://127.0.0.1:9/"; });
            AppDriver.WaitFor<Login>();
        }

        [Fact]
        public void VersionMigration_Below15_MovesTo15_AndAsksTheAgreementAgain()
        {
            // A saved version below 15 is migrated to 15, and the agreement is marked unseen, so
            // the popup is asked again.
            AppDriver.Start(() => { Settings.AppVersion = 14; Settings.ShownUserAgreement = true; });
            AppDriver.WaitFor<PopupWebPage>();
            Assert.Equal(15, Settings.AppVersion);
            Assert.False(Settings.ShownUserAgreement);

            StartOnLogin();
            // At version 15 with the agreement seen, the popup must not come. The pause gives it
            // time to appear before checking that Login is still on top.
            Thread.Sleep(1000);
            Assert.IsType<Login>(AppDriver.Top);
        }

        [Fact]
        public void Agreement_DeclinedOverTheClassTab_SignsOutToLogin()
        {
            // Auto sign-in still opens the class tab, and the popup then comes over it.
            AppDriver.Start(() => { SavedAutoLogin(); Settings.ShownUserAgreement = false; });
            AppDriver.WaitFor<AbacusToClassPage>();
            var popup = Vm<PopupWebPageViewModel>(AppDriver.WaitFor<PopupWebPage>());
            Run(popup.DeclineCommand);
            AppDriver.WaitFor<Login>();
            Assert.False(((StandInMessagingManager)DependencyService.Get<IMessagingManager>()).SignedIn);
            Assert.False(Settings.ShownUserAgreement);
        }

        [Fact]
        public void LoginPage_EmptyFieldsDoNothing_AndLeavingTheUserNameShowsThatAccountsHead()
        {
            Account a = NewTeacher();
            string head = _server.BaseUrl + "upload/none.png";
            // The head URL is set under the State lock, like every other change to the shared
            // server data.
            Locked(() => a.HeadUrl = head);
            var login = StartOnLogin();
            // Baseline for checking that an empty password or a blank user name (" ") gives no
            // dialog. After 500 ms the count must be unchanged and Login still on top.
            int dialogs = DialogCount();
            OnMain(() => { login.UsernameText = a.Phone; login.PasswordText = ""; });
            Run(login.LoginCommnand);
            OnMain(() => { login.UsernameText = " "; login.PasswordText = "abc123"; });
            Run(login.LoginCommnand);
            Thread.Sleep(500);
            Assert.Equal(dialogs, DialogCount());
            Assert.IsType<Login>(AppDriver.Top);

            HostTouch.Run("show");
            // Typing a known phone through the host loads that account's head URL. An unknown
            // number falls back to "default_avatar.png".
            HostTouch.Run("type 0 " + a.Phone);
            Until(() => login.Userheader == head);
            HostTouch.Run("type 0 13799999999");
            Until(() => login.Userheader == "default_avatar.png");
        }

        [Fact]
        public void LoginSwitches_AutoLoginTurnsRememberOn_RememberOffTurnsAutoOff_SavedValuesFillThePage()
        {
            var login = StartOnLogin(() => { Settings.RememberPassword = true; Settings.LastUsername = "13800000001"; Settings.LastPassword = "abc123"; });
            // With RememberPassword saved, the username and password are filled in, and auto-login
            // stays off.
            Assert.Equal(("13800000001", "abc123", true, false), AppDriver.OnMain(() => (login.UsernameText, login.PasswordText, login.RemeberPasswordSwitch, login.AutoLoginSwitch)));
            OnMain(() => login.RemeberPasswordSwitch = false);
            // Turning auto-login on turns remember back on. Turning remember off then turns
            // auto-login off.
            OnMain(() => login.AutoLoginSwitch = true);
            Assert.True(AppDriver.OnMain(() => login.RemeberPasswordSwitch));
            OnMain(() => login.RemeberPasswordSwitch = false);
            Assert.False(AppDriver.OnMain(() => login.AutoLoginSwitch));

            login = StartOnLogin(() => { Settings.LastUsername = "13800000001"; Settings.LastPassword = "abc123"; });
            // Without RememberPassword, only the saved username is filled in, never the password.
            Assert.Equal(("13800000001", ""), AppDriver.OnMain(() => (login.UsernameText, login.PasswordText)));
        }

        [Fact]
        public void ImSignInFailures_ShowTheirOwnTexts()
        {
            var login = StartOnLogin();
            OnMain(() => { login.UsernameText = "13800000001"; login.PasswordText = "abc123"; });
            // Each forced IM failure code has its own text. Code 500 has none of its own, so the
            // raw code is shown instead.
            foreach (var (code, text) in new[] { (408, "登录失败(im:连接超时，请稍后重试)"), (416, "登录失败(im:连接服务器超频，请稍后重试)"), (500, "登录失败(im:500)") })
            {
                StandInMessagingManager.NextLoginFailure = code;
                Alert(login.LoginCommnand, text);
            }
            Assert.IsType<Login>(AppDriver.Top);
        }

        [Fact]
        public void Register_EachRuleGivesItsOwnAlert_AndSendingIsBlockedWhileCounting()
        {
            var reg = OpenRegister(StartOnLogin());
            string phone = NewPhone();
            OnMain(() => reg.PhoneNumber = phone);
            // The rules are checked in this order: agreement accepted, phone format (seven digits
            // are refused), phone not yet registered, code entered.
            Alert(reg.SendCodeCommand, "请先阅读并同意用户服务协议再继续");
            Alert(reg.VerifyCodeCommand, "请先阅读并同意用户服务协议再继续");
            OnMain(() => { reg.AcceptSwitch = true; reg.PhoneNumber = "1380000"; });
            Alert(reg.SendCodeCommand, "请输入正确的手机号");
            Alert(reg.VerifyCodeCommand, "请输入正确的手机号");
            OnMain(() => reg.PhoneNumber = "13800000002");
            Alert(reg.SendCodeCommand, "该手机号已注册");
            OnMain(() => reg.PhoneNumber = phone);
            Alert(reg.VerifyCodeCommand, "请输入验证码");

            string code = SentCode(reg.SendCodeCommand, phone);
            // With the countdown running, the server's code is removed and send is pressed again.
            // No new code may reach the server within 500 ms. The original code is then put back
            // for the checks below.
            Locked(() => _server.State.SmsCodes.Remove(phone));
            Run(reg.SendCodeCommand);
            Thread.Sleep(500);
            Assert.False(Locked(() => _server.State.SmsCodes.ContainsKey(phone)));
            Locked(() => _server.State.SmsCodes[phone] = code);

            // A wrong code that surely differs from the real one: if the real code is "000000",
            // "000001" is used.
            OnMain(() => reg.ValidText = code == "000000" ? "000001" : "000000");
            Alert(reg.VerifyCodeCommand, "验证码错误");
            OnMain(() => { reg.ValidText = code; reg.PhoneNumber = NewPhone(); });
            // The code must be verified with the same phone it was sent to.
            Alert(reg.VerifyCodeCommand, "请使用刚刚输入的手机号码");
            OnMain(() => reg.PhoneNumber = phone);
            Run(reg.VerifyCodeCommand);
            Until(() => reg.IsDetailsVisible);

            OnMain(() => reg.PhoneNumber = NewPhone());
            // Registering is refused if the phone changed after verification, then checked for a
            // name of 2 to 15 characters ("李" is too short), a password of at least 6 characters
            // ("12345" fails), and matching confirmation.
            Alert(reg.RegisterCommand, "请使用刚刚验证的手机号码");
            OnMain(() => { reg.PhoneNumber = phone; reg.UserName = "李"; });
            Alert(reg.RegisterCommand, "名字不正确(须由2-15个汉字、字母、数字组成)");
            OnMain(() => { reg.UserName = "新老师"; reg.NewPassword = "12345"; reg.ConfirmNewPassword = "12345"; });
            Alert(reg.RegisterCommand, "密码不能为空且长度不能小于6位");
            OnMain(() => { reg.NewPassword = "123456"; reg.ConfirmNewPassword = "1234567"; });
            Alert(reg.RegisterCommand, "两次密码不同，请重新输入");
        }

        [Fact]
        public void GetBackPassword_EachRuleGivesItsOwnAlert()
        {
            Account a = NewTeacher();
            var gb = OpenGetBack(StartOnLogin(), "1380000");
            Alert(gb.SendCodeCommand, "请输入正确的手机号");
            // Verifying before any code was sent has its own alert.
            Alert(gb.VerifyCodeCommand, "未发送验证码");
            OnMain(() => gb.PhoneNumber = a.Phone);
            string code = SentCode(gb.SendCodeCommand, a.Phone);
            OnMain(() => { gb.PhoneNumber = NewPhone(); gb.ValidText = code; });
            Alert(gb.VerifyCodeCommand, "请使用刚刚输入的手机号码");
            OnMain(() => { gb.PhoneNumber = a.Phone; gb.ValidText = code == "000000" ? "000001" : "000000"; });
            Alert(gb.VerifyCodeCommand, "验证码错误");
            OnMain(() => gb.ValidText = code);
            Run(gb.VerifyCodeCommand);
            Until(() => gb.IsModifyVisible);

            OnMain(() => { gb.NewPassword = "abc"; gb.ConfirmNewPassword = "newpass1"; });
            // Password rules are 6 to 20 letters and digits: "abc" is too short, and "new pass!"
            // has a space and a "!". Mismatched but valid passwords get their own alert, and the
            // server password stays "abc123" throughout.
            Alert(gb.ConfirmCommand, "新密码格式错误（6-20位字母数字组合）");
            OnMain(() => { gb.NewPassword = "newpass1"; gb.ConfirmNewPassword = "new pass!"; });
            Alert(gb.ConfirmCommand, "确认密码格式错误（6-20位字母数字组合）");
            OnMain(() => gb.ConfirmNewPassword = "newpass2");
            Alert(gb.ConfirmCommand, "两次密码不同，请重新输入");
            Assert.Equal("abc123", Locked(() => a.Password));
        }

        [Fact]
        public void Countdown_RunningOut_ReenablesSending_OnRegisterAndGetBackPassword()
        {
            var login = StartOnLogin();
            var reg = OpenRegister(login);
            string phone = NewPhone();
            OnMain(() => { reg.AcceptSwitch = true; reg.PhoneNumber = phone; });
            SentCode(reg.SendCodeCommand, phone);
            // After the countdown runs out, the old code is removed so that the next send must
            // create a new one, which proves sending works again.
            RunOut(reg, () => reg.IsSendable, () => reg.SendText);
            Locked(() => _server.State.SmsCodes.Remove(phone));
            SentCode(reg.SendCodeCommand, phone);

            Run(reg.BackCommand);
            AppDriver.WaitFor<Login>();
            Account a = NewTeacher();
            var gb = OpenGetBack(login, a.Phone);
            SentCode(gb.SendCodeCommand, a.Phone);
            RunOut(gb, () => gb.IsSendable, () => gb.SendText);
            Locked(() => _server.State.SmsCodes.Remove(a.Phone));
            SentCode(gb.SendCodeCommand, a.Phone);
        }

        // ---- helpers ----

        static void SavedAutoLogin()
        {
            // Settings under which the app signs in on start as 13800000001 without asking for the
            // agreement.
            Settings.AppVersion = 15;
            Settings.ShownUserAgreement = true;
            Settings.AutoLogin = true;
            Settings.RememberPassword = true;
            Settings.LastUsername = "13800000001";
            Settings.LastPassword = "abc123";
        }

        static LoginViewModel StartOnLogin(Action setup = null)
        {
            // The setup runs after the version and agreement values, so it can override them.
            AppDriver.Start(() => { Settings.AppVersion = 15; Settings.ShownUserAgreement = true; setup?.Invoke(); });
            return Vm<LoginViewModel>(AppDriver.WaitFor<Login>());
        }

        static RegisterAccountViewModel OpenRegister(LoginViewModel login)
        {
            Run(login.RegisterCommnand);
            return Vm<RegisterAccountViewModel>(AppDriver.WaitFor<RegisterAccount>());
        }

        static GetbackPasswordPageViewModel OpenGetBack(LoginViewModel login, string typed)
        {
            // The text typed on Login is what the get-back page starts with as its phone.
            OnMain(() => login.UsernameText = typed);
            Run(login.GetBackPasswordCommnand);
            return Vm<GetbackPasswordPageViewModel>(AppDriver.WaitFor<GetbackPasswordPage>());
        }

        /// <summary>Runs the send command and returns the code the server sent the phone.</summary>
        string SentCode(ICommand send, string phone)
        {
            Run(send);
            string code = null;
            // Polls under the lock until the server holds a code for this phone. The out variable
            // is assigned inside the lambda, and that assignment is what gets returned.
            Assert.True(HostPlatform.WaitUntil(() => Locked(() => _server.State.SmsCodes.TryGetValue(phone, out code))), "no code sent");
            return code;
        }

        /// <summary>Calls the countdown's callback as its timer does, each second, until sending is enabled again.</summary>
        static void RunOut(object vm, Func<bool> sendable, Func<string> text)
        {
            const BindingFlags Private = BindingFlags.NonPublic | BindingFlags.Instance;
            // Waits until the countdown has started, so the timer and its callback are set.
            Until(() => !sendable());
            // Reads the view model's private _buttonTimer and the CustomTimer's private _callback
            // by reflection. Renaming either field breaks this helper.
            object timer = vm.GetType().GetField("_buttonTimer", Private).GetValue(vm);
            var tick = (Action)typeof(CustomTimer).GetField("_callback", Private).GetValue(timer);
            // Ticks on the main thread until sending is enabled, checking the countdown text
            // before each tick. It stops after 61 ticks so a countdown that never ends can't hang
            // the test.
            int ticks = AppDriver.OnMain(() =>
            {
                int n = 0;
                for (; n < 61 && !sendable(); n++)
                {
                    Assert.Matches(@"^\d+秒后重新发送$", text());
                    tick();
                }
                return n;
            });
            // A countdown of about 60 seconds passes: anything from 50 to 61 ticks is accepted.
            Assert.InRange(ticks, 50, 61);
            Assert.Equal("获取验证码", AppDriver.OnMain(text));
        }

        Account NewTeacher() => Locked(() =>
        {
            int id = _server.State.NewId();
            // The phone uses the id in four digits. For example, id 42 gives "13700000042". The
            // password is "abc123" and the TermDate is 30 days from today.
            var a = new Account { Id = id, Phone = "1370000" + id.ToString("D4"), Password = "abc123", Name = "老师" + id, TermDate = DateTime.Today.AddDays(30) };
            _server.State.Accounts[id] = a;
            return a;
        });

        string NewPhone() => Locked(() => "1370000" + _server.State.NewId().ToString("D4"));

        /// <summary>
        /// Every read or change of the shared server State goes through one lock on the State
        /// object.
        /// </summary>
        T Locked<T>(Func<T> read)
        {
            lock (_server.State)
            {
                return read();
            }
        }

        /// <summary>Runs the command and waits for a dialog holding the text.</summary>
        static void Alert(ICommand command, string text)
        {
            int before = DialogCount();
            Run(command);
            // Skip(before) looks only at dialogs added since the command ran. Contains lets the
            // dialog hold more text than the one asked for.
            Assert.True(HostPlatform.WaitUntil(() => { lock (HostPlatform.Dialogs) { return HostPlatform.Dialogs.Skip(before).Any(d => d.Contains(text)); } }),
                $"no dialog \"{text}\"");
        }

        static int DialogCount()
        {
            lock (HostPlatform.Dialogs)
            {
                return HostPlatform.Dialogs.Count;
            }
        }

        static string Printed(Action action)
        {
            TextWriter was = Console.Out;
            var output = new StringWriter();
            // Synchronized because other threads may write while the action runs. Their output is
            // captured too.
            Console.SetOut(TextWriter.Synchronized(output));
            try
            {
                action();
            }
            finally
            {
                // Restored even if the action throws, so later tests print to the real console
                // again.
                Console.SetOut(was);
            }
            return output.ToString();
        }




    }
}
