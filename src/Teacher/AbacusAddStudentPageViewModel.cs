/*
 * Runs a popup where a teacher finds a student by mobile number, typed or scanned, and adds that
 * student to a class. Init reads the class and course ids from a ClassInfo. A successful search
 * stores the student id, which the later add and recharge requests send. If the add request
 * returns data other than "0", AddStudent turns false so a card can be entered or scanned; a
 * successful recharge then retries the add through DoAddStudent(false). IsLoading blocks
 * overlapping save and card requests, and ClosedCommand returns _studentAdded to whoever opened
 * the popup.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows.Input;
using FreshMvvm;
using Newtonsoft.Json;
using RaldeVik.Shared;
using RaldeVik.Shared.Interfaces;
using RaldeVik.Shared.Model;
using RaldeVik.Shared.Service;
using Xamarin.Forms;

namespace RaldeVik.Teacher
{
    public class AbacusAddStudentPageViewModel : FreshBasePageModel
    {
        public AbacusAddStudentPageViewModel()
        {
        }

        /// <summary>
        /// Both ids are set only by Init from a ClassInfo, so otherwise they stay 0 and go out as
        /// "0" in the add and recharge requests.
        /// </summary>
        private int _classId;
        private int _courseId;

        /// <summary>
        /// Set only by a successful search and reset by ClearData; DoAddStudent and both recharge
        /// paths send whatever value it holds at that moment.
        /// </summary>
        string _studentId = string.Empty;
        /// <summary>
        /// Each setter in this class returns early when the value is unchanged, so PropertyChanged
        /// fires only on a real change.
        /// </summary>
        public string ClassName
        {
            get => _className;
            set
            {
                if (string.Equals(_className, value))
                    return;
                _className = value;
                RaisePropertyChanged();
            }
        }

        string _className = string.Empty;

        public string CourseName
        {
            get => _courseName;
            set
            {
                if (string.Equals(_courseName, value))
                    return;
                _courseName = value;
                RaisePropertyChanged();
            }
        }

        string _courseName = string.Empty;

        public string StudentTelephone
        {
            get => _studentTelephone;
            set
            {
                if (string.Equals(_studentTelephone, value))
                    return;
                _studentTelephone = value;

                // Raising a change for UserNameChangedCommnand makes bindings read that property
                // again on each edit, and its getter builds a new Command every time.
                RaisePropertyChanged(nameof(UserNameChangedCommnand));
                RaisePropertyChanged();
            }
        }

        string _studentTelephone = string.Empty;
        public string StudentName
        {
            get => _studentName;
            set
            {
                if (string.Equals(_studentName, value))
                    return;
                _studentName = value;
                RaisePropertyChanged();
            }
        }

        string _studentName = string.Empty;
        public string HeadImage
        {
            get => _headImage;
            set
            {
                if (string.Equals(_headImage, value))
                    return;
                _headImage = value;
                RaisePropertyChanged();
            }
        }

        string _headImage = string.Empty;
        public string ActiveCard
        {
            get => _activeCard;
            set
            {
                if (string.Equals(_activeCard, value))
                    return;
                _activeCard = value;
                RaisePropertyChanged();
            }
        }

        string _activeCard = string.Empty;

        public string ActiveCardPassword
        {
            get => _activeCardPassword;
            set
            {
                if (string.Equals(_activeCardPassword, value))
                    return;
                _activeCardPassword = value;
                RaisePropertyChanged();
            }
        }

        string _activeCardPassword = string.Empty;

        public string ActiveCardValidateInfo
        {
            get => _activeCardValidateInfo;
            set
            {
                if (string.Equals(_activeCardValidateInfo, value))
                    return;
                _activeCardValidateInfo = value;
                RaisePropertyChanged();
            }
        }

        string _activeCardValidateInfo = string.Empty;
        public bool CanSave
        {
            get => _canSave;
            set
            {
                if (_canSave == value)
                    return;
                _canSave = value;
                RaisePropertyChanged();
            }
        }

        bool _canSave = false;

        /// <summary>
        /// DoAddStudent sets this false only when the add returns data other than "0" and
        /// showCardBoxWhenFailed is true. A successful add or CancelActiveCardCommand sets it back
        /// to true.
        /// </summary>
        public bool AddStudent
        {
            get => _addStudent;
            set
            {
                if (_addStudent == value)
                    return;
                _addStudent = value;
                RaisePropertyChanged();
            }
        }

        bool _addStudent = true;
        public bool IsLoading
        {
            get => _isLoading;
            set
            {
                if (_isLoading == value)
                    return;
                _isLoading = value;
                // Raising a change for SaveButtonClickedCommand makes bindings fetch a fresh
                // command instance whenever the loading state flips.
                RaisePropertyChanged(nameof(SaveButtonClickedCommand));
                RaisePropertyChanged();
            }
        }

        bool _isLoading = false;

        /// <summary>
        /// Turns true after any successful add and is never reset here, so closing after several
        /// adds still reports true.
        /// </summary>
        private bool _studentAdded = false;

        /// <summary>
        /// async void, so the course name may arrive after Init returns. An empty CurrentBook
        /// triggers a lookup by course id; otherwise the book name is shown as is. Data that is not
        /// a ClassInfo leaves every field at its default.
        /// </summary>
        public override async void Init(object initData)
        {
            base.Init(initData);
            if (initData is ClassInfo classInfo)
            {
                _classId = classInfo.Id;
                _courseId = classInfo.CourseId;
                ClassName = classInfo.ClassName;
                if (string.IsNullOrEmpty(classInfo.CurrentBook))
                {
                    CourseName = await HomeworkCourse.GetCourseName(_courseId);
                }
                else
                {
                    CourseName = classInfo.CurrentBook;
                }
            }
        }

        /// <summary>
        /// Leaves StudentTelephone and AddStudent untouched. Callers that need a full reset, such
        /// as CancelActiveCardCommand and a successful DoAddStudent, clear those fields themselves.
        /// </summary>
        void ClearData()
        {
            StudentName = string.Empty;
            _studentId = string.Empty;
            HeadImage = string.Empty;
            ActiveCard = string.Empty;
            ActiveCardPassword = string.Empty;
            ActiveCardValidateInfo = string.Empty;
            CanSave = false;
        }

        /// <summary>
        /// While the camera permission is missing, this tap only asks for it and no scanner
        /// opens. The scan result comes back through ReverseInit as a UserAccount code.
        /// </summary>
        public ICommand ScanStudentCommand => new FreshAwaitCommand(async (object args, TaskCompletionSource<bool> tcs) =>
        {
            if (DependencyService.Get<INativeFunctions>().IsCameraPermissionMissing()) //Android need to request permission.
            {
                DependencyService.Get<INativeFunctions>().RequestCameraPermission();
            }
            else
            {
                await CoreMethods.PushPageModel<CodeScanPopupPageViewModel>(QRCodeType.UserAccount);
            }
            tcs.SetResult(true);
        });

        /// <summary>
        /// Same permission check as ScanStudentCommand. The card code returns through ReverseInit's
        /// Card branch, which asks for confirmation before recharging.
        /// </summary>
        public ICommand ScanCardCommand => new FreshAwaitCommand(async (object args, TaskCompletionSource<bool> tcs) =>
                {
                    if (DependencyService.Get<INativeFunctions>().IsCameraPermissionMissing()) //Android need to request permission.
                    {
                        DependencyService.Get<INativeFunctions>().RequestCameraPermission();
                    }
                    else
                    {
                        await CoreMethods.PushPageModel<CodeScanPopupPageViewModel>(QRCodeType.Card);
                    }
                    tcs.SetResult(true);
                });

        public ICommand ActiveCardInputCommand => new FreshAwaitCommand(async (object obj, TaskCompletionSource<bool> tcs) =>
                {
                    // Ignores the tap while a request is in flight, so a second recharge cannot
                    // start until IsLoading is cleared.
                    if (IsLoading)
                    {
                        tcs.SetResult(true);
                        return;
                    }

                    var card = ActiveCard.Trim();
                    var password = ActiveCardPassword.Trim();

                    // Both values are trimmed first, so input made only of spaces counts as empty
                    // and shows the inline message without any request.
                    if (string.IsNullOrEmpty(card) || string.IsNullOrEmpty(password))
                    {
                        ActiveCardValidateInfo = "请输入正确的卡号和卡密";
                        tcs.SetResult(true);
                        return;
                    }

                    IsLoading = true;
                    // Sends the current student id, the course id and the typed card id and
                    // password.
                    var result = await RestService.SendRequest(
                        new Dictionary<string, string>
                        {
                            {"sid", _studentId},
                            {"course", _courseId.ToString()},
                            {"cid",  card},{"cpw", password},
                        }, "student", "recharge", false);

                    if (result.Code == RequestResultCode.Success)
                    {
                        // IsLoading stays true here because DoAddStudent clears it. That call is
                        // not awaited, and false keeps AddStudent unchanged if the add still
                        // returns data other than "0".
                        DoAddStudent(false);
                    }
                    else
                    {
                        await CoreMethods.DisplayAlert("错误", result.Data.ToString(), "确定");
                        // Only the failure path clears IsLoading here, so the card can be retried
                        // after the error alert.
                        IsLoading = false;
                    }

                    tcs.SetResult(true);
                });

        public ICommand ClosedCommand => new FreshAwaitCommand(async (obj, tcs) =>
        {
            // The cast requires CoreMethods to be a PopupablePageModelCoreMethods; any other type
            // throws InvalidCastException. The popup closes with _studentAdded as its result.
            await ((PopupablePageModelCoreMethods)CoreMethods).PopPopupPageModel(_studentAdded);
            GC.Collect();
            tcs.SetResult(true);
        });

        public Command CancelActiveCardCommand => new Command(param =>
            {
                // Convert.ToBoolean accepts null (false), a bool or "True"/"False" text and throws
                // on other text. AddStudent is forced back to true three lines later, so the view
                // always ends in add mode with every field and the phone cleared.
                AddStudent = Convert.ToBoolean(param);
                ClearData();
                StudentTelephone = string.Empty;
                AddStudent = true;
            }
        );

        public ICommand SearchCommand => new FreshAwaitCommand(async (object obj, TaskCompletionSource<bool> tcs) =>
        {
            // Only an empty or invalid number is rejected here. The request sends the trimmed
            // number.
            var account = StudentTelephone.Trim();

            // An empty number ends the command silently with no alert and no request.
            if (string.IsNullOrEmpty(account))
            {
                tcs.SetResult(true);
                return;
            }

            if (!CommonConstant.CheckMobilephone(account))
            {
                await CoreMethods.DisplayAlert("错误", "请输入正确的手机号！", "确定");
                tcs.SetResult(true);
                return;
            }

            RequestResult result = await RestService.SendRequest(
                new Dictionary<string, string>()
                {
                    {"account", account},
                }, "student", "search");

            if (result.Code == RequestResultCode.Success)
            {
                // Gives DeserializeAnonymousType the expected shape, with four string fields that
                // default to empty.
                var student = new
                {
                    head_url = "",
                    id = "",
                    name = "",
                    unionid = ""
                };
                // The JSON literal null deserializes to null, which the next check treats as no
                // such student.
                student = JsonConvert.DeserializeAnonymousType(result.Data.ToString(), student);
                if (student == null)
                {
                    await CoreMethods.DisplayAlert("", "搜索的学生不存在", "确定");
                    ClearData();
                    tcs.SetResult(true);
                    return;
                }

                // Falls back to the bundled default image when the server sends no head URL.
                HeadImage = string.IsNullOrEmpty(student.head_url)
                    ? "grxx_tx.png"
                    : student.head_url;
                StudentName = student.name;
                _studentId = student.id;

                // Saving is enabled only here, after a student is found; ClearData and every
                // failure path turn it off again.
                CanSave = true;
            }
            else
            {
                // The server's message is shown and the form is cleared, but the typed number
                // stays.
                await CoreMethods.DisplayAlert("", result.Data.ToString(), "确定");
                ClearData();
            }

            tcs.SetResult(true);
        });

        /// <summary>
        /// Runs after number edits. An empty or invalid number clears the found student and
        /// disables saving. A valid but different number keeps the previous result until
        /// SearchCommand runs again.
        /// </summary>
        public Command UserNameChangedCommnand
        {
            get
            {
                return new Command(() =>
                {
                    var phone = StudentTelephone.Trim();
                    if (string.IsNullOrEmpty(phone))
                    {
                        ClearData();
                        return;
                    }

                    if (!CommonConstant.CheckMobilephone(phone))
                    {
                        ClearData();
                        return;
                    }
                });
            }
        }

        public ICommand SaveButtonClickedCommand
        {
            get
            {
                // DoAddStudent is not awaited, so tcs completes before the request does. Repeat taps
                // are blocked by IsLoading, which DoAddStudent clears.
                return new FreshAwaitCommand((obj, tcs) =>
                {
                    if (!IsLoading)
                    {
                        IsLoading = true;
                        DoAddStudent();
                    }
                    tcs.SetResult(true);
                });
            }
        }

        /// <summary>
        /// Handles the CodeResult returned by the scan popup; other returned data is ignored.
        /// </summary>
        public override async void ReverseInit(object returnedData)
        {
            base.ReverseInit(returnedData);

            if (returnedData is CodeResult result)
            {
                switch (result.CodeType)
                {
                    case QRCodeType.UserAccount:
                        // Putting the scanned code into the phone field and running SearchCommand
                        // makes a scanned student follow the typed search path. Execute is not
                        // awaited here.
                        StudentTelephone = result.CodeContent;
                        SearchCommand.Execute(null);
                        break;

                    case QRCodeType.Card:
                        {
                            var confirmMessage = "确定用该卡号为该同学开卡吗？";
                            // Cancelling the confirmation returns before any request, leaving
                            // IsLoading unchanged.
                            var confirmed = await CoreMethods.DisplayAlert("提示", confirmMessage, "开卡", "取消");
                            if (!confirmed)
                                return;

                            IsLoading = true;
                            // Same recharge action as ActiveCardInputCommand, except the scanned
                            // code replaces the card id and password. Success and failure are
                            // handled the same way as in that command.
                            var rechargeResult = await RestService.SendRequest(
                                new Dictionary<string, string>
                                {
                                    {"sid",  _studentId},{"code", result.CodeContent},
                                    {"course", _courseId.ToString()},
                                }, "student", "recharge");

                            if (rechargeResult.Code == RequestResultCode.Success)
                            {
                                DoAddStudent(false);
                            }
                            else
                            {
                                await CoreMethods.DisplayAlert("错误", rechargeResult.Data.ToString(), "确定");

                                IsLoading = false;
                            }
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// Asks the server to put the student with _studentId into the class, with ope "1". Only
        /// data "0" counts as added. For example, "0" shows the success alert, resets the form and
        /// sets _studentAdded. Any other value with the default argument sets AddStudent false;
        /// with false passed, it changes nothing visible. A failed request shows the server
        /// message.
        /// </summary>
        public async void DoAddStudent(bool showCardBoxWhenFailed = true)
        {
            RequestResult result = await RestService.SendRequest(
                        new Dictionary<string, string>
                        {
                            {"uid", _studentId},
                            {"ope", "1"},
                            {"cid", _classId.ToString()},
                        }, "class", "man_student");
            if (result.Code == RequestResultCode.Success)
            {
                if (result.Data.ToString() == "0")
                {
                    await CoreMethods.DisplayAlert("", "学生添加成功！", "确定");
                    ClearData();
                    StudentTelephone = string.Empty;
                    AddStudent = true;
                    _studentAdded = true;
                }
                else if (showCardBoxWhenFailed)
                {
                    AddStudent = false;
                }
            }
            else
            {
                await CoreMethods.DisplayAlert("", result.Data.ToString(), "确定");
            }
            // Reached on every branch, so saving and card input are enabled again once the add
            // request and any alert are finished.
            IsLoading = false;
        }
    }
}
