/*
 * Three FreshMvvm page models, for signing in, listing messages and registering a teacher account.
 * The login model restores saved switches and credentials from Settings and checks the credentials
 * with LoginInfo.DoLogin. It then stores the returned login data app-wide and starts the messaging
 * sign-in with itself as the IRequestCallback, so OnSuccess, OnFailed or OnException ends the
 * flow. The message-list model follows the shared GlobalData message list through its
 * CollectionChanged event to drive an empty-state flag. The registration model runs three steps,
 * each checked against the phone number the code went to: request a code with a 60-second
 * countdown, verify it, then create the account and return to the login page.
 */
using System;
using System.Collections.Generic;
using RaldeVik.Shared;
using RaldeVik.Shared.Interface;
using RaldeVik.Shared.Interfaces;
using RaldeVik.Shared.Service;
using Xamarin.Forms;
using FreshMvvm;
using RaldeVik.Shared.Control;
using System.Threading.Tasks;
using System.Linq;
using System.Collections.Specialized;
using System.Net;
using System.Windows.Input;
using Newtonsoft.Json;
using RaldeVik.Shared.Model;

namespace RaldeVik.Teacher
{
    /// <summary>
    /// Acts as both the login page model and the callback for the messaging sign-in, so a
    /// successful password check only finishes once OnSuccess runs.
    /// </summary>
    public class LoginViewModel : FreshBasePageModel, IRequestCallback
    {
        private String _userheader = "default_avatar.png";
        private String _usernameText = String.Empty;
        private String _passwordText = String.Empty;
        /// <summary>
        /// The two switches stay coupled: turning auto-login on forces remember-password on, and
        /// turning remember-password off forces auto-login off.
        /// </summary>
        private bool _rememberPasswordSwitch;
        private bool _autoLoginSwitch;
        private string _appVersion;

        public bool RemeberPasswordSwitch
        {
            get
            {
                return _rememberPasswordSwitch;
            }
            set
            {
                // Besides skipping redundant notifications, this guard ends the exchange with
                // AutoLoginSwitch. Each handler writes the other switch in one direction only, and
                // the second write finds the value already equal.
                if (_rememberPasswordSwitch == value)
                {
                    return;
                }

                // The field is set before the handler runs, so OnRemeberPasswordSwitchChanged
                // reads the new value.
                _rememberPasswordSwitch = value;
                OnRemeberPasswordSwitchChanged();
                RaisePropertyChanged("RemeberPasswordSwitch");
            }
        }

        public bool AutoLoginSwitch
        {
            get
            {
                return _autoLoginSwitch;
            }
            set
            {
                if (_autoLoginSwitch == value)
                {
                    return;
                }

                _autoLoginSwitch = value;
                OnAutoLoginSwitchChanged();
                RaisePropertyChanged("AutoLoginSwitch");
            }
        }

        public String Userheader
        {
            get
            {
                return _userheader;
            }

            set
            {
                if (String.Equals(_userheader, value, StringComparison.Ordinal))
                {
                    return;
                }

                _userheader = value;
                RaisePropertyChanged("Userheader");
            }
        }

        public String UsernameText
        {
            get
            {
                return _usernameText;
            }

            set
            {
                if (String.Equals(_usernameText, value, StringComparison.Ordinal))
                {
                    return;
                }

                _usernameText = value;
                RaisePropertyChanged("UsernameText");
            }
        }

        public String PasswordText
        {
            get
            {
                return _passwordText;
            }

            set
            {
                if (String.Equals(_passwordText, value, StringComparison.Ordinal))
                {
                    return;
                }

                _passwordText = value;
                RaisePropertyChanged("PasswordText");
            }
        }

        public String AppVersion
        {
            get
            {
                return _appVersion;
            }

            set
            {
                if (String.Equals(_appVersion, value, StringComparison.Ordinal))
                {
                    return;
                }

                _appVersion = value;
                RaisePropertyChanged("AppVersion");
            }
        }

        private string _selectApp = "示例应用";

