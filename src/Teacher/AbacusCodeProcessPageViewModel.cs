/*
 * Turns a scanned code into what the scan tab shows. A scan result reaches SetScanResult, which
 * moves to the main thread and calls LoadCode; LoadCode wipes the previous result, asks the server
 * about the code, and fills the bound properties by the operation the server reports. The commands
 * then act on what LoadCode left behind. ProcessCommand sends the stored code back to confirm a
 * desktop login, and the question, picture and video commands open the stored URLs in a web page.
 * Clear is the shared reset, run before every lookup and when the scan button is pressed.
 */
using System;
using System.Linq;
using System.Windows.Input;
using System.Collections.Generic;
using FreshMvvm;
using RaldeVik.Shared;
using RaldeVik.Shared.Model;
using Xamarin.Forms;
using Newtonsoft.Json;

namespace RaldeVik.Teacher
{
    /// <summary>
    /// The scan tab. A scanned code is looked up on the server and shown by its CodeOperationType:
    /// a desktop login gets the button that confirms it, the teacher answer codes get their answers
    /// and the question, picture and video buttons they have, and student codes a notice.
    /// </summary>
    public class AbacusCodeProcessPageViewModel : TabbedPageViewModel
    {
        /// <summary>
        /// Clear puts this title back, so an empty or failed scan shows it instead of the last
        /// code's title.
        /// </summary>
        private const string DefaultTitle = "扫码";

        /// <summary>
        /// Raised on the page's first appearing; the page opens the scanner.
        /// </summary>
        public event Action PageLoading;

        /// <summary>
        /// Set only after a successful lookup, so ProcessCommand always confirms a code the server
        /// recognised; Clear sets it back to null.
        /// </summary>
        private string _code;
        /// <summary>
        /// Clear doesn't reset the three URL fields below; an old URL can stay, but its button
        /// stays hidden until LoadCode sets both the URL and its visibility flag again.
        /// </summary>
        private string _questionUrl;
        private string _imageUrl;
        private string _videoUrl;

        private string _title = DefaultTitle;
        /// <summary>
        /// Each setter raises PropertyChanged only when the value really changes; strings compare
        /// ordinally, so a change of case counts as a change.
        /// </summary>
        public string Title { get { return _title; } set { if (string.Equals(_title, value, StringComparison.Ordinal)) return; _title = value; RaisePropertyChanged(nameof(Title)); } }
        private string _codeContent = string.Empty;
        public string CodeContent { get { return _codeContent; } set { if (string.Equals(_codeContent, value, StringComparison.Ordinal)) return; _codeContent = value; RaisePropertyChanged(nameof(CodeContent)); } }
        private bool _isAnswerVisible = false;
        public bool IsAnswerVisible { get { return _isAnswerVisible; } set { if (_isAnswerVisible == value) return; _isAnswerVisible = value; RaisePropertyChanged(nameof(IsAnswerVisible)); } }
        private List<CodeAnswerItem> _answerItems;
        public List<CodeAnswerItem> AnswerItems { get { return _answerItems; } set { if (Equals(_answerItems, value)) return; _answerItems = value; RaisePropertyChanged(nameof(AnswerItems)); } }
        private bool _showQuestionButton = false;
        public bool ShowQuestionButton { get { return _showQuestionButton; } set { if (_showQuestionButton == value) return; _showQuestionButton = value; RaisePropertyChanged(nameof(ShowQuestionButton)); } }
        private bool _isAnalysImageVisible = false;
        public bool IsAnalysImageVisible { get { return _isAnalysImageVisible; } set { if (_isAnalysImageVisible == value) return; _isAnalysImageVisible = value; RaisePropertyChanged(nameof(IsAnalysImageVisible)); } }
        private bool _isAnalysVideoVisible = false;
        public bool IsAnalysVideoVisible { get { return _isAnalysVideoVisible; } set { if (_isAnalysVideoVisible == value) return; _isAnalysVideoVisible = value; RaisePropertyChanged(nameof(IsAnalysVideoVisible)); } }
        private bool _isProcessVisible = false;
        public bool IsProcessVisible { get { return _isProcessVisible; } set { if (_isProcessVisible == value) return; _isProcessVisible = value; RaisePropertyChanged(nameof(IsProcessVisible)); } }
        private string _processText = string.Empty;
        public string ProcessText { get { return _processText; } set { if (string.Equals(_processText, value, StringComparison.Ordinal)) return; _processText = value; RaisePropertyChanged(nameof(ProcessText)); } }

