/*
 * Lets a user replace a teacher's login account with another mobile number. Init keeps the current
 * teacher as OldTeacherInfo. The new number is typed in or scanned; a scan comes back as a
 * CodeResult through ReverseInit, which fills NewAccount and runs SearchCommand. Search checks the
 * number and looks it up, stores the found teacher in NewTeacherInfo and sets CanSave.
 * ConfirmCommand then asks for confirmation and sends the old teacher id with the new number, and
 * every command checks IsLoading so taps are ignored while that request runs.
 */
using System;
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
    public class AbacusEditTeacherAccountPageViewModel : FreshBasePageModel
    {
        string _newAccount = string.Empty;
        bool _isLoading = false;
        /// <summary>
        /// Set from the navigation data in Init; its Id and Username are read by the edit and
        /// search requests, so Init must receive a TeacherInfo before either runs.
        /// </summary>
        TeacherInfo _oldTeacherInfo;
        /// <summary>
        /// Replaced by a successful search result; ClearData blanks its fields in place instead of
        /// replacing the object.
        /// </summary>
        TeacherInfo _newTeacherInfo;
        /// <summary>
        /// True only after a search returned a teacher; every new search resets it to false before
        /// checking anything.
        /// </summary>
        bool _canSave = false;

        public bool IsLoading
        {
            get => _isLoading;
            set
            {
                if (_isLoading == value)
                    return;
                _isLoading = value;
                RaisePropertyChanged("IsLoading");
            }
        }

        public string NewAccount
        {
            get => _newAccount;
            set
            {
                if (string.Equals(_newAccount, value, StringComparison.Ordinal))
                    return;
                _newAccount = value;
                RaisePropertyChanged("NewAccount");
            }
        }

        public TeacherInfo OldTeacherInfo
        {
            get => _oldTeacherInfo;
            set
            {
                if (object.Equals(_oldTeacherInfo, value))
                    return;
                _oldTeacherInfo = value;
                RaisePropertyChanged("OldTeacherInfo");
            }
        }

        public TeacherInfo NewTeacherInfo
        {
            get => _newTeacherInfo;
            set
            {
                if (object.Equals(_newTeacherInfo, value))
                    return;
                _newTeacherInfo = value;
                RaisePropertyChanged("NewTeacherInfo");
            }
        }

        public bool CanSave
        {
            get => _canSave;
            set
            {
                if (_canSave == value)
                    return;
                _canSave = value;
                RaisePropertyChanged("CanSave");
            }
        }

        public override void Init(object initData)
        {
            base.Init(initData);
            // The as cast leaves OldTeacherInfo null when initData is not a TeacherInfo.
            OldTeacherInfo = initData as TeacherInfo;
            NewTeacherInfo = new TeacherInfo();
        }

        /// <summary>
        /// Runs after a failed lookup: it empties the shown result and the typed number and
        /// withdraws CanSave.
        /// </summary>
        void ClearData()
        {
            NewTeacherInfo.Name = string.Empty;
            NewTeacherInfo.Id = string.Empty;
            NewTeacherInfo.HeadImage = string.Empty;
            NewTeacherInfo.Username = string.Empty;

            NewAccount = string.Empty;

            CanSave = false;
        }

        public override void ReverseInit(object returnedData)
        {
            base.ReverseInit(returnedData);
            CodeResult codeResult = returnedData as CodeResult;

            // Only a non-empty scan result starts a search; other returned data leaves the current
            // state alone.
            if (codeResult != null && !string.IsNullOrEmpty(codeResult.CodeContent))
            {
                NewAccount = codeResult.CodeContent;
                // SearchCommand builds a new command on each read, so this runs a fresh instance,
                // and its checks, including the IsLoading guard, apply as for a tap.
                SearchCommand.Execute(null);
            }
        }

        public ICommand ClosedCommand => new FreshAwaitCommand(async (args, tcs) =>
        {
            if (!IsLoading)
            {
                await (CoreMethods as PopupablePageModelCoreMethods).PopPopupPageModel(null);
            }

            tcs.SetResult(true);
        });

        public ICommand ConfirmCommand =>
            new FreshAwaitCommand(async (args, tcs) =>
        {
            if (!IsLoading)
            {
                // The number is checked again here, and CanSave and NewTeacherInfo are not read,
                // so the number in the field at this moment is what gets sent.
                if (string.IsNullOrEmpty(NewAccount) || !CommonConstant.CheckMobilephone(NewAccount))
                {
                    await CoreMethods.DisplayAlert("", "请输入正确的手机号码", "确定");
                    tcs.SetResult(true);
                    return;
                }

                if (!await CoreMethods.DisplayAlert("提示", $"确认将该教师账号变更为 {NewAccount} 吗？", "确定", "再想想"))
                {
                    tcs.SetResult(true);
                    return;
                }

                // IsLoading covers only the request, so the alerts that follow do not block the
                // other commands.
                IsLoading = true;

                var ret = await RestService.SendRequest(new System.Collections.Generic.Dictionary<string, string>
                        {
                            { "tid", OldTeacherInfo.Id },
                            { "account", NewAccount }
                        },
                        "teacher", "dean_edit");

                IsLoading = false;

                if (ret.Code == RequestResultCode.Success)
                {
                    await CoreMethods.DisplayAlert("提示", "账号变更完成", "确定");

                    // Returning true lets the opening page tell a completed change apart from a
                    // plain close, which passes null.
                    await (CoreMethods as PopupablePageModelCoreMethods).PopPopupPageModel(true);
                }
                else
                {
                    // On failure the server's message is shown and the popup stays open for
                    // another try.
                    await CoreMethods.DisplayAlert("", ret.Data.ToString(), "确定");
                }
            }

            tcs.SetResult(true);
        });

        public ICommand ScanCommand => new FreshAwaitCommand(async (args, tcs) =>
        {
            if (!IsLoading)
            {
                // When the camera permission is missing it is only requested and the scanner does
                // not open, so the user has to tap again after granting it.
                if (DependencyService.Get<INativeFunctions>(DependencyFetchTarget.GlobalInstance)
                    .IsCameraPermissionMissing())
                {
                    DependencyService.Get<INativeFunctions>(DependencyFetchTarget.GlobalInstance)
                                 .RequestCameraPermission();
                    tcs.SetResult(true);
                    return;
                }

                await CoreMethods.PushPageModel<CodeScanPopupPageViewModel>(QRCodeType.UserAccount);
            }

            tcs.SetResult(true);
        });

        public ICommand SearchCommand => new FreshAwaitCommand(async (obj, tcs) =>
        {
            if (IsLoading)
            {
                tcs.SetResult(true);
                return;
            }

            // The id and CanSave are cleared before any check, so a match from an earlier number
            // is not kept.
            NewTeacherInfo.Id = string.Empty;
            CanSave = false;
            // Trimming writes back through the setter, so the field itself loses leading and
            // trailing spaces.
            NewAccount = NewAccount.Trim();

            // An empty number ends with no alert and leaves CanSave false.
            if (string.IsNullOrEmpty(NewAccount))
            {
                tcs.SetResult(true);
                return;
            }

            if (!CommonConstant.CheckMobilephone(NewAccount))
            {
                await CoreMethods.DisplayAlert("", "请输入正确的手机号！", "确定");

                tcs.SetResult(true);
                return;
            }

            // String == compares ordinally with the current login name, so the same account is
            // refused before any request is made.
            if (NewAccount == OldTeacherInfo.Username)
            {
                await CoreMethods.DisplayAlert("", "新账号与原账号相同", "确定");
                tcs.SetResult(true);
                return;
            }

            var ret = await RestService.SendRequest(new System.Collections.Generic.Dictionary<string, string>
                {
                    { "account", NewAccount },
                    { "ignor_dean", "1" }
                },
                                                    "teacher",
                                                    "search");

            if (ret.Code == RequestResultCode.Success)
            {
                var retObj = JsonConvert.DeserializeObject<TeacherInfo>(ret.Data.ToString());

                // A success whose data deserializes to null leaves CanSave false and shows no
                // alert.
                if (retObj != null)
                {
                    NewTeacherInfo = retObj;
                    CanSave = true;
                }
            }
            else
            {
                await CoreMethods.DisplayAlert("", ret.Data.ToString(), "确定");

                // ClearData also empties NewAccount, so a failed lookup removes the typed number.
                ClearData();
            }

            tcs.SetResult(true);
        });
    }
}
