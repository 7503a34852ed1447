/*
 * Three Xamarin.Forms view models built on FreshMvvm handle creating a class, a confirmation
 * popup, and one class's detail screen. The create page narrows a series, then a book type, then a
 * course from static HomeworkCourse lists. It checks the class name and pushes the confirmation
 * popup with an AlertData. When a confirmed AlertData comes back through ReverseInit, it sends the
 * "class"/"edit" request. The popup builds its message from the AlertData and, on confirm, returns
 * it with Result set to true. The detail page loads class info and students, handles confirmed
 * delete and upgrade results, and reloads on server student-update events while editable.
 */
using FreshMvvm;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using RaldeVik.Shared;
using Xamarin.Forms;
using RaldeVik.Shared.Service;
using RaldeVik.Shared.Model;
using RaldeVik.Shared.Interface;
using Rg.Plugins.Popup.Services;
using Newtonsoft.Json;

namespace RaldeVik.Teacher
{
    /// <summary>
    /// The three pickers cascade: a new SeriesSelected refills BookTypeList, and a new TypeSelected
    /// refills CourseTypeList. All three lists come from HomeworkCourse's static collections,
    /// linked by Parent_id.
    /// </summary>
    public class AbacusCreateClassPageViewModel : FreshBasePageModel
    {
        #region 属性绑定
        /// <summary>
        /// List&lt;T&gt; does not override Equals, so the setter's Object.Equals check compares
        /// references. Assigning a newly built list therefore always raises PropertyChanged.
        /// </summary>
        private List<HomeworkCourse> homeworkSeriesList;
        public List<HomeworkCourse> HomeworkSeriesList
        {
            get
            {
                return homeworkSeriesList;
            }
            private set
            {
                if (Object.Equals(HomeworkSeriesList, value))
                {
                    return;
                }

                homeworkSeriesList = value;
                RaisePropertyChanged(nameof(HomeworkSeriesList));
            }
        }

        /// <summary>
        /// Starts at -1 so that LoadData's assignment of 0 counts as a change and runs the cascade.
        /// Starting at 0 would make the equality check skip OnSeriesSelectedChanged.
        /// </summary>
        private int seriesSelected = -1;
        public int SeriesSelected
        {
            get
            {
                return seriesSelected;
            }
            set
            {
                if (seriesSelected == value) { return; }
                seriesSelected = value;

                // The dependent lists are refilled before the index change is announced. Bindings
                // therefore see the new book types together with the new series index.
                OnSeriesSelectedChanged();
                RaisePropertyChanged(nameof(SeriesSelected));
            }
        }

        private List<HomeworkCourse> bookTypeList;
        public List<HomeworkCourse> BookTypeList
        {
            get
            {
                return bookTypeList;
            }
            private set
            {
                if (Object.Equals(BookTypeList, value))
                {
                    return;
                }

                bookTypeList = value;
                RaisePropertyChanged(nameof(BookTypeList));
            }
        }

        /// <summary>
        /// Starts at -1 for the same reason as seriesSelected: the first assignment of 0 must reach
        /// OnTypeSelectedChanged.
        /// </summary>
        private int typeSelected = -1;
        public int TypeSelected
        {
            get
            {
                return typeSelected;
            }
            set
            {
                if (typeSelected == value) { return; }
                typeSelected = value;

                OnTypeSelectedChanged();
                RaisePropertyChanged(nameof(TypeSelected));
            }
        }

        private List<HomeworkCourse> courseTypeList;
        public List<HomeworkCourse> CourseTypeList
        {
            get
            {
                return courseTypeList;
            }
            private set
            {
                if (Object.Equals(CourseTypeList, value))
                {
                    return;
                }

                courseTypeList = value;
                RaisePropertyChanged(nameof(CourseTypeList));
            }
        }

        /// <summary>
        /// Index into CourseTypeList. It returns to 0 whenever the list is refilled.
        /// </summary>
        private int courseTypeSelected;
        public int CourseTypeSelected
        {
            get
            {
                return courseTypeSelected;
            }
            set
            {
                if (courseTypeSelected == value) { return; }
                courseTypeSelected = value;

                RaisePropertyChanged(nameof(CourseTypeSelected));
            }
        }

