/*
 * Backs a popup page where a signed-in teacher views their profile and switches between panels for
 * profile details, medals, renaming and changing the password. Commands set FramePageVisible and
 * PageNameString to choose a panel, and they call RestService and the platform IMessagingManager
 * for the actual work. IsLoading is shared by every long operation: each one sets it to true and
 * clears it when its result arrives. Init must run first with a TeacherInfo, because the rename
 * command and the QR value read from Teacher. Avatar results arrive through this class's own
 * IRequestCallback methods, and rename results arrive through the nested UserNameCallback.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using FreshMvvm;
using RaldeVik.Shared;
using RaldeVik.Shared.Interface;
using Xamarin.Forms;

namespace RaldeVik.Teacher
{
    /// <summary>
    /// Display model for a goods entry: a price, its formatted text, a total, and the students it
    /// applies to; Students starts as an empty list rather than null.
    /// </summary>
    public class GoodsItemForDisplay
    {
        public List<string> Students { get; set; } = new List<string>();
        public double Price { get; set; }
        public string DisplayPrice { get; set; } = string.Empty;
        public double TotalPrice { get; set; }
        public string Name { get; set; }
        public string Code { get; set; }
    }

    /// <summary>
    /// Request payload pairing an item code with a list of member identifiers.
    /// </summary>
    public class QueryOrderData
    {
        public string item_code { get; set; }
        public List<string> members { get; set; } 
    }

    /// <summary>
    /// Outcome of a payment: a success flag plus an untyped payload that callers must cast.
    /// </summary>
    public struct PayResult
    {
        public bool Result { get; set; }
        public object Data { get; set; }
    }

    public class AbacusUserInformationsPageViewModel : FreshBasePageModel, IRequestCallback
    {
        /// <summary>
        /// Starts as true, so LeftImageCommand and ClosedCommand skip their work until some
        /// operation sets this back to false.
        /// </summary>
        bool isLoading = true;
        public bool IsLoading
        {
            get
            {
                return isLoading;
            }
            set
            {
                if (isLoading == value)
                    return;
                isLoading = value;
                // Every read of LeftImageCommand builds a new command, so this notification makes
                // bindings fetch a fresh instance whenever the loading state changes.
                RaisePropertyChanged(nameof(LeftImageCommand));
                RaisePropertyChanged(nameof(IsLoading));
            }
        }

        TeacherInfo _teacher;
        public TeacherInfo Teacher
        {
            get
            {
                return _teacher;
            }
            set
            {
                if (Equals(_teacher, value))
                    return;
                _teacher = value;
                // ChangeNameCommand reads Teacher.Name, so bindings are told to re-read the
                // command whenever the teacher object is replaced.
                RaisePropertyChanged(nameof(ChangeNameCommand));
                RaisePropertyChanged(nameof(Teacher));
            }
        }

        /// <summary>
        /// The literal text "null" is what the QR view shows until Init replaces it with the
        /// teacher's username.
        /// </summary>
        string qrCodeValue = "null";
        public string QRCodeValue
        {
            get
            {
                return qrCodeValue;
            }
            set
            {
                if (string.Equals(qrCodeValue, value, StringComparison.Ordinal))
                    return;
                qrCodeValue = value;
                RaisePropertyChanged(nameof(QRCodeValue));
            }
        }

        private List<MedalItem> medalItems;
        public List<MedalItem> MedalItems
        {
            get
            {
                return medalItems;
            }
            set
            {
                // For a List this is reference equality: assigning the same list instance again
                // raises no notification, even if its contents changed.
                if (Equals(MedalItems, value))
                    return;
                medalItems = value;
                RaisePropertyChanged(nameof(LeftImageCommand));
                RaisePropertyChanged(nameof(MedalItems));
            }
        }

        FramePageIndex framePageVisible;
        public FramePageIndex FramePageVisible
        {
            get
            {
                return framePageVisible;
            }
            set
            {
                if (framePageVisible == value)
                    return;
                framePageVisible = value;
                RaisePropertyChanged(nameof(FramePageVisible));
            }
        }

        /// <summary>
        /// Title text for the visible panel; each command that changes FramePageVisible also sets
        /// this so the header stays in step with it.
        /// </summary>
        string pageName = "个人信息";
        public string PageNameString
        {
            get
            {
                return pageName;
            }
            set
            {
                if (string.Equals(pageName, value, StringComparison.Ordinal))
                    return;
                pageName = value;
                RaisePropertyChanged(nameof(PageNameString));
            }
        }

        /// <summary>
        /// Holds the edited nickname while the rename panel is open; UserNameCallback sends it to
        /// the server and then resets it to empty.
        /// </summary>
        string otherName;
        public string OtherName
        {
            get
            {
                return otherName;
            }
            set
            {
                if (string.Equals(otherName, value, StringComparison.Ordinal))
                    return;
                otherName = value;
                RaisePropertyChanged(nameof(OtherName));
            }
        }

        /// <summary>
        /// The three password fields start empty, and ModifyPasswordCommand resets them each time
        /// the password panel opens, so earlier input does not carry over.
        /// </summary>
        string oldPassword = string.Empty;
        public string OldPassword
        {
            get
            {
                return oldPassword;
            }
            set
            {
                if (string.Equals(oldPassword, value, StringComparison.Ordinal))
                    return;
                oldPassword = value;
                RaisePropertyChanged(nameof(OldPassword));
            }
        }

        string newPassword = string.Empty;
        public string NewPassword
        {
            get
            {
                return newPassword;
            }
            set
            {
                if (string.Equals(newPassword, value, StringComparison.Ordinal))
                    return;
                newPassword = value;
                RaisePropertyChanged(nameof(NewPassword));
            }
        }

        string confirmNewPassword = string.Empty;
        public string ConfirmNewPassword
        {
            get
            {
                return confirmNewPassword;
            }
            set
            {
                if (string.Equals(confirmNewPassword, value, StringComparison.Ordinal))
                    return;
                confirmNewPassword = value;
                RaisePropertyChanged(nameof(ConfirmNewPassword));
            }
        }

        public AbacusUserInformationsPageViewModel()
        {
        }

        public override void Init(object initData)
        {
            base.Init(initData);
            // A non-TeacherInfo initData gives a null Teacher, and the next line dereferences it.
            this.Teacher = initData as TeacherInfo;
            QRCodeValue = Teacher.Username;
        }

        /// <summary>
        /// Builds the medal grid off the UI thread, then publishes it to MedalItems and clears
        /// IsLoading back on the caller's context.
        /// </summary>
        async void UpdateMedalItems()
        {
            IsLoading = true;
            var items = await Task.Run(() =>
            {
                var medals = new List<MedalItem>();
                // Nine groups of three give 27 medals; index (g-1)*3 + (level-1) holds
                // Medal_g_level.
                for (var i = 1; i < 10; i++)
                {
                    medals.Add(new MedalItem { MedalImage = $"Medal_{i}_1" });
                    medals.Add(new MedalItem { MedalImage = $"Medal_{i}_2" });
                    medals.Add(new MedalItem { MedalImage = $"Medal_{i}_3" });
                }

                // The list is cleared right after it is built; it exists only to hand its
                // anonymous element type to DeserializeAnonymousType as a template.
                var defAchieveItem = Enumerable.Repeat(new { medal_id = 0, medal_level = 0 }, 1).ToList();
                defAchieveItem.Clear();
                // .Result blocks, but only this thread-pool worker created by Task.Run, not the UI
                // thread.
                var res = RestService.SendRequest(null, "common", "achieve", false, null).Result;
                if (res.Code == RequestResultCode.Success)
                {
                    var achieveItem = Newtonsoft.Json.JsonConvert.DeserializeAnonymousType(
                        res.Data.ToString(), defAchieveItem);
                    // A null payload, like a failed request, still returns the full grid with
                    // nothing marked as earned.
                    if (achieveItem == null)
                        return medals;
                    try
                    {
                        foreach (var item in achieveItem)
                        {
                            // Ids outside 8..16 have no slots and are skipped like 15.
                            if (item.medal_id >= 8 && item.medal_id <= 16 && item.medal_id != 15)
                            {
                                // A level lights that many slots in the id's group. For example,
                                // medal_id 10 with level 2 gives base index (10-8)*3 = 6, so slots
                                // 6 and 7 (Medal_3_1 and Medal_3_2) are marked. Levels other than
                                // 1 to 3 mark nothing.
                                if (item.medal_level == 1)
                                {
                                    medals[(item.medal_id - 8) * 3].IsGetted = true;
                                }
                                else if (item.medal_level == 2)
                                {
                                    medals[(item.medal_id - 8) * 3].IsGetted = true;
                                    medals[(item.medal_id - 8) * 3 + 1].IsGetted = true;
                                }
                                else if (item.medal_level == 3)
                                {
                                    medals[(item.medal_id - 8) * 3].IsGetted = true;
                                    medals[(item.medal_id - 8) * 3 + 1].IsGetted = true;
                                    medals[(item.medal_id - 8) * 3 + 2].IsGetted = true;
                                }
                            }
                        }
                    }
                    catch { }
                }
                return medals;
            });

            MedalItems = items;
            IsLoading = false;
        }

        /// <summary>
        /// Opens the medal panel only when nothing is loading; the medals are fetched only the
        /// first time, because later opens reuse MedalItems until ClosedCommand clears it.
        /// </summary>
        public ICommand LeftImageCommand => new FreshAwaitCommand(
            (obj, tcs) =>
            {
                if (!IsLoading)
                {
                    FramePageVisible = FramePageIndex.Medal;
                    PageNameString = "我的成就";

                    // UpdateMedalItems is not awaited; the command completes at once while the
                    // fetch keeps running and sets IsLoading itself.
                    if (MedalItems == null)
                        UpdateMedalItems();
                }
                tcs.SetResult(true);
            }
        );

        public ICommand ChangeNameCommand => new Command(() =>
        {
            FramePageVisible = FramePageIndex.ChangeName;
            PageNameString = "修改昵称";
            // The rename box starts from the current name, so confirming with no changes still
            // sends that name.
            OtherName = Teacher.Name;
        });

        public Command ChangeUserInfoCommand => new Command(() =>
        {
            FramePageVisible = FramePageIndex.UserInformation;
            PageNameString = "个人信息";
        });

        public Command ModifyPasswordCommand => new Command(() =>
        {
            FramePageVisible = FramePageIndex.ChangePassword;
            PageNameString = "修改密码";
            // Clears all three password fields so each visit starts blank.
            NewPassword = ConfirmNewPassword = OldPassword = string.Empty;
        });

        /// <summary>
        /// Checks the fields in a fixed order (old format, new format, confirm format, then new
        /// equals confirm) and stops at the first failure with its own alert. Each path completes
        /// tcs exactly once.
        /// </summary>
        public ICommand ChangePasswordCommand => new FreshAwaitCommand(
            async (obj, tcs) =>
            {
                // Trimming first means leading or trailing spaces never reach the format checks or
                // the server.
                OldPassword = OldPassword.Trim();
                NewPassword = NewPassword.Trim();
                ConfirmNewPassword = ConfirmNewPassword.Trim();
                if (OldPassword != null && !CommonConstant.CheckPasswordFormat(OldPassword))
                {
                    await this.CoreMethods.DisplayAlert("", "旧密码格式错误（6-20位字母数字组合）", "确定");
                    tcs.SetResult(true);
                    return;
                }
                if (string.IsNullOrEmpty(NewPassword) || !CommonConstant.CheckPasswordFormat(NewPassword))
                {
                    await this.CoreMethods.DisplayAlert("", "新密码格式错误（6-20位字母数字组合）", "确定");
                    tcs.SetResult(true);
                    return;
                }

                if (string.IsNullOrEmpty(ConfirmNewPassword) || !CommonConstant.CheckPasswordFormat(ConfirmNewPassword))
                {
                    await this.CoreMethods.DisplayAlert("", "确认密码格式错误（6-20位字母数字组合）", "确定");
                    tcs.SetResult(true);
                    return;
                }

                if (NewPassword == ConfirmNewPassword)
                {
                    // The old and new passwords are sent together, so the server decides whether
                    // the old one is correct; a rejection shows the server's message.
                    var res = await RestService.SendRequest(new Dictionary<string, string>
                    {
                        { "old", OldPassword },
                        { "new", NewPassword }
                    }, "common", "modify_password", false, null);
                    if (res.Code == RequestResultCode.Success)
                    {
                        await this.CoreMethods.DisplayAlert("成功", "密码修改成功", "确定");
                        tcs.SetResult(true);
                        FramePageVisible = FramePageIndex.UserInformation;
                        PageNameString = "个人信息";
                        // After a change the stored last password is blanked, so it can no longer
                        // match the account.
                        Settings.LastPassword = string.Empty;
                    }
                    else
                    {
                        await this.CoreMethods.DisplayAlert("错误", res.Data.ToString(), "确定");
                        tcs.SetResult(true);
                    }
                }
                else
                {
                    await this.CoreMethods.DisplayAlert("错误", "两次密码不同，请重新输入", "确定");
                    tcs.SetResult(true);
                }
            }
        );

        public ICommand LogoffButtonCommand => new FreshAwaitCommand(
            async (obj, tcs) =>
            {
                // Nothing happens unless the user confirms. The steps then run in order: the
                // server logout, the messaging logout, closing this popup, and finally replacing
                // the app's page with the login page.
                if (await this.CoreMethods.DisplayAlert("提示", "确定要退出登录吗？", "确定", "取消"))
                {
                    await RestService.SendRequest(null, "common", "logout", false, null);
                    DependencyService.Get<IMessagingManager>().Logout();
                    await (CoreMethods as Shared.Service.PopupablePageModelCoreMethods).PopPopupPageModel(
                            null, false);
                    (Application.Current as App).LoadLoginPage();
                }
                tcs.SetResult(true);
            }
        );

        /// <summary>
        /// Ignored while loading. Otherwise it clears the cached medal list and drops the teacher
        /// reference before closing the popup, so a new open starts from Init again.
        /// </summary>
        public ICommand ClosedCommand => new FreshAwaitCommand(async (obj, tcs) =>
        {
            if (!IsLoading)
            {
                MedalItems?.Clear();
                Teacher = null;
                await (CoreMethods as Shared.Service.PopupablePageModelCoreMethods).PopPopupPageModel(
                    null, true);
            }

            tcs.SetResult(true);
        });

        /// <summary>
        /// The name is validated first. The command then completes at once while the rename
        /// continues asynchronously in UserNameCallback, which clears IsLoading.
        /// </summary>
        public ICommand ConfirmCommand => new FreshAwaitCommand(async (obj, tcs) =>
        {
            if (string.IsNullOrEmpty(OtherName) || !CommonConstant.CheckName(OtherName))
            {
                await this.CoreMethods.DisplayAlert("提示", "名字不正确(须由2-15个汉字、字母、数字组成)", "确定");
                tcs.SetResult(true);
                return;
            }

            IsLoading = true;
            // A separate callback object is passed because this view model's own IRequestCallback
            // methods handle avatar results and report avatar-specific errors.
            DependencyService.Get<IMessagingManager>().UpdateUserName(OtherName, new UserNameCallback(this));
            tcs.SetResult(true);
        });

        public ICommand SetHeaderCommand => new FreshAwaitCommand(async (obj, tcs) =>
        {
            try
            {
                // Choosing cancel or dismissing the sheet matches neither branch and falls through
                // to the final SetResult.
                var pickedItem = await CoreMethods.DisplayActionSheet(null, "取消", null, "拍照","从相册选择");
                if(pickedItem == "拍照")
                {
                    // The media plugin is initialized before its camera capabilities are queried.
                    await Plugin.Media.CrossMedia.Current.Initialize();
                    if (Plugin.Media.CrossMedia.Current.IsCameraAvailable && Plugin.Media.CrossMedia.Current.IsTakePhotoSupported)
                    {
                        var file = await Plugin.Media.CrossMedia.Current.TakePhotoAsync(new Plugin.Media.Abstractions.StoreCameraMediaOptions
                        {
                            PhotoSize = Plugin.Media.Abstractions.PhotoSize.Small,
                            Directory = "temp",
                            Name = "opt" + DateTime.Now.ToString("yyyyMMddHHmmss") + ".jpg",
                            ModalPresentationStyle = Plugin.Media.Abstractions.MediaPickerModalPresentationStyle.OverFullScreen
                        });
                        // A null file means the user backed out of the camera; the command ends
                        // quietly.
                        if (file == null)
                        {
                            tcs.SetResult(true);
                            return;
                        }
                        // Not awaited: UpdateHeader only starts the upload, and the result comes
                        // back later through OnSuccess, OnFailed or OnException.
                        UpdateHeader(file.Path);
                    }
                    else
                    {
                        await this.CoreMethods.DisplayAlert("提示", "相机不可用", "确定");
                        tcs.SetResult(true);
                        return;
                    }
                }
                else if (pickedItem == "从相册选择")
                {
                    if (Plugin.Media.CrossMedia.Current.IsPickPhotoSupported)
                    {
                        var file = await Plugin.Media.CrossMedia.Current.PickPhotoAsync(new Plugin.Media.Abstractions.PickMediaOptions
                        {
                            PhotoSize = Plugin.Media.Abstractions.PhotoSize.Small,
                            ModalPresentationStyle = Plugin.Media.Abstractions.MediaPickerModalPresentationStyle.OverFullScreen
                        });
                        if (file == null)
                        {
                            tcs.SetResult(true);
                            return;
                        }
                        UpdateHeader(file.Path);
                    }
                    else
                    {
                        await this.CoreMethods.DisplayAlert("提示", "无法从相册选择图片", "确定");
                        tcs.SetResult(true);
                        return;
                    }
                }
            }
            catch (Exception)
            {
            }
            tcs.SetResult(true);
        });

        /// <summary>
        /// Sets IsLoading and hands the file path to the messaging manager for upload, with this
        /// view model as the callback.
        /// </summary>
        public void UpdateHeader(string path)
        {
            IsLoading = true;
            DependencyService.Get<IMessagingManager>().UpdateAvatar(path, this);
        }

        /// <summary>
        /// Receives the value returned by the avatar upload and records it on the server with
        /// set_head. Only when that call succeeds are the local teacher and the global head image
        /// updated, so both keep their old avatar otherwise.
        /// </summary>
        public async void OnSuccess(object obj)
        {
            // A null result skips the server call but still clears IsLoading.
            if (obj != null)
            {
                var res = await RestService.SendRequest(new Dictionary<string, string>
                        {
                            { "head", obj.ToString() }
                        }, "common", "set_head", false, null);
                if (res.Code == RequestResultCode.Success)
                {
                    this.Teacher.HeadImage = obj.ToString();
                    GlobalData.Current.CurrentHeadImage = obj.ToString();
                }
                else
                {
                    await this.CoreMethods.DisplayAlert("提示", res.Data.ToString(), "确定");
                }
            }
            IsLoading = false;
        }

        /// <summary>
        /// The failure code is added to the alert text so it can be told apart from an exception,
        /// whose alert shows no code.
        /// </summary>
        public async void OnFailed(int code)
        {
            IsLoading = false;
            await this.CoreMethods.DisplayAlert("错误", "设置头像失败" + code.ToString(), "确定");
        }

        /// <summary>
        /// The exception text is not shown; the user only sees the generic avatar failure message.
        /// </summary>
        public async void OnException(string ex)
        {
            IsLoading = false;
            await this.CoreMethods.DisplayAlert("错误", "设置头像失败", "确定");
        }

        /// <summary>
        /// Handles the rename result for one request and writes back into the owning view model.
        /// Each of its three paths clears IsLoading.
        /// </summary>
        private class UserNameCallback : IRequestCallback
        {
            AbacusUserInformationsPageViewModel _vm;

            public UserNameCallback(AbacusUserInformationsPageViewModel vm)
            {
                _vm = vm;
            }

            async void IRequestCallback.OnSuccess(object obj)
            {
                // Once the messaging service accepts the name, it is also saved on the teacher
                // profile through teacher/info with ope set to 1; local state changes only if this
                // second call succeeds.
                var res = await RestService.SendRequest(new Dictionary<string, string>() {
                    { "ope", "1" },
                    { "name", _vm.OtherName }
                }, "teacher", "info", false, null);
                if (res.Code == RequestResultCode.Success)
                {
                    _vm.Teacher.Name = _vm.OtherName;
                    _vm.FramePageVisible = FramePageIndex.UserInformation;
                    _vm.PageNameString = "个人信息";
                    GlobalData.Current.CurrentUserName = _vm.OtherName;
                    // The edit field is cleared only after the name has been copied into Teacher
                    // and the global user name.
                    _vm.OtherName = string.Empty;
                }
                else
                {
                    await _vm.CoreMethods.DisplayAlert("提示", res.Data.ToString(),  "确定");
                }
                _vm.IsLoading = false;
            }

            async void IRequestCallback.OnFailed(int code)
            {
                _vm.IsLoading = false;
                // The alert includes the failure code, and IsLoading is cleared before it is shown
                // so the page is usable while the alert is open.
                await _vm.CoreMethods.DisplayAlert("错误", "设置用户名失败" + code.ToString(), "确定");
            }

            async void IRequestCallback.OnException(string ex)
            {
                _vm.IsLoading = false;
                await _vm.CoreMethods.DisplayAlert("错误", "设置用户名失败", "确定");
            }
        }
    }
}
