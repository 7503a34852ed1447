// The scan jobs: the scan tab and the scanner popup. The camera sees PNG frames of codes
// encoded here with ZXing.Net (RALDEVIK_CAMERA), as the host's camera stand-in hands them over.
using System;
using System.IO;
using System.Linq;
using BigGustave;
using RaldeVik.Shared.Control;
using RaldeVik.Shared.Model;
using RaldeVik.Shared.Service;
using RaldeVik.Stubs.Host;
using RaldeVik.Teacher;
using StubServer;
using Syncfusion.ListView.XForms;
using Xamarin.Forms;
using Xunit;
using ZXing;
using ZXing.Common;
using ZXing.Net.Mobile.Forms;

namespace RaldeVik.Tests
{
    [Collection(ServerCollection.Name)]
    public class ScanJobsTests : IDisposable
    {
        readonly ServerState _state;

        public ScanJobsTests(ServerFixture fixture)
        {
            _state = fixture.Server.State;
        }

        /// <summary>
        /// Runs after every test to clear the camera frame and the permission flag. This way the
        /// next test starts with no code in view.
        /// </summary>
        public void Dispose()
        {
            Environment.SetEnvironmentVariable("RALDEVIK_CAMERA", null);
            HostNativeFunctions.CameraPermissionMissing = false;
        }

        /// <summary>Points the camera at a printed code.</summary>
        static void Camera(string text, BarcodeFormat format = BarcodeFormat.QR_CODE)
        {
            // Encodes the text at a requested 240 by 120 with an 8 pixel margin. The loop below
            // uses the returned Width and Height.
            var pixels = new BarcodeWriterPixelData { Format = format, Options = new EncodingOptions { Width = 240, Height = 120, Margin = 8 } }.Write(text);
            PngBuilder png = PngBuilder.Create(pixels.Width, pixels.Height, false);
            for (int i = 0; i < pixels.Width * pixels.Height; i++)
            {
                // Each pixel takes four bytes. Byte 2 is used as red, byte 1 as green and byte 0
                // as blue, and the fourth is dropped. Index i maps to column i % Width and row i /
                // Width, so with a width of 240, pixel 245 lands at column 5, row 1.
                png.SetPixel(pixels.Pixels[i * 4 + 2], pixels.Pixels[i * 4 + 1], pixels.Pixels[i * 4], i % pixels.Width, i / pixels.Width);
            }
            // A fresh file name per frame means a new code never reuses an older frame's path.
            string path = Path.Combine(Path.GetTempPath(), "raldevik-tests", Guid.NewGuid() + ".png");
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllBytes(path, png.Save());
            // The environment variable points the camera at the frame, and the next scan reads it.
            Environment.SetEnvironmentVariable("RALDEVIK_CAMERA", path);
        }

        /// <summary>Signs in and opens the scan tab, which opens the scanner on its first showing.</summary>
        static AbacusCodeProcessPage OpenScanTab(bool noCameraPermission = false)
        {
            App app = AppDriver.SignIn();
            // The class tab asks for the permission when it first shows; taken away after that.
            HostNativeFunctions.CameraPermissionMissing = noCameraPermission;
            AppDriver.OnMain(() =>
            {
                var tabs = ((PopupableTabbedNavigationContainer)app.MainPage).FirstTabbedPage;
                // Switching to the first tab shows the scan page, which opens the scanner the
                // first time it appears.
                tabs.CurrentPage = tabs.Children[0];
            });
            return (AbacusCodeProcessPage)AppDriver.OnMain(() => ((PopupableTabbedNavigationContainer)app.MainPage).FirstTabbedPage.Children[0]);
        }

        static AbacusCodeProcessPageViewModel Vm(AbacusCodeProcessPage page) => AppDriver.OnMain(() => (AbacusCodeProcessPageViewModel)page.BindingContext);

