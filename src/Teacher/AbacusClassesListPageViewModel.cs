/*
 * Init starts two loads that are not awaited: the team name from teacher/man_team and the class
 * list from class/dean_class_list. The class list is fetched off the UI thread and turned into one
 * ClassInfoWithTeacher per server row. The result is published through ExpandedItems, with
 * IsLoading set for the whole load. The commands push the related management pages, and
 * ReverseInit reacts to what those pages return.
 */
using System;
using System.Linq;
using System.Windows.Input;
using System.Threading.Tasks;
using System.Collections.Generic;
using FreshMvvm;
using RaldeVik.Shared;
using Xamarin.Forms;
using RaldeVik.Shared.Service;
using Newtonsoft.Json;

namespace RaldeVik.Teacher
{
    /// <summary>
    /// The dean's "教务管理" page: the team name and every class of the team from the dean_class_list
    /// reply, grouped by teacher. A teacher without classes shows one IsNoClass row.
    /// </summary>
    public class AbacusClassesListPageViewModel : FreshBasePageModel
    {
        private bool _isLoading = false;
        private List<ClassInfoWithTeacher> _expandedItems;
        private string _searchContent;
        private string _schoolName = string.Empty;
        public bool IsLoading { get { return _isLoading; } set { if (_isLoading == value) return; _isLoading = value; RaisePropertyChanged(nameof(IsLoading)); } }
        public List<ClassInfoWithTeacher> ExpandedItems { get { return _expandedItems; } set { if (Equals(ExpandedItems, value)) return; _expandedItems = value; RaisePropertyChanged(nameof(ExpandedItems)); } }
        public string SearchContent { get { return _searchContent; } set { if (string.Equals(_searchContent, value, StringComparison.Ordinal)) return; _searchContent = value; RaisePropertyChanged(nameof(SearchContent)); } }
        public string SchoolName { get { return _schoolName; } set { if (string.Equals(_schoolName, value, StringComparison.Ordinal)) return; _schoolName = value; RaisePropertyChanged(nameof(SchoolName)); } }
        public override void Init(object initData)
        {
            base.Init(initData);
            // Both methods are async void and run at the same time, so either may finish first.
            LoadSchoolName();
            LoadDataInfo();
        }
        /// <summary>
        /// A pushed page that returns true (a teacher was added) reloads the list; the team name
        /// page returns the new name.
        /// </summary>
        public override void ReverseInit(object returnedData)
        {
            base.ReverseInit(returnedData);
            // Matches only a boxed true; false and any other type are ignored.
            if (returnedData is true)
            {
                LoadDataInfo();
            }
            else if (returnedData is string name)
            {
                SchoolName = name;
            }
        }
        private async void LoadSchoolName()
        {
            // Sends op=0 with no other fields; only team.team_name of the reply is used.
            var reqResult = await RestService.SendRequest(new Dictionary<string, string> { { "op", "0" } }, "teacher", "man_team");
            if (reqResult.Code == RequestResultCode.Success)
            {
                // The anonymous object only gives Json.NET the shape to read. A reply without a
                // team leaves SchoolName unchanged, and so does a failed request.
                var data = JsonConvert.DeserializeAnonymousType(reqResult.Data.ToString(), new { team = new { id = 0, team_name = string.Empty } });
                if (data?.team != null)
                    SchoolName = data.team.team_name;
            }
        }
        public async void LoadDataInfo()
        {
            // Cleared again only after ExpandedItems is set, so the indicator covers the whole
            // load, on success and on a server error.
            IsLoading = true;
            // The request is waited on synchronously inside Task.Run, so the UI thread is not
            // blocked. The await then resumes on the calling context, where ExpandedItems is set.
            var result = await Task.Run(() =>
            {
                // Without a cid the server answers every class of the team.
                var reqResult = RestService.SendRequest(new Dictionary<string, string>(), "class", "dean_class_list").Result;
                if (reqResult.Code == RequestResultCode.Success)
                {
                    // A typed list template for DeserializeAnonymousType; id and points are
                    // nullable, and missing values become 0 below.
                    var data = new[] { new { id = default(int?), teacher_id = string.Empty, username = default(string), name = default(string), head_url = default(string), points = default(int?), class_name = default(string), course_id = default(string) } }.ToList();
                    data = JsonConvert.DeserializeAnonymousType(reqResult.Data.ToString(), data);
                    // A JSON null body gives null and no alert.
                    if (data == null) return null;
                    var list = new List<ClassInfoWithTeacher>();
                    // Each teacher_id group shares one TeacherInfo, the key the page groups by.
                    foreach (var group in data.GroupBy(m => m.teacher_id))
                    {
                        var first = group.First();
                        // An empty or missing head_url falls back to the default avatar.
                        var teacher = new TeacherInfo()
                        {
                            Id = first.teacher_id,
                            Name = first.name,
                            Username = first.username,
                            HeadImage = string.IsNullOrEmpty(first.head_url) ? "default_avatar.png" : first.head_url
                        };
                        // Gives the logged-in teacher's group the self label shown beside the
                        // name.
                        if (teacher.Id == RaldeVikApp.LoginInfo.Id)
                        {
                            teacher.Role = "(本人)";
                        }
                        foreach (var info in group)
                        {
                            // IsNoClass is true only for a group with one row and an empty class
                            // name, such as a single row whose class_name is null. A teacher with
                            // two rows never gets it, even if one of them is blank.
                            list.Add(new ClassInfoWithTeacher
                            {
                                Id = info.id ?? 0,
                                TeacherInformation = teacher,
                                ClassName = info.class_name,
                                Points = info.points ?? 0,
                                CourseId = info.course_id,
                                IsNoClass = group.Count() == 1 && string.IsNullOrEmpty(info.class_name)
                            });
                        }
                    }
                    return list;
                }
                // A non-success reply shows its data in an error alert. The alert is marshalled to
                // the main thread, because this code runs on a worker, and null is returned.
                Device.BeginInvokeOnMainThread(async () =>
                {
                    await CoreMethods.DisplayAlert("错误", reqResult.Data.ToString(), "确定");
                });
                return null;
            });
            // A null result, from a server error or a null body, clears the list.
            ExpandedItems = result;
            IsLoading = false;
        }