        private string SelectApp
        {
            get
            {
                return _selectApp;
            }

            set
            {
                if (String.Equals(_selectApp, value, StringComparison.Ordinal))
                {
                    return;
                }

                _selectApp = value;
                RaisePropertyChanged("SelectApp");
            }
        }

        public LoginViewModel()
        {
            // RestService is initialised first because UpdateHeadImage and the commands send their
            // requests through it.
            RestService.Init();
            AppVersion = "v" + DependencyService.Get<INativeFunctions>().AppVersionName();
            // A stored value below 15 is raised to 15, and larger values are kept.
            if (Settings.AppVersion < 15)
            {
                Settings.AppVersion = 15;
            }

            // Remember-password is restored before auto-login so the coupling settles correctly.
            // For example, a saved remember of false with a saved auto of true first sets remember
            // to false; then auto true turns it back on, and the saved password is loaded below.
            RemeberPasswordSwitch = Settings.RememberPassword;
            AutoLoginSwitch = Settings.AutoLogin;
            UsernameText = Settings.LastUsername;
            if (RemeberPasswordSwitch)
            {
                PasswordText = Settings.LastPassword;
            }
        }

        /// <summary>
        /// Fetches the avatar for the restored username once the page model is initialised.
        /// </summary>
        public override void Init(object initData)
        {
            base.Init(initData);
            UpdateHeadImage();
        }

        /// <summary>
        /// This is async void, so callers cannot await it. The 500 ms delay runs before the
        /// agreement popup is pushed. The shown flag is only set in ReverseInit after the user
        /// agrees, so any other answer brings the popup back on the next call.
        /// </summary>
        public async void CheckShowUserAgreement()
        {
            if (!Settings.ShownUserAgreement)
            {
                await Task.Delay(500);
                await CoreMethods.PushPageModel<PopupWebPageViewModel>(new PopupWebPageData(PopupWebPageType.Agreement, true, new string[] { CommonConstant.URL_USER_AGREEMENT, CommonConstant.URL_PRIVACY_POLICY }), false, true);
            }
        }

        /// <summary>
        /// Looks up the avatar for the typed account, but only when the trimmed text passes
        /// CheckMobilephone, so partial input sends no request. A failed request keeps the current
        /// picture, empty data restores the default, and anything else is Base64-decoded into
        /// Userheader.
        /// </summary>
        async void UpdateHeadImage()
        {
            var usernameString = UsernameText.Trim();
            if (String.IsNullOrEmpty(usernameString) || !CommonConstant.CheckMobilephone(usernameString))
            {
                return;
            }

            var request = new Dictionary<string, string>
            {
                {"role", ((int)RoleType.Teacher).ToString()},
                {"account", usernameString}
            };
            var requestResult = await RestService.SendRequest(request, "account", "get_head");
            if (requestResult.Code != RequestResultCode.Success)
            {
                return;
            }
            if (requestResult.Data == null || String.IsNullOrEmpty(requestResult.Data.ToString()))
            {
                Userheader = "default_avatar.png";
            }
            else
            {
                Userheader = CommonConstant.DecodeBase64(requestResult.Data.ToString());
            }
        }

        /// <summary>
        /// The getter builds a new Command on every read, and each run refreshes the avatar for the
        /// current username.
        /// </summary>
        public ICommand UserNameChangedCommnand
        {
            get
            {
                return new Command(() =>
                {
                    UpdateHeadImage();
                });
            }
        }

        public ICommand LoginCommnand
        {
            get
            {
                return new FreshAwaitCommand(async (obj, tcs) =>
                {
                    // Completing tcs first releases the command at once, so the rest of the body
                    // runs after the command itself has finished.
                    tcs.SetResult(true);
                    var usernameString = UsernameText.Trim();
                    var passwordString = PasswordText;

                    // Empty input returns silently, with no alert.
                    if (String.IsNullOrEmpty(usernameString) || String.IsNullOrEmpty(passwordString))
                    {
                        return;
                    }

                    // On success, Data holds the login data as JSON; on failure, it holds the
                    // message shown in the alert.
                    var requestResult = LoginInfo.DoLogin(usernameString, passwordString, false);
                    if (requestResult.Code == RequestResultCode.Success)
                    {
                        // The login data is stored app-wide before GlobalData.Init and the
                        // messaging sign-in run, and OnSuccess later adds the account and password
                        // to this same object.
                        RaldeVikApp.LoginInfo = JsonConvert.DeserializeObject<LoginInfo>(requestResult.Data.ToString());
                        GlobalData.Init();
                        // Passes this page model as the callback, so the outcome arrives in
                        // OnSuccess, OnFailed or OnException.
                        DependencyService.Get<IMessagingManager>().Login(this);
                    }
                    else
                    {
                        await CoreMethods.DisplayAlert(String.Empty, requestResult.Data.ToString(), "确定");
                    }
                });
            }
        }

