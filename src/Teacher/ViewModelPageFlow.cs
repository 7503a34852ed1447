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
    public class LoginViewModel : FreshBasePageModel, IRequestCallback
    {
        private String bjd = "default_avatar.png";
        private String bje = String.Empty;
        private String bjf = String.Empty;
        private bool bjb;
        private bool bjc;
        private string bjg;

        public bool RemeberPasswordSwitch
        {
            get
            {
                return bjb;
            }
            set
            {
                var author = this;
                if (bjb == value)
                {
                    return;
                }

                bjb = value;
                author.OnRemeberPasswordSwitchChanged();
                RaisePropertyChanged("RemeberPasswordSwitch");
            }
        }

        public bool AutoLoginSwitch
        {
            get
            {
                return bjc;
            }
            set
            {
                var author = this;
                if (bjc == value)
                {
                    return;
                }

                bjc = value;
                author.OnAutoLoginSwitchChanged();
                RaisePropertyChanged("AutoLoginSwitch");
            }
        }

        public String Userheader
        {
            get
            {
                return bjd;
            }

            set
            {
                if (String.Equals(bjd, value, StringComparison.Ordinal))
                {
                    return;
                }

                bjd = value;
                RaisePropertyChanged("Userheader");
            }
        }

        public String UsernameText
        {
            get
            {
                return bje;
            }

            set
            {
                if (String.Equals(bje, value, StringComparison.Ordinal))
                {
                    return;
                }

                bje = value;
                RaisePropertyChanged("UsernameText");
            }
        }

        public String PasswordText
        {
            get
            {
                return bjf;
            }

            set
            {
                if (String.Equals(bjf, value, StringComparison.Ordinal))
                {
                    return;
                }

                bjf = value;
                RaisePropertyChanged("PasswordText");
            }
        }

        public String AppVersion
        {
            get
            {
                return bjg;
            }

            set
            {
                if (String.Equals(bjg, value, StringComparison.Ordinal))
                {
                    return;
                }

                bjg = value;
                RaisePropertyChanged("AppVersion");
            }
        }

        private string bjh = "示例应用";

        private string SelectApp
        {
            get
            {
                return bjh;
            }

            set
            {
                if (String.Equals(bjh, value, StringComparison.Ordinal))
                {
                    return;
                }

                bjh = value;
                RaisePropertyChanged("SelectApp");
            }
        }

        public LoginViewModel()
        {
            RestService.Init();
            AppVersion = "v" + DependencyService.Get<INativeFunctions>().AppVersionName();
            if (Settings.AppVersion < 15)
            {
                Settings.AppVersion = 15;
            }

            RemeberPasswordSwitch = Settings.RememberPassword;
            AutoLoginSwitch = Settings.AutoLogin;
            UsernameText = Settings.LastUsername;
            if (RemeberPasswordSwitch)
            {
                PasswordText = Settings.LastPassword;
            }
        }

        public override void Init(object initData)
        {
            base.Init(initData);
            UpdateHeadImage();
        }

        public async void CheckShowUserAgreement()
        {
            if (!Settings.ShownUserAgreement)
            {
                await Task.Delay(500);
                await CoreMethods.PushPageModel<PopupWebPageViewModel>(new PopupWebPageData(PopupWebPageType.Agreement, true, new string[] { CommonConstant.URL_USER_AGREEMENT, CommonConstant.URL_PRIVACY_POLICY }), false, true);
            }
        }

        async void UpdateHeadImage()
        {
            var usernameString = UsernameText.Trim();
            if (String.IsNullOrEmpty(usernameString) || !CommonConstant.CheckMobilephone(usernameString))
            {
                return;
            }

            var request = new Dictionary<string, string>
            {
                {"role", "4"},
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
                    tcs.SetResult(true);
                    var usernameString = UsernameText.Trim();
                    var passwordString = PasswordText;

                    if (String.IsNullOrEmpty(usernameString) || String.IsNullOrEmpty(passwordString))
                    {
                        return;
                    }

                    var requestResult = RaldeVik.Shared.Model.LoginInfo.DoLogin(usernameString, passwordString, false);
                    if (requestResult.Code == RequestResultCode.Success)
                    {
                        RaldeVik.Shared.Service.RaldeVikApp.LoginInfo = JsonConvert.DeserializeObject<RaldeVik.Shared.Model.LoginInfo>(requestResult.Data.ToString());
                        GlobalData.Init();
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

        public async void OnException(String ex)
        {
            await CoreMethods.DisplayAlert("错误", "登录失败(im:异常)", "确定");
        }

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

        public override void ReverseInit(object returnedData)
        {
            base.ReverseInit(returnedData);
            if (returnedData is bool)
            {
                UsernameText = Settings.LastUsername;
                PasswordText = Settings.LastPassword;
            }
            if (returnedData is PopupWebPageData)
            {
                var popupWebPageData = (PopupWebPageData)returnedData;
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

    public class MessageListPageViewModel : FreshBasePageModel
    {
        private Boolean bkr;

        public Boolean ShowMessage
        {
            get
            {
                return bkr;
            }

            set
            {
                if (bkr == value)
                {
                    return;
                }

                bkr = value;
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
            if(returnedData is CommonMessageContentDetails)
            {
                var cmcd = returnedData as CommonMessageContentDetails;
                if(cmcd.ContentType == CommonMessageContentDetails.TYPE_URL)
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        CoreMethods.PushPageModel<WebPageViewModel>(cmcd.AttachData);
                    });
                }
            }
        }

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
                    var sessionInfo = GlobalData.Current.MessageList.FirstOrDefault(x => x.SessionId == id.ToString());

                    if (sessionInfo != null)
                    {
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
                    GlobalData.Current.RaiseSessionRemoved(id.ToString());
                    tcs.SetResult(true);
                });
            }
        }
    }

    public class RegisterAccountViewModel : FreshBasePageModel
    {
        private String bli = String.Empty;
        private String blj = String.Empty;
        private String blk = String.Empty;
        private String bll = String.Empty;
        private String blm = String.Empty;
        private bool bln;
        private String blo = "获取验证码";
        private bool blp = true;
        private String _verifiedName = String.Empty;
        private CustomTimer _buttonTimer = null;
        private Int32 _timerCounter = 0;

        public String PhoneNumber
        {
            get
            {
                return bli;
            }

            set
            {
                if (String.Equals(bli, value, StringComparison.Ordinal))
                {
                    return;
                }

                bli = value;
                RaisePropertyChanged("PhoneNumber");
            }
        }

        public String ValidText
        {
            get
            {
                return blj;
            }

            set
            {
                if (String.Equals(blj, value, StringComparison.Ordinal))
                {
                    return;
                }

                blj = value;
                RaisePropertyChanged("ValidText");
            }
        }

        public String UserName
        {
            get
            {
                return blk;
            }

            set
            {
                if (String.Equals(blk, value, StringComparison.Ordinal))
                {
                    return;
                }

                blk = value;
                RaisePropertyChanged("UserName");
            }
        }

        public String NewPassword
        {
            get
            {
                return bll;
            }

            set
            {
                if (String.Equals(bll, value, StringComparison.Ordinal))
                {
                    return;
                }

                bll = value;
                RaisePropertyChanged("NewPassword");
            }
        }

        public String ConfirmNewPassword
        {
            get
            {
                return blm;
            }

            set
            {
                if (String.Equals(blm, value, StringComparison.Ordinal))
                {
                    return;
                }

                blm = value;
                RaisePropertyChanged("ConfirmNewPassword");
            }
        }

        public bool IsDetailsVisible
        {
            get
            {
                return bln;
            }

            set
            {
                if (bln == value)
                {
                    return;
                }

                bln = value;
                RaisePropertyChanged("IsDetailsVisible");
            }
        }

        public String SendText
        {
            get
            {
                return blo;
            }

            set
            {
                if (String.Equals(blo, value, StringComparison.Ordinal))
                {
                    return;
                }

                blo = value;
                RaisePropertyChanged("SendText");
            }
        }

        public bool IsSendable
        {
            get
            {
                return blp;
            }

            set
            {
                if (blp == value)
                {
                    return;
                }

                blp = value;
                RaisePropertyChanged("IsSendable");
            }
        }
        private bool blq;

        public bool AcceptSwitch
        {
            get
            {
                return blq;
            }
            set
            {
                if (blq == value)
                {
                    return;
                }

                blq = value;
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
                    PhoneNumber = PhoneNumber.Trim();
                    if (string.IsNullOrEmpty(PhoneNumber) || !CommonConstant.CheckMobilephone(PhoneNumber))
                    {
                        await CoreMethods.DisplayAlert("错误", "请输入正确的手机号", "确定");
                        tcs.SetResult(true);
                        return;
                    }
                    var requestResult = await RestService.SendRequest(new Dictionary<string, string> { { "account", PhoneNumber }, { "role", "4" } }, "account", "check_register");
                    if (requestResult.Code != RequestResultCode.Success)
                    {
                        await CoreMethods.DisplayAlert("错误", requestResult.Data.ToString(), "确定");
                        tcs.SetResult(true);
                        return;
                    }
                    _timerCounter = 60;
                    SendText = String.Format("{0}秒后重新发送", _timerCounter);
                    if (_buttonTimer == null)
                    {
                        _buttonTimer = new CustomTimer(TimeSpan.FromSeconds(1), new Action(SendCode_OnTimer));
                    }
                    _buttonTimer.Start();
                    IsSendable = false;
                    _verifiedName = PhoneNumber;
                    requestResult = await RestService.SendRequest(new Dictionary<string, string> { { "account", PhoneNumber }, { "role", "4" } }, "account", "send_msg");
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
                    string url = String.Format("{0}mobileqysw.php?m=restqysw&c={1}&a={2}{3}", CommonConstant.URL_SERVER_DOMAIN, "share", "teacher_agreement", string.Empty);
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
                    if (String.IsNullOrEmpty(_verifiedName))
                    {
                        await CoreMethods.DisplayAlert("错误", "请输入验证码", "确定");
                        tcs.SetResult(true);
                        return;
                    }
                    if (_verifiedName != PhoneNumber)
                    {
                        await CoreMethods.DisplayAlert("错误", "请使用刚刚输入的手机号码", "确定");
                        tcs.SetResult(true);
                        return;
                    }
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

        private void SendCode_OnTimer()
        {
            if (_timerCounter-- > 0)
            {
                SendText = String.Format("{0}秒后重新发送", _timerCounter);
            }
            else
            {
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
                    if (_verifiedName != PhoneNumber)
                    {
                        await CoreMethods.DisplayAlert("错误", "请使用刚刚验证的手机号码", "确定");
                        tcs.SetResult(true);
                        return;
                    }
                    UserName = UserName.Trim();
                    if (string.IsNullOrEmpty(UserName) || !CommonConstant.CheckName(UserName))
                    {
                        await CoreMethods.DisplayAlert("", "名字不正确(须由2-15个汉字、字母、数字组成)", "确定");
                        tcs.SetResult(true);
                        return;
                    }
                    NewPassword = NewPassword.Trim();
                    ConfirmNewPassword = ConfirmNewPassword.Trim();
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
                    var requestResult = await RestService.SendRequest(new Dictionary<string, string> { { "account", _verifiedName }, { "password", NewPassword }, { "name", UserName } }, "account", "add_admin");
                    if (requestResult.Code == RequestResultCode.Success)
                    {
                        await CoreMethods.DisplayAlert("成功", "注册成功，请登录", "确定");
                        tcs.SetResult(true);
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
