/*
 * Backs a teacher's tabbed home page. When the device is online it loads the teacher's role,
 * profile, class list and course list in the background, and it reloads them each time
 * LoginInfo.Updated fires. ClassList holds the fetched classes and Pos indexes into it;
 * OnPosChanged copies the chosen entry into the static SelectedClass, which
 * OpenClassManagerCommand uses. ReverseInit handles data handed back by pages this model pushed:
 * it recounts the badge, reloads and selects a class, or acts on the user-agreement answer. The
 * commands push other page models, and some of them are gated on IsDean or on account activation.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using FreshMvvm;
using Rg.Plugins.Popup.Contracts;
using RaldeVik.Teacher.Control;
using RaldeVik.Shared;
using RaldeVik.Shared.Model;
using RaldeVik.Shared.Service;
using Xamarin.Forms;
using Plugin.Connectivity;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Plugin.Settings.Abstractions;
using System;
using RaldeVik.Shared.Interface;

namespace RaldeVik.Teacher
{
    public class AbacusToClassPageViewModel : TabbedPageViewModel
    {
        /// <summary>
        /// While this is true, OnPosChanged returns at once and SelectedClass keeps its old value.
        /// </summary>
        private bool _internalUpdate = false;
        /// <summary>
        /// Static, so it is shared by every instance. Here it is written only by OnPosChanged, and
        /// it is null when there are no classes.
        /// </summary>
        internal static ClassInfo SelectedClass { get; set; }
        private TeacherInfo _teacher;
        public TeacherInfo Teacher { get { return _teacher; } set { if (object.Equals(_teacher, value)) return; _teacher = value; RaisePropertyChanged(nameof(Teacher)); } }
        private List<ClassInfo> _classList;
        /// <summary>
        /// The comparison is by reference, so assigning a newly fetched list always raises the
        /// change, even when its contents are the same.
        /// </summary>
        public List<ClassInfo> ClassList { get { return _classList; } set { if (object.Equals(ClassList, value)) return; _classList = value; RaisePropertyChanged(nameof(ClassList)); } }
        private int _pos = 0;
        /// <summary>
        /// OnPosChanged runs before the change is raised, so SelectedClass is already updated when
        /// bindings react. An unchanged value skips both steps, which is why LoadClassList calls
        /// OnPosChanged itself in that case.
        /// </summary>
        public int Pos { get { return _pos; } set { if (_pos == value) return; _pos = value; OnPosChanged(); RaisePropertyChanged(nameof(Pos)); } }
        private bool _isDean = false;
        public bool IsDean { get { return _isDean; } set { if (_isDean == value) return; _isDean = value; RaisePropertyChanged(nameof(IsDean)); } }
        private bool _noClass = true;
        public bool NoClass { get { return _noClass; } set { if (_noClass == value) return; _noClass = value; RaisePropertyChanged(nameof(NoClass)); } }
        /// <summary>
        /// Placeholder text shown while NoClass is still true, before the first load finishes.
        /// </summary>
        private string _textMessage = "加载中...";
        public string TextMessage { get { return _textMessage; } set { if (string.Equals(_textMessage, value, StringComparison.Ordinal)) return; _textMessage = value; RaisePropertyChanged(nameof(TextMessage)); } }
        public AbacusToClassPageViewModel()
        {
            // Offline, the constructor returns here, so nothing is loaded and no LoginInfo.Updated
            // handler is attached.
            if (!CrossConnectivity.Current.IsConnected)
                return;

            LoadData();
            GlobalData.Current.LoadMessageData();

            // Removing before adding keeps this instance's handler from being attached twice.
            LoginInfo.Updated -= LoginInfo_Updated;
            LoginInfo.Updated += LoginInfo_Updated;
        }
        /// <summary>
        /// Fetches the list on a pool thread, clamps Pos into range, and lets selId override the
        /// result. Example: with Pos 3 and two classes, pos becomes 1; if selId is found at index
        /// 0, pos becomes 0.
        /// </summary>
        public async void LoadClassList(int selId = 0)
        {
            // Set inside the lambda and shown only when the resulting list is empty.
            string msg = "";
            ClassList = await Task.Run(() =>
            {
                // Blocking on .Result here ties up the pool thread created by Task.Run.
                var reqResult = RestService.SendRequest("teacher", "class_list").Result;
                List<ClassInfo> result = null;
                if (reqResult.Code == RequestResultCode.Success)
                {
                    // An empty payload or a null deserialization both end as an empty list with
                    // the "no classes yet" message.
                    if (!string.IsNullOrEmpty(reqResult.Data.ToString()))
                        result = JsonConvert.DeserializeObject<List<ClassInfo>>(reqResult.Data.ToString());
                    if (result == null)
                    {
                        result = new List<ClassInfo>();
                        msg = "目前还没有班级哦~";
                    }
                }
                else
                {
                    result = new List<ClassInfo>();
                    msg = "错误：" + reqResult.Data.ToString();
                }
                return result;
            });
            // The target index is worked out in a local so that Pos is assigned at most once.
            var pos = Pos;
            if (ClassList.Count == 0)
            {
                pos = 0;
                NoClass = true;
                TextMessage = msg;
            }
            else
            {
                if (Pos >= ClassList.Count)
                    pos = ClassList.Count - 1;
                else if (Pos < 0)
                    pos = 0;

                TextMessage = string.Empty;
                NoClass = false;
            }
            // Applied after clamping. If selId is not in the list, the clamped index stays.
            if (selId > 0)
            {
                int readyIndex = ClassList.FindIndex(x => x.Id == selId);
                if (readyIndex >= 0)
                    pos = readyIndex;
            }
            // When the index is unchanged the setter would skip OnPosChanged, so it is called
            // directly so that SelectedClass points into the new list.
            if (Pos != pos)
                Pos = pos;
            else
                OnPosChanged();
        }
        /// <summary>
        /// Each type test is independent; the value is matched by its runtime type.
        /// </summary>
        public override void ReverseInit(object returnedData)
        {
            base.ReverseInit(returnedData);
            // Matches only a boxed bool false. It triggers a badge recount, which does nothing
            // unless the user is a dean.
            if (returnedData is false)
            {
                CalculateTotalMessage();
            }
            if (returnedData is int classId)
            {
                LoadClassList(classId);
            }
            if (returnedData is PopupWebPageData data)
            {
                // Only agreement popups that asked for consent are acted on.
                if (data.Type == PopupWebPageType.Agreement && data.AskForAgree)
                {
                    if (data.Result)
                    {
                        Settings.ShownUserAgreement = true;
                    }
                    else
                    {
                        // Declining logs the user out and loads the login page, on the main thread
                        // because UI is replaced.
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            DependencyService.Get<IMessagingManager>().Logout();
                            (Application.Current as App).LoadLoginPage();
                        });
                    }
                }
            }
        }
        /// <summary>
        /// Relies on Pos being below ClassList.Count; LoadClassList clamps it before assigning.
        /// </summary>
        public void OnPosChanged()
        {
            if (_internalUpdate) return;
            if (Pos >= 0 && ClassList.Count > 0)
                SelectedClass = ClassList[Pos];
            else
                SelectedClass = null;
        }
        /// <summary>
        /// The popup's accept or decline answer comes back through ReverseInit as PopupWebPageData.
        /// </summary>
        public async void CheckShowUserAgreement()
        {
            if (!Settings.ShownUserAgreement)
            {
                await Task.Delay(500);
                await CoreMethods.PushPageModel<PopupWebPageViewModel>(new PopupWebPageData(PopupWebPageType.Agreement, true, CommonConstant.URL_USER_AGREEMENT, CommonConstant.URL_PRIVACY_POLICY));
            }
        }
        private void LoginInfo_Updated()
        {
            LoadData();
        }
        /// <summary>
        /// LoadTeacherInfo and LoadClassList are async void, so this await ends when they reach
        /// their first await, not when their requests finish; the badge is counted by
        /// LoadTeacherInfo once the role is known.
        /// </summary>
        private async void LoadData()
        {
            await Task.Run(() =>
            {
                LoadTeacherInfo();
                LoadClassList();
                HomeworkCourse.LoadCourseList();
            });
        }
        /// <summary>
        /// Only deans get a count. The badge becomes the number of entries the server returns for
        /// op 0; a failed request or null data leaves the badge as it was.
        /// </summary>
        private async void CalculateTotalMessage()
        {
            if (IsDean)
            {
                await Task.Run(() =>
                {
                    var reqResult = RestService.SendRequest(new Dictionary<string, string> { { "op", "0" } }, "class", "man_request").Result;
                    if (reqResult.Code == RequestResultCode.Success)
                    {
                        var data = JsonConvert.DeserializeObject<List<ClassManageInfo>>(reqResult.Data.ToString());
                        if (data != null)
                        {
                            GlobalData.Current.CommonMessageBadge = data.Count;
                        }
                    }
                });
            }
        }
        /// <summary>
        /// With getRole, a server reply of "1" to is_admin marks a dean. The role is also written
        /// to LoginInfo.RoleType.
        /// </summary>
        private async void LoadTeacherInfo(bool getRole = true)
        {
            if (getRole)
            {
                var adminResult = await RestService.SendRequest("teacher", "is_admin");
                IsDean = adminResult.Code == RequestResultCode.Success && adminResult.Data.ToString() == "1";
                LoginInfo.RoleType = IsDean ? RoleType.Dean : RoleType.None;
                // Called only after IsDean is set, because CalculateTotalMessage does nothing
                // unless IsDean is true.
                CalculateTotalMessage();
            }

            var infoResult = RestService.SendRequest(new Dictionary<string, string> { { "ope", "0" } }, "teacher", "info").Result;
            if (infoResult.Code == RequestResultCode.Success)
            {
                Teacher = JsonConvert.DeserializeObject<TeacherInfo>(infoResult.Data.ToString());
                // Publishes the avatar and name through GlobalData for other views to use.
                GlobalData.Current.CurrentHeadImage = Teacher.HeadImage;
                GlobalData.Current.CurrentUserName = Teacher.Name;
                // The Id comes from the login info, not from the profile payload.
                Teacher.Id = RaldeVikApp.LoginInfo.Id;
            }
            else
            {
                // On failure Teacher is an empty object rather than null, so UserInfoCommand still
                // opens. The alert is sent to the main thread because this can run inside
                // LoadData's Task.Run.
                Teacher = new TeacherInfo();
                Device.BeginInvokeOnMainThread(async () =>
                {
                    await CoreMethods.DisplayAlert("错误", infoResult.Data.ToString(), "确定");
                });
            }
        }

        /// <summary>
        /// Each getter returns a new command. tcs.SetResult tells FreshAwaitCommand that the action
        /// has finished.
        /// </summary>
        public ICommand SettingCommand
        {
            get
            {
                return new FreshAwaitCommand(async (item, tcs) =>
                {
                    await CoreMethods.PushPageModel<AbacusSettingPageViewModel>(true);
                    tcs.SetResult(true);
                });
            }
        }
        public ICommand UserInfoCommand
        {
            get
            {
                return new FreshAwaitCommand(async (item, tcs) =>
                {
                    if (Teacher != null)
                    {
                        await CoreMethods.PushPageModel<AbacusUserInformationsPageViewModel>(Teacher, true);
                    }
                    tcs.SetResult(true);
                });
            }
        }
        public ICommand DeanCommand
        {
            get
            {
                return new FreshAwaitCommand(async (item, tcs) =>
                {
                    if (IsDean)
                    {
                        await CoreMethods.PushPageModel<AbacusClassesListPageViewModel>();
                    }
                    tcs.SetResult(true);
                });
            }
        }
        public ICommand AddClassCommand
        {
            get
            {
                return new FreshAwaitCommand(async (item, tcs) =>
                {
                    // An account that is not activated cannot create classes; the command
                    // completes after the alert.
                    if (!RaldeVikApp.LoginInfo.Actived)
                    {
                        await CoreMethods.DisplayAlert("提示", "账号未激活或已经过期，无法创建班级哦~", "确定");
                        tcs.SetResult(true);
                        return;
                    }
                    await CoreMethods.PushPageModel<AbacusCreateClassPageViewModel>();
                    tcs.SetResult(true);
                });
            }
        }
        public ICommand OpenClassManagerCommand
        {
            get
            {
                return new FreshAwaitCommand(async (item, tcs) =>
                {
                    if (!RaldeVikApp.LoginInfo.Actived)
                    {
                        await CoreMethods.DisplayAlert("提示", "账号已经过期，无法管理班级哦~", "确定");
                        tcs.SetResult(true);
                        return;
                    }
                    // Offline, or with no class selected, the command completes without
                    // navigating.
                    if (CrossConnectivity.Current.IsConnected && SelectedClass != null)
                        await CoreMethods.PushPageModel<AbacusDetailedClassPageViewModel>(SelectedClass.Id);
                    tcs.SetResult(true);
                });
            }
        }
        public ICommand MessageCommand
        {
            get
            {
                return new FreshAwaitCommand(async (item, tcs) =>
                {
                    await CoreMethods.PushPageModel<MessageListPageViewModel>();
                    tcs.SetResult(true);
                });
            }
        }
    }
}