        private string className;
        public string ClassName
        {
            get
            {
                return className;
            }
            set
            {
                // Ordinal comparison, so a change only in letter case still counts as a new value
                // and raises PropertyChanged.
                if (String.Equals(className, value, StringComparison.Ordinal))
                {
                    return;
                }

                className = value;
                RaisePropertyChanged(nameof(ClassName));
            }
        }
        #endregion

        /// <summary>
        /// initData is not used; the pickers are filled from the static course lists.
        /// </summary>
        public override void Init(object initData)
        {
            base.Init(initData);
            LoadData();
        }

        /// <summary>
        /// Runs when a pushed page returns. Only a confirmed CreateClass AlertData leads to a
        /// request: "ope" 0 with the current ClassName and the course id that the popup placed in
        /// Data. On success, this popup closes and returns the new class id from result.Data
        /// converted to int. On failure, the server text is shown and the popup stays open.
        /// </summary>
        public override async void ReverseInit(object returnedData)
        {
            base.ReverseInit(returnedData);

            // An AlertData with Result false, or any other returned value, is ignored, and the
            // form stays as it was.
            if (returnedData is AlertData res)
            {
                if (res.AlertType == AlertType.CreateClass && res.Result)
                {
                    var result = await RestService.SendRequest(new Dictionary<string, string>
                    {
                        { "ope", "0" },
                        { "name", ClassName },
                        { "cid", res.Data.ToString() }
                    }, "class", "edit");

                    if (result.Code == RequestResultCode.Success)
                    {
                        await ((PopupablePageModelCoreMethods)CoreMethods).PopPopupPageModel(Convert.ToInt32(result.Data));
                    }
                    else
                    {
                        await CoreMethods.DisplayAlert("错误", result.Data.ToString(), "确定");
                    }
                }
            }
        }

        /// <summary>
        /// With an empty series list, SeriesSelected stays -1 and BookTypeList and CourseTypeList
        /// stay null. Submit then stops at the course check instead of indexing.
        /// </summary>
        private void LoadData()
        {
            HomeworkSeriesList = HomeworkCourse.HomeworkSeriesList;
            if (HomeworkSeriesList.Count > 0)
            {
                SeriesSelected = 0;
            }
        }

        private void OnSeriesSelectedChanged()
        {
            // Keeps the book types whose Parent_id equals the selected series' Id. For example,
            // series Id 3 keeps every book type with Parent_id 3. SeriesSelected must be a valid
            // index here, and every caller sets it to 0 or more first.
            BookTypeList = HomeworkCourse.BookTypeList.Where(x => x.Parent_id == HomeworkSeriesList[SeriesSelected].Id).ToList();
            if (BookTypeList.Count > 0)
            {
                TypeSelected = 0;
                // Called explicitly because TypeSelected may already be 0 from the previous
                // series, and then the setter returns early without refilling courses. The first
                // time, the setter goes from -1 to 0 and already refilled the list, so it is
                // refilled twice; the result is the same.
                OnTypeSelectedChanged();
            }
            else
            {
                // A series without book types has no courses either.
                CourseTypeList = new List<HomeworkCourse>();
            }
        }

        private void OnTypeSelectedChanged()
        {
            // Same filter one level down: courses whose Parent_id equals the selected book type's
            // Id. The selection is reset to 0 even when the list is empty; submit checks Count
            // before using that index.
            CourseTypeList = HomeworkCourse.CourseTypeList.Where(x => x.Parent_id == BookTypeList[TypeSelected].Id).ToList();
            CourseTypeSelected = 0;
        }

