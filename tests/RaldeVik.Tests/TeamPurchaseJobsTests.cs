/*
 * Drives the dean's team and purchase pages of the teacher app against the shared stub server.
 * Tests write their own accounts, classes, students and grants into ServerState under Locked, then
 * reach a page through a helper chain: SignIn, OpenDeanList, OpenTeacherList, OpenExtend, or
 * OpenAddTeacher and OpenBatchSubscribe. A paid path primes both the app's payment stub and the
 * server's provider before PurchaseCommand. Priming only the app makes the server report the order
 * unpaid, and priming neither fails it. Confirms with no queued answer go ahead, and each test
 * checks the server state and then the list that reloads.
 */
using System;
using System.Linq;
using System.Windows.Input;
using RaldeVik.Shared;
using RaldeVik.Shared.Model;
using RaldeVik.Shared.Service;
using RaldeVik.Stubs.Host;
using RaldeVik.Teacher;
using StubServer;
using Xamarin.Forms;
using Xunit;

namespace RaldeVik.Tests
{
    using static AppDriver;

    // The dean's team and purchase jobs, signed in as the seeded dean (team 7). Each test
    // makes the teachers, classes and students it changes; paid paths go through HostPayment.PayNextOrder()
    // and the server's payment provider, Payments.PayNextOrder().
    [Collection(ServerCollection.Name)]
    public class TeamPurchaseJobsTests
    {
        /// <summary>
        /// The server state of the fixture, shared with every class in the collection.
        /// </summary>
        readonly ServerState _state;

        public TeamPurchaseJobsTests(ServerFixture fixture)
        {
            _state = fixture.Server.State;
        }

        // ---- the jobs ----

        [Fact]
        public void TeacherList_ShowsTheTeamByPoints_TheDeanAsSelf_AndASwipeOpensTheEditPage()
        {
            // Three points place the new member somewhere in the middle of the points order that
            // the list keeps.
            Account member = NewTeacher(7, 30, points: 3);
            var list = OpenTeacherList(out _);

            Assert.Equal(Locked(() => _state.Teams[7].Name), list.SchoolName);
            Assert.Equal(list.TeacherInfos.Select(t => t.Points).OrderByDescending(p => p), list.TeacherInfos.Select(t => t.Points));
            // Account 1001 is the signed-in dean, who is marked as self rather than by role.
            Assert.Equal("(本人)", list.TeacherInfos.Single(t => t.Id == "1001").Role);
            int row = list.TeacherInfos.FindIndex(t => t.Id == member.Id.ToString());

            Page page = AppDriver.Top;
            var listView = AppDriver.OnMain(() => page.FindByName<Syncfusion.ListView.XForms.SfListView>("listView"));
            // On a loaded row the swipe comes back false; the reload below makes it true.
            Assert.False(AppDriver.OnMain(() => listView.RaiseSwipeStarted(row)));
            // While the list reloads its rows are gone, so a swipe finds none.
            lock (_state)
            {
                OnMain(() => list.LoadDataInfo());
                Assert.True(AppDriver.OnMain(() => listView.RaiseSwipeStarted(row)));
            }
            // Once the lock is released the reload finishes and the row index is valid again.
            Until(() => !list.IsLoading && list.TeacherInfos.Count > row);
            // The row is passed as the command parameter, and its phone appears as the old account
            // on the edit page.
            Run(list.EditCommand, list.TeacherInfos[row]);
            var edit = Vm<AbacusEditTeacherAccountPageViewModel>(AppDriver.WaitFor<AbacusEditTeacherAccountPage>());
            Assert.Equal(member.Phone, edit.OldTeacherInfo.Username);
        }

        [Fact]
        public void TeamName_IsChecked_SavedAndReturnedToTheDeansList()
        {
            // Team 7 is shared by all tests, so its name is restored in finally.
            string before = Locked(() => _state.Teams[7].Name);
            var dean = OpenDeanList();
            try
            {
                // Pushes the rename page straight from the dean's page model, with the current
                // name as its data.
                OnMain(() => dean.CoreMethods.PushPageModel<AbacusSetTeacherTeamNamePageViewModel>(dean.SchoolName));
                var name = Vm<AbacusSetTeacherTeamNamePageViewModel>(AppDriver.WaitFor<AbacusSetTeacherTeamNamePage>());
                Assert.Equal(before, name.SchoolName);

                // A one-character name is refused with a dialog.
                OnMain(() => name.SchoolName = "星");
                Run(name.ConfirmCommand);
                AppDriver.SawDialog("教务组名不正确");

                // A fresh id keeps the new name unique; confirm saves it and returns to the dean's
                // list.
                OnMain(() => name.SchoolName = "银河教育" + _state.NewId());
                Run(name.ConfirmCommand);
                AppDriver.WaitFor<AbacusClassesListPage>();
                Assert.Equal(name.SchoolName, Locked(() => _state.Teams[7].Name));
                Assert.Equal(name.SchoolName, AppDriver.OnMain(() => dean.SchoolName));
            }
            finally
            {
                // The assignment is the lambda's value, so it runs through Locked like a read.
                Locked(() => _state.Teams[7].Name = before);
            }
        }

