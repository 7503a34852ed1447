/*
 * Drives the teacher app through its settings popup and its user information popup against the
 * shared stub server, checking both what the view models show and what ServerState records. Every
 * test makes its own account with NewTeacher, signs in through AppDriver and reaches its page
 * through a helper chain (SignIn, then OpenSettings or OpenUserInfo, then OpenMedals or
 * OpenPassword), so no two tests share an account. Answers to action sheets and confirms go into
 * HostPlatform.Answers before the command that asks. Server state is read only through Locked.
 * Dispose resets the photo variable and the injected avatar failure so neither carries into the
 * next test.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using BigGustave;
using RaldeVik.Shared;
using RaldeVik.Shared.Interface;
using RaldeVik.Shared.Service;
using RaldeVik.Stubs.Host;
using RaldeVik.Stubs.Messaging;
using RaldeVik.Teacher;
using StubServer;
using Xamarin.Forms;
using Xunit;
using ZXing;
using ZXing.Net.Mobile.Forms;

namespace RaldeVik.Tests
{
    using static AppDriver;

    // The settings popup and the user information popup, each test signed in as a teacher of
    // the team 7 that it makes itself; photos come from a small PNG named by RALDEVIK_PHOTO.
    [Collection(ServerCollection.Name)]
    public class SettingsUserJobsTests : IDisposable
    {
        /// <summary>
        /// Text the feedback box holds when empty. The send test waits for DescriptionText to
        /// return to it, and the rules test sends it unchanged to show that it counts as empty.
        /// </summary>
        const string Prompt = "反馈意见(最多可输入300字)";

        readonly ServerState _state;
        /// <summary>
        /// One fixed path for every test in the class; each constructor rewrites it, so the bytes
        /// compared after an upload are always the ones just written.
        /// </summary>
        readonly string _photo = Path.Combine(Path.GetTempPath(), "raldevik-tests", "photo.png");

        public SettingsUserJobsTests(ServerFixture fixture)
        {
            _state = fixture.Server.State;
            Directory.CreateDirectory(Path.GetDirectoryName(_photo));
            File.WriteAllBytes(_photo, PngBuilder.Create(2, 2, false).Save());
        }

        public void Dispose()
        {
            // Tests that do not set the variable run with no photo at all, which the feedback
            // rules test relies on to get both picker errors.
            Environment.SetEnvironmentVariable("RALDEVIK_PHOTO", null);
            // Cleared even when a test fails before the injected failure is used.
            StandInMessagingManager.NextAvatarFailure = null;
        }

        // ---- the jobs ----

        [Fact]
        public void Settings_PushIsSavedAndHandedOnAtOnce_WifiOnClosing_VersionShown()
        {
            var settings = OpenSettings(SignIn(NewTeacher()));
            Assert.Equal("v" + new HostNativeFunctions().AppVersionName(), settings.AppVersion);

            OnMain(() => settings.PushSwitchToggled = false);
            OnMain(() => settings.WifiSwitchToggled = false);
            Assert.False(Settings.PushSwitch);
            Assert.False(Im.PushEnabled);
            Assert.True(Settings.WifiSwitch);

            // Closing returns to the class tab, and only after that is the Wi-Fi switch stored as
            // false.
            Run(settings.ClosedCommand);
            AppDriver.WaitFor<AbacusToClassPage>();
            Assert.False(Settings.WifiSwitch);
        }

        [Fact]
        public void Feedback_WithAPickedPhoto_ReachesTheServer_AndTheFormResets()
        {
            Environment.SetEnvironmentVariable("RALDEVIK_PHOTO", _photo);
            var settings = OpenSettings(SignIn(NewTeacher()));
            Run(settings.HelpCommand);
            // A fresh id makes the text unique, so the check against _state.Feedbacks.Last()
            // cannot pass on another test's feedback.
            string text = "希望增加导出功能" + _state.NewId();
            OnMain(() => settings.DescriptionText = text);
            OnMain(() => settings.Telephone = "13800000009");
            // Queued before AddImageCommand, because the command shows an action sheet and takes
            // the next queued answer.
            HostPlatform.Answers.Enqueue("从相册选择");
            Run(settings.AddImageCommand);
            // Waits until the picked image is attached before sending.
            Until(() => settings.PreviewImgVisible);

            Run(settings.SendFeedbackCommand);
            AppDriver.SawDialog("反馈成功");
            var sent = Locked(() => _state.Feedbacks.Last());
            // A feedback record keeps form fields under "data" and files under "files", keyed
            // "file1:" plus the file name, here "file1:photo.png".
            var data = (Dictionary<string, string>)sent["data"];
            Assert.Equal(text, data["content"]);
            Assert.Equal("13800000009", data["telephone"]);
            Assert.Equal(File.ReadAllBytes(_photo), ((Dictionary<string, byte[]>)sent["files"])["file1:photo.png"]);
            // Polled because the reset runs after the success dialog: back to the SystemSetting
            // frame, prompt text restored and preview hidden.
            Until(() => settings.SettingFrameVisible == SettingPageIndex.SystemSetting && settings.DescriptionText == Prompt && !settings.PreviewImgVisible);
        }

        [Fact]
        public void Agreement_FromSettings_OpensWithoutAskingToAgree()
        {
            var settings = OpenSettings(SignIn(NewTeacher()));
            Run(settings.AgreementCommand);
            var web = Vm<PopupWebPageViewModel>(AppDriver.WaitFor<PopupWebPage>());
            // Opened from settings, the agreement page only shows the text and does not ask the
            // user to agree.
            Assert.False(web.AskForAgree);
            Assert.Equal(CommonConstant.URL_USER_AGREEMENT, web.Url);

            // Closing it returns to the settings page rather than to the class tab.
            Run(web.ClosedCommand);
            AppDriver.WaitFor<AbacusSettingPage>();
        }

        [Fact]
        public void UserInformation_ShowsNameSchoolRole_AndTheQrCodeOfThePhone()
        {
            Account me = NewTeacher();
            var page = OpenUserInfo(SignIn(me), out var info);
            // The school and role texts are those the stub server gives team 7 teachers; they are
            // read on the main thread with the bound properties.
            Assert.Equal((me.Name, "星河教育", "教师"), AppDriver.OnMain(() => (info.Teacher.Name, info.Teacher.SchoolName, info.Teacher.Role)));

            // The QR view is the first child of the grid named _codeContainer, and its value is
            // the teacher's phone.
            var code = AppDriver.OnMain(() => (ZXingBarcodeImageView)page.FindByName<Grid>("_codeContainer").Children[0]);
            Assert.Equal((BarcodeFormat.QR_CODE, me.Phone), AppDriver.OnMain(() => (code.BarcodeFormat, code.BarcodeValue)));
        }

        [Fact]
        public async Task HeadImage_UploadedBySetHead_ShowsEverywhere_AndAnImFailureIsReported()
        {
            Account me = NewTeacher();
            Environment.SetEnvironmentVariable("RALDEVIK_PHOTO", _photo);
            OpenUserInfo(SignIn(me), out var info);
            HostPlatform.Answers.Enqueue("拍照");
            Run(info.SetHeaderCommand);

            // Both conditions together mean the upload finished and the page took the new URL.
            Until(() => !info.IsLoading && info.Teacher.HeadImage != null);
            string url = AppDriver.OnMain(() => info.Teacher.HeadImage);
            Assert.Equal(url, Locked(() => me.HeadUrl));
            // Uploads are keyed by the last segment of the URL; ".../a.png" gives the key "a.png".
            Assert.Equal(File.ReadAllBytes(_photo), Locked(() => _state.Uploads[url.Substring(url.LastIndexOf('/') + 1)]));
            Assert.Equal(url, AppDriver.OnMain(() => GlobalData.Current.CurrentHeadImage));
            // Asks the server directly for the head by account; the URL comes back Base64-encoded.
            var head = await RestService.SendRequest(new Dictionary<string, string> { { "role", "4" }, { "account", me.Phone } }, "account", "get_head");
            Assert.Equal(url, CommonConstant.DecodeBase64(head.Data.ToString()));

            StandInMessagingManager.NextAvatarFailure = 408;
            HostPlatform.Answers.Enqueue("从相册选择");
            Run(info.SetHeaderCommand);
            AppDriver.SawDialog("设置头像失败408");
            Assert.False(AppDriver.OnMain(() => info.IsLoading));
        }

        [Fact]
        public void Nickname_IsChecked_RenamedBySendingTeacherInfo_AndTheTabShowsIt()
        {
            Account me = NewTeacher();
            OpenUserInfo(SignIn(me), out var info);
            Run(info.ChangeNameCommand);
            // One character is below the 2–15 rule and is refused before any request.
            OnMain(() => info.OtherName = "李");
            Run(info.ConfirmCommand);
            AppDriver.SawDialog("名字不正确(须由2-15个汉字、字母、数字组成)");

            string name = "李校长" + me.Id;
            OnMain(() => info.OtherName = name);
            Run(info.ConfirmCommand);
            // A valid name sends the teacher info, returns to the user information frame and
            // updates the server, the page and GlobalData.
            Until(() => info.FramePageVisible == FramePageIndex.UserInformation && info.Teacher.Name == name);
            Assert.Equal(name, Locked(() => me.Name));
            Assert.Equal(name, AppDriver.OnMain(() => GlobalData.Current.CurrentUserName));
        }

        [Fact]
        public void Medals_TheServersAchievementsLightTheirSlots()
        {
            // Medal id 11 at level 1: slots start at id 8, three per medal, so (11 − 8) × 3 = 9 is
            // the only slot lit.
            Account me = NewTeacher((11, 1));
            var medals = OpenMedals(me, out var info);
            Assert.Equal("我的成就", AppDriver.OnMain(() => info.PageNameString));
            Assert.Equal(new[] { 9 }, Lit(medals));
            Assert.Equal("Medal_4_1", medals[9].MedalImage);
            // Unlit slots are drawn at opacity 0.3; Lit counts only those at exactly 1.
            Assert.Equal(0.3, medals[0].MedalOpacity);
        }

        [Fact]
        public void ChangePassword_ReturnsToInfo_ClearsTheSavedPassword_AndTheNewOneSignsIn()
        {
            Account me = NewTeacher();
            var info = OpenPassword(me);
            // abc123 is the password NewTeacher gives every account.
            OnMain(() => { info.OldPassword = "abc123"; info.NewPassword = info.ConfirmNewPassword = "new456"; });
            Run(info.ChangePasswordCommand);

            AppDriver.SawDialog("密码修改成功");
            Until(() => info.FramePageVisible == FramePageIndex.UserInformation && info.PageNameString == "个人信息");
            // After a change the stored password is emptied.
            Assert.Equal("", Settings.LastPassword);
            Assert.Equal("new456", Locked(() => me.Password));
            // Signing in with the new password shows the server took it.
            AppDriver.SignIn(me.Phone, "new456");
        }

        [Fact]
        public async Task SignOut_AfterConfirming_EndsTheSessionAndTheIm_AndShowsLogin()
        {
            Account me = NewTeacher();
            var page = OpenUserInfo(SignIn(me), out var info);
            // Answering "取消" to the confirm leaves the user information page on top.
            HostPlatform.Answers.Enqueue("取消");
            Run(info.LogoffButtonCommand);
            AppDriver.SawDialog("确定要退出登录吗？");
            Assert.Same(page, AppDriver.Top);

            // No answer is queued this time, and the confirm goes ahead to the login page.
            Run(info.LogoffButtonCommand);
            AppDriver.WaitFor<Login>();
            Assert.False(Im.SignedIn);
            // Every server session of this user is gone, not only the app's.
            Assert.DoesNotContain(me.Id, Locked(() => _state.Sessions.Values.Select(s => s.UserId).ToList()));
            // A request made after sign-out gets the server's not-signed-in answer.
            Assert.Equal("请先登录", (await RestService.SendRequest("teacher", "is_admin")).Data.ToString());
        }

        // ---- the rules ----

        [Fact]
        public void FeedbackRules_EmptyPromptAndOver300Refused_300SentWithoutAPhoto_NoPhotoToBeHad()
        {
            var settings = OpenSettings(SignIn(NewTeacher()));
            Run(settings.HelpCommand);
            // DescriptionText still equals Prompt here, and it is refused as empty.
            Run(settings.SendFeedbackCommand);
            AppDriver.SawDialog("提示|反馈意见不能为空");
            OnMain(() => settings.DescriptionText = "");
            Run(settings.SendFeedbackCommand);
            // Counts the dialogs instead of calling SawDialog, because the first empty-feedback
            // dialog would already satisfy a plain match.
            Until(() => HostPlatform.Dialogs.Count(d => d.Contains("反馈意见不能为空")) == 2);
            OnMain(() => settings.DescriptionText = new string('长', 301));
            Run(settings.SendFeedbackCommand);
            AppDriver.SawDialog("反馈意见超出长度，最多300字");
            // No stored feedback ever exceeds 300 characters, whichever test sent it.
            Assert.Equal(0, Locked(() => _state.Feedbacks.Count(f => ((Dictionary<string, string>)f["data"])["content"].Length > 300)));

            // With no photo variable set, the camera and the album both fail, each with its own
            // dialog.
            HostPlatform.Answers.Enqueue("拍照");
            Run(settings.AddImageCommand);
            AppDriver.SawDialog("相机不可用");
            HostPlatform.Answers.Enqueue("从相册选择");
            Run(settings.AddImageCommand);
            AppDriver.SawDialog("无法从相册选择图片");

            // The id prefix keeps the text unique; cutting to 300 sends exactly the allowed
            // maximum.
            string text = _state.NewId() + new string('长', 300);
            OnMain(() => settings.DescriptionText = text.Substring(0, 300));
            Run(settings.SendFeedbackCommand);
            AppDriver.SawDialog("反馈成功");
            var sent = Locked(() => _state.Feedbacks.Last());
            Assert.Equal(text.Substring(0, 300), ((Dictionary<string, string>)sent["data"])["content"]);
            // Nothing was attached, so the feedback goes with an empty file map.
            Assert.Empty((Dictionary<string, byte[]>)sent["files"]);
        }

        [Fact]
        public void PasswordRules_EachFieldsFormat_AMismatch_AndAWrongOldPassword()
        {
            Account me = NewTeacher();
            var info = OpenPassword(me);
            // Sets all three fields in one main-thread call, then expects the given dialog; texts
            // are written as title|message, with an empty title for format errors.
            void Try(string old, string neu, string confirm, string message)
            {
                OnMain(() => { info.OldPassword = old; info.NewPassword = neu; info.ConfirmNewPassword = confirm; });
                Run(info.ChangePasswordCommand);
                AppDriver.SawDialog(message);
            }

            Try("abc", "new456", "new456", "|旧密码格式错误（6-20位字母数字组合）");
            Try("abc123", "new#456", "new#456", "|新密码格式错误（6-20位字母数字组合）");
            Try("abc123", "new456", "", "|确认密码格式错误（6-20位字母数字组合）");
            Try("abc123", "new456", "new457", "错误|两次密码不同，请重新输入");
            // The padded new password does not trigger a format error, so only the server's
            // wrong-old-password answer can show.
            Try("wrong123", " new456 ", "new456", "错误|原密码错误");
            Assert.Equal("abc123", Locked(() => me.Password));
            // After any refusal the page stays on the change password frame.
            Assert.Equal(FramePageIndex.ChangePassword, AppDriver.OnMain(() => info.FramePageVisible));
        }

        [Fact]
        public void MedalSlots_ThreePerMedalFromId8_ByLevel_Id15Skipped()
        {
            var medals = OpenMedals(NewTeacher((8, 3), (12, 2), (15, 3), (16, 1)), out _);
            // Each level lights one slot from the medal's base (id − 8) × 3: id 8 level 3 gives
            // 0–2, id 12 level 2 gives 12–13, id 16 level 1 gives 24; id 15 lights nothing.
            Assert.Equal(new[] { 0, 1, 2, 12, 13, 24 }, Lit(medals));
        }

        [Fact]
        public void Settings_BothSwitchesSurviveARestart_AndPushIsHandedOnAgain()
        {
            var settings = OpenSettings(SignIn(NewTeacher()));
            OnMain(() => { settings.PushSwitchToggled = false; settings.WifiSwitchToggled = false; });
            Run(settings.ClosedCommand);
            AppDriver.WaitFor<AbacusToClassPage>();

            RaldeVik.Stubs.Host.Program.Start();
            var again = OpenSettings(Vm<AbacusToClassPageViewModel>(AppDriver.WaitFor<AbacusToClassPage>()));
            Assert.False(AppDriver.OnMain(() => again.PushSwitchToggled));
            Assert.False(AppDriver.OnMain(() => again.WifiSwitchToggled));
            // On start the stored push setting is given to the IM again.
            Assert.False(Im.PushEnabled);
        }

        // ---- helpers ----

        static StandInMessagingManager Im => (StandInMessagingManager)DependencyService.Get<IMessagingManager>();

        /// <summary>
        /// Reads ServerState under a lock on the same instance, so a read does not run in the
        /// middle of the server changing it.
        /// </summary>
        T Locked<T>(Func<T> read)
        {
            lock (_state)
            {
                return read();
            }
        }

        /// <summary>A new teacher of team 7 (password abc123) holding the given medals.</summary>
        Account NewTeacher(params (int, int)[] medals) => Locked(() =>
        {
            int id = _state.NewId();
            // The phone is "1350000" plus the id in four digits, e.g. id 42 gives "13500000042";
            // the term runs 30 days from today.
            var a = new Account { Id = id, Phone = "1350000" + id.ToString("D4"), Password = "abc123", Name = "老师" + id, TeamId = 7, TermDate = DateTime.Today.AddDays(30) };
            // Each medal is an (id, level) pair.
            a.Medals.AddRange(medals);
            _state.Accounts[id] = a;
            return a;
        });

        static AbacusToClassPageViewModel SignIn(Account a)
        {
            AppDriver.SignIn(a.Phone);
            return Vm<AbacusToClassPageViewModel>(AppDriver.WaitFor<AbacusToClassPage>());
        }

        static AbacusSettingPageViewModel OpenSettings(AbacusToClassPageViewModel tab)
        {
            Run(tab.SettingCommand);
            return Vm<AbacusSettingPageViewModel>(AppDriver.WaitFor<AbacusSettingPage>());
        }

        static AbacusUserInformationsPage OpenUserInfo(AbacusToClassPageViewModel tab, out AbacusUserInformationsPageViewModel info)
        {
            // Waits until the tab has the teacher's name before opening the user information page.
            Until(() => tab.Teacher?.Name != null);
            Run(tab.UserInfoCommand);
            var page = AppDriver.WaitFor<AbacusUserInformationsPage>();
            info = Vm<AbacusUserInformationsPageViewModel>(page);
            return page;
        }

        static List<MedalItem> OpenMedals(Account me, out AbacusUserInformationsPageViewModel info)
        {
            OpenUserInfo(SignIn(me), out info);
            Run(info.LeftImageCommand);
            // Copied to a local because an out parameter cannot be used inside a lambda.
            var vm = info;
            // The medal frame is ready only when the frame is shown, the items exist and loading
            // has ended.
            Until(() => vm.FramePageVisible == FramePageIndex.Medal && vm.MedalItems != null && !vm.IsLoading);
            return AppDriver.OnMain(() => vm.MedalItems.ToList());
        }

        static AbacusUserInformationsPageViewModel OpenPassword(Account me)
        {
            OpenUserInfo(SignIn(me), out var info);
            Run(info.ModifyPasswordCommand);
            return info;
        }

        /// <summary>
        /// Indices 0–26 whose slot is fully opaque; it needs all 27 items and throws if there are
        /// fewer.
        /// </summary>
        static int[] Lit(List<MedalItem> medals) => Enumerable.Range(0, 27).Where(i => medals[i].MedalOpacity == 1).ToArray();




    }
}