        /// <summary>
        /// A new command is built on every read. Checks run in order: a blank name, then the
        /// trimmed name against CommonConstant.CheckName, then a non-empty course list. Each
        /// failure shows an alert and completes tcs, so the command finishes without pushing.
        /// </summary>
        public ICommand SubmitButtonClickedCommand
        {
            get
            {
                return new FreshAwaitCommand(async (item, tcs) =>
                {
                    if (String.IsNullOrEmpty(ClassName) || ClassName.Trim() == "")
                    {
                        await CoreMethods.DisplayAlert("", "班级名不能为空", "确定");
                        tcs.SetResult(true);
                        return;
                    }
                    // The trimmed name is written back, so the "edit" request sent later from
                    // ReverseInit carries it without surrounding spaces.
                    ClassName = ClassName.Trim();
                    if (!CommonConstant.CheckName(ClassName))
                    {
                        await CoreMethods.DisplayAlert("", "班级名不正确(须由2-15个汉字、字母、数字组成)", "确定");
                        tcs.SetResult(true);
                        return;
                    }
                    if (CourseTypeList == null || CourseTypeList.Count == 0)
                    {
                        await CoreMethods.DisplayAlert("", "请选择册别", "确定");
                        tcs.SetResult(true);
                        return;
                    }
                    // The selected HomeworkCourse object goes into Data. The popup shows its
                    // series, book type and course names and swaps Data for the course Id before
                    // returning it.
                    await CoreMethods.PushPageModel<AbacusCustomAlertPageViewModel>(new AlertData
                    {
                        AlertType = AlertType.CreateClass,
                        Data = CourseTypeList[CourseTypeSelected]
                    });
                    tcs.SetResult(true);
                });
            }
        }

        /// <summary>
        /// Closes the popup without return data, so the caller gets no class id.
        /// </summary>
        public ICommand ClosedCommand
        {
            get
            {
                return new FreshAwaitCommand(async (obj, tcs) =>
                {
                    await ((PopupablePageModelCoreMethods)CoreMethods).PopPopupPageModel();
                    tcs.SetResult(true);
                });
            }
        }
    }

    /// <summary>
    /// A struct, so each assignment or pass copies it. The popup changes its own copy in _data and
    /// hands that copy back when it pops. Result defaults to false. Data depends on AlertType: a
    /// HomeworkCourse going in and its Id coming back for CreateClass, a StudentInfo for
    /// DeleteStudent, and a value read as an int course id for UpgradeClass.
    /// </summary>
    public struct AlertData
    {
        public AlertType AlertType { get; set; }
        public bool Result { get; set; }
        public object Data { get; set; }
    }

    /// <summary>
    /// Confirmation popup. Init reads the AlertData and fills the text for its AlertType. Confirm
    /// returns the data with Result true, and Cancel returns nothing.
    /// </summary>
    public class AbacusCustomAlertPageViewModel : FreshBasePageModel
    {
        #region 属性绑定
        private FormattedString contentText;
        public FormattedString ContentText
        {
            get
            {
                return contentText;
            }
            set
            {
                if (Object.Equals(ContentText, value))
                {
                    return;
                }

                contentText = value;
                RaisePropertyChanged(nameof(ContentText));
            }
        }

        private string confirmText;
        public string ConfirmText
        {
            get
            {
                return confirmText;
            }
            set
            {
                if (String.Equals(confirmText, value, StringComparison.Ordinal))
                {
                    return;
                }

                confirmText = value;
                RaisePropertyChanged(nameof(ConfirmText));
            }
        }

        private string backName;
        public string BackName
        {
            get
            {
                return backName;
            }
            set
            {
                if (String.Equals(backName, value, StringComparison.Ordinal))
                {
                    return;
                }

                backName = value;
                RaisePropertyChanged(nameof(BackName));
            }
        }

        /// <summary>
        /// Set to true only for CreateClass alerts; the other types leave it false.
        /// </summary>
        private bool isCreatingClass;
        public bool IsCreatingClass
        {
            get
            {
                return isCreatingClass;
            }
            set
            {
                if (isCreatingClass == value) { return; }
                isCreatingClass = value;

                RaisePropertyChanged(nameof(IsCreatingClass));
            }
        }

        #endregion

        /// <summary>
        /// This copy is what ConfirmCommand returns. Changes made in SetContent, such as replacing
        /// Data with the course Id, travel back to the caller.
        /// </summary>
        private AlertData _data;

        public override void Init(object initData)
        {
            base.Init(initData);
            // Unboxing cast: initData of another type throws InvalidCastException, and null throws
            // NullReferenceException.
            _data = (AlertData)initData;
            SetContent();
        }