        [Fact]
        public void AddTeacher_ScannedAndPaid_JoinsTheTeam()
        {
            // Team 0 and term 0 make a teacher with no team and no term, who can be added.
            Account free = NewTeacher(0, 0);
            var dean = OpenDeanList();
            var add = OpenAddTeacher(dean, free);
            Assert.Equal(free.Name, add.TeacherName);

            Run(add.SaveButtonClickedCommand);
            var pay = Vm<AbacusZFPageViewModel>(AppDriver.WaitFor<AbacusZFPage>());
            // The pay page's ClassName holds the title of what is bought.
            Assert.Equal("添加教师", pay.ClassName);
            HostPayment.PayNextOrder();
            _state.Payments.PayNextOrder();
            Run(pay.PurchaseCommand);

            AppDriver.SawDialog("支付成功");
            AppDriver.SawDialog("老师添加成功！");
            // The server moved the teacher into team 7 only after the order was paid.
            Assert.Equal(7, Locked(() => free.TeamId));
            Run(add.ClosedCommand);
            // After closing, the dean's list shows the added teacher.
            Until(() => dean.ExpandedItems?.Any(c => c.TeacherInformation.Id == free.Id.ToString()) == true);
        }

        [Fact]
        public void EditTeacherAccount_MovesTheSeatAndClasses_AndTheListsReload()
        {
            Account member = NewTeacher(7, 30);
            Account other = NewTeacher(0, 0);
            // The class belongs to the member, so changing the account moves it to the new owner.
            string klass = NewClass(member.Id);
            var list = OpenTeacherList(out var dean);
            Run(list.EditCommand, list.TeacherInfos.Single(t => t.Id == member.Id.ToString()));
            var edit = Vm<AbacusEditTeacherAccountPageViewModel>(AppDriver.WaitFor<AbacusEditTeacherAccountPage>());

            // The member's own phone is refused as unchanged, and the seven-digit number as
            // malformed.
            Search(edit, member.Phone);
            AppDriver.SawDialog("新账号与原账号相同");
            Search(edit, "1380000");
            AppDriver.SawDialog("请输入正确的手机号！");
            Search(edit, other.Phone);
            // Saving is allowed only once the other teacher has been found.
            Until(() => edit.CanSave && edit.NewTeacherInfo.Name == other.Name);
            Run(edit.ConfirmCommand);

            // The confirm names the new phone; with no queued answer it goes ahead.
            AppDriver.SawDialog($"确认将该教师账号变更为 {other.Phone} 吗？");
            AppDriver.SawDialog("账号变更完成");
            AppDriver.WaitFor<AbacusTeacherListPage>();
            // The list drops the old account and shows the new one after reloading.
            Until(() => list.TeacherInfos?.Any(t => t.Id == other.Id.ToString()) == true && list.TeacherInfos.All(t => t.Id != member.Id.ToString()));
            Run(list.ClosedCommand);
            // The dean's list shows the moved class under the other teacher.
            Until(() => dean.ExpandedItems?.Any(c => c.ClassName == klass && c.TeacherInformation.Name == other.Name) == true);
        }

        [Fact]
        public void RemoveTeacher_LeavesTheTeam_AndTheirClassesShowOnTheDeansClassTab()
        {
            Account member = NewTeacher(7, 30);
            string klass = NewClass(member.Id);
            var list = OpenTeacherList(out _);

            // Delete asks to confirm, goes ahead with no queued answer, then reloads the list.
            Run(list.DeleteCommand, list.TeacherInfos.Single(t => t.Id == member.Id.ToString()));

            AppDriver.SawDialog("您确定要从本教务组移除该老师？");
            Until(() => !list.IsLoading && list.TeacherInfos.All(t => t.Id != member.Id.ToString()));
            Assert.Equal(0, Locked(() => member.TeamId));
            // The class tab is the second child of the first tabbed page inside the main page
            // container.
            var classTab = Vm<AbacusToClassPageViewModel>(AppDriver.OnMain(() => ((PopupableTabbedNavigationContainer)Application.Current.MainPage).FirstTabbedPage.Children[1]));
            // A removed teacher's class shows on the dean's class tab.
            Until(() => classTab.ClassList?.Any(c => c.ClassName == klass) == true);
        }

