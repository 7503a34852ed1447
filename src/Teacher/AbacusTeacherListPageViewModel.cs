/*
 * Shows the teachers of the signed-in user's team, loaded from the server and ordered by points.
 * The row matching the logged-in user is marked as the user's own. LoadDataInfo runs at
 * construction and again after a removal or when a child page returns true. Each of those also
 * sets _isChanged, which is handed back to the previous page when this one closes. Rows lead to
 * add, edit and remove actions, and a separate command opens the resubscribe list.
 */
using System;
using System.Windows.Input;
using System.Threading.Tasks;
using System.Linq;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Xamarin.Forms;
using FreshMvvm;
using Newtonsoft.Json;
using RaldeVik.Shared;
using RaldeVik.Shared.Service;

namespace RaldeVik.Teacher
{
    public class AbacusTeacherListPageViewModel : FreshBasePageModel
    {
        /// <summary>
        /// Becomes true after a teacher is removed or a child page reports a change, and stays
        /// true; ClosedCommand passes it back as the returned data.
        /// </summary>
        private bool _isChanged = false;

        private int _teamId = 0;
        public int TeamId
        {
            get
            {
                return _teamId;
            }

            set
            {
                if (_teamId == value)
                {
                    return;
                }

                _teamId = value;
                RaisePropertyChanged(nameof(TeamId));
            }
        }

        private bool _isLoading = false;
        public bool IsLoading
        {
            get
            {
                return _isLoading;
            }

            set
            {
                if (_isLoading == value)
                {
                    return;
                }

                _isLoading = value;
                RaisePropertyChanged(nameof(IsLoading));
            }
        }

        private string _schoolName = string.Empty;
        public string SchoolName
        {
            get
            {
                return _schoolName;
            }

            set
            {
                if (string.Equals(_schoolName, value, StringComparison.Ordinal))
                {
                    return;
                }

                _schoolName = value;
                RaisePropertyChanged(nameof(SchoolName));
            }
        }

        private TeacherInfo _lastTappedTeacher = null;
        public TeacherInfo LastTappedTeacher
        {
            get
            {
                return _lastTappedTeacher;
            }

            set
            {
                if (object.Equals(_lastTappedTeacher, value))
                {
                    return;
                }

                _lastTappedTeacher = value;
                RaisePropertyChanged(nameof(LastTappedTeacher));
            }
        }

        private List<TeacherInfo> _teacherInfos = null;
        public List<TeacherInfo> TeacherInfos
        {
            get
            {
                return _teacherInfos;
            }

            set
            {
                // Compares through the property getter; object.Equals on two lists is reference
                // equality, so assigning any new list always raises PropertyChanged.
                if (object.Equals(TeacherInfos, value))
                {
                    return;
                }

                _teacherInfos = value;
                RaisePropertyChanged(nameof(TeacherInfos));
            }
        }

        /// <summary>
        /// Starts loading at once; LoadDataInfo is async void, so construction returns before the
        /// list arrives.
        /// </summary>
        public AbacusTeacherListPageViewModel()
        {
            LoadDataInfo();
        }

        /// <summary>
        /// Shows the loading flag, empties the list, fetches and sorts the team's teachers on a
        /// worker thread, marks the current user's row, then assigns the result and clears the
        /// flag.
        /// </summary>
        public async void LoadDataInfo()
        {
            IsLoading = true;
            // A new empty list, so the view empties too and no swipe reaches a row that is gone.
            TeacherInfos = new List<TeacherInfo>();

            TeacherInfos = await Task.Run(() => 
            {
                List<TeacherInfo> teacherInfos = null;

                var postData = new Dictionary<string, string>
                {
                    {"op", "0" }
                };

                // Blocks on .Result inside Task.Run, so the wait ties up a pool thread rather than
                // the UI thread; "op" "0" is the only parameter sent.
                RequestResult result = RestService.SendRequest(postData, "teacher", "man_team").Result;

                if (result.Code == RequestResultCode.Success)
                {
                    // Shape used to deserialize the response: a team object with id and team_name
                    // plus the teacher list. The list's element type fixes how each row is read.
                    var dataObj = new
                    {
                        team = new { id = 0, team_name = string.Empty },
                        list = new ObservableCollection<TeacherInfo>()
                    };

                    dataObj = JsonConvert.DeserializeAnonymousType(result.Data.ToString(), dataObj);

                    // A null deserialize result, as when the data text is JSON null, gives an
                    // empty list and leaves TeamId and SchoolName unchanged.
                    if (dataObj == null)
                    {
                        teacherInfos = new List<TeacherInfo>();
                    }
                    else
                    {
                        TeamId = dataObj.team.id;
                        SchoolName = dataObj.team.team_name;

                        // Highest points first, ties broken by Id ascending; for points 30, 50 and
                        // 50, the two 50 rows come first in Id order, then the 30 row.
                        teacherInfos = new List<TeacherInfo>(from n in dataObj.list orderby n.Points descending, n.Id select n);
                    }
                }
                else
                {
                    teacherInfos = new List<TeacherInfo>();
                    // The lambda runs off the UI thread, so the alert is posted to the main
                    // thread; the list still ends up empty.
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        await CoreMethods.DisplayAlert("错误", result.Data.ToString(), "确定");
                    });
                }

                // Labels the first row whose Id equals the logged-in user's Id and stops there, so
                // at most one row is marked.
                foreach (var item in teacherInfos)
                {
                    if (item.Id == RaldeVikApp.LoginInfo.Id)
                    {
                        item.Role = "(本人)";
                        break;
                    }
                }

                return teacherInfos;
            });

