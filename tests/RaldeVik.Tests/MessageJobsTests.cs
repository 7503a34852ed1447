/*
 * Drives the teacher app end to end against the shared test server for the message jobs. Each test
 * seeds notices, classes or class requests into ServerState and signs in through AppDriver. It
 * waits until the session reaches GlobalData.Current.MessageList, then acts through view-model
 * commands. Finally it checks both what the screen shows and what the server recorded. Session ids
 * are the server id with an "m" prefix for notices and "r" for class requests. App state is read
 * only through OnMain or inside Until, and server state only inside Locked.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Windows.Input;
using RaldeVik.Shared;
using RaldeVik.Shared.Interface;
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

    // The message list, system notices, the dean's approval of class requests, and students
    // changed by the server. Messages come from the server through the IM stand-in's feed; each test
    // makes the notices, classes and requests it uses.
    [Collection(ServerCollection.Name)]
    public class MessageJobsTests
    {
        /// <summary>
        /// This is the text a message page shows when the server no longer returns the notice, or
        /// the request is already handled.
        /// </summary>
        const string Hint = "提示：获取信息失败，可能已过期或已处理，请删除该信息（或关闭窗口自动删除）";
        readonly ServerState _state;

        public MessageJobsTests(ServerFixture fixture)
        {
            // Every test in the collection uses one server, so its state persists across tests.
            // That is why each test makes its own records with fresh ids.
            _state = fixture.Server.State;
        }

        // ---- the jobs ----

        [Fact]
        public void MessageList_ShowsTheServersNotices_WithTheUnreadCount_ASwipeDeletes_AndCloseReturns()
        {
            int id = Notice("新学期排课通知", ServerState.Now);
            var tab = SignIn("13800000002");
            var list = OpenList(tab, "m" + id);
            MessageListItem item = Session("m" + id);
            Assert.Equal(("系统", "新学期排课通知", true), (item.FromName, item.Outline, item.IsUnread));
            // ShowMessage stays false while the list holds sessions. It turns true once the list
            // is empty.
            Assert.False(AppDriver.OnMain(() => list.ShowMessage));
            int unread = AppDriver.OnMain(() => GlobalData.Current.NewMessageCount);
            // The badge count must equal the number of unread sessions in the shared list.
            Assert.Equal(AppDriver.OnMain(() => GlobalData.Current.MessageList.Count(x => x.IsUnread)), unread);

            // The ids are copied to a list first, because each delete changes the collection being
            // read.
            foreach (string session in AppDriver.OnMain(() => GlobalData.Current.MessageList.Select(x => x.SessionId).ToList()))
            {
                Run(list.DeleteMessageCommand, session);
            }
            Assert.True(AppDriver.OnMain(() => list.ShowMessage));
            Assert.Equal(0, AppDriver.OnMain(() => GlobalData.Current.NewMessageCount));
            // Deletion reaches the server in the background, so the test polls until the server
            // records it.
            Until(() => Locked(() => _state.RemovedMessages.Contains((1002, id))));

            // The list is left once through its Closed command and once by the back key, so both
            // ways of leaving are checked.
            Run(list.ClosedCommand);
            AppDriver.WaitFor<AbacusToClassPage>();
            OpenList(tab, null);
            HostTouch.Run("back");
            AppDriver.WaitFor<AbacusToClassPage>();
            // Neither closed list still listens to the shared one.
            var handlers = (Delegate)typeof(System.Collections.ObjectModel.ObservableCollection<MessageListItem>)
                .GetField("CollectionChanged", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(GlobalData.Current.MessageList);
            Assert.DoesNotContain(handlers.GetInvocationList(), d => d.Target is MessageListPageViewModel);
        }

        [Fact]
        public void Notice_LoadsFromTheServer_IsMarkedRead_AndItsLinkOpensTheWebPage()
        {
            int id = Notice("家长会安排", ServerState.Now, "agreement.html");
            var list = OpenList(SignIn("13800000002"), "m" + id);
            var notice = Open(list, "m" + id);

            // CanNavigate is true because the notice was seeded with a link.
            Assert.Equal(("系统通知", "系统", "家长会安排", true), AppDriver.OnMain(() => (notice.Title, notice.FromAccount, notice.Content, notice.CanNavigate)));
            // Opening the notice marks the session read in the app. It also reports the read to
            // the server.
            Assert.False(Session("m" + id).IsUnread);
            Assert.Contains((1002, id), Locked(() => _state.ReadMessages.ToList()));

            Run(notice.OperateCommand);
            var web = Vm<WebPageViewModel>(AppDriver.WaitFor<WebPage>());
            // The web page gets the notice's link appended to the server domain.
            Assert.Equal(CommonConstant.URL_SERVER_DOMAIN + "agreement.html", AppDriver.OnMain(() => web.Url));
        }

        [Fact]
        public void ATeachersDeleteRequest_ApprovedByTheDean_RemovesTheClass_TheSession_AndItsUnreadMark()
        {
            ClassRoom k = NewClass("待删" + _state.NewId());
            SignIn("13800000002");
            // The teacher's own delete call creates a pending request on the server. The request's
            // id gives the "r" session that the dean receives.
            Assert.Equal(RequestResultCode.Success, RestService.SendRequest(new Dictionary<string, string> { { "cid", k.Id.ToString() } }, "class", "delete").Result.Code);
            string session = "r" + Locked(() => _state.Requests.Single(r => r.ClassId == k.Id).Id);

            // SignIn with no phone switches to the dean's account, the same one AsDean logs in
            // with.
            var list = OpenList(SignIn(), session);
            int unread = AppDriver.OnMain(() => GlobalData.Current.NewMessageCount);
            var request = Open(list, session);
            Assert.Equal($"李老师申请删除班级【{k.Name}】", AppDriver.OnMain(() => request.Content));
            // NeedChoose means the page offers approve and refuse.
            Assert.True(AppDriver.OnMain(() => request.NeedChoose));
            Run(request.YesCommand);
            // Approval first asks for confirmation. The page then returns to the list, and the
            // session is removed there.
            AppDriver.SawDialog("班级删除后将无法恢复，确定批准吗？");
            AppDriver.WaitFor<MessageListPage>();
            Until(() => Find(session) == null);
            // Dropping the approved session lowers the badge by exactly one.
            Assert.Equal(unread - 1, AppDriver.OnMain(() => GlobalData.Current.NewMessageCount));

            var tab = SignIn("13800000002");
            Until(() => tab.ClassList != null);
            Assert.DoesNotContain(AppDriver.OnMain(() => tab.ClassList), c => c.Id == k.Id);
            // the teacher hears of the decision: an unread notice from the dean
            Until(() => GlobalData.Current.MessageList.Any(x => x.Outline == $"李老师申请删除班级【{k.Name}】：已批准" && x.IsUnread && x.FromName == "张老师"));
        }

        [Fact]
        public void StudentsChangedBySomeoneElse_ReloadTheOpenClassDetails()
        {
            ClassRoom k = NewClass("推送" + _state.NewId());
            var tab = SignIn("13800000002");
            Until(() => tab.ClassList != null && tab.ClassList.Any(c => c.Id == k.Id));
            // Pos selects which class the manager command opens.
            OnMain(() => tab.Pos = tab.ClassList.FindIndex(c => c.Id == k.Id));
            Run(tab.OpenClassManagerCommand);
            var details = Vm<AbacusDetailedClassPageViewModel>(AppDriver.WaitFor<AbacusDetailedClassPage>());
            Until(() => details.StudentList != null && details.ClassInfo?.Id == k.Id);

            // The dean, signed in elsewhere, adds a student who holds a card for the course.
            int student = Locked(() =>
            {
                var a = new Account { Id = _state.NewId(), Phone = "13500009999", Name = "小华", Role = 5 };
                _state.Accounts[a.Id] = a;
                _state.Activations.Add((a.Id, 101));
                return a.Id;
            });
            // This is a raw HTTP call with its own cookies, so the app never makes the change
            // itself. The reply is only checked for a quoted zero.
            Assert.Contains("\"0\"", AsDean("class/man_student", ("uid", student.ToString()), ("ope", "1"), ("cid", k.Id.ToString())));
            // The open details page must reload its student list by itself once the server reports
            // the change.
            Until(() => details.StudentList.Any(s => s.Remark == "小华"));
        }

        // ---- rules and branches ----

        [Fact]
        public void OnlyNoticesAndClassRequests_OpenTheSystemPage()
        {
            var list = OpenList(SignIn(), null);
            // Sessions are pushed through the observer directly, bypassing the server feed. This
            // lets each session type be tried with empty attach data.
            var observer = (ServerMessageObserver)DependencyService.Get<IMessagingManager>().MessageObserver;
            foreach (SessionType type in new[] { SessionType.P2P, SessionType.Team, SessionType.SystemNotify, SessionType.RequestAdmin })
            {
                string session = "t" + _state.NewId();
                OnMain(() => observer.OnSession(new MessageListItem { SessionId = session, MessageType = type, AttachData = "", Outline = "本地通知", FromTime = ServerState.Now }));
                Run(list.OpenMessageCommand, session);
                // Only system notices and class requests open SystemMessagePage. The other types
                // leave the list on top.
                if (type == SessionType.SystemNotify || type == SessionType.RequestAdmin)
                {
                    Run(Vm<SystemMessagePageViewModel>(AppDriver.WaitFor<SystemMessagePage>()).ClosedCommand);
                    AppDriver.WaitFor<MessageListPage>();
                }
                else
                {
                    // Nothing should open, so the test waits a fixed time and then checks that the
                    // top page is unchanged.
                    Thread.Sleep(500);
                    Assert.IsType<MessageListPage>(AppDriver.Top);
                }
            }
        }

        [Fact]
        public void SendTime_InSecondsOrMilliseconds_ShowsTheSameLocalTime()
        {
            long seconds = 1700000000;
            // The same instant is stored once in seconds (1700000000) and once in milliseconds
            // (1700000000000). Both must render as the same local time.
            int s = Notice("秒", seconds), ms = Notice("毫秒", seconds * 1000);
            var list = OpenList(SignIn("13800000002"), "m" + ms);
            string expected = DateTimeOffset.FromUnixTimeSeconds(seconds).LocalDateTime.ToString("yyyy年MM月dd日 HH:mm");
            foreach (int id in new[] { s, ms })
            {
                var notice = Open(list, "m" + id);
                Assert.Equal(expected, AppDriver.OnMain(() => notice.DisplayTime));
                Run(notice.ClosedCommand);
                AppDriver.WaitFor<MessageListPage>();
            }
        }

        [Fact]
        public void WhatTheServerNoLongerHas_ShowsTheHint_AndClosingDeletesTheSession()
        {
            int id = Notice("过期通知", ServerState.Now);
            ClassRequest handled = NewRequest(2);
            var list = OpenList(SignIn(), "r" + handled.Id);
            Until(() => Find("m" + id) != null);
            // The notice is removed and the request marked handled only after the sessions
            // arrived. So the list still holds both while the server no longer serves them.
            Locked(() => _state.Messages.RemoveAll(m => m.Id == id));
            Locked(() => handled.Status = 1);

            foreach (string session in new[] { "m" + id, "r" + handled.Id })
            {
                var page = Open(list, session);
                // The title follows the prefix. Both pages show the hint and offer no choice.
                Assert.Equal((session[0] == 'm' ? "系统通知" : "教务信息", Hint, false), AppDriver.OnMain(() => (page.Title, page.Content, page.NeedChoose)));
                Run(page.ClosedCommand);
                AppDriver.WaitFor<MessageListPage>();
                // Closing the page deletes a session the server could not load.
                Assert.Null(Session(session));
            }
        }

        [Fact]
        public void Approval_ThinkAgainSendsNothing_RefusingKeepsTheClass_AndAServerErrorKeepsThePage()
        {
            // Op code 3 is the delete request, whose confirmation warns the class cannot be
            // restored. The transfer request uses op code 2.
            ClassRequest delete = NewRequest(3), transfer = NewRequest(2);
            var list = OpenList(SignIn(), "r" + delete.Id);

            var page = Open(list, "r" + delete.Id);
            // Queues the answer for the next dialog so the think-again button is chosen and
            // approval is abandoned.
            HostPlatform.Answers.Enqueue("再想想");
            Run(page.YesCommand);
            AppDriver.SawDialog("班级删除后将无法恢复");
            Thread.Sleep(500);
            // A status still at 0 after the pause shows nothing was sent.
            Assert.Equal(0, Locked(() => delete.Status));
            Run(page.NoCommand);
            AppDriver.WaitFor<MessageListPage>();
            // Refusing sets status 2 and keeps the class. It also sends the requester exactly one
            // refusal notice.
            Assert.Equal(2, Locked(() => delete.Status));
            Assert.True(Locked(() => _state.Classes.ContainsKey(delete.ClassId)));
            Assert.Single(Locked(() => _state.Messages.Where(m => m.ToUserId == delete.RequesterId && m.Text == delete.Detail + "：已拒绝").ToList()));
            Assert.Null(Session("r" + delete.Id));

            Until(() => Find("r" + transfer.Id) != null);
            page = Open(list, "r" + transfer.Id);
            // The request is marked refused on the server after the page loaded, so approving it
            // now gets the server's error.
            Locked(() => transfer.Status = 2);
            Run(page.YesCommand);
            AppDriver.SawDialog("错误|该申请不存在或已处理");
            // On an error the page stays open and the session stays in the list.
            Assert.IsType<SystemMessagePage>(AppDriver.Top);
            Assert.NotNull(Session("r" + transfer.Id));
        }

        // ---- helpers ----





        T Locked<T>(Func<T> read)
        {
            // Every read or write of server state in these tests goes through this lock on _state.
            lock (_state)
            {
                return read();
            }
        }

        /// <summary>The session in the list; on the main thread (inside Until) only.</summary>
        static MessageListItem Find(string id) => GlobalData.Current.MessageList.FirstOrDefault(x => x.SessionId == id);

        /// <summary>
        /// Find must run on the main thread, so this wraps it in OnMain for use outside Until.
        /// </summary>
        static MessageListItem Session(string id) => AppDriver.OnMain(() => Find(id));

        /// <summary>
        /// The default phone is the dean's account.
        /// </summary>
        static AbacusToClassPageViewModel SignIn(string phone = "13800000001")
        {
            AppDriver.SignIn(phone);
            return Vm<AbacusToClassPageViewModel>(AppDriver.WaitFor<AbacusToClassPage>());
        }

        /// <summary>Opens the message list from the class tab's envelope once the feed has delivered the session.</summary>
        static MessageListPageViewModel OpenList(AbacusToClassPageViewModel tab, string session)
        {
            // Waiting for the session first means the list opens with it already present. A null
            // session skips the wait.
            if (session != null)
            {
                Until(() => Find(session) != null);
            }
            Run(tab.MessageCommand);
            return Vm<MessageListPageViewModel>(AppDriver.WaitFor<MessageListPage>());
        }

        static SystemMessagePageViewModel Open(MessageListPageViewModel list, string session)
        {
            Run(list.OpenMessageCommand, session);
            var page = Vm<SystemMessagePageViewModel>(AppDriver.WaitFor<SystemMessagePage>());
            // Content loads from the server after the page opens. So the helper returns only once
            // loading has ended and Content is set.
            Until(() => !page.IsLoading && page.Content != null);
            return page;
        }

        int Notice(string text, long sendTime, string link = "") => Locked(() =>
        {
            // Seeded as type 1 from the system sender, which the list shows as a system notice.
            var m = new ServerMessage { Id = _state.NewId(), Type = 1, FromUser = "系统", SendTime = sendTime, Text = text, Link = link };
            _state.Messages.Add(m);
            return m.Id;
        });

        ClassRoom NewClass(string name) => Locked(() =>
        {
            // Owned by account 1002, the same id NewRequest records as the requester, and tied to
            // course 101.
            var k = new ClassRoom { Id = _state.NewId(), Name = name, OwnerId = 1002, CourseId = 101 };
            _state.Classes[k.Id] = k;
            return k;
        });

        /// <summary>李老师's pending request to the dean about a class of its own.</summary>
        ClassRequest NewRequest(int opCode)
        {
            ClassRoom k = NewClass("申请" + _state.NewId());
            return Locked(() =>
            {
                // Status is left at its default, so the request starts pending. Account 1001 is
                // set as both the dean and the receiving teacher.
                var r = new ClassRequest { Id = _state.NewId(), OpCode = opCode, ClassId = k.Id, RequesterId = 1002, DeanId = 1001, ToTeacherId = 1001, Detail = "李老师申请处理班级【" + k.Name + "】", SendTime = ServerState.Now };
                _state.Requests.Add(r);
                return r;
            });
        }

        /// <summary>The dean's call from another device: its own session, not the app's.</summary>
        static string AsDean(string call, params (string key, string value)[] fields)
        {
            using (var http = new HttpClient(new HttpClientHandler { CookieContainer = new CookieContainer() }))
            {
                // The call name in "c/a" form is split into the c and a query parameters of the
                // endpoint.
                string Post(string ca, IEnumerable<(string, string)> f) => http.PostAsync($"{CommonConstant.URL_SERVER_DOMAIN}mobileqysw.php?m=restqysw&c={ca.Split('/')[0]}&a={ca.Split('/')[1]}",
                    new FormUrlEncodedContent(f.Select(x => new KeyValuePair<string, string>(x.Item1, x.Item2)))).Result.Content.ReadAsStringAsync().Result;
                // Logs in as the dean with role 4 first. The reply is ignored; only the session
                // cookie it leaves in the container matters for the second call.
                Post("account/login", new[] { ("account", "13800000001"), ("password", "abc123"), ("role", "4") });
                return Post(call, fields);
            }
        }
    }
}