        [Fact]
        public void ExtendTeacherAccounts_PaidByWeChat_AfterTheConfirm_MovesTheTermOn()
        {
            Account member = NewTeacher(7, 30);
            // Kept to check that the extension counts from the old term, not from today.
            DateTime term = member.TermDate.Value;
            var extend = OpenExtend();
            TeacherAccountInfo row = extend.AccountList.Single(a => a.Id == member.Id.ToString());
            // Terms are shown as yyyy-MM-dd.
            Assert.Equal(term.ToString("yyyy-MM-dd"), row.TermDate);

            // Tapping a row selects it for the order.
            Run(extend.ItemTappedCommand, row);
            Run(extend.ConfirmCommand);
            var pay = Vm<AbacusZFPageViewModel>(AppDriver.WaitFor<AbacusZFPage>());
            Assert.Equal("账号延期", pay.ClassName);
            Run(pay.ZhifuTypeCommand, "2");
            HostPayment.PayNextOrder();
            _state.Payments.PayNextOrder();
            Run(pay.PurchaseCommand);

            // The member's term still runs, so the server asks first; "订阅" orders with force.
            AppDriver.SawDialog("已订阅且未到期");
            AppDriver.SawDialog("支付成功");
            // The term moves on 365 days from its old end: today + 30 becomes today + 395.
            Assert.Equal(term.AddDays(365), Locked(() => member.TermDate.Value));
            Until(() => extend.AccountList?.Single(a => a.Id == member.Id.ToString()).TermDate == term.AddDays(365).ToString("yyyy-MM-dd"));
        }

        [Fact]
        public void BatchSubscribe_MarksGrantedFunctions_AndPaidGrantsTheSelected()
        {
            // The student already holds the video course, so only the practice goods is still to
            // buy.
            var (student, klass) = NewStudentClass(grantVideo: true);
            var batch = OpenBatchSubscribe(klass);
            Assert.Equal(new[] { "视频课", "每日一练" }, batch.GoodsList.Select(g => g.GoodsName));
            var goods = batch.StudentList.Single().GoodsList;
            // A goods the student holds is not marked NoSubscribe; one they lack is marked and
            // starts selected.
            Assert.False(goods.Single(g => g.GoodsName == "视频课").NoSubscribe);
            Assert.True(goods.Single(g => g.GoodsName == "每日一练").NoSubscribe && goods.Single(g => g.GoodsName == "每日一练").Selected);

            Run(batch.SubscribeCommand);
            var pay = Vm<AbacusZFPageViewModel>(AppDriver.WaitFor<AbacusZFPage>());
            Assert.Equal(klass, pay.ClassName);
            // Only the selected goods not yet held goes into the order.
            Assert.Equal(new[] { "PRACTICE_101" }, pay.SubContentList.Select(i => i.Code));
            HostPayment.PayNextOrder();
            _state.Payments.PayNextOrder();
            Run(pay.PurchaseCommand);

            AppDriver.SawDialog("支付成功");
            int practice = Locked(() => _state.Goods.Single(g => g.Code == "PRACTICE_101").Id);
            // Payment grants the bought goods to the student on the server.
            Assert.True(Locked(() => _state.Grants.Any(g => g.UserId == student.Id && g.GoodsId == practice)));
            // After paying, the app returns to the class details page.
            AppDriver.WaitFor<AbacusDetailedClassPage>();
        }

        // ---- rules and branches the jobs rest on ----