        #region 方法
        private void SetContent()
        {
            switch (_data.AlertType)
            {
                case AlertType.CreateClass:
                    // Walks up the same hierarchy the create page walked down. The course's
                    // Parent_id finds its book type, and that type's Parent_id finds its series.
                    HomeworkCourse course = _data.Data as HomeworkCourse;
                    var type = HomeworkCourse.BookTypeList.FirstOrDefault(x => x.Id == course.Parent_id);
                    var series = HomeworkCourse.HomeworkSeriesList.FirstOrDefault(x => x.Id == type.Parent_id);
                    // The message has five spans: a fixed prefix and suffix at size 15, the series
                    // and book type names in red at 19, and the course name in #3399FF at 19.
                    FormattedString message = new FormattedString();

                    var prefixSpan = new Span();
                    prefixSpan.Text = "确定要创建课程为【";
                    prefixSpan.FontSize = 15;
                    var seriesSpan = new Span();
                    seriesSpan.Text = series.Name;
                    seriesSpan.FontSize = 19;
                    seriesSpan.ForegroundColor = Color.Red;
                    var bookTypeSpan = new Span();
                    bookTypeSpan.Text = type.Name;
                    bookTypeSpan.FontSize = 19;
                    bookTypeSpan.ForegroundColor = Color.Red;
                    var courseSpan = new Span();
                    courseSpan.Text = course.Name;
                    courseSpan.FontSize = 19;
                    courseSpan.ForegroundColor = Color.FromHex("#3399FF");
                    var suffixSpan = new Span();
                    suffixSpan.Text = "】的班级吗？";
                    suffixSpan.FontSize = 15;
                    message.Spans.Add(prefixSpan);
                    message.Spans.Add(seriesSpan);
                    message.Spans.Add(bookTypeSpan);
                    message.Spans.Add(courseSpan);
                    message.Spans.Add(suffixSpan);
                    ContentText = message;

                    ConfirmText = "确 认";
                    IsCreatingClass = true;
                    // The course object is replaced by its Id, which the create page sends as the
                    // "cid" value after confirmation.
                    _data.Data = course.Id;
                    break;
                case AlertType.DeleteStudent:
                    // A plain string is assigned to a FormattedString property through
                    // Xamarin.Forms' implicit conversion from string.
                    ContentText = "确认从本班级中删除该学生吗?";
                    ConfirmText = "确 认";
                    break;
                case AlertType.DeleteClass:
                    ContentText = "确认删除该班级吗?";
                    ConfirmText = "确 认";
                    break;
                // Data is left unchanged here, so the value the caller put in comes back as it
                // was.
                case AlertType.UpgradeClass:
                    ContentText = "是否变更该班课程? 变更后学生可能需要针对新课程开卡";
                    ConfirmText = "确 认";
                    break;
                // Other alert types leave ContentText and ConfirmText unset.
                default: break;
            }
        }
        #endregion

        #region command
        public ICommand CancelCommand
        {
            get
            {
                // Pops without data, so the caller never receives an AlertData with Result true
                // from a cancel.
                return new FreshAwaitCommand(async (obj, tcs) =>
                {
                    await ((PopupablePageModelCoreMethods)CoreMethods).PopPopupPageModel();
                    tcs.SetResult(true);
                });
            }
        }

        public ICommand ConfirmCommand
        {
            get
            {
                return new FreshAwaitCommand(async (obj, tcs) =>
                {
                    // Only Result changes at confirm. Data, as set by the caller or replaced in
                    // SetContent, is returned together with it.
                    _data.Result = true;
                    await ((PopupablePageModelCoreMethods)CoreMethods).PopPopupPageModel(_data);
                    tcs.SetResult(true);
                });
            }
        }
        #endregion
    }

    /// <summary>
    /// Detail screen for one class. It loads class info and the student list from "class"/"info",
    /// and it acts on values returned from pushed pages in ReverseInit. While editable, it stays
    /// subscribed to server student-update events until Unload runs.
    /// </summary>
    public class AbacusDetailedClassPageViewModel : FreshBasePageModel
    {
        /// <summary>
        /// Set in Init and replaced by the id the server returns after a successful course upgrade.
        /// </summary>
        private int _classId;
        private bool canEdit = true;