        public ICommand GetBackPasswordCommnand
        {
            get
            {
                return new FreshAwaitCommand(async (obj, tcs) =>
                {
                    // The trimmed username goes to the recovery page as its init data, and the
                    // command completes only after the push.
                    await CoreMethods.PushPageModel<GetbackPasswordPageViewModel>(UsernameText.Trim(), true, true);
                    tcs.SetResult(true);
                });
            }
        }

        public ICommand RegisterCommnand
        {
            get
            {
                return new FreshAwaitCommand(async (obj, tcs) =>
                {
                    await CoreMethods.PushPageModel<RegisterAccountViewModel>(null, true, true);
                    tcs.SetResult(true);
                });
            }
        }

        /// <summary>
        /// Saves both switch states every time, but writes the credentials only when at least one
        /// switch is on. With both switches off, the previously saved username and password stay as
        /// they were. The account and password are then set on the app-wide login data before
        /// LoadAbacusPage runs.
        /// </summary>
        public void OnSuccess(object obj)
        {
            var userName = UsernameText.Trim();
            var password = PasswordText;

            Settings.AutoLogin = AutoLoginSwitch;
            Settings.RememberPassword = RemeberPasswordSwitch;
            if (AutoLoginSwitch || RemeberPasswordSwitch)
            {
                Settings.LastUsername = userName;
                Settings.LastPassword = password;
            }

            RaldeVikApp.LoginInfo.Account = userName;
            RaldeVikApp.LoginInfo.Password = password;

            (Application.Current as App).LoadAbacusPage();
        }

        async void PickOne()
        {
            var result = await RestService.SendRequest(null, "common", "pick_one", false);
        }

        /// <summary>
        /// Turns the failure code into text: 408 (HttpStatusCode.RequestTimeout) and 416 each get
        /// their own message, and any other code is shown as its number, so 500 gives "(im:500)".
        /// </summary>
        public async void OnFailed(Int32 code)
        {
            var information = code.ToString();
            if (code == ((int)HttpStatusCode.RequestTimeout))
            {
                information = "连接超时，请稍后重试";
            }
            else if (code == 416)
            {
                information = "连接服务器超频，请稍后重试";
            }
            await CoreMethods.DisplayAlert("错误", "登录失败(im:" + information + ")", "确定");
        }

        /// <summary>
        /// Shows the same message whatever the exception text is.
        /// </summary>
        public async void OnException(String ex)
        {
            await CoreMethods.DisplayAlert("错误", "登录失败(im:异常)", "确定");
        }

        /// <summary>
        /// Keeps auto-login from being on while remember-password is off;
        /// OnRemeberPasswordSwitchChanged handles the reverse direction.
        /// </summary>
        private void OnAutoLoginSwitchChanged()
        {
            if (AutoLoginSwitch)
            {
                RemeberPasswordSwitch = true;
            }
        }

        private void OnRemeberPasswordSwitchChanged()
        {
            if (!RemeberPasswordSwitch)
            {
                AutoLoginSwitch = false;
            }
        }