        [Fact]
        public void PricesAndTotals_ShowPerMemberPrice_CountAndSum()
        {
            NewTeacher(7, 30);
            var extend = OpenExtend();
            // Selects the first two rows, whichever they are; the test needs at least two.
            foreach (var row in extend.AccountList.Take(2))
            {
                Run(extend.ItemTappedCommand, row);
            }
            Run(extend.ConfirmCommand);
            var pay = Vm<AbacusZFPageViewModel>(AppDriver.WaitFor<AbacusZFPage>());

            GoodsItemForDisplay line = pay.SubContentList.Single();
            // One line for the account fee: 199 per member × 2 members = 398.
            Assert.Equal(("教师账号年费", "199元", 2, 398d), (line.Name, line.DisplayPrice, line.Students.Count, line.TotalPrice));
            // The total carries two decimals and the currency sign.
            Assert.Equal("398.00元", pay.TotalPrice);

            // Function goods are priced per their term ("元/年"), one line per goods.
            var (_, klass) = NewStudentClass(grantVideo: false);
            var batch = OpenBatchSubscribe(klass);
            Run(batch.SubscribeCommand);
            pay = Vm<AbacusZFPageViewModel>(AppDriver.WaitFor<AbacusZFPage>());
            // No goods is held here, so both come as lines: 99 + 49 = 148, shown as "148.00元".
            Assert.Equal(new[] { "99元/年", "49元/年" }, pay.SubContentList.Select(i => i.DisplayPrice));
            Assert.Equal("148.00元", pay.TotalPrice);
        }

        [Fact]
        public void NeeConfirm_NotNow_CreatesNoOrder_Subscribe_RetriesWithForce()
        {
            Account member = NewTeacher(7, 30);
            var extend = OpenExtend();
            Run(extend.ItemTappedCommand, extend.AccountList.Single(a => a.Id == member.Id.ToString()));
            Run(extend.ConfirmCommand);
            var pay = Vm<AbacusZFPageViewModel>(AppDriver.WaitFor<AbacusZFPage>());
            // Orders before the purchase, to show that declining creates none.
            int orders = Locked(() => _state.Orders.Count);

            // Declining the already-subscribed question stops before any order is made.
            HostPlatform.Answers.Enqueue("暂时不");
            Run(pay.PurchaseCommand);
            AppDriver.SawDialog("已订阅且未到期");
            Until(() => !pay.IsLoading);
            Assert.Equal(orders, Locked(() => _state.Orders.Count));

            // With no answer queued the purchase is retried with force; nothing is primed, so the
            // new order fails.
            Run(pay.PurchaseCommand);
            AppDriver.SawDialog("支付未成功(01)");
            Assert.Equal(orders + 1, Locked(() => _state.Orders.Count));
        }

        [Fact]
        public void Unpaid_ShowsNotSucceeded_FailsTheOrder_AndAddsNoTeacher()
        {
            Account free = NewTeacher(0, 0);
            var add = OpenAddTeacher(OpenDeanList(), free);
            Run(add.SaveButtonClickedCommand);
            var pay = Vm<AbacusZFPageViewModel>(AppDriver.WaitFor<AbacusZFPage>());

            // Neither side is primed, so the payment fails.
            Run(pay.PurchaseCommand);

            AppDriver.SawDialog("支付未成功(01)");
            // The server marks the failed order, found by its line holding this teacher.
            Until(() => Locked(() => _state.Orders.Values.Any(o => o.Lines.Any(l => l.members.Contains(free.Id)) && o.Status == "failed")));
            Run(pay.CloseCommand);
            AppDriver.WaitFor<AbacusAddTeacherPage>();
            Until(() => !add.IsLoading);
            // The teacher is still without a team after the failed payment.
            Assert.Equal(0, Locked(() => free.TeamId));
        }

        [Fact]
        public void FailedVerify_ShowsTheServersReason_AndGrantsNothing()
        {
            var (student, klass) = NewStudentClass(grantVideo: false);
            var batch = OpenBatchSubscribe(klass);
            Run(batch.SubscribeCommand);
            var pay = Vm<AbacusZFPageViewModel>(AppDriver.WaitFor<AbacusZFPage>());
            Run(pay.ZhifuTypeCommand, "2");
            // The payment app says paid, the provider that the server asks does not.
            HostPayment.PayNextOrder();
            Run(pay.PurchaseCommand);
            // The server's verify reports the order unpaid, and no grant is made.
            AppDriver.SawDialog("未支付");
            Assert.False(Locked(() => _state.Grants.Any(g => g.UserId == student.Id)));

            Run(pay.PurchaseCommand);
            // Nothing is primed for the second try either, and it fails.
            AppDriver.SawDialog("支付未成功(01)");

            // The payment app reports the failed order paid after all: the server's verify refuses it.
            OnMain(() => pay.OnResult("0", ZhiFuPlatform.WechatPay));

            // The server refuses to verify a failed order even when the app says it was paid.
            AppDriver.SawDialog("订单已失效");
            Assert.False(Locked(() => _state.Grants.Any(g => g.UserId == student.Id)));
            // The pay page stays open after the refusal.
            AppDriver.WaitFor<AbacusZFPage>();
        }