        /// <summary>
        /// Set from ClassInfo.Course_type == 1 each time class info loads successfully.
        /// </summary>
        private bool isZXSAdd = true;

        #region 属性绑定

        /// <summary>
        /// Reentrancy guard: while a delete alert is being pushed, DeleteCommand and item taps are
        /// ignored.
        /// </summary>
        private bool isDeleting;
        private bool IsDeleting
        {
            get
            {
                return isDeleting;
            }
            set
            {
                if (isDeleting == value)
                {
                    return;
                }

                isDeleting = value;
                RaisePropertyChanged(nameof(IsDeleting));
            }
        }

        private ClassInfo classInfo;
        public ClassInfo ClassInfo
        {
            get
            {
                return classInfo;
            }
            set
            {
                if (Object.Equals(classInfo, value))
                {
                    return;
                }

                classInfo = value;
                // ToClassInformation is announced together with ClassInfo, so bindings to that
                // command re-read it when the class changes.
                RaisePropertyChanged(nameof(ToClassInformation));
                RaisePropertyChanged(nameof(ClassInfo));
            }
        }

        private ObservableCollection<StudentInfo> studentList;
        public ObservableCollection<StudentInfo> StudentList
        {
            get
            {
                return studentList;
            }
            set
            {
                if (Object.Equals(StudentList, value))
                {
                    return;
                }

                studentList = value;
                RaisePropertyChanged(nameof(StudentList));
            }
        }

        private StudentInfo lastTappedStudent;
        public StudentInfo LastTappedStudent
        {
            get
            {
                return lastTappedStudent;
            }
            set
            {
                if (Object.Equals(lastTappedStudent, value))
                {
                    return;
                }

                lastTappedStudent = value;
                RaisePropertyChanged(nameof(LastTappedStudent));
            }
        }

        private bool classMessage;
        public bool ClassMessage
        {
            get
            {
                return classMessage;
            }
            set
            {
                if (classMessage == value) { return; }
                classMessage = value;

                RaisePropertyChanged(nameof(ClassMessage));
            }
        }

        public bool CanEdit
        {
            get
            {
                return canEdit;
            }
            set
            {
                if (canEdit == value) { return; }
                canEdit = value;
                RaisePropertyChanged(nameof(CanEdit));
            }
        }

        public bool IsZXSAdd
        {
            get
            {
                return isZXSAdd;
            }
            set
            {
                if (isZXSAdd == value) { return; }
                isZXSAdd = value;
                RaisePropertyChanged(nameof(IsZXSAdd));
            }
        }

        #endregion


        private async void LoadClassInfo()
        {
            // op "1" asks for class info and op "2" for the student list. An editable screen
            // always sends the teacher role; otherwise the logged-in role is sent.
            var res = await RestService.SendRequest(new Dictionary<string, string>
            {
                { "op", "1" },
                { "cid", _classId.ToString() },
                { "role", ((int)(CanEdit ? RoleType.Teacher : LoginInfo.RoleType)).ToString() }
            }, "class", "info");

            // On failure, ClassInfo becomes a stub holding only Id. Code that checks ClassInfo !=
            // null or reads ClassInfo.Id keeps working, and the server message is shown.
            if (res.Code == RequestResultCode.Success)
            {
                ClassInfo = JsonConvert.DeserializeObject<ClassInfo>(res.Data.ToString());
                IsZXSAdd = ClassInfo.Course_type == 1;
            }
            else
            {
                ClassInfo = new ClassInfo
                {
                    Id = _classId
                };
                await CoreMethods.DisplayAlert("错误", res.Data.ToString(), "确定");
            }
        }

