/*
 * UI-level tests of the teacher's class jobs. Each test seeds the stub server's ServerState under
 * a lock and signs in through AppDriver. It then drives view-models by running their commands and
 * setting their properties on the main thread, and waits for the page, dialog or list change it
 * expects. Last, it checks what the server stored. All tests in the collection share one server,
 * so every test makes fresh accounts, classes and cards with ids from NewId instead of relying on
 * rows that other tests also change. Saw keeps its reading position in the dialog log in _seen,
 * and SignIn resets that position.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using RaldeVik.Shared;
using RaldeVik.Shared.Model;
using RaldeVik.Shared.Service;
using RaldeVik.Stubs.Host;
using RaldeVik.Teacher;
using StubServer;
using Syncfusion.ListView.XForms;
using Xamarin.Forms;
using Xunit;

namespace RaldeVik.Tests
{
    using static AppDriver;

    // The class jobs. Each test makes the teachers, classes, students and cards it uses;
    // the dean is the seeded 张老师 (team 7).
    [Collection(ServerCollection.Name)]
    public class ClassJobsTests
    {
        /// <summary>
        /// The running server's state, shared with every test in the collection. Each read or write
        /// of it from here goes through Locked, which locks on this same object.
        /// </summary>
        readonly ServerState _state;
        /// <summary>
        /// The index in HostPlatform.Dialogs just past the last dialog that Saw matched. SignIn
        /// sets it back to 0, so the next Saw searches the log from its start.
        /// </summary>
        int _seen;

        /// <summary>
        /// xUnit hands in the collection's ServerFixture, so every test in ServerCollection sees
        /// the same server and state.
        /// </summary>
        public ClassJobsTests(ServerFixture fixture)
        {
            _state = fixture.Server.State;
        }

        // ---- the jobs ----

        [Fact]
        public void ClassTab_ShowsTheTeacher_TheClasses_AndForADeanTheEntryAndRequestBadge()
        {
            // The teacher gets team 0 and a 30-day term. Below, it is made the dean of a team of
            // its own instead of using the seeded dean.
            Account dean = NewTeacher();
            Locked(() => dean.HeadUrl = "head.png");
            ClassRoom a = NewClass(dean, 101), b = NewClass(dean, 201);
            // The new team names this teacher as its dean. Exactly one request addressed to that
            // dean is filed, so the message badge should read 1.
            Locked(() =>
            {
                int team = _state.NewId();
                _state.Teams[team] = new Team { Id = team, Name = "测试教务组", DeanId = dean.Id };
                dean.TeamId = team;
                _state.Requests.Add(new ClassRequest { Id = _state.NewId(), OpCode = 3, ClassId = b.Id, RequesterId = dean.Id, DeanId = dean.Id, Detail = "删除", SendTime = ServerState.Now });
            });
            var tab = SignIn(dean);

            // The tab lists the classes in the order they were made: a, then b.
            Assert.Equal(new[] { a.Name, b.Name }, tab.ClassList.Select(k => k.ClassName));
            // IsDean and the badge are waited for, not asserted at once, because they are not yet
            // set when SignIn returns.
            Until(() => tab.IsDean && GlobalData.Current.CommonMessageBadge == 1);
            Assert.Equal(dean.Name, GlobalData.Current.CurrentUserName);
            Assert.Equal("head.png", GlobalData.Current.CurrentHeadImage);
        }

        [Fact]
        public void CreateClass_ConfirmsTheCourse_ThenTheNewClassIsOnTheTabAndSelected()
        {
            // A teacher with no team and an unexpired term, which creating a class needs.
            Account t = NewTeacher();
            // One existing class, so a successful create makes the tab's list two long.
            NewClass(t, 101);
            var tab = SignIn(t);
            var create = OpenCreate(tab);
            string name = "新班" + t.Id;
            // Index 1 on the series wheel and on the type wheel picks the course whose name the
            // confirm text must show. The server stores it as course 203.
            OnMain(() =>
            {
                create.ClassName = name;
                create.SeriesSelected = 1;
                create.TypeSelected = 1;
            });
            Run(create.SubmitButtonClickedCommand);
            var alert = Vm<AbacusCustomAlertPageViewModel>(AppDriver.WaitFor<AbacusCustomAlertPage>());
            // The alert's text is made of formatted spans, so their texts are joined before the
            // whole sentence is compared.
            Assert.Equal("确定要创建课程为【数学思维拓展教材第一册】的班级吗？", AppDriver.OnMain(() => string.Concat(alert.ContentText.Spans.Select(s => s.Text))));

            Run(alert.ConfirmCommand);
            AppDriver.WaitFor<AbacusToClassPage>();
            // After creating, the tab reloads and moves Pos to the new class, so the selected card
            // is the new one.
            Until(() => tab.ClassList.Count == 2 && tab.ClassList[tab.Pos].ClassName == name);
            Assert.Equal(203, Locked(() => _state.Classes.Values.Single(k => k.Name == name).CourseId));
        }

        [Fact]
        public void ClassDetails_ShowTheClassAndStudentsByPoints_WithTheAddTile_AndReadOnlyForTheDean()
        {
            // Team 7 puts the teacher under the seeded dean, so the dean can open the class
            // read-only below. The students have 5 and 9 points.
            Account t = NewTeacher(7), low = NewStudent(5), high = NewStudent(9);
            ClassRoom k = NewClass(t, 101, low, high);
            var details = OpenClass(SignIn(t), k.Id);

            Assert.Equal("珠心算 启蒙篇 上册", details.ClassInfo.CurrentBook);
            // Remark carries each student's name. The student with 9 points comes before the one
            // with 5, and the trailing add tile has no Remark.
            Assert.Equal(new[] { high.Name, low.Name, null }, details.StudentList.Select(s => s.Remark));
            Assert.True(details.CanEdit && details.StudentList.Last().IsAdd);
            // no head image: the default avatar, for the teacher and the students alike
            Assert.Equal("default_avatar.png", GlobalData.Current.CurrentHeadImage);
            Assert.Equal(new[] { "default_avatar.png" }, details.StudentList.Where(s => !s.IsAdd).Select(s => s.HeadImage).Distinct());

            // OpenReadOnly signs in again as the dean and opens the same class from the classes
            // list.
            var readOnly = OpenReadOnly(k.Id);
            Assert.False(readOnly.CanEdit);
            // The read-only list has the same order but no add tile.
            Assert.Equal(new[] { high.Name, low.Name }, readOnly.StudentList.Select(s => s.Remark));
        }

        [Fact]
        public void RenameClass_SavesTheName_ShownOnTheDetailsAndTheTab()
        {
            Account t = NewTeacher();
            ClassRoom k = NewClass(t, 101);
            var tab = SignIn(t);
            var details = OpenClass(tab, k.Id);
            // The rename page opens filled with the class's current name.
            Run(details.RenameClassCommand);
            var rename = Vm<AbacusSetClassNamePageViewModel>(AppDriver.WaitFor<AbacusSetClassNamePage>());
            Assert.Equal(k.Name, rename.ClassName);

            string name = "改名" + k.Id;
            OnMain(() => rename.ClassName = name);
            Run(rename.ConfirmCommand);
            // Saw waits for the success dialog after the save.
            Saw("修改班级名成功");
            // The tab is updated while the rename page is still open. The details page only shows
            // the new name after the page is closed.
            Until(() => tab.ClassList.Single().ClassName == name);
            Run(rename.ClosedCommand);
            Until(() => details.ClassInfo.ClassName == name);
            // The server's record holds the new name too.
            Assert.Equal(name, Locked(() => k.Name));
        }

        [Fact]
        public void DeleteClass_FilesARequestForTheDean_AndOnceApprovedTheClassIsGone()
        {
            // Account 1001 is the seeded dean. Even when the dean deletes a class of their own,
            // only a request is filed.
            Account dean = Locked(() => _state.Accounts[1001]);
            ClassRoom k = NewClass(dean, 201);
            var tab = SignIn(dean);
            var details = OpenClass(tab, k.Id);
            Run(details.DeleteClassCommand);
            Run(Vm<AbacusCustomAlertPageViewModel>(AppDriver.WaitFor<AbacusCustomAlertPage>()).ConfirmCommand);
            Saw("班级删除申请提交成功，等待教务长处理");

            // The dean's approval (the messages job) through its server call.
            int request = Locked(() => _state.Requests.Single(r => r.ClassId == k.Id && r.OpCode == 3 && r.Status == 0).Id);
            // The form fields op, id and flag are posted to class/man_request, the call the
            // messages job makes on approval. .Result blocks until the reply arrives.
            var approved = RestService.SendRequest(new Dictionary<string, string> { { "op", "1" }, { "id", request.ToString() }, { "flag", "1" } }, "class", "man_request").Result;
            Assert.Equal(RequestResultCode.Success, approved.Code);
            Run(details.BackCommand);
            AppDriver.WaitFor<AbacusToClassPage>();
            // The approval does not reach the tab by itself, so the list is loaded again before
            // waiting for the class to drop out.
            OnMain(() => tab.LoadClassList());
            Until(() => tab.ClassList.All(c => c.Id != k.Id));
        }

        [Fact]
        public void ChangeCourse_ShowsTheCurrentCourse_AndAfterConfirmingTheDetailsReloadWithTheNewOne()
        {
            Account t = NewTeacher();
            ClassRoom k = NewClass(t, 101);
            var details = OpenClass(SignIn(t), k.Id);
            var change = OpenCourseChange(details);
            // The course-change page shows the class's current course, course 101.
            Assert.Equal("珠心算 启蒙篇 上册", change.CurrentCourseName);

            // Index 1 on the course wheel picks the next volume, which the server stores as course
            // 102.
            OnMain(() => change.CourseTypeSelected = 1);
            Run(change.SubmitButtonClickedCommand);
            Run(Vm<AbacusCustomAlertPageViewModel>(AppDriver.WaitFor<AbacusCustomAlertPage>()).ConfirmCommand);
            Saw("班级课程变更成功");
            // Once the change is confirmed, the details reload and show the new book.
            Until(() => details.ClassInfo.CurrentBook == "珠心算 启蒙篇 下册");
            Assert.Equal(102, Locked(() => k.CourseId));
        }

        [Fact]
        public void TransferClass_NeedsATeacher_ThenFilesTheRequestForTheDean()
        {
            // Team 7, so the dean's team offers the teachers to transfer to, among them account
            // 1001.
            Account t = NewTeacher(7);
            ClassRoom k = NewClass(t, 101);
            var details = OpenClass(SignIn(t), k.Id);
            Run(details.TransferClassCommand);
            var transfer = Vm<AbacusTransferClassViewModel>(AppDriver.WaitFor<AbacusTransferClass>());
            // The teacher list loads after the page opens, so the test waits for account 1001 to
            // appear.
            Until(() => transfer.TeacherItems.Any(x => x.Id == "1001"));
            // Transferring with no teacher tapped is refused with a prompt.
            Run(transfer.TransferCommand);
            Saw("请选择要转让的老师");

            OnMain(() => transfer.LastTappedTeacher = transfer.TeacherItems.Single(x => x.Id == "1001"));
            Run(transfer.TransferCommand);
            // The confirm dialog names the chosen teacher. Both it and the success dialog must
            // show, in this order.
            Saw("确认要将本班级转让给张老师老师吗？");
            Saw("班级转让申请提交成功，等待教务长处理");
            AppDriver.WaitFor<AbacusDetailedClassPage>();
            // The request records the teacher the class goes to.
            Assert.Equal(1001, Locked(() => _state.Requests.Single(r => r.ClassId == k.Id).ToTeacherId));
        }

        [Fact]
        public void AddStudent_WithoutACard_ActivatesOneByNumber_ThenTheDetailsShowTheStudent()
        {
            // The student holds no activation for course 101, so saving leads on to card
            // activation instead of adding the student.
            Account t = NewTeacher(), s = NewStudent();
            ClassRoom k = NewClass(t, 101);
            Card card = NewCard();
            var details = OpenClass(SignIn(t), k.Id);
            var add = OpenAddStudent(details);
            Search(add, s.Phone);
            Until(() => add.CanSave && add.StudentName == s.Name);
            Run(add.SaveButtonClickedCommand);
            // AddStudent turns false when the page switches from the search form to the card form.
            Until(() => !add.AddStudent);

            OnMain(() =>
            {
                // The card's real number and password activate it for the student, which also adds
                // the student to the class.
                add.ActiveCard = card.No;
                add.ActiveCardPassword = card.Password;
            });
            Run(add.ActiveCardInputCommand);
            Saw("学生添加成功！");
            Run(add.ClosedCommand);
            Until(() => details.StudentList.Any(x => x.Id == s.Id.ToString()));
            // The card is now marked as used by this student.
            Assert.Equal(s.Id, Locked(() => card.UsedBy));
        }

        [Fact]
        public void RemoveStudent_AfterConfirming_LeavesTheListAndTheServer()
        {
            Account t = NewTeacher(), s = NewStudent();
            ClassRoom k = NewClass(t, 101, s);
            var details = OpenClass(SignIn(t), k.Id);
            // DeleteCommand takes the student's row as its parameter. The add tile is skipped.
            Run(details.DeleteCommand, details.StudentList.Single(x => !x.IsAdd));
            Run(Vm<AbacusCustomAlertPageViewModel>(AppDriver.WaitFor<AbacusCustomAlertPage>()).ConfirmCommand);

            // Only the add tile is left once the student is removed.
            Until(() => details.StudentList.Count == 1 && details.StudentList[0].IsAdd);
            Assert.Empty(Locked(() => k.Students.ToList()));
        }

        [Fact]
        public void TransferStudent_FromTheDeansReadOnlyView_MovesTheStudentAndReloads()
        {
            Account t = NewTeacher(7), s = NewStudent();
            // The student is also in a class of course 201, to show that the transfer touches only
            // the class with the same course.
            ClassRoom from = NewClass(t, 101, s), to = NewClass(t, 101), otherCourse = NewClass(t, 201, s);
            var details = OpenReadOnly(from.Id);
            // The transfer starts from the dean's read-only view of the source class.
            var transfer = Vm<AbacusTransferStudentPageViewModel>(OpenTransferStudent(details, s));
            // ClassSelectedCommand takes the target class's id.
            Run(transfer.ClassSelectedCommand, to.Id);
            Run(transfer.TransferCommand);
            Saw("转入班级成功");

            // The read-only list has no add tile, so zero rows means the student is gone.
            Until(() => details.StudentList.Count == 0);
            Assert.Equal(new[] { s.Id }, Locked(() => to.Students.ToList()));
            // The class with the other course still holds the student.
            Assert.Equal(new[] { s.Id }, Locked(() => otherCourse.Students.ToList()));
        }

        [Fact]
        public void ClassStatistics_ShowTheUnitsFigures_AndChangingTheUnitReloadsThem()
        {
            Account t = NewTeacher(), s = NewStudent();
            ClassRoom k = NewClass(t, 101, s);
            Locked(() =>
            {
                // Figures are keyed by student, course and unit: unit 1 has 7 practices, unit 2
                // has 3.
                _state.Figures[(s.Id, 101, 1)] = new UnitFigures { Practice = 7, APlus = 1 };
                _state.Figures[(s.Id, 101, 2)] = new UnitFigures { Practice = 3 };
            });
            var details = OpenClass(SignIn(t), k.Id);
            // IsZXSAdd is true for this course, which is what makes the statistics entry usable
            // here.
            Assert.True(details.IsZXSAdd);
            Run(details.ToClassInformation);
            var page = AppDriver.WaitFor<AbacusClassInformationPage>();
            var info = Vm<AbacusClassInformationPageViewModel>(page);
            // The statistics page first shows unit 1, so the practice count is 7.
            Until(() => info.StudentsInfo?.Single().Everypracticecount == 7);

            // Opening the unit editor and confirming with the unit left unchanged is refused.
            Tap(page, "revise.png");
            Tap(page, "确定");
            Saw("单元未改变");
            // The plus image raises the unit to 2. Confirming reloads the figures for unit 2,
            // where the count is 3.
            Tap(page, "add.png");
            Tap(page, "确定");
            Until(() => info.UnitNum == 2 && info.StudentsInfo.Single().Everypracticecount == 3);
        }

        [Fact]
        public void DeansClassesList_GroupsByTeacher_Filters_AndLeadsToItsPages()
        {
            // Both teachers are in the dean's team 7. The idle teacher has no class and should get
            // a row of its own.
            Account t = NewTeacher(7), idle = NewTeacher(7);
            ClassRoom k = NewClass(t, 101);
            var tab = SignIn(Locked(() => _state.Accounts[1001]));
            Until(() => tab.IsDean);
            Run(tab.DeanCommand);
            var page = AppDriver.WaitFor<AbacusClassesListPage>();
            var list = Vm<AbacusClassesListPageViewModel>(page);
            // The school name comes from team 7. It is waited for together with the class row
            // because both arrive after the page opens.
            Until(() => list.ExpandedItems?.Any(x => x.Id == k.Id) == true && list.SchoolName == Locked(() => _state.Teams[7].Name));
            // The idle teacher's row is found by its teacher id.
            var none = list.ExpandedItems.Single(x => x.TeacherInformation.Id == idle.Id.ToString());
            var listView = AppDriver.OnMain(() => page.Descendants().OfType<SfListView>().Single());
            Assert.True(none.IsNoClass);
            // The list's template selector builds the view for the idle teacher's row, and that
            // view must show the no-class label.
            Assert.Contains("该老师没有班级", AppDriver.OnMain(() => ((View)((DataTemplateSelector)listView.ItemTemplate).SelectTemplate(none, listView).CreateContent()).Descendants().OfType<Label>().Select(l => l.Text)));

            // Filtering by the idle teacher's phone leaves only that teacher's row.
            Assert.Equal(new[] { none }, Filter(page, idle.Phone));
            // Filtering by a class name leaves only that class.
            Assert.Equal(new[] { k.Id }, Filter(page, k.Name).Select(x => x.Id));
            // Opening a class read-only: ClassDetails_… (OpenReadOnly).
            foreach (var (command, pageType) in new[] { (list.AddTeacherCommand, typeof(AbacusAddTeacherPage)), (list.SettingCommand, typeof(AbacusTeacherListPage)), (list.EducationalNewsCommand, typeof(MessageListPage)) })
            {
                // Each pass starts from the classes list. The back gesture at the end of the
                // previous pass must have returned to it first.
                AppDriver.WaitFor<AbacusClassesListPage>();
                Run(command);
                // Each command must bring its page to the top of the host screen.
                Until(() => pageType.IsInstanceOfType(HostScreen.TopPage));
                HostTouch.Run("back");
            }
        }

        // ---- the rules ----

        [Fact]
        public void ClassNames_AreCheckedOnCreate_TrimmedBeforeTheCheck_AndCheckedOnRename()
        {
            // The test covers class names: rejected on create, trimmed before the check, and
            // rejected on rename.
            Account t = NewTeacher();
            ClassRoom k = NewClass(t, 101);
            var tab = SignIn(t);
            var create = OpenCreate(tab);
            // A blank name and a one-letter name each get their own alert. The blank one shows
            // that the name is trimmed before the empty check.
            foreach (var (name, alert) in new[] { ("  ", "班级名不能为空"), ("A", "班级名不正确(须由2-15个汉字、字母、数字组成)") })
            {
                OnMain(() => create.ClassName = name);
                Run(create.SubmitButtonClickedCommand);
                Saw(alert);
            }
            // A name padded with spaces passes once trimmed. Cancelling the confirm alert keeps
            // the create page open.
            OnMain(() => create.ClassName = " 好班 ");
            Run(create.SubmitButtonClickedCommand);
            Run(Vm<AbacusCustomAlertPageViewModel>(AppDriver.WaitFor<AbacusCustomAlertPage>()).CancelCommand);
            // The view-model's ClassName holds the trimmed name after the check.
            Assert.Equal("好班", create.ClassName);
            AppDriver.WaitFor<AbacusCreateClassPage>();
            Run(create.ClosedCommand);

            var details = OpenClass(tab, k.Id);
            Run(details.RenameClassCommand);
            var rename = Vm<AbacusSetClassNamePageViewModel>(AppDriver.WaitFor<AbacusSetClassNamePage>());
            OnMain(() => rename.ClassName = "A");
            Run(rename.ConfirmCommand);
            Saw("班级名不正确(须由2-15个汉字、字母、数字组成)");
            // The rejected rename leaves the stored name as it was.
            Assert.NotEqual("A", Locked(() => k.Name));
        }

        [Fact]
        public void CourseWheels_FilterSeriesToBookTypeToCourse_TheCourseReturnsToTheFirstOnARefill_AndNoCourseIsRefused()
        {
            Account t = NewTeacher();
            ClassRoom k = NewClass(t, 101);
            // a series whose book type has no courses, and one with no book types
            Locked(() => _state.Courses.AddRange(new[] { new Course { Id = 3, Name = "书法", Level = 1 }, new Course { Id = 31, ParentId = 3, Name = "无册教材", Level = 2 }, new Course { Id = 4, Name = "空系列", Level = 1 } }));
            try
            {
                var tab = SignIn(t);
                // Check takes the create page's view-model or the course-change view-model through
                // dynamic. Both have the same wheel and command members.
                void Check(dynamic wheels)
                {
                    OnMain(() =>
                    {
                        // Series first, then course, then type. Setting the type refills the
                        // course wheel, which must send CourseTypeSelected back to 0.
                        wheels.SeriesSelected = 1;
                        wheels.CourseTypeSelected = 1;
                        wheels.TypeSelected = 1;
                    });
                    Assert.Equal(new[] { "基础教材", "拓展教材" }, ((List<HomeworkCourse>)wheels.BookTypeList).Select(c => c.Name));
                    Assert.Equal(new[] { "第一册" }, ((List<HomeworkCourse>)wheels.CourseTypeList).Select(c => c.Name));
                    Assert.Equal(0, (int)wheels.CourseTypeSelected);

                    // Series index 3 is a series with no book types, so the course wheel empties.
                    OnMain(() => { wheels.SeriesSelected = 3; });
                    Assert.Empty((List<HomeworkCourse>)wheels.CourseTypeList);
                    // Series index 2 has one book type with no courses.
                    OnMain(() => { wheels.SeriesSelected = 2; });
                    Assert.Equal(new[] { "无册教材" }, ((List<HomeworkCourse>)wheels.BookTypeList).Select(c => c.Name));
                    Assert.Empty((List<HomeworkCourse>)wheels.CourseTypeList);
                    // Submitting with no course is refused with the volume prompt. The caller then
                    // checks that the page is still on top.
                    Run((ICommand)wheels.SubmitButtonClickedCommand);
                    Saw("请选择册别");
                }
                var create = OpenCreate(tab);
                OnMain(() => create.ClassName = "课程班");
                Check(create);
                Assert.IsType<AbacusCreateClassPage>(AppDriver.Top);
                Run(create.ClosedCommand);
                AppDriver.WaitFor<AbacusToClassPage>();
                // The same checks run on the course-change page of an existing class.
                Check(OpenCourseChange(OpenClass(tab, k.Id)));
                Assert.IsType<AbacusClassCourseChangePage>(AppDriver.Top);
            }
            finally
            {
                Locked(() => _state.Courses.RemoveAll(c => c.Id == 3 || c.Id == 31 || c.Id == 4));
            }
        }

        [Fact]
        public void ClassListReload_ClampsPos_SelectsTheGivenClass_AndShowsTheEmptyAndErrorTexts()
        {
            Account t = NewTeacher();
            ClassRoom a = NewClass(t, 101), b = NewClass(t, 101), c = NewClass(t, 101);
            var tab = SignIn(t);
            // Pos starts on the third class. Removing that class and reloading clamps Pos to the
            // new last index, 1.
            OnMain(() => tab.Pos = 2);
            Locked(() => _state.Classes.Remove(c.Id));
            OnMain(() => tab.LoadClassList());
            Until(() => tab.ClassList.Count == 2 && tab.Pos == 1);

            // Passing a class id to LoadClassList selects that class, so Pos goes to a's index, 0.
            OnMain(() => tab.LoadClassList(a.Id));
            Until(() => tab.Pos == 0);

            // With no classes left, the reload shows the empty text and sets NoClass.
            Locked(() => _state.Classes.Remove(a.Id) && _state.Classes.Remove(b.Id));
            OnMain(() => tab.LoadClassList());
            Until(() => tab.NoClass && tab.TextMessage == "目前还没有班级哦~");

            // URL_SERVER_DOMAIN is static and shared by every test, so it is saved here and
            // restored in the finally block.
            string domain = CommonConstant.URL_SERVER_DOMAIN;
            try
            {
                // The domain points at a local address where the load fails, so the tab's text
                // turns into an error message.
                CommonConstant.URL_SERVER_DOMAIN = "http://127.0.0.1:9/";
                OnMain(() => tab.LoadClassList());
                Until(() => tab.TextMessage.StartsWith("错误："));
            }
            finally
            {
                CommonConstant.URL_SERVER_DOMAIN = domain;
            }
        }

        [Fact]
        public void AnExpiredAccount_CanNeitherCreateNorOpenAClass()
        {
            // termDays -1 sets TermDate to yesterday, so the account has expired.
            Account t = NewTeacher(0, -1);
            NewClass(t, 101);
            var tab = SignIn(t);
            Run(tab.AddClassCommand);
            Saw("账号未激活或已经过期，无法创建班级哦~");
            Run(tab.OpenClassManagerCommand);
            Saw("账号已经过期，无法管理班级哦~");
            // Both refusals leave the tab on top.
            Assert.IsType<AbacusToClassPage>(AppDriver.Top);
        }

        [Fact]
        public void AddStudent_Branches_PhoneChecks_CardHolder_CardFields_AndScannedCodes()
        {
            // holder is given an activation for course 101 and can be added directly. bare has
            // none and needs a card. seated is already in another class of course 101.
            Account t = NewTeacher(), holder = NewStudent(), bare = NewStudent(), seated = NewStudent();
            Locked(() => _state.Activations.Add((holder.Id, 101)));
            ClassRoom k = NewClass(t, 101), seatedIn = NewClass(t, 101, seated);
            Card card = NewCard();
            var add = OpenAddStudent(OpenClass(SignIn(t), k.Id));
            // Four digits fail the phone format check.
            Search(add, "1234");
            Saw("请输入正确的手机号！");
            // NewAccount gives students the prefix 1350000 and teachers 1370000, so a 1360000
            // number belongs to nobody. With id 42 it is 13600000042: a valid format, but no such
            // student.
            Search(add, "1360000" + t.Id.ToString("D4"));
            Saw("搜索的学生不存在");
            // one class of a course in a team
            Search(add, seated.Phone);
            Until(() => add.CanSave && add.StudentName == seated.Name);
            Run(add.SaveButtonClickedCommand);
            // seated is refused, and the alert names the class that already holds the student.
            Saw($"该学生已在本教务组同课程的班级【{seatedIn.Name}】中");
            Search(add, holder.Phone);
            Until(() => add.CanSave && add.StudentName == holder.Name);
            Run(add.SaveButtonClickedCommand);
            Saw("学生添加成功！");

            // A scanned account code fills the phone and searches.
            Scan(add.ScanStudentCommand, bare.Phone);
            Until(() => add.StudentTelephone == bare.Phone && add.StudentName == bare.Name);
            Run(add.SaveButtonClickedCommand);
            Until(() => !add.AddStudent);
            // Activating with both card fields empty gives a validation text, not a server call.
            Run(add.ActiveCardInputCommand);
            Until(() => add.ActiveCardValidateInfo == "请输入正确的卡号和卡密");
            OnMain(() =>
            {
                add.ActiveCard = card.No;
                // The right card number with a wrong password is refused by the server.
                add.ActiveCardPassword = "000000";
            });
            Run(add.ActiveCardInputCommand);
            Saw("卡号或卡密错误");

            // The queued answer declines the confirm dialog of the first scan, so the card stays
            // unused.
            HostPlatform.Answers.Enqueue("取消");
            Scan(add.ScanCardCommand, card.Code);
            Saw("确定用该卡号为该同学开卡吗？");
            Assert.Equal(0, Locked(() => card.UsedBy));
            // With no answer queued, the second scan goes through and adds the student.
            Scan(add.ScanCardCommand, card.Code);
            Saw("学生添加成功！");
            // Only holder and bare were added, in that order. The refused seated student is not
            // among them.
            Assert.Equal(new[] { holder.Id, bare.Id }, Locked(() => k.Students.ToList()));
        }

        [Fact]
        public void TransferStudentChoices_LeaveOutTheCurrentClass_FilterByTeacherOrClass_AndNeedAChoice()
        {
            Account a = NewTeacher(7), b = NewTeacher(7), s = NewStudent();
            // b also has a class of course 201. Only b's course-101 class may be offered.
            ClassRoom from = NewClass(a, 101, s), other = NewClass(b, 101);
            NewClass(b, 201);
            var page = OpenTransferStudent(OpenReadOnly(from.Id), s);
            var transfer = Vm<AbacusTransferStudentPageViewModel>(page);
            // a has no other class, so no row of a's appears, and the source class is never
            // offered.
            Assert.DoesNotContain(transfer.ExpandedItems, x => x.Id == from.Id || x.TeacherInformation.Id == a.Id.ToString());
            Assert.Single(transfer.ExpandedItems, x => x.TeacherInformation.Id == b.Id.ToString());

            Assert.Equal(new[] { other.Id }, Filter(page, b.Name).Select(x => x.Id));
            Assert.Equal(new[] { other.Id }, Filter(page, other.Name).Select(x => x.Id));
            // An empty filter brings back every row.
            Assert.Equal(transfer.ExpandedItems.Count, Filter(page, "").Count);
            // Transferring with no class chosen is refused.
            Run(transfer.TransferCommand);
            Saw("请先选择要转入的班级");

            // A row's radio button goes with the row: the group that every page shares keeps none.
            WeakReference button = AppDriver.OnMain(() => new WeakReference(((Grid)((DataTemplate)page.Resources["_classTemplate"]).CreateContent())
                .Children.OfType<RaldeVik.Shared.Control.RadioButton>().Single()));
            // Collect, run finalizers, then collect again, so objects freed by finalizers are gone
            // before IsAlive is read.
            GC.Collect();
            GC.WaitForPendingFinalizers();
            GC.Collect();
            // The button was collected, so nothing shared still holds a reference to it.
            Assert.False(button.IsAlive);
        }

        // ---- helpers ----

        void Locked(Action change)
        {
            // Every test touches the shared state only under this lock. The generic overload below
            // returns what it read.
            lock (_state)
            {
                change();
            }
        }

        T Locked<T>(Func<T> read)
        {
            lock (_state)
            {
                return read();
            }
        }

        /// <summary>
        /// Makes an account with a new id. Teachers and students differ in role and phone prefix.
        /// </summary>
        Account NewAccount(int role, int team, int termDays, int points) => Locked(() =>
        {
            int id = _state.NewId();
            // The phone is the prefix plus the id padded to four digits: id 57 gives 13700000057
            // for a teacher. termDays 0 leaves TermDate null, and any other value counts from
            // today.
            var a = new Account { Id = id, Phone = (role == 5 ? "1350000" : "1370000") + id.ToString("D4"), Password = "abc123", Name = "班测" + id, Role = role, TeamId = team, Points = points, TermDate = termDays != 0 ? DateTime.Today.AddDays(termDays) : (DateTime?)null };
            _state.Accounts[id] = a;
            return a;
        });

        /// <summary>
        /// Role 4 with a 30-day term by default. Team 7 puts the teacher under the seeded dean.
        /// </summary>
        Account NewTeacher(int team = 0, int termDays = 30) => NewAccount(4, team, termDays, 0);

        /// <summary>
        /// Role 5, with no team and no term. points orders the class's student list.
        /// </summary>
        Account NewStudent(int points = 0) => NewAccount(5, 0, 0, points);

        /// <summary>A class of the course; its students hold activations for it.</summary>
        ClassRoom NewClass(Account owner, int course, params Account[] students) => Locked(() =>
        {
            // The class's name is built from its id, so names never repeat between tests.
            var k = new ClassRoom { Id = _state.NewId(), OwnerId = owner.Id, CourseId = course };
            k.Name = "班级" + k.Id;
            foreach (var s in students)
            {
                k.Students.Add(s.Id);
                // Each student also gets an activation for the class's course, so it counts as a
                // card holder.
                _state.Activations.Add((s.Id, course));
            }
            _state.Classes[k.Id] = k;
            return k;
        });

        Card NewCard() => Locked(() =>
        {
            // The card is for course 101. Its number is 9 followed by a new id, and its scan code
            // is CARD plus the number.
            var card = new Card { No = "9" + _state.NewId(), Password = "246810", CourseId = 101 };
            card.Code = "CARD" + card.No;
            _state.Cards.Add(card);
            return card;
        });




        // 20 s: the app's loads block pool threads, which come slowly on a busy machine.

        /// <summary>Waits for a dialog holding the text, shown after the last one this test saw.</summary>
        void Saw(string text)
        {
            // Each pass searches from _seen and moves past a match. A text seen twice therefore
            // needs two dialogs, and a dialog from before the last match is never matched again.
            Until(() =>
            {
                // Dialogs is the list the host adds dialogs to, so it is read under its own lock.
                lock (HostPlatform.Dialogs)
                {
                    int at = HostPlatform.Dialogs.FindIndex(_seen, d => d.Contains(text));
                    _seen = at < 0 ? _seen : at + 1;
                    return at >= 0;
                }
            });
        }

        AbacusToClassPageViewModel SignIn(Account account)
        {
            AppDriver.SignIn(account.Phone, account.Password);
            // Dialog matching starts over with each sign-in.
            _seen = 0;
            var tab = Vm<AbacusToClassPageViewModel>(AppDriver.WaitFor<AbacusToClassPage>());
            // The wait covers three things: the list loading, the teacher's name matching this
            // account so an earlier user's tab isn't taken, and the shared course list being
            // filled, which the course wheels read.
            Until(() => tab.ClassList != null && tab.Teacher?.Name == account.Name && HomeworkCourse.CourseTypeList.Count > 0);
            return tab;
        }

        static AbacusCreateClassPageViewModel OpenCreate(AbacusToClassPageViewModel tab)
        {
            Run(tab.AddClassCommand);
            return Vm<AbacusCreateClassPageViewModel>(AppDriver.WaitFor<AbacusCreateClassPage>());
        }

        /// <summary>
        /// Waits for the details page and for its class info and student list to load.
        /// </summary>
        static AbacusDetailedClassPageViewModel Details()
        {
            var details = Vm<AbacusDetailedClassPageViewModel>(AppDriver.WaitFor<AbacusDetailedClassPage>());
            Until(() => details.ClassInfo?.ClassName != null && details.StudentList != null);
            return details;
        }

        /// <summary>Shows the class's card on the tab and taps it.</summary>
        static AbacusDetailedClassPageViewModel OpenClass(AbacusToClassPageViewModel tab, int classId)
        {
            // Moves Pos to the class's card and opens it. OpenClassManagerCommand opens the class
            // at Pos.
            Until(() => tab.ClassList.Any(k => k.Id == classId));
            OnMain(() => tab.Pos = tab.ClassList.FindIndex(k => k.Id == classId));
            Run(tab.OpenClassManagerCommand);
            return Details();
        }

        /// <summary>The dean opens the class from the classes list, read-only.</summary>
        AbacusDetailedClassPageViewModel OpenReadOnly(int classId)
        {
            // Signing in again also resets _seen.
            var tab = SignIn(Locked(() => _state.Accounts[1001]));
            Until(() => tab.IsDean);
            Run(tab.DeanCommand);
            var list = Vm<AbacusClassesListPageViewModel>(AppDriver.WaitFor<AbacusClassesListPage>());
            Until(() => list.ExpandedItems?.Any(x => x.Id == classId) == true);
            // ClassSelectedCommand takes the row, not an id, and opens the class read-only.
            Run(list.ClassSelectedCommand, list.ExpandedItems.Single(x => x.Id == classId));
            return Details();
        }

        static AbacusClassCourseChangePageViewModel OpenCourseChange(AbacusDetailedClassPageViewModel details)
        {
            Run(details.UpgradeClassCommand);
            return Vm<AbacusClassCourseChangePageViewModel>(AppDriver.WaitFor<AbacusClassCourseChangePage>());
        }

        /// <summary>Taps the add tile, the list's last row.</summary>
        static AbacusAddStudentPageViewModel OpenAddStudent(AbacusDetailedClassPageViewModel details)
        {
            var page = AppDriver.WaitFor<AbacusDetailedClassPage>();
            // Tapping is raised on the SfListView itself with the last row, the add tile, as the
            // item.
            OnMain(() => page.Descendants().OfType<SfListView>().Single().RaiseItemTapped(details.StudentList.Last()));
            return Vm<AbacusAddStudentPageViewModel>(AppDriver.WaitFor<AbacusAddStudentPage>());
        }

        static AbacusTransferStudentPage OpenTransferStudent(AbacusDetailedClassPageViewModel details, Account student)
        {
            // StudentTransferCommand takes the student's id as a string.
            Run(details.StudentTransferCommand, student.Id.ToString());
            var page = AppDriver.WaitFor<AbacusTransferStudentPage>();
            var transfer = Vm<AbacusTransferStudentPageViewModel>(page);
            // The class choices load after the page opens.
            Until(() => !transfer.IsLoading && transfer.ExpandedItems != null);
            return page;
        }

        static void Search(AbacusAddStudentPageViewModel add, string phone)
        {
            // The phone is set on the main thread before the search runs.
            OnMain(() => add.StudentTelephone = phone);
            Run(add.SearchCommand);
        }

        /// <summary>Opens the scanner popup and lets it read the code, as the camera would.</summary>
        static void Scan(ICommand open, string code)
        {
            Run(open);
            var scanner = Vm<CodeScanPopupPageViewModel>(AppDriver.WaitFor<CodeScanPopupPage>());
            // A QR result with only text is handed to the scanner's command, as a camera read
            // would be. The popup then returns to the add-student page.
            Run(scanner.ScanResultCommand, new ZXing.Result(code, null, null, ZXing.BarcodeFormat.QR_CODE));
            AppDriver.WaitFor<AbacusAddStudentPage>();
        }

        /// <summary>Types the search text into the page's box, submits it, and returns the rows left.</summary>
        static List<ClassInfoWithTeacher> Filter(Page page, string text) => AppDriver.OnMain(() =>
        {
            // Setting the text and sending Completed runs the page's filter.
            var entry = page.FindByName<Entry>("_entry");
            entry.Text = text;
            entry.SendCompleted();
            // Only class rows are kept from the displayed items.
            return page.Descendants().OfType<SfListView>().Single().DataSource.DisplayItems.OfType<ClassInfoWithTeacher>().ToList();
        });

        /// <summary>Taps the view showing the text or the picture.</summary>
        static void Tap(Page page, string what) => OnMain(() =>
        {
            // Picks the first visible view that has a tap recognizer and either a label with the
            // text or a cached image whose file name matches.
            var view = page.Descendants().OfType<View>().First(v => v.IsVisible && v.GestureRecognizers.OfType<TapGestureRecognizer>().Any()
                && ((v as Label)?.Text == what || ((v as FFImageLoading.Forms.CachedImage)?.Source as FileImageSource)?.File == what));
            // The first tap recognizer on that view is fired.
            view.GestureRecognizers.OfType<TapGestureRecognizer>().First().SendTapped(view);
        });
    }
}