        /// <summary>
        /// Opens the class read-only (the dean's view of a team class).
        /// </summary>
        public ICommand ClassSelectedCommand
        {
            get
            {
                // Each get builds a new command; tcs.SetResult marks the command's work as
                // finished.
                return new FreshAwaitCommand(async (item, tcs) =>
                {
                    var info = item as ClassInfoWithTeacher;
                    if (info != null)
                    {
                        // The detail page receives a list holding the class id and false.
                        await CoreMethods.PushPageModel<AbacusDetailedClassPageViewModel>(new List<object> { info.Id, false });
                    }
                    tcs.SetResult(true);
                });
            }
        }
        public ICommand SettingCommand
        {
            get
            {
                return new FreshAwaitCommand(async (item, tcs) =>
                {
                    // Its result comes back through ReverseInit: true reloads the list.
                    await CoreMethods.PushPageModel<AbacusTeacherListPageViewModel>();
                    tcs.SetResult(true);
                });
            }
        }
        /// <summary>
        /// The dean's pending requests are sessions of the message list (RequestAdmin), each opened
        /// there for approval.
        /// </summary>
        public ICommand EducationalNewsCommand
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
        public ICommand AddTeacherCommand
        {
            get
            {
                return new FreshAwaitCommand(async (item, tcs) =>
                {
                    await CoreMethods.PushPageModel<AbacusAddTeacherPageViewModel>();
                    tcs.SetResult(true);
                });
            }
        }
        /// <summary>
        /// Hands false back, so the class tab recounts the pending-request badge.
        /// </summary>
        public ICommand ClosedCommand
        {
            get
            {
                return new FreshAwaitCommand(async (_, tcs) =>
                {
                    await CoreMethods.PopPageModel(false, false, true);
                    tcs.SetResult(true);
                });
            }
        }
    }
}
