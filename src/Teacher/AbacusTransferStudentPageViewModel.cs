/*
 * A popup for moving a student into another class. Init receives the current class id and the
 * student id and loads the classes the student can be moved to, grouped by teacher, into
 * ExpandedItems. ClassSelectedCommand stores the class the user picks, and TransferCommand sends
 * the move and closes the popup. IsLoading stays true while the list is being fetched.
 */
using System;
using System.Linq;
using System.Windows.Input;
using System.Threading.Tasks;
using System.Collections.Generic;
using FreshMvvm;
using RaldeVik.Shared;
using RaldeVik.Shared.Model;
using Xamarin.Forms;
using RaldeVik.Shared.Service;
using Newtonsoft.Json;

namespace RaldeVik.Teacher
{
    public class AbacusTransferStudentPageViewModel : FreshBasePageModel
    {
        private bool _isLoading = false;
        private int _selectedClassId = 0;
        private List<ClassInfoWithTeacher> _expandedItems;
        private string _studentId = string.Empty;
        private string _searchContent;
        public bool IsLoading { get { return _isLoading; } set { if (_isLoading == value) return; _isLoading = value; RaisePropertyChanged(nameof(IsLoading)); } }
        public List<ClassInfoWithTeacher> ExpandedItems { get { return _expandedItems; } set { if (Equals(ExpandedItems, value)) return; _expandedItems = value; RaisePropertyChanged(nameof(ExpandedItems)); } }
        public string SearchContent { get { return _searchContent; } set { if (string.Equals(_searchContent, value, StringComparison.Ordinal)) return; _searchContent = value; RaisePropertyChanged(nameof(SearchContent)); } }
        public override void Init(object initData)
        {
            base.Init(initData);
            // initData must be an object array: index 0 is the current class id and index 1 is the
            // student id.
            var data = (object[])initData;
            _studentId = data[1].ToString();
            LoadDataInfo(Convert.ToInt32(data[0]));
        }
        public async void LoadDataInfo(int currentClassId)
        {
            IsLoading = true;
            // The old list is cleared in place before the new result replaces the property.
            ExpandedItems?.Clear();
            var result = await Task.Run(() =>
            {
                var reqResult = RestService.SendRequest(new Dictionary<string, string> { { "cid", currentClassId.ToString() } }, "class", "dean_class_list").Result;
                if (reqResult.Code == RequestResultCode.Success)
                {
                    // A prototype list of an anonymous type that fixes the JSON shape for
                    // DeserializeAnonymousType. id and points are nullable, so missing values
                    // arrive as null and later become 0.
                    var data = new[] { new { id = default(int?), teacher_id = string.Empty, username = default(string), name = default(string), head_url = default(string), points = default(int?), class_name = default(string), course_id = default(string) } }.ToList();
                    data = JsonConvert.DeserializeAnonymousType(reqResult.Data.ToString(), data);
                    // A null payload gives a null result, which shows the "no matching class"
                    // prompt.
                    if (data == null) return null;
                    var list = new List<ClassInfoWithTeacher>();
                    // Grouping by teacher_id lets every class row of one teacher share a single
                    // TeacherInfo instance.
                    foreach (var group in data.GroupBy(m => m.teacher_id))
                    {
                        TeacherInfo teacher = null;
                        foreach (var info in group)
                        {
                            // Rows for the current class are left out. A row with a null id still
                            // passes this test and is kept with Id 0, which TransferCommand
                            // rejects.
                            if (info.id != currentClassId)
                            {
                                // The teacher is built from the first row that is kept. If every
                                // row in a group is the current class, nothing is added for that
                                // teacher.
                                if (teacher == null)
                                {
                                    teacher = new TeacherInfo()
                                    {
                                        Id = info.teacher_id,
                                        Name = info.name,
                                        Username = info.username,
                                        HeadImage = string.IsNullOrEmpty(info.head_url) ? "default_avatar.png" : info.head_url
                                    };
                                    // The signed-in user's own entry is tagged.
                                    if (teacher.Id == RaldeVikApp.LoginInfo.Id)
                                    {
                                        teacher.Role = "(本人)";
                                    }
                                }
                                // IsNoClass marks a teacher whose group has exactly one row with
                                // an empty class name. group.Count() also counts the excluded
                                // current-class row.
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
                    }
                    return list;
                }
                // The alert goes to the main thread because this code runs inside Task.Run; null
                // is returned so the caller also shows the empty-list prompt.
                Device.BeginInvokeOnMainThread(async () =>
                {
                    await CoreMethods.DisplayAlert("错误", reqResult.Data.ToString(), "确定");
                });
                return null;
            });
            ExpandedItems = result;
            // A failed load, a null payload and an empty list all end in this prompt, and
            // IsLoading is reset afterwards.
            if (ExpandedItems == null || ExpandedItems.Count == 0)
            {
                await CoreMethods.DisplayAlert("提示", "没有符合条件的班级", "确定");
            }
            IsLoading = false;
        }

        public ICommand ClassSelectedCommand
        {
            get
            {
                // Stores only the tapped class id. Until a class is picked it stays 0.
                return new Command<int>(param =>
                {
                    _selectedClassId = param;
                });
            }
        }
        public ICommand TransferCommand
        {
            get
            {
                return new FreshAwaitCommand(async (item, tcs) =>
                {
                    // Zero or less means no class has been chosen yet, including the Id 0 given to
                    // rows whose id was null.
                    if (_selectedClassId <= 0)
                        await CoreMethods.DisplayAlert("提示", "请先选择要转入的班级", "确定");
                    else
                    {
                        // The move is sent with the chosen class as cid and the student from Init
                        // as sid.
                        var reqResult = await RestService.SendRequest(new Dictionary<string, string> { { "cid", _selectedClassId.ToString() }, { "sid", _studentId } }, "class", "student_transfer");
                        if (reqResult.Code == RequestResultCode.Success)
                        {
                            await CoreMethods.DisplayAlert("提示", "转入班级成功", "确定");
                            await (CoreMethods as PopupablePageModelCoreMethods).PopPopupPageModel(true);
                        }
                        else
                            await CoreMethods.DisplayAlert("错误", reqResult.Data.ToString(), "确定");
                    }
                    tcs.SetResult(true);
                });
            }
        }
        public ICommand ClosedCommand
        {
            get
            {
                return new FreshAwaitCommand(async (_, tcs) =>
                {
                    // Closes the popup without a result argument, unlike a successful transfer,
                    // which passes true.
                    await (CoreMethods as PopupablePageModelCoreMethods).PopPopupPageModel();
                    tcs.SetResult(true);
                });
            }
        }
    }
}