        /// <summary>
        /// Runs with the same op "2" request as the comment in LoadClassInfo. LoadClassInfo and
        /// LoadStudentList are started back to back and finish in either order, so this method does
        /// not rely on ClassInfo.
        /// </summary>
        private async void LoadStudentList()
        {
            var res = await RestService.SendRequest(new Dictionary<string, string>
            {
                { "op", "2" },
                { "cid", _classId.ToString() },
                { "role", ((int)(CanEdit ? RoleType.Teacher : LoginInfo.RoleType)).ToString() }
            }, "class", "info");

            if (res.Code == RequestResultCode.Success)
            {
                List<StudentInfo> studentList = JsonConvert.DeserializeObject<List<StudentInfo>>(res.Data.ToString());
                // A JSON "null" payload deserializes to null and is treated as an empty class.
                if (studentList == null)
                {
                    studentList = new List<StudentInfo>();
                }
                // Sorts by Points from high to low, with ties ordered by Id ascending. For
                // example, points 10 (Id "b"), 5 (Id "a") and 10 (Id "a") become 10/"a", 10/"b",
                // 5/"a".
                StudentList = new ObservableCollection<StudentInfo>(studentList.OrderByDescending(x => x.Points).ThenBy(x => x.Id));
                if (CanEdit)
                {
                    // An editable list ends with a placeholder item marked IsAdd.
                    // ItemTappedCommand opens the add-student page from it, and
                    // BatchSubscribeCommand leaves it out.
                    StudentList.Add(new StudentInfo()
                    {
                        IsAdd = true
                    });
                }
            }
            else
            {
                StudentList = new ObservableCollection<StudentInfo>();
                await CoreMethods.DisplayAlert("错误", res.Data.ToString(), "确定");
            }
        }

        /// <summary>
        /// initData is either an int class id, which makes the screen editable, or a list holding
        /// the class id and the CanEdit flag in that order.
        /// </summary>
        public override void Init(object initData)
        {
            base.Init(initData);
            if (initData is int classId)
            {
                _classId = classId;
                CanEdit = true;
            }
            else
            {
                List<object> data = initData as List<object>;
                _classId = Convert.ToInt32(data[0]);
                CanEdit = Convert.ToBoolean(data[1]);
            }
            if (CanEdit)
            {
                var observer = DependencyService.Get<IMessagingManager>().MessageObserver as ServerMessageObserver;
                // Removing before adding keeps the handler attached once, even if Init runs again
                // on the same instance. Removing a handler that is not attached has no effect on a
                // C# event.
                observer.ClassStudentUpdated -= Oberser_ClassStudentUpdated;
                observer.ClassStudentUpdated += Oberser_ClassStudentUpdated;
            }
            LoadClassInfo();
            LoadStudentList();
        }

        /// <summary>
        /// Dispatches on the returned value's type. A bool means reload students when true. An
        /// AlertData is a popup answer. Anything else is read as a new class name.
        /// </summary>
        public override async void ReverseInit(object returnedData)
        {
            base.ReverseInit(returnedData);

            if (returnedData is bool studentsChanged)
            {
                if (studentsChanged)
                {
                    LoadStudentList();
                }
            }
            else if (!(returnedData is AlertData))
            {
                // Convert.ToString of null gives an empty string, so a page that returns nothing
                // leaves the name unchanged.
                string name = Convert.ToString(returnedData);
                if (!string.IsNullOrEmpty(name))
                {
                    ClassInfo.ClassName = name;
                }
            }
            else
            {
                AlertData data = (AlertData)returnedData;
                // Cancelled popups and confirmations with Result false end here with no request.
                if (!data.Result)
                {
                    return;
                }
                if (data.AlertType == AlertType.DeleteClass)
                {
                    var result = await RestService.SendRequest(new Dictionary<string, string>
                    {
                        { "cid", ClassInfo.Id.ToString() }
                    }, "class", "delete");
                    if (result.Code == RequestResultCode.Success)
                    {
                        // The server's result.Data is appended to the notice that the deletion
                        // request was submitted and awaits processing; the class stays on screen.
                        await CoreMethods.DisplayAlert("提示", "班级删除申请提交成功，等待教务长处理" + result.Data.ToString(), "确定");
                    }
                    else
                    {
                        await CoreMethods.DisplayAlert("错误", result.Data.ToString(), "确定");
                    }
                }
                else if (data.AlertType == AlertType.UpgradeClass)
                {
                    // data.Data is read as the new course id and sent with the current class id.
                    // UpgradeResult handles every outcome.
                    var result = await RestService.SendRequest(new Dictionary<string, string>
                    {
                        { "cid", ClassInfo.Id.ToString() },
                        { "course", Convert.ToInt32(data.Data).ToString() }
                    }, "class", "upgrade");
                    UpgradeResult(result);
                }
                else if (data.AlertType == AlertType.DeleteStudent)
                {
                    // Data is the same StudentInfo passed in by DeleteCommand, carried through the
                    // popup's copy of the struct. On success, that instance is removed from the
                    // list without a reload.
                    StudentInfo info = data.Data as StudentInfo;
                    var result = await RestService.SendRequest(new Dictionary<string, string>
                    {
                        { "uid", info.Id },
                        { "ope", "0" },
                        { "cid", ClassInfo.Id.ToString()}
                    }, "class", "man_student");
                    if (result.Code == RequestResultCode.Success)
                    {
                        StudentList.Remove(info);
                    }
                    else
                    {
                        await CoreMethods.DisplayAlert("", result.Data.ToString(), "确定");
                    }
                }
            }
        }