        /// <summary>Taps "再次扫码" with the camera on the code, and waits for the scan's result.</summary>
        static AbacusCodeProcessPageViewModel ScanAgain(AbacusCodeProcessPage page, string code)
        {
            Camera(code);
            AppDriver.OnMain(() =>
            {
                var button = page.FindByName<ColorChangableButton>("_scanBtn");
                // Fires the button's first tap recognizer directly, as a finger tap would.
                button.GestureRecognizers.OfType<TapGestureRecognizer>().First().SendTapped(button);
            });
            // Waits for the scanner to open and then for the scan page to come back with the
            // result.
            AppDriver.WaitFor<ZXingScannerPage>();
            AppDriver.WaitFor<AbacusCodeProcessPage>();
            var vm = Vm(page);
            // Polls until the title leaves its default or some code text is set.
            Assert.True(HostPlatform.WaitUntil(() => vm.Title != "扫码" || vm.CodeContent != string.Empty), "the scan showed nothing");
            return vm;
        }

        [Fact]
        public void ScanTab_ScansWhenItOpens_AndShowsTheCodesAnswersAndPages()
        {
            Camera("XH-ANSWER-0101");
            AbacusCodeProcessPage page = OpenScanTab();

            AppDriver.WaitFor<ZXingScannerPage>();
            AppDriver.WaitFor<AbacusCodeProcessPage>();
            var vm = Vm(page);
            Assert.True(HostPlatform.WaitUntil(() => vm.Title == "启蒙篇上册 第1课 例题"));
            AppDriver.OnMain(() =>
            {
                // An example question shows the answer, the question button and both analysis
                // kinds, but no process button.
                Assert.True(vm.IsAnswerVisible && vm.ShowQuestionButton && vm.IsAnalysImageVisible && vm.IsAnalysVideoVisible);
                Assert.False(vm.IsProcessVisible);
                // Joins each answer's id and right answer content with spaces.
                Assert.Equal("1 x^2", string.Join(" ", vm.AnswerItems.Select(a => a.Id + " " + a.RightAnswer.Content)));
                vm.QuestionCommand.Execute(null);
            });
            WebPage web = AppDriver.WaitFor<WebPage>();
            // The question button opens the code's question page on the web.
            Assert.EndsWith("/code/XH-ANSWER-0101/question.html", AppDriver.OnMain(() => ((WebPageViewModel)web.BindingContext).Url));
        }

        [Fact]
        public void ScanTab_EachOperationType_ShowsItsResult_AndAnUnknownCodeAMessage()
        {
            // A unique code key keeps this record apart from others in the shared server state.
            string login = "LOGIN-" + Guid.NewGuid().ToString("N");
            lock (_state)
            {
                // Operation 10 is the desktop login request.
                _state.Codes[login] = new ScanCode { Operation = 10, Title = "电脑端登录", Content = "电脑端请求登录" };
            }
            // Desktop login: the process button confirms it on the server, and is gone after.
            Camera(login);
            AbacusCodeProcessPage page = OpenScanTab();
            var vm = Vm(page);
            Assert.True(HostPlatform.WaitUntil(() => vm.IsProcessVisible));
            AppDriver.OnMain(() =>
            {
                Assert.True(vm.IsProcessVisible);
                Assert.Equal("确认登录", vm.ProcessText);
                Assert.False(vm.IsAnswerVisible);
                vm.ProcessCommand.Execute(null);
            });
            AppDriver.SawDialog("已确认电脑端登录");
            // The server records the signed-in account, 1001, as the one who confirmed.
            Assert.Equal(1001, _state.Codes[login].UsedBy);
            // The process button hides once the login is confirmed.
            Assert.False(AppDriver.OnMain(() => vm.IsProcessVisible));

            // A list of answers: a title with several blanks numbers them.
            ScanAgain(page, "XH-ANSWERS-0102");
            AppDriver.OnMain(() =>
            {
                // Two blanks under question 2 give the ids 2(1) and 2(2).
                Assert.Equal("1,2(1),2(2),3", string.Join(",", vm.AnswerItems.Select(a => a.Id)));
                Assert.True(vm.IsAnswerVisible && vm.IsAnalysImageVisible);
                Assert.False(vm.ShowQuestionButton || vm.IsAnalysVideoVisible || vm.IsProcessVisible);
            });

            // A student's code: a notice, no answers.
            ScanAgain(page, "XH-HOMEWORK-0103");
            AppDriver.OnMain(() =>
            {
                Assert.Equal("该二维码为学生使用，请使用学生端扫码", vm.CodeContent);
                Assert.False(vm.IsAnswerVisible || vm.IsProcessVisible);
            });

            // A code the server doesn't know: its message, and the text read.
            ScanAgain(page, "XH-NOT-A-CODE");
            // An unknown code brings the server's message, and the raw text read stays shown as
            // the content.
            AppDriver.SawDialog("无法识别该二维码");
            Assert.Equal("XH-NOT-A-CODE", AppDriver.OnMain(() => vm.CodeContent));
        }