        [Fact]
        public void SelectionChecks_NothingSelected_StopsBeforePricing()
        {
            var (_, klass) = NewStudentClass(grantVideo: false);
            var batch = OpenBatchSubscribe(klass);
            // Every goods is deselected, so the order stops before pricing.
            OnMain(() => batch.GoodsList.ForEach(g => g.Selected = false));
            Run(batch.SubscribeCommand);
            AppDriver.SawDialog("没有选择任何订阅项");

            var extend = OpenExtend();
            // No row has been tapped, so nothing is selected.
            Run(extend.ConfirmCommand);
            AppDriver.SawDialog("没有选择任何教师账号");
            Assert.IsType<AbacusResubscribeTeacherListPage>(AppDriver.Top);

            // The accounts could not be loaded: there is nothing selected either.
            Run(extend.ClosedCommand);
            var list = Vm<AbacusTeacherListPageViewModel>(AppDriver.WaitFor<AbacusTeacherListPage>());
            // The server domain is a shared static, restored in finally for the other tests.
            string domain = CommonConstant.URL_SERVER_DOMAIN;
            try
            {
                // Points requests at a local address the test expects to fail, so the account list
                // never loads.
                CommonConstant.URL_SERVER_DOMAIN = "http://127.0.0.1:9/";
                Run(list.PurchaseCommand);
                var failed = Vm<AbacusResubscribeTeacherListPageViewModel>(AppDriver.WaitFor<AbacusResubscribeTeacherListPage>());
                // Earlier dialogs are cleared under their lock, so the next SawDialog cannot match
                // the earlier identical text.
                lock (HostPlatform.Dialogs)
                {
                    HostPlatform.Dialogs.Clear();
                }
                Run(failed.ConfirmCommand);
                AppDriver.SawDialog("没有选择任何教师账号");
                // When loading fails, AccountList stays null, and confirm treats it as an empty
                // selection.
                Assert.Null(failed.AccountList);
            }
            finally
            {
                CommonConstant.URL_SERVER_DOMAIN = domain;
            }
        }

        // ---- helpers ----

        T Locked<T>(Func<T> read)
        {
            // Reads ServerState under a lock on the same instance, so a read never races the
            // server.
            lock (_state)
            {
                return read();
            }
        }

        /// <summary>A teacher with a fresh phone, in a team (0: none) and with a term of termDays (0: none).</summary>
        Account NewTeacher(int team, int termDays, int points = 0) => Locked(() =>
        {
            int id = _state.NewId();
            // The phone is "1370000" plus the id in four digits, e.g. id 7 gives "13700000007";
            // termDays 0 leaves TermDate null.
            var a = new Account { Id = id, Phone = "1370000" + id.ToString("D4"), Password = "abc123", Name = "测试" + id, TeamId = team, Points = points, TermDate = termDays > 0 ? DateTime.Today.AddDays(termDays) : (DateTime?)null };
            _state.Accounts[id] = a;
            return a;
        });

        /// <summary>
        /// A new class of course 101 owned by owner, optionally holding one student; its name is
        /// returned because the pages find classes by name.
        /// </summary>
        string NewClass(int owner, int student = 0) => Locked(() =>
        {
            int id = _state.NewId();
            var k = new ClassRoom { Id = id, Name = "测试班" + id, OwnerId = owner, CourseId = 101 };
            if (student != 0)
            {
                k.Students.Add(student);
            }
            _state.Classes[id] = k;
            return k.Name;
        });

        /// <summary>A new student in a new class of the dean (course 101), optionally holding its video course.</summary>
        (Account, string) NewStudentClass(bool grantVideo)
        {
            Account student = Locked(() =>
            {
                int id = _state.NewId();
                var a = new Account { Id = id, Phone = "1390000" + id.ToString("D4"), Password = "abc123", Name = "学生" + id, Role = 5 };
                _state.Accounts[id] = a;
                if (grantVideo)
                {
                    // The video grant runs 100 days from today.
                    _state.Grants.Add(new Grant { UserId = id, GoodsId = _state.Goods.Single(g => g.Code == "VIDEO_101").Id, Expires = DateTime.Today.AddDays(100) });
                }
                return a;
            });
            // The class belongs to 1001, the signed-in dean, so it shows on the class tab.
            return (student, NewClass(1001, student.Id));
        }