        /// <summary>
        /// Events for other classes are ignored. Before class info loads, ClassInfo is null and no
        /// reload happens.
        /// </summary>
        private void Oberser_ClassStudentUpdated(int classId)
        {
            if (ClassInfo != null && (classId == ClassInfo.Id))
            {
                LoadStudentList();
            }
        }

        /// <summary>
        /// Called by BackCommand and by UpgradeResult, so the observer stops calling into this view
        /// model for the old class.
        /// </summary>
        private void Unload()
        {
            var observer = DependencyService.Get<IMessagingManager>().MessageObserver as ServerMessageObserver;
            observer.ClassStudentUpdated -= Oberser_ClassStudentUpdated;
        }

        /// <summary>
        /// On success, any open popup is closed, and the app is told to update its class list using
        /// the old id. The screen then switches to the new class id from result.Data and loads it
        /// again. A NeeConfirm result shows nothing; any other failure shows the server text.
        /// </summary>
        private async void UpgradeResult(RequestResult result)
        {
            if (result.Code == RequestResultCode.Success)
            {
                // The handler is removed before the class id changes and added again after it, so
                // updates reload this screen for the new class only.
                Unload();
                // Pops a popup only when the popup stack has one, so this step does nothing when
                // the screen has no popup open.
                if (PopupNavigation.Instance.PopupStack.Count > 0)
                {
                    await ((PopupablePageModelCoreMethods)CoreMethods).PopPopupPageModel(null, false);
                }
                await CoreMethods.DisplayAlert("提示", "班级课程变更成功", "确定");
                ((App)Application.Current).UpdateClassList(_classId);
                _classId = Convert.ToInt32(result.Data);
                (DependencyService.Get<IMessagingManager>().MessageObserver as ServerMessageObserver).ClassStudentUpdated += Oberser_ClassStudentUpdated;
                LoadClassInfo();
                LoadStudentList();
            }
            else if (result.Code != RequestResultCode.NeeConfirm)
            {
                await CoreMethods.DisplayAlert("错误", result.Data.ToString(), "确定");
            }
        }
		#region command
        /// <summary>
        /// Unload runs before the pop, so no update event reaches this view model after it leaves
        /// the stack.
        /// </summary>
        public ICommand BackCommand
        {
            get
            {
                return new FreshAwaitCommand(async (obj, tcs) =>
                {
                    Unload();
                    await CoreMethods.PopPageModel(false, true);
                    tcs.SetResult(true);
                });
            }
        }

        /// <summary>
        /// Only the add placeholder reacts to a tap, and only once class info exists, no delete is
        /// in progress and the screen is editable. Taps on real students do nothing here.
        /// </summary>
        public ICommand ItemTappedCommand
        {
            get
            {
                return new FreshAwaitCommand(async (item, tcs) =>
                {
                    var arg = item as Syncfusion.ListView.XForms.ItemTappedEventArgs;
                    if (ClassInfo != null && arg != null && !IsDeleting && CanEdit)
                    {
                        var info = arg.ItemData as StudentInfo;
                        if (info != null)
                        {
                            if (info.IsAdd)
                            {
                                await CoreMethods.PushPageModel<AbacusAddStudentPageViewModel>(ClassInfo, true);
                            }
                        }
                    }
                    tcs.SetResult(true);
                });
            }
        }