        /// <summary>
        /// The base call runs first, before the handler is attached to CurrentPage.
        /// </summary>
        public override void Init(object initData)
        {
            base.Init(initData);
            // The page subscribes to PageLoading when it gets its binding context, after Init, so
            // the event waits for the page to appear. Only the first time: the page appears again
            // whenever the scanner closes.
            CurrentPage.Appearing += CurrentPage_Appearing;
        }

        private void CurrentPage_Appearing(object sender, EventArgs e)
        {
            CurrentPage.Appearing -= CurrentPage_Appearing;
            // With no subscriber the null-conditional call does nothing, so an early appearing is
            // simply lost.
            PageLoading?.Invoke();
        }

        /// <summary>
        /// Called by the page with the scanned text, which may arrive off the main thread.
        /// </summary>
        public void SetScanResult(string text)
        {
            // The call is queued and returns at once; LoadCode and every property setter it calls
            // then run on the UI thread.
            Device.BeginInvokeOnMainThread(() => LoadCode(text));
        }

        private void Clear()
        {
            _code = null;
            Title = DefaultTitle;
            CodeContent = string.Empty;
            IsAnswerVisible = false;
            AnswerItems = null;
            ShowQuestionButton = false;
            IsAnalysImageVisible = false;
            IsAnalysVideoVisible = false;
            IsProcessVisible = false;
        }

        /// <summary>
        /// async void: the page can't await it, so two quick scans can overlap and the later reply
        /// wins.
        /// </summary>
        private async void LoadCode(string code)
        {
            Clear();
            // The server gets the raw scanned text under the key "code"; the reply's Code says
            // whether the lookup worked.
            var reqResult = await RestService.SendRequest(new Dictionary<string, string> { { "code", code } }, "common", "code_info");
            // On failure, Data holds the message text shown in the alert.
            if (reqResult.Code != RequestResultCode.Success)
            {
                // A code the server doesn't know shows as it was read.
                CodeContent = code;
                await CoreMethods.DisplayAlert("提示", reqResult.Data.ToString(), "确定");
                return;
            }
            // The anonymous template only gives the shape; its property names must match the JSON
            // keys (operation, title, content, answers, question_url, analysis) for Json.NET to
            // fill them.
            var info = JsonConvert.DeserializeAnonymousType(reqResult.Data.ToString(), new
            {
                operation = CodeOperationType.None,
                title = string.Empty,
                content = string.Empty,
                answers = new List<AnswerTitleItem>(),
                question_url = string.Empty,
                analysis = new[] { new { type = CodeContentType.None, url = string.Empty } }.ToList()
            });
            _code = code;
            Title = info.title;
            CodeContent = info.content;
            // Operations not listed here, such as None, show only the title and content set above.
            switch (info.operation)
            {
                case CodeOperationType.DesktopLogin:
                    ProcessText = "确认登录";
                    IsProcessVisible = true;
                    break;
                case CodeOperationType.TeacherViewAnswer:
                case CodeOperationType.TeacherViewListAnswer:
                    // One row per blank; a title with several blanks numbers them "2(1)", "2(2)".
                    AnswerItems = info.answers.SelectMany(title => title.Blanks.Select((blank, i) => new CodeAnswerItem
                    {
                        Id = title.Blanks.Count > 1 ? $"{title.Id}({i + 1})" : title.Id.ToString(),
                        RightAnswer = blank
                    })).ToList();
                    _questionUrl = info.question_url;
                    // Only the first entry of each type is used. With analysis [Video "v1", Image
                    // "i1", Image "i2"], _imageUrl is "i1" and _videoUrl is "v1". With no entry of
                    // a type the URL is null and its button stays hidden.
                    _imageUrl = info.analysis?.FirstOrDefault(x => x.type == CodeContentType.Image)?.url;
                    _videoUrl = info.analysis?.FirstOrDefault(x => x.type == CodeContentType.Video)?.url;
                    ShowQuestionButton = !string.IsNullOrEmpty(_questionUrl);
                    IsAnalysImageVisible = !string.IsNullOrEmpty(_imageUrl);
                    IsAnalysVideoVisible = !string.IsNullOrEmpty(_videoUrl);
                    IsAnswerVisible = true;
                    break;
                case CodeOperationType.StudentDoHomework:
                case CodeOperationType.StudentDoHomeworkWithAnswer:
                case CodeOperationType.StudentOneTitleWithAnswer:
                case CodeOperationType.StudentOneTitle:
                case CodeOperationType.StudentGift:
                case CodeOperationType.StudentDailyExercise:
                case CodeOperationType.StudentAnalysis:
                case CodeOperationType.StudentVideo:
                    // This replaces the content set just above with a notice sending the user to
                    // the student client.
                    CodeContent = "该二维码为学生使用，请使用学生端扫码";
                    break;
            }
        }