        [Fact]
        public void ScanTab_FormulaAnswers_TakeTheLatexTemplate_AndPlainOnesTheTextTemplate()
        {
            Camera("XH-ANSWERS-0102");
            AbacusCodeProcessPage page = OpenScanTab();
            var vm = Vm(page);
            Assert.True(HostPlatform.WaitUntil(() => vm.AnswerItems != null));

            AppDriver.OnMain(() =>
            {
                // Asks the answer list's template selector for each answer. The chosen template is
                // matched by reference to its key in the page's resources.
                var list = page.Descendants().OfType<ListView>().Single();
                var selector = (AnswerViewTemplateSelectorForDisplay)list.ItemTemplate;
                Assert.Equal(new[] { "_answerText", "_answerText", "_answerLatex", "_answerText" },
                    vm.AnswerItems.Select(a => page.Resources.First(r => r.Value == selector.SelectTemplate(a, list)).Key));
                // The third answer is a LaTeX fraction, so it takes the LaTeX template.
                Assert.Equal(@"\frac{1}{2}", vm.AnswerItems[2].RightAnswer.Content);
            });
        }

        [Fact]
        public void ScanTab_WithoutCameraPermission_OnlyAsksForIt_AndTheNextTapScans()
        {
            AbacusCodeProcessPage page = OpenScanTab(true);

            // The flag clears once the app asks for the permission.
            Assert.True(HostPlatform.WaitUntil(() => !HostNativeFunctions.CameraPermissionMissing));
            // After the pause, the top page is still the scan page, so the scanner did not open.
            System.Threading.Thread.Sleep(500);
            Assert.IsType<AbacusCodeProcessPage>(AppDriver.Top);

            // With the permission now present, the next tap scans.
            Assert.Equal("启蒙篇上册 第1课 作业", ScanAgain(page, "XH-HOMEWORK-0103").Title);
        }