        public ICommand ToClassInformation
        {
            get
            {
                // The push is not awaited, so tcs completes as soon as navigation starts.
                return new FreshAwaitCommand((item, tcs) =>
                {
                    CoreMethods.PushPageModel<AbacusClassInformationPageViewModel>(ClassInfo, true);
                    tcs.SetResult(true);
                });
            }
        }

        public ICommand DeleteCommand
        {
            get
            {
                // A plain Command rather than FreshAwaitCommand, so IsDeleting is the only guard
                // against repeated taps. It clears once the push call completes; the answer
                // arrives later through ReverseInit.
                return new Command<StudentInfo>(async info =>
                {
                    if (IsDeleting || !CanEdit)
                    {
                        return;
                    }
                    IsDeleting = true;
                    await CoreMethods.PushPageModel<AbacusCustomAlertPageViewModel>(new AlertData { AlertType = AlertType.DeleteStudent, Data = info }, true);

                    IsDeleting = false;
                });
            }
        }

        public ICommand StudentTransferCommand
        {
            get
            {
                return new FreshAwaitCommand(async (obj, tcs) =>
                {
                    // Acts only when the screen is not editable. It passes the class id and the
                    // command parameter as a two-item array.
                    if (!CanEdit)
                    {
                        await CoreMethods.PushPageModel<AbacusTransferStudentPageViewModel>(new object[] { ClassInfo.Id, obj }, true);
                    }
                    tcs.SetResult(true);
                });
            }
        }

        public ICommand TransferClassCommand
        {
            get
            {
                return new FreshAwaitCommand(async (obj, tcs) =>
                {
                    // Nothing happens until class info has loaded.
                    if (ClassInfo != null)
                    {
                        await CoreMethods.PushPageModel<AbacusTransferClassViewModel>(ClassInfo.Id, true);
                    }
                    
                    tcs.SetResult(true);
                });
            }
        }

        public ICommand DeleteClassCommand
        {
            get
            {
                return new FreshAwaitCommand(async (obj, tcs) =>
                {
                    // The AlertData has no Data; the class id is read from ClassInfo when the
                    // confirmed answer reaches ReverseInit.
                    await CoreMethods.PushPageModel<AbacusCustomAlertPageViewModel>(new AlertData { AlertType = AlertType.DeleteClass }, true);
                    tcs.SetResult(true);
                });
            }
        }

        public ICommand UpgradeClassCommand
        {
            get
            {
                return new FreshAwaitCommand(async (obj, tcs) =>
                {
                    // Pushes the course-change page with the current ClassInfo. The upgrade
                    // request itself is sent from ReverseInit only when a confirmed UpgradeClass
                    // AlertData comes back.
                    await CoreMethods.PushPageModel<AbacusClassCourseChangePageViewModel>(ClassInfo, true);
                    tcs.SetResult(true);
                });
            }
        }

        public ICommand RenameClassCommand
        {
            get
            {
                return new FreshAwaitCommand(async (obj, tcs) =>
                {
                    if (ClassInfo != null)
                    {
                        // A new name comes back through ReverseInit as a non-empty value that is
                        // neither a bool nor an AlertData.
                        await CoreMethods.PushPageModel<AbacusSetClassNamePageViewModel>(ClassInfo, true);
                    }
                    
                    tcs.SetResult(true);
                });
            }
        }

        public ICommand BatchSubscribeCommand
        {
            get
            {
                return new FreshAwaitCommand(async (obj, tcs) =>
                {
                    if (StudentList != null)
                    {
                        // Only the IsAdd placeholder may be present, in which case the alert says
                        // there are no students to subscribe. The filtered sequence is passed
                        // without ToList, so it is evaluated lazily against StudentList.
                        if (StudentList.Any(x => !x.IsAdd))
                        {
                            await CoreMethods.PushPageModel<AbacusBatchSubscribePageViewModel>(StudentList.Where(x => !x.IsAdd), true);
                        }
                        else
                        {
                            await CoreMethods.DisplayAlert("提示", "班级中没有任何学生，无法订阅", "确定");
                        }
                    }

                    tcs.SetResult(true);
                });
            }
        }
		#endregion
    }
}
