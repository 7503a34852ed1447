/*
 * A popup that lets the user choose a teacher from their team and request that a class be
 * transferred to them. Init receives the class id and loads the team list, sorted by points.
 * TransferCommand checks that a teacher is selected, asks for confirmation, sends the request, and
 * closes the popup on success. ClosedCommand clears the state and closes the popup.
 */
using System;
using FreshMvvm;
using Xamarin.Forms;
using System.Windows.Input;
using System.Collections.Generic;
using System.Linq;
using RaldeVik.Shared.Service;
using RaldeVik.Shared;
using Newtonsoft.Json;
using RaldeVik.Shared.Model;

namespace RaldeVik.Teacher
{
    public class AbacusTransferClassViewModel : FreshBasePageModel
    {
        private int _classId;
        private List<TeacherInfo> _teacherItems;
        public List<TeacherInfo> TeacherItems { get { return _teacherItems; } set { if (Equals(TeacherItems, value)) return; _teacherItems = value; RaisePropertyChanged(nameof(TeacherItems)); } }
        private TeacherInfo _lastTappedTeacher;
        public TeacherInfo LastTappedTeacher { get { return _lastTappedTeacher; } set { if (Equals(_lastTappedTeacher, value)) return; _lastTappedTeacher = value; RaisePropertyChanged(nameof(LastTappedTeacher)); } }

        public AbacusTransferClassViewModel()
        {
            TeacherItems = new List<TeacherInfo>();
        }
        public override void Init(object initData)
        {
            base.Init(initData);
            // initData must convert to an int class id; it is sent later as cid.
            _classId = Convert.ToInt32(initData);
            LoadTeacherList();
        }
        private async void LoadTeacherList()
        {
            var reqResult = await RestService.SendRequest("teacher", "team_teacher_list");
            if (reqResult.Code == RequestResultCode.Success)
            {
                var data = JsonConvert.DeserializeObject<List<TeacherInfo>>(reqResult.Data.ToString());
                if (data == null)
                {
                    data = new List<TeacherInfo>();
                }
                // Highest points first, with ties ordered by Id. Example: (10,"b"), (5,"a"),
                // (10,"a") becomes (10,"a"), (10,"b"), (5,"a").
                TeacherItems = new List<TeacherInfo>(data.OrderByDescending(x => x.Points).ThenBy(x => x.Id));
            }
            else
            {
                // The list is emptied before the alert, so the view shows no stale teachers.
                TeacherItems = new List<TeacherInfo>();
                await CoreMethods.DisplayAlert("错误", "获取教师列表出错:" + reqResult.Data.ToString(), "确定");
            }
        }
        public ICommand TransferCommand
        {
            get
            {
                return new FreshAwaitCommand(async (obj, tcs) =>
                {
                    // LastTappedTeacher is set from the view; with no choice the user only sees a
                    // prompt.
                    if (LastTappedTeacher == null)
                    {
                        await CoreMethods.DisplayAlert("提示", "请选择要转让的老师", "确定");
                        tcs.SetResult(true);
                        return;
                    }
                    // Cancelling the confirmation completes the command without sending anything.
                    if (!await CoreMethods.DisplayAlert("提示", $"确认要将本班级转让给{LastTappedTeacher.Name}老师吗？", "确定", "取消"))
                    {
                        tcs.SetResult(true);
                        return;
                    }
                    // Sends the class id as cid and the chosen teacher's Id as to.
                    var reqResult = await RestService.SendRequest(new Dictionary<string, string> { { "cid", _classId.ToString() }, { "to", LastTappedTeacher.Id } }, "class", "transfer");
                    if (reqResult.Code == RequestResultCode.Success)
                    {
                        // The server's Data text is appended to the success message before the
                        // popup closes.
                        await CoreMethods.DisplayAlert("提示", "班级转让申请提交成功，等待教务长处理" + reqResult.Data.ToString(), "确定");
                        await (CoreMethods as PopupablePageModelCoreMethods).PopPopupPageModel();
                    }
                    else
                        await CoreMethods.DisplayAlert("错误", reqResult.Data.ToString(), "确定");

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
                    // The list is cleared in place, then the property is nulled and the selection
                    // reset, before the popup closes.
                    TeacherItems.Clear();
                    TeacherItems = null;
                    LastTappedTeacher = null;
                    await (CoreMethods as PopupablePageModelCoreMethods).PopPopupPageModel();
                    GC.Collect();
                    tcs.SetResult(true);
                });
            }
        }
    }
}