        [Fact]
        public void ScannerPopup_OnTheAddTeacherPage_BackReturnsNothing_AndAnAccountCodeItsPhone_WhichIsSearched()
        {
            AppDriver.SignIn();
            var home = AppDriver.OnMain(() => (AbacusToClassPageViewModel)HostScreen.TopPage.BindingContext);
            // Dean status arrives from the server later, so the test waits for IsDean before using
            // the dean command.
            Assert.True(HostPlatform.WaitUntil(() => home.IsDean));
            AppDriver.OnMain(() => home.DeanCommand.Execute(null));
            var list = AppDriver.WaitFor<AbacusClassesListPage>();
            AppDriver.OnMain(() => ((AbacusClassesListPageViewModel)list.BindingContext).AddTeacherCommand.Execute(null));
            var vm = (AbacusAddTeacherPageViewModel)AppDriver.WaitFor<AbacusAddTeacherPage>().BindingContext;

            AppDriver.OnMain(() => vm.ScanCommand.Execute(null));
            var popup = AppDriver.WaitFor<CodeScanPopupPage>();
            // The expected scanner width is 640 / 2.5 = 256.
            Assert.Equal(640 / 2.5, AppDriver.OnMain(() => popup.FindByName<ZXingScannerView>("zxing").WidthRequest));
            // Back on the popup closes it with no result, so the phone field stays empty.
            AppDriver.OnMain(() => Rg.Plugins.Popup.Popup.SendBackPressed());
            AppDriver.WaitFor<AbacusAddTeacherPage>();
            Assert.Equal(string.Empty, AppDriver.OnMain(() => vm.TeacherTelephone ?? string.Empty));

            string name;
            lock (_state)
            {
                // Reads, under the lock, the name of the account with this phone and role 4, to
                // compare with the search result.
                name = _state.ByPhone("13800000003", 4).Name;
            }
            AppDriver.OnMain(() => vm.ScanCommand.Execute(null));
            AppDriver.WaitFor<CodeScanPopupPage>();
            // The frame is set only after the popup is open, and the scanner picks it up on its
            // next read.
            Camera("13800000003");
            AppDriver.WaitFor<AbacusAddTeacherPage>();
            // The scanned phone fills the field and starts a search that sets the teacher's name.
            Assert.True(HostPlatform.WaitUntil(() => vm.TeacherName == name), "the scanned phone was not searched");
            Assert.Equal("13800000003", AppDriver.OnMain(() => vm.TeacherTelephone));
        }

        [Fact]
        public void ScannerPopup_ForACard_ReturnsItsBarcode_WhichTheAddStudentPageActivates()
        {
            AppDriver.SignIn();
            var home = AppDriver.OnMain(() => (AbacusToClassPageViewModel)HostScreen.TopPage.BindingContext);
            // The class list loads after sign-in, so the test waits for at least one class before
            // opening the manager.
            Assert.True(HostPlatform.WaitUntil(() => home.ClassList?.Count > 0));
            AppDriver.OnMain(() => home.OpenClassManagerCommand.Execute(null));
            var details = AppDriver.WaitFor<AbacusDetailedClassPage>();
            var students = AppDriver.OnMain(() => details.Descendants().OfType<SfListView>().First());
            // The add entry appears once the student list loads; tapping it opens the add student
            // page.
            Assert.True(HostPlatform.WaitUntil(() => students.DataSource.DisplayItems.OfType<StudentInfo>().Any(s => s.IsAdd)));
            AppDriver.OnMain(() => students.RaiseItemTapped(students.DataSource.DisplayItems.OfType<StudentInfo>().First(s => s.IsAdd)));
            var vm = (AbacusAddStudentPageViewModel)AppDriver.WaitFor<AbacusAddStudentPage>().BindingContext;
            AppDriver.OnMain(() =>
            {
                vm.StudentTelephone = "13900000001";
                // A student must be found before a card can be activated for them.
                vm.SearchCommand.Execute(null);
            });
            Assert.True(HostPlatform.WaitUntil(() => !string.IsNullOrEmpty(vm.StudentName)));

            AppDriver.OnMain(() => vm.ScanCardCommand.Execute(null));
            var popup = AppDriver.WaitFor<CodeScanPopupPage>();
            // This popup sizes its scanner at 360 * 0.7 = 252, unlike the add-teacher one.
            Assert.Equal(360 * 0.7, AppDriver.OnMain(() => popup.FindByName<ZXingScannerView>("zxing").WidthRequest));
            string used;
            lock (_state)
            {
                // Picks a card that is already used, so the server must refuse it.
                used = _state.Cards.First(k => k.UsedBy != 0).Code;
            }
            // Cards are read as CODE_128 barcodes rather than QR codes.
            Camera(used, BarcodeFormat.CODE_128);

            // The server gets the barcode itself: an already used card is refused as used.
            AppDriver.SawDialog("确定用该卡号为该同学开卡吗？");
            AppDriver.SawDialog("该卡已使用");
        }
    }
}