        /// <summary>
        /// Confirms the desktop login of the scanned code.
        /// </summary>
        public ICommand ProcessCommand
        {
            get
            {
                // Each read of the property builds a new command.
                return new FreshAwaitCommand(async (item, tcs) =>
                {
                    // Sends the code kept by the last successful lookup to the confirm endpoint.
                    var reqResult = await RestService.SendRequest(new Dictionary<string, string> { { "code", _code } }, "common", "code_process");
                    if (reqResult.Code == RequestResultCode.Success)
                    {
                        // The button is hidden only on success, so a failed confirmation can be
                        // tried again.
                        IsProcessVisible = false;
                        await CoreMethods.DisplayAlert("提示", "已确认电脑端登录", "确定");
                    }
                    else
                        await CoreMethods.DisplayAlert("错误", reqResult.Data.ToString(), "确定");
                    // Setting the result tells FreshAwaitCommand that this run is over; it is
                    // reached on both branches.
                    tcs.SetResult(true);
                });
            }
        }

        /// <summary>
        /// The scan button also opens the scanner (the page's Tapped handler); the old result goes.
        /// </summary>
        public ICommand ScanCommand
        {
            get
            {
                return new FreshAwaitCommand((item, tcs) =>
                {
                    // Only the displayed result is wiped here. The next LoadCode starts when the
                    // scanner hands back text through SetScanResult.
                    Clear();
                    tcs.SetResult(true);
                });
            }
        }

        /// <summary>
        /// A text answer is cut to one line; tapping it shows it whole.
        /// </summary>
        public ICommand ShowAnswerCommand
        {
            get
            {
                return new FreshAwaitCommand(async (item, tcs) =>
                {
                    // The parameter is the tapped item; anything that isn't an AnswerBlankItem
                    // just completes the command.
                    var answer = item as AnswerBlankItem;
                    if (answer != null)
                        await CoreMethods.DisplayAlert("参考答案", answer.FullAnswerText.Trim(), "确定");
                    tcs.SetResult(true);
                });
            }
        }

        public ICommand QuestionCommand
        {
            get
            {
                return new FreshAwaitCommand(async (item, tcs) =>
                {
                    // The URL is passed as the web page's init data; the button is shown only when
                    // LoadCode found a non-empty question URL.
                    await CoreMethods.PushPageModel<WebPageViewModel>(_questionUrl);
                    tcs.SetResult(true);
                });
            }
        }

        public ICommand ShowPictureCommand
        {
            get
            {
                return new FreshAwaitCommand(async (item, tcs) =>
                {
                    // Shown only when the analysis list had an Image entry with a URL.
                    await CoreMethods.PushPageModel<WebPageViewModel>(_imageUrl);
                    tcs.SetResult(true);
                });
            }
        }

        public ICommand ShowVideoCommand
        {
            get
            {
                return new FreshAwaitCommand(async (item, tcs) =>
                {
                    // Shown only when the analysis list had a Video entry with a URL.
                    await CoreMethods.PushPageModel<WebPageViewModel>(_videoUrl);
                    tcs.SetResult(true);
                });
            }
        }
    }
}