        /// <summary>
        /// A bool result reloads the saved username and password into the fields. The registration
        /// page pops with true, so after a registration this loads the new phone number and an
        /// empty password.
        /// </summary>
        public override void ReverseInit(object returnedData)
        {
            base.ReverseInit(returnedData);
            if (returnedData is bool)
            {
                UsernameText = Settings.LastUsername;
                PasswordText = Settings.LastPassword;
            }
            // The agreement is marked as shown only when the popup asked for consent and the user
            // agreed; any other result lets it show again.
            if (returnedData is PopupWebPageData popupWebPageData)
            {
                if (popupWebPageData.Type == PopupWebPageType.Agreement)
                {
                    if (popupWebPageData.AskForAgree)
                    {
                        if (popupWebPageData.Result)
                        {
                            Settings.ShownUserAgreement = true;
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Page model for the message list, which reads and watches GlobalData.Current.MessageList, the
    /// list it shares with the rest of the app.
    /// </summary>
    public class MessageListPageViewModel : FreshBasePageModel
    {
        /// <summary>
        /// True when the shared message list has no entries; it is recomputed on every change to
        /// the list.
        /// </summary>
        private Boolean _showMessage;

        public Boolean ShowMessage
        {
            get
            {
                return _showMessage;
            }

            set
            {
                if (_showMessage == value)
                {
                    return;
                }

                _showMessage = value;
                RaisePropertyChanged("ShowMessage");
            }
        }

        public override void Init(object initData)
        {
            base.Init(initData);
            LoadData();
        }

        public override void ReverseInit(Object returnedData)
        {
            base.ReverseInit(returnedData);
            // A returned detail of URL type opens its AttachData in a web page, pushed on the main
            // thread; any other returned data is ignored.
            if(returnedData is CommonMessageContentDetails details)
            {
                if(details.ContentType == CommonMessageContentDetails.TYPE_URL)
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        CoreMethods.PushPageModel<WebPageViewModel>(details.AttachData);
                    });
                }
            }
        }

        /// <summary>
        /// Loads the shared list, subscribes to its changes, then sets the flag once for the
        /// current count, so the empty state is correct before any change arrives.
        /// </summary>
        private void LoadData()
        {
            GlobalData.Current.LoadMessageData();
            GlobalData.Current.MessageList.CollectionChanged += MessageList_CollectionChanged;
            ShowMessage = GlobalData.Current.MessageList.Count == 0;
        }

        private void MessageList_CollectionChanged(Object sender, NotifyCollectionChangedEventArgs e)
        {
            ShowMessage = GlobalData.Current.MessageList.Count == 0;
        }

        public ICommand ClosedCommand
        {
            get
            {
                return new FreshAwaitCommand(async (obj, tcs) =>
                {
                    // The shared list would otherwise keep this closed page's model alive.
                    GlobalData.Current.MessageList.CollectionChanged -= MessageList_CollectionChanged;
                    await CoreMethods.PopPageModel(true, true);
                    tcs.SetResult(true);
                });
            }
        }

        public ICommand OpenMessageCommand
        {
            get
            {
                return new FreshAwaitCommand(async (id, tcs) =>
                {
                    // The command parameter is compared as text with each SessionId, and the first
                    // match wins.
                    var sessionInfo = GlobalData.Current.MessageList.FirstOrDefault(x => x.SessionId == id.ToString());

                    if (sessionInfo != null)
                    {
                        // Only system notices and admin requests open a page. Other session types
                        // and unknown ids do nothing, but the command still completes.
                        switch (sessionInfo.MessageType)
                        {
                            case SessionType.SystemNotify:
                            case SessionType.RequestAdmin:
                                await CoreMethods.PushPageModel<SystemMessagePageViewModel>(sessionInfo);
                                break;
                        }
                    }

                    tcs.SetResult(true);
                });
            }
        }

        public ICommand DeleteMessageCommand
        {
            get
            {
                return new FreshAwaitCommand((id, tcs) =>
                {
                    // Removal goes through GlobalData, and if it changes MessageList, the handler
                    // above updates ShowMessage.
                    GlobalData.Current.RaiseSessionRemoved(id.ToString());
                    tcs.SetResult(true);
                });
            }
        }
    }

    /// <summary>
    /// Registration runs in order: SendCodeCommand sends a code to the phone, VerifyCodeCommand
    /// checks it and shows the detail fields, and RegisterCommand creates the account.
    /// </summary>
    public class RegisterAccountViewModel : FreshBasePageModel
    {
        private String _phoneNumber = String.Empty;
        private String _validText = String.Empty;
        private String _userName = String.Empty;
        private String _newPassword = String.Empty;
        private String _confirmNewPassword = String.Empty;
        private bool _isDetailsVisible;
        /// <summary>
        /// Button caption, which SendCode_OnTimer switches between the prompt and the countdown
        /// text.
        /// </summary>
        private String _sendText = "获取验证码";
        /// <summary>
        /// False during the countdown, which makes SendCodeCommand return without sending.
        /// </summary>
        private bool _isSendable = true;
        /// <summary>
        /// The phone number a code was last sent to, empty until the first send. Both verification
        /// and registration require PhoneNumber to still equal it.
        /// </summary>
        private String _verifiedName = String.Empty;
        /// <summary>
        /// Created on the first send and reused afterwards; it calls SendCode_OnTimer every second.
        /// </summary>
        private CustomTimer _buttonTimer = null;
        /// <summary>
        /// Seconds left in the countdown, set to 60 on each send.
        /// </summary>
        private Int32 _timerCounter = 0;

        public String PhoneNumber
        {
            get
            {
                return _phoneNumber;
            }

            set
            {
                if (String.Equals(_phoneNumber, value, StringComparison.Ordinal))
                {
                    return;
                }

                _phoneNumber = value;
                RaisePropertyChanged("PhoneNumber");
            }
        }

        public String ValidText
        {
            get
            {
                return _validText;
            }

            set
            {
                if (String.Equals(_validText, value, StringComparison.Ordinal))
                {
                    return;
                }

                _validText = value;
                RaisePropertyChanged("ValidText");
            }
        }

        public String UserName
        {
            get
            {
                return _userName;
            }

            set
            {
                if (String.Equals(_userName, value, StringComparison.Ordinal))
                {
                    return;
                }

                _userName = value;
                RaisePropertyChanged("UserName");
            }
        }

        public String NewPassword
        {
            get
            {
                return _newPassword;
            }

            set
            {
                if (String.Equals(_newPassword, value, StringComparison.Ordinal))
                {
                    return;
                }

                _newPassword = value;
                RaisePropertyChanged("NewPassword");
            }
        }

        public String ConfirmNewPassword
        {
            get
            {
                return _confirmNewPassword;
            }

            set
            {
                if (String.Equals(_confirmNewPassword, value, StringComparison.Ordinal))
                {
                    return;
                }

                _confirmNewPassword = value;
                RaisePropertyChanged("ConfirmNewPassword");
            }
        }

        public bool IsDetailsVisible
        {
            get
            {
                return _isDetailsVisible;
            }

            set
            {
                if (_isDetailsVisible == value)
                {
                    return;
                }

                _isDetailsVisible = value;
                RaisePropertyChanged("IsDetailsVisible");
            }
        }

        public String SendText
        {
            get
            {
                return _sendText;
            }

            set
            {
                if (String.Equals(_sendText, value, StringComparison.Ordinal))
                {
                    return;
                }

                _sendText = value;
                RaisePropertyChanged("SendText");
            }
        }

        public bool IsSendable
        {
            get
            {
                return _isSendable;
            }

            set
            {
                if (_isSendable == value)
                {
                    return;
                }

                _isSendable = value;
                RaisePropertyChanged("IsSendable");
            }
        }
        /// <summary>
        /// Sending and verifying a code are both refused until this switch is on.
        /// </summary>
        private bool _acceptSwitch;

        public bool AcceptSwitch
        {
            get
            {
                return _acceptSwitch;
            }
            set
            {
                if (_acceptSwitch == value)
                {
                    return;
                }

                _acceptSwitch = value;
                RaisePropertyChanged("AcceptSwitch");
            }
        }

        public ICommand SendCodeCommand
        {
            get
            {
                return new FreshAwaitCommand(async (obj, tcs) =>
                {
                    if (!IsSendable)
                    {
                        tcs.SetResult(true);
                        return;
                    }
                    if (!AcceptSwitch)
                    {
                        await CoreMethods.DisplayAlert("提示", "请先阅读并同意用户服务协议再继续", "确定");
                        tcs.SetResult(true);
                        return;
                    }
                    // Writing the trimmed number back keeps the field and _verifiedName equal for
                    // the later checks.
                    PhoneNumber = PhoneNumber.Trim();
                    if (string.IsNullOrEmpty(PhoneNumber) || !CommonConstant.CheckMobilephone(PhoneNumber))
                    {
                        await CoreMethods.DisplayAlert("错误", "请输入正确的手机号", "确定");
                        tcs.SetResult(true);
                        return;
                    }
                    // The account is checked first; if that check fails, the server message is
                    // shown and no countdown starts.
                    var requestResult = await RestService.SendRequest(new Dictionary<string, string> { { "account", PhoneNumber }, { "role", ((int)RoleType.Teacher).ToString() } }, "account", "check_register");
                    if (requestResult.Code != RequestResultCode.Success)
                    {
                        await CoreMethods.DisplayAlert("错误", requestResult.Data.ToString(), "确定");
                        tcs.SetResult(true);
                        return;
                    }
                    // The countdown starts before the send request, so the button stays disabled
                    // while the request runs.
                    _timerCounter = 60;
                    SendText = String.Format("{0}秒后重新发送", _timerCounter);
                    if (_buttonTimer == null)
                    {
                        _buttonTimer = new CustomTimer(TimeSpan.FromSeconds(1), SendCode_OnTimer);
                    }
                    _buttonTimer.Start();
                    IsSendable = false;
                    // Recorded before the send result is known, so a failed send still counts as
                    // the number to verify.
                    _verifiedName = PhoneNumber;
                    requestResult = await RestService.SendRequest(new Dictionary<string, string> { { "account", PhoneNumber }, { "role", ((int)RoleType.Teacher).ToString() } }, "account", "send_msg");
                    // One extra tick after the send returns: the text moves from 60 to 59 at once,
                    // and the timer then keeps ticking on its own.
                    SendCode_OnTimer();
                    if (requestResult.Code != RequestResultCode.Success)
                    {
                        await CoreMethods.DisplayAlert("错误", requestResult.Data.ToString(), "确定");
                    }
                    tcs.SetResult(true);
                });
            }
        }

        public ICommand BackCommand
        {
            get
            {
                return new FreshAwaitCommand((obj, tcs) =>
                {
                    // The pop is not awaited, so the command completes while the page is still
                    // closing.
                    CoreMethods.PopPageModel(true, true);
                    tcs.SetResult(true);
                });
            }
        }

        public ICommand AcceptCommand
        {
            get
            {
                return new FreshAwaitCommand(async (obj, tcs) =>
                {
                    // Opens the agreement in a web page without changing AcceptSwitch.
                    string url = CommonConstant.URL_SERVER_DOMAIN + "mobileqysw.php?m=restqysw&c=share&a=teacher_agreement";
                    await CoreMethods.PushPageModel<WebPageViewModel>(url);
                    tcs.SetResult(true);
                });
            }
        }

        public ICommand VerifyCodeCommand
        {
            get
            {
                return new FreshAwaitCommand(async (obj, tcs) =>
                {
                    if (!AcceptSwitch)
                    {
                        await CoreMethods.DisplayAlert("提示", "请先阅读并同意用户服务协议再继续", "确定");
                        tcs.SetResult(true);
                        return;
                    }
                    if (string.IsNullOrEmpty(PhoneNumber) || !CommonConstant.CheckMobilephone(PhoneNumber))
                    {
                        await CoreMethods.DisplayAlert("错误", "请输入正确的手机号", "确定");
                        tcs.SetResult(true);
                        return;
                    }
                    // _verifiedName is empty only before any code has been requested, so this
                    // catches an attempt to verify without sending a code first.
                    if (String.IsNullOrEmpty(_verifiedName))
                    {
                        await CoreMethods.DisplayAlert("错误", "请输入验证码", "确定");
                        tcs.SetResult(true);
                        return;
                    }
                    // Editing the phone field after a code was sent blocks verification until a
                    // new code is sent.
                    if (_verifiedName != PhoneNumber)
                    {
                        await CoreMethods.DisplayAlert("错误", "请使用刚刚输入的手机号码", "确定");
                        tcs.SetResult(true);
                        return;
                    }
                    // ValidText is sent as typed and the server decides whether it matches; on
                    // success the detail fields are shown.
                    var requestResult = await RestService.SendRequest(new Dictionary<string, string> { { "account", PhoneNumber }, { "code", ValidText } }, "account", "check_msg");
                    if (requestResult.Code == RequestResultCode.Success)
                    {
                        IsDetailsVisible = true;
                    }
                    else
                    {
                        await CoreMethods.DisplayAlert("错误", requestResult.Data.ToString(), "确定");
                    }
                    tcs.SetResult(true);
                });
            }
        }

        /// <summary>
        /// Post-decrement means the test sees the old value. From 1, the text shows 0; on the next
        /// tick, 0 fails the test, the counter becomes -1, the timer stops and the button is
        /// restored. The next send resets the counter to 60.
        /// </summary>
        private void SendCode_OnTimer()
        {
            if (_timerCounter-- > 0)
            {
                SendText = String.Format("{0}秒后重新发送", _timerCounter);
            }
            else
            {
                // _buttonTimer is set by the time this runs, because only SendCodeCommand calls
                // this method or starts the timer, and it creates the timer first.
                _buttonTimer.Stop();
                IsSendable = true;
                SendText = "获取验证码";
            }
        }

        public ICommand RegisterCommand
        {
            get
            {
                return new FreshAwaitCommand(async (obj, tcs) =>
                {
                    // The checks run in order and stop at the first failure: the same number as
                    // was verified, a valid name, a password of at least six characters after
                    // trimming, and a matching confirmation.
                    if (_verifiedName != PhoneNumber)
                    {
                        await CoreMethods.DisplayAlert("错误", "请使用刚刚验证的手机号码", "确定");
                        tcs.SetResult(true);
                        return;
                    }
                    UserName = UserName.Trim();
                    // According to its alert text, CheckName requires 2 to 15 Chinese characters,
                    // letters or digits.
                    if (string.IsNullOrEmpty(UserName) || !CommonConstant.CheckName(UserName))
                    {
                        await CoreMethods.DisplayAlert("", "名字不正确(须由2-15个汉字、字母、数字组成)", "确定");
                        tcs.SetResult(true);
                        return;
                    }
                    NewPassword = NewPassword.Trim();
                    ConfirmNewPassword = ConfirmNewPassword.Trim();
                    // Length is measured after trimming, so "  abc12 " becomes "abc12", which has
                    // five characters and is rejected.
                    if (string.IsNullOrEmpty(NewPassword) || NewPassword.Length < 6)
                    {
                        await CoreMethods.DisplayAlert("错误", "密码不能为空且长度不能小于6位", "确定");
                        tcs.SetResult(true);
                        return;
                    }

                    if (NewPassword != ConfirmNewPassword)
                    {
                        await CoreMethods.DisplayAlert("错误", "两次密码不同，请重新输入", "确定");
                        tcs.SetResult(true);
                        return;
                    }
                    // The account sent is _verifiedName, which equals PhoneNumber after the check
                    // above.
                    var requestResult = await RestService.SendRequest(new Dictionary<string, string> { { "account", _verifiedName }, { "password", NewPassword }, { "name", UserName } }, "account", "add_admin");
                    if (requestResult.Code == RequestResultCode.Success)
                    {
                        await CoreMethods.DisplayAlert("成功", "注册成功，请登录", "确定");
                        tcs.SetResult(true);
                        // The new number becomes the saved username and the saved password is
                        // cleared. Popping with true as the data lets LoginViewModel.ReverseInit
                        // load these values into the login fields.
                        Settings.LastUsername = _verifiedName;
                        Settings.LastPassword = String.Empty;
                        await CoreMethods.PopPageModel(true, true, true);
                    }
                    else
                    {
                        await CoreMethods.DisplayAlert("错误", requestResult.Data.ToString(), "确定");
                        tcs.SetResult(true);
                    }
                });
            }
        }
    }
}
