/*
 * Looks a teacher up by mobile number, typed or scanned, then sends server checks and a price
 * quote before opening a payment page. SearchCommand fills TeacherID, the name and the image, and
 * turns CanSave on. SaveButtonClickedCommand needs a non-empty TeacherID and sets IsLoading.
 * ReverseInit takes both the scan result and the payment outcome, and sends the add request only
 * after a successful payment. IsLoading is shared by the save command and ReverseInit, so it stays
 * set across the whole payment step.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows.Input;
using FreshMvvm;
using Newtonsoft.Json;
using RaldeVik.Shared;
using RaldeVik.Shared.Interfaces;
using RaldeVik.Shared.Service;
using Xamarin.Forms;

namespace RaldeVik.Teacher
{
    /// <summary>
    /// Screen for adding a teacher to the account. The teacher is found by phone number or scanned
    /// code, checked, and priced. The payment page is then opened, and the teacher is added only
    /// after a successful PayResult comes back.
    /// </summary>
    public class AbacusAddTeacherPageViewModel : FreshBasePageModel
    {
        /// <summary>
        /// Starts false and is set true only after an add succeeds; nothing in this class sets it
        /// back, so one success during a visit is enough.
        /// </summary>
        bool isChanged = false;

        public AbacusAddTeacherPageViewModel()
        {
        }

        /// <summary>
        /// Holds the id from the last successful search, or empty; it is sent as tid by both
        /// check_teacher and add, and the save command does nothing while it is empty.
        /// </summary>
        public string TeacherID
        {
            get => _teacherId;
            set
            {
                if (string.Equals(_teacherId, value))
                    return;
                _teacherId = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Starts as null rather than empty; the save command uses string.IsNullOrEmpty, so both
        /// values block it alike.
        /// </summary>
        string _teacherId;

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

        string _headImage;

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
        /// The setter raises only its own notification, so editing the number leaves a teacher
        /// found under an earlier number on screen until SearchCommand runs again.
        /// </summary>
        public string TeacherTelephone
        {
            get => _teacherTelephone;
            set
            {
                if (string.Equals(_teacherTelephone, value))
                    return;
                _teacherTelephone = value;
                RaisePropertyChanged();
            }
        }

        string _teacherTelephone = string.Empty;

        public string TeacherName
        {
            get => _teacherName;
            set
            {
                if (string.Equals(_teacherName, value))
                    return;
                _teacherName = value;
                RaisePropertyChanged();
            }
        }

        string _teacherName;

        /// <summary>
        /// Blocks repeat save taps while set; SearchCommand does not read it.
        /// </summary>
        public bool IsLoading
        {
            get => _isLoading;
            set
            {
                if (_isLoading == value)
                    return;
                _isLoading = value;
                RaisePropertyChanged();
            }
        }

        bool _isLoading = false;

        /// <summary>
        /// Async void, so the popup that returns data does not wait for the search or the add
        /// request to finish.
        /// </summary>
        public override async void ReverseInit(object returnedData)
        {
            base.ReverseInit(returnedData);

            // A scan with empty content is ignored.
            if (returnedData is CodeResult result && !string.IsNullOrEmpty(result.CodeContent))
            {
                // SearchCommand builds a new Command on each read, and its async body reads
                // TeacherTelephone, so the search runs against this scanned number; Execute
                // returns before the lookup completes.
                TeacherTelephone = result.CodeContent;
                SearchCommand.Execute(null);
            }
            else if (returnedData is PayResult payResult)
            {
                // IsLoading stays true from the save tap through the payment page. It is cleared
                // below whether or not payment succeeded.
                if (payResult.Result)
                {
                    // Sends the TeacherID that the save flow checked and priced before the payment
                    // page opened.
                    RequestResult addResult = await RestService.SendRequest(
                            new Dictionary<string, string>()
                            {
                            {"tid", TeacherID},
                            }, "teacher", "add");

                    if (addResult.Code == RequestResultCode.Success)
                    {
                        await CoreMethods.DisplayAlert("", "老师添加成功！", "确定");
                        // Handed back by ClosedCommand, so the caller knows a teacher was added.
                        isChanged = true;
                        // Cleared here because ClearData keeps the typed number.
                        TeacherTelephone = string.Empty;
                        ClearData();
                    }
                    else
                    {
                        await CoreMethods.DisplayAlert("", addResult.Data.ToString(), "确定");
                    }
                }
                IsLoading = false;
            }
        }

        /// <summary>
        /// Resets the found teacher and turns CanSave off; the typed number and IsLoading are left
        /// as they are.
        /// </summary>
        private void ClearData()
        {
            TeacherName = string.Empty;
            TeacherID = string.Empty;
            HeadImage = string.Empty;
            CanSave = false;
        }

        /// <summary>
        /// Requests a UserAccount code, which comes back to ReverseInit as a CodeResult; while the
        /// camera permission is missing, the tap only asks for it.
        /// </summary>
        public ICommand ScanCommand => new FreshAwaitCommand(async (object args, TaskCompletionSource<bool> tcs) =>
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

        public ICommand ClosedCommand => new FreshAwaitCommand(async (obj, tcs) =>
                {
                    // The cast requires CoreMethods to be a PopupablePageModelCoreMethods, and
                    // throws InvalidCastException otherwise.
                    await ((PopupablePageModelCoreMethods)CoreMethods).PopPopupPageModel(isChanged);
                    GC.Collect();

                    tcs.SetResult(true);
                });

        /// <summary>
        /// The lambda is async void, so callers such as ReverseInit go on before the request
        /// returns.
        /// </summary>
        public Command SearchCommand => new Command(
            async () =>
                {
                    // Cleared before anything else, so that a failed or abandoned search leaves
                    // Save with no teacher id to use.
                    TeacherID = string.Empty;
                    var account = TeacherTelephone.Trim();

                    if (string.IsNullOrEmpty(account))
                        return;

                    // An invalid number shows a message but keeps the old name, image and CanSave;
                    // saving still stops, because TeacherID was already cleared.
                    if (!CommonConstant.CheckMobilephone(account))
                    {
                        await CoreMethods.DisplayAlert("", "请输入正确的手机号！", "确定");
                        return;
                    }

                    // The trimmed number is sent, so " 13800000000 " and "13800000000" give the
                    // same request.
                    RequestResult result = await RestService.SendRequest(
                        new Dictionary<string, string>()
                        {
                            {"account", account},
                        }, "teacher", "search");
                    if (result.Code == RequestResultCode.Success)
                    {
                        var teacher = new
                        {
                            head_url = "",
                            id = "",
                            name = "",
                            unionid = ""
                        };
                        teacher = JsonConvert.DeserializeAnonymousType(result.Data.ToString(), teacher);
                        // A null result shows no message and leaves the name and image unchanged,
                        // but TeacherID stays empty.
                        if (teacher != null)
                        {
                            HeadImage = string.IsNullOrEmpty(teacher.head_url)
                                ? "default_avatar.png"
                                : teacher.head_url;
                            TeacherName = teacher.name;
                            TeacherID = teacher.id;
                            // Set only on the non-null path, after TeacherID has a value.
                            CanSave = true;
                        }
                    }
                    else
                    {
                        await CoreMethods.DisplayAlert("", result.Data.ToString(), "确定");
                        ClearData();
                    }
                });

        public ICommand SaveButtonClickedCommand
        {
            get
            {
                // Runs in order: check_teacher, then account_goods for the goods code, then
                // calc_price for the quote, and finally opens the payment page. Each failure
                // clears IsLoading and stops.
                return new FreshAwaitCommand(async (obj, tcs) =>
                {
                    // Both exits complete tcs, because the command waits on it; an empty TeacherID
                    // means no search has succeeded since the last clear.
                    if (IsLoading || string.IsNullOrEmpty(TeacherID))
                    {
                        tcs.SetResult(true);
                        return;
                    }

                    IsLoading = true;

                    RequestResult result = await RestService.SendRequest(
                        new Dictionary<string, string>()
                        {
                            {"tid", TeacherID},
                        }, "teacher", "check_teacher");
                    if (result.Code != RequestResultCode.Success)
                    {
                        await CoreMethods.DisplayAlert("", result.Data.ToString(), "确定");
                        IsLoading = false;
                        tcs.SetResult(true);
                        return;
                    }

                    // Sent with no parameters; on success, its Data string is used as the single
                    // goods code for the quote.
                    result = await RestService.SendRequest(null, "purchase", "account_goods");
                    if (result.Code != RequestResultCode.Success)
                    {
                        await CoreMethods.DisplayAlert("", result.Data.ToString(), "确定");
                        IsLoading = false;
                        tcs.SetResult(true);
                        return;
                    }
                    List<BatchSubscribeData> list = new List<BatchSubscribeData>();
                    // A single entry: the teacher's id goes in student_id, with the one goods code
                    // from account_goods.
                    list.Add(new BatchSubscribeData() { student_id = this.TeacherID, codes = new List<string>() { result.Data.ToString() } });
                    result = await RestService.SendRequest(
                        new Dictionary<string, string>()
                        {
                            {"data", CommonConstant.EncodeToBase64(list)},
                        }, "purchase", "calc_price");
                    if (result.Code != RequestResultCode.Success)
                    {
                        await CoreMethods.DisplayAlert("错误", result.Data.ToString(), "确定");
                        IsLoading = false;
                        tcs.SetResult(true);
                        return;
                    }

                    List<GoodsItemForDisplay> goodsList = null;
                    try
                    {
                        // A reply that is not a JSON list throws here; a reply of "null" yields a
                        // null list, and the foreach then throws NullReferenceException. Both
                        // cases land in the catch.
                        goodsList = JsonConvert.DeserializeObject<List<GoodsItemForDisplay>>(result.Data.ToString());
                        foreach (var item in goodsList)
                        {
                            var unit = "元";
                            // DisplayPrice is the text form from GetDisplayPrice with the unit
                            // appended.
                            item.DisplayPrice = $"{CommonConstant.GetDisplayPrice(item.Price)}{unit}";
                            // Price is in hundredths: Price 1500 with 2 Students gives 1500 * 2 /
                            // 100d = 30.0.
                            item.TotalPrice = item.Price * item.Students.Count / 100d;
                        }
                    }
                    catch
                    {
                        // A reply that cannot be parsed ends the save with no message shown.
                        IsLoading = false;
                        tcs.SetResult(true);
                        return;
                    }

                    // IsLoading is left true here; ReverseInit clears it when the PayResult
                    // returns.
                    await CoreMethods.PushPageModel<AbacusZFPageViewModel>(new object[] { "添加教师", goodsList });
                    tcs.SetResult(true);
                });
            }
        }
    }
}