            IsLoading = false;
        }

        public ICommand ClosedCommand
        {
            get
            {
                return new FreshAwaitCommand(async (obj, tcs) => 
                {
                    // Hands _isChanged back to the previous page as the returned data.
                    await CoreMethods.PopPageModel(_isChanged, false, true);
                    tcs.SetResult(true);
                });
            }
        }

        public ICommand ItemTappedCommand
        {
            get
            {
                return new FreshAwaitCommand(async (item, tcs) =>
                {
                    // Expects the Syncfusion list view's tap arguments; anything else, or a row
                    // that is not a TeacherInfo, just completes the command.
                    var tappedArgs = item as Syncfusion.ListView.XForms.ItemTappedEventArgs;

                    if (tappedArgs != null)
                    {
                        var teacherInfo = tappedArgs.ItemData as TeacherInfo;

                        if (teacherInfo != null)
                        {
                            // Only the add row navigates, and on iOS a tap on it does nothing
                            // here.
                            if (teacherInfo.IsAdd && Device.RuntimePlatform != Device.iOS)
                            {
                                await CoreMethods.PushPageModel<AbacusAddTeacherPageViewModel>(true);
                            }
                        }
                    }

                    tcs.SetResult(true);
                });
            }
        }

        public ICommand EditCommand
        {
            get
            {
                return new FreshAwaitCommand(async (obj, tcs) => 
                {
                    // Passes the row object unchanged as init data; when that page returns true,
                    // ReverseInit reloads this list.
                    await CoreMethods.PushPageModel<AbacusEditTeacherAccountPageViewModel>(obj, true);
                    tcs.SetResult(true);
                });
            }
        }

        public ICommand DeleteCommand
        {
            get
            {
                return new FreshAwaitCommand(async (obj, tcs) =>
                {
                    var info = obj as TeacherInfo;

                    // Asks first, and only checks the row afterwards, so a null row still shows
                    // the prompt and then does nothing.
                    if (await CoreMethods.DisplayAlert("提示", "您确定要从本教务组移除该老师？（该老师所管理班级将会自动转入您名下）", "确定", "取消"))
                    {
                        if (info != null)
                        {
                            var postData = new Dictionary<string, string>
                            {
                                {"tid", info.Id }
                            };

                            // Sends the teacher's Id as "tid"; a failure shows the response data
                            // and leaves the list as it is.
                            var result = await RestService.SendRequest(postData, "teacher", "remove");
                            if (result.Code == RequestResultCode.Success)
                            {
                                // Marks the change, reloads this list and asks the app to refresh
                                // its class list, since the removal can change which classes
                                // belong to whom.
                                _isChanged = true;
                                LoadDataInfo();
                                (Application.Current as App).UpdateClassList();
                            }
                            else
                            {
                                await CoreMethods.DisplayAlert("错误", result.Data.ToString(), "确定");
                            }
                        }
                    }

                    tcs.SetResult(true);
                });
            }
        }

        public ICommand PurchaseCommand
        {
            get
            {
                return new FreshAwaitCommand(async (obj, tcs) =>
                {
                    // Opens the resubscribe list with no init data.
                    await CoreMethods.PushPageModel<AbacusResubscribeTeacherListPageViewModel>(null, true);
                    tcs.SetResult(true);
                });
            }
        }

        public override void ReverseInit(object returnedData)
        {
            base.ReverseInit(returnedData);

            // Matches only a boxed true; false, null or any other returned object leave the list
            // and _isChanged untouched.
            if (returnedData is true)
            {
                LoadDataInfo();
                _isChanged = true;
            }
        }
    }
}