        /// <summary>
        /// Signs in with the default account and waits until the tab knows it is a dean and has
        /// loaded its classes.
        /// </summary>
        static AbacusToClassPageViewModel SignIn()
        {
            AppDriver.SignIn();
            var tab = Vm<AbacusToClassPageViewModel>(AppDriver.WaitFor<AbacusToClassPage>());
            Until(() => tab.IsDean && tab.ClassList != null);
            return tab;
        }

        static AbacusClassesListPageViewModel OpenDeanList()
        {
            Run(SignIn().DeanCommand);
            var dean = Vm<AbacusClassesListPageViewModel>(AppDriver.WaitFor<AbacusClassesListPage>());
            // An empty SchoolName means the dean's list has not loaded yet.
            Until(() => dean.ExpandedItems != null && dean.SchoolName != "");
            return dean;
        }

        static AbacusTeacherListPageViewModel OpenTeacherList(out AbacusClassesListPageViewModel dean)
        {
            dean = OpenDeanList();
            // The dean page's setting command opens the team's teacher list.
            Run(dean.SettingCommand);
            var list = Vm<AbacusTeacherListPageViewModel>(AppDriver.WaitFor<AbacusTeacherListPage>());
            Until(() => !list.IsLoading && list.TeacherInfos != null);
            return list;
        }

        static AbacusResubscribeTeacherListPageViewModel OpenExtend()
        {
            // The teacher list's purchase command opens the account extension page.
            Run(OpenTeacherList(out _).PurchaseCommand);
            var extend = Vm<AbacusResubscribeTeacherListPageViewModel>(AppDriver.WaitFor<AbacusResubscribeTeacherListPage>());
            Until(() => extend.AccountList != null);
            return extend;
        }

        /// <summary>The add page from the dean's "+", with the teacher found by phone after a wrong number and then by scanning their account code.</summary>
        static AbacusAddTeacherPageViewModel OpenAddTeacher(AbacusClassesListPageViewModel dean, Account teacher)
        {
            Run(dean.AddTeacherCommand);
            var add = Vm<AbacusAddTeacherPageViewModel>(AppDriver.WaitFor<AbacusAddTeacherPage>());
            // A wrong number goes first so its error dialog is checked before the scan.
            OnMain(() => add.TeacherTelephone = "1380000");
            Run(add.SearchCommand);
            AppDriver.SawDialog("请输入正确的手机号！");
            Run(add.ScanCommand);
            var scan = Vm<CodeScanPopupPageViewModel>(AppDriver.WaitFor<CodeScanPopupPage>());
            // A QR scan result carrying the teacher's phone stands for the scanned account code.
            Run(scan.ScanResultCommand, new ZXing.Result(teacher.Phone, null, null, ZXing.BarcodeFormat.QR_CODE));
            AppDriver.WaitFor<AbacusAddTeacherPage>();
            // The scan fills the phone, finds the teacher and allows saving.
            Until(() => add.CanSave && add.TeacherID == teacher.Id.ToString());
            Assert.Equal(teacher.Phone, AppDriver.OnMain(() => add.TeacherTelephone));
            return add;
        }

        /// <summary>Shows the class on the class tab, opens it and runs its batch subscribe.</summary>
        static AbacusBatchSubscribePageViewModel OpenBatchSubscribe(string klass)
        {
            var tab = SignIn();
            // Selects the class by its index in the tab's list; FindIndex gives −1 if the class is
            // missing.
            OnMain(() => tab.Pos = tab.ClassList.FindIndex(c => c.ClassName == klass));
            Run(tab.OpenClassManagerCommand);
            var details = Vm<AbacusDetailedClassPageViewModel>(AppDriver.WaitFor<AbacusDetailedClassPage>());
            // Waits for at least one real student, as IsAdd rows do not count.
            Until(() => details.StudentList?.Any(s => !s.IsAdd) == true);
            Run(details.BatchSubscribeCommand);
            var batch = Vm<AbacusBatchSubscribePageViewModel>(AppDriver.WaitFor<AbacusBatchSubscribePage>());
            Until(() => !batch.IsLoading && batch.StudentList?.Count > 0);
            return batch;
        }

        static void Search(AbacusEditTeacherAccountPageViewModel edit, string phone)
        {
            // The new account is set on the main thread before SearchCommand reads it.
            OnMain(() => edit.NewAccount = phone);
            Run(edit.SearchCommand);
        }
    }
}
