// Stand-in backend state (part of the replacement of the app's PHP backend): the in-memory data
// the stub server answers from, and its seed. Nothing is persisted.
namespace StubServer
{
    public class Session
    {
        public string Id;
        public int? UserId;
        public string VerifiedPhone;
    }

    public class Account
    {
        public int Id;
        public string Phone;
        public string Password;
        public int Role = 4;                // 4 teacher, 5 student
        public string Name;
        public string HeadUrl = string.Empty;
        public int Points;
        public DateTime? TermDate;          // teacher account expiry; active while not passed
        public int TeamId;                  // 0 when not in a team
        public List<(int medalId, int level)> Medals = new List<(int, int)>();

        public bool Active => TermDate.HasValue && TermDate.Value.Date >= DateTime.Today;
    }

    public class Team
    {
        public int Id;
        public string Name;
        public int DeanId;
    }

    public class Course
    {
        public int Id;
        public int ParentId;
        public string Name;
        public int Level;                   // 1 series, 2 book type, 3 course
        public int CourseType;              // 1 abacus (class statistics)
    }

    public class ClassRoom
    {
        public int Id;
        public string Name;
        public int OwnerId;
        public int CourseId;
        public List<int> Students = new List<int>();
        public int Unit = 1;                // current unit (class statistics)
    }

    /// <summary>A student's figures in one unit of a course (class statistics).</summary>
    public class UnitFigures
    {
        public int Practice;                // daily practice runs
        public int Video;                   // videos watched
        public int A;                       // marks A
        public int APlus;                   // marks A+
    }

    /// <summary>A QR code printed on a worksheet or shown by the desktop client (the scan tab).</summary>
    public class ScanCode
    {
        public int Operation;               // CodeOperationType: 10 desktop login, 20/21 teacher answers, 30-80 student codes
        public string Title;
        public string Content = string.Empty;
        public List<(int id, List<(string prefix, string content, string suffix)> blanks)> Answers = new List<(int, List<(string, string, string)>)>();
        public string Question = string.Empty;      // text of the question page; "" when none
        public string Analysis = string.Empty;      // text of the analysis picture page; "" when none
        public string Video = string.Empty;         // text of the video page; "" when none
        public int UsedBy;                  // desktop login: the teacher who confirmed it
    }

    public class Card
    {
        public string No;
        public string Password;
        public string Code;
        public int CourseId;
        public int UsedBy;
    }

    public class Goods
    {
        public int Id;
        public string Code;
        public string Name;
        public bool IsSuit;
        public int ValidTime;               // days
        public int Price;                   // fen
        public int CourseId;                // 0: teacher-account goods
    }

    public class Grant
    {
        public int UserId;
        public int GoodsId;
        public DateTime Expires;
    }

    public class Order
    {
        public string No;
        public string Platform;             // "A" alipay, "W" wxpay
        public int BuyerId;
        public List<(Goods goods, List<int> members)> Lines = new List<(Goods, List<int>)>();
        public int Amount;                  // fen
        public string Status = "created";   // created, paid, failed
    }

    public class ClassRequest
    {
        public int Id;
        public int OpCode;                  // 1 upgrade, 2 transfer, 3 delete
        public int ClassId;
        public int RequesterId;
        public int DeanId;
        public int ToTeacherId;
        public int NewCourseId;
        public string Detail;
        public long SendTime;
        public int Status;                  // 0 pending, 1 approved, 2 refused
    }

    public class ServerMessage
    {
        public int Id;
        public int Type;                    // 1 system, 2 user
        public string FromUser;
        public long SendTime;
        public string Text;
        public string Link;                 // page under the server's domain; "" for plain text
        public int ToUserId;                // the one user it is for; 0 for every user

        public bool IsFor(int userId) => ToUserId == 0 || ToUserId == userId;
    }

    public class ServerState
    {
        int _seq = 2000;

        public readonly Dictionary<string, Session> Sessions = new Dictionary<string, Session>();
        public readonly Dictionary<int, Account> Accounts = new Dictionary<int, Account>();
        public readonly Dictionary<int, Team> Teams = new Dictionary<int, Team>();
        public readonly List<Course> Courses = new List<Course>();
        public readonly Dictionary<int, ClassRoom> Classes = new Dictionary<int, ClassRoom>();
        public readonly List<Card> Cards = new List<Card>();
        public readonly HashSet<(int studentId, int courseId)> Activations = new HashSet<(int, int)>();
        public readonly List<Goods> Goods = new List<Goods>();
        public readonly List<Grant> Grants = new List<Grant>();
        public readonly Dictionary<string, Order> Orders = new Dictionary<string, Order>();
        /// <summary>The payment providers' stand-in, asked by the verify calls.</summary>
        public readonly PaymentProvider Payments = new PaymentProvider();
        /// <summary>Teacher seats paid by a dean for a teacher not yet in the team (teacher/add uses one).</summary>
        public readonly HashSet<(int deanId, int teacherId)> PaidSeats = new HashSet<(int, int)>();
        public readonly List<ClassRequest> Requests = new List<ClassRequest>();
        public readonly List<ServerMessage> Messages = new List<ServerMessage>();
        /// <summary>The notices each user has read (common/message {id}) or removed from the message list (common/im_sync).</summary>
        public readonly HashSet<(int userId, int messageId)> ReadMessages = new HashSet<(int, int)>(), RemovedMessages = new HashSet<(int, int)>();
        /// <summary>Classes whose students someone else changed, for their owner's IM feed (ClassStudentUpdate).</summary>
        public readonly List<(int userId, int classId)> StudentUpdates = new List<(int, int)>();
        /// <summary>The last SMS code sent to each phone (the SMS gateway's stand-in).</summary>
        public readonly Dictionary<string, string> SmsCodes = new Dictionary<string, string>();
        public readonly List<Dictionary<string, object>> Feedbacks = new List<Dictionary<string, object>>();
        public readonly List<Dictionary<string, string>> CrashReports = new List<Dictionary<string, string>>();
        public readonly Dictionary<string, byte[]> Uploads = new Dictionary<string, byte[]>();
        /// <summary>Class statistics per student, course and unit; a missing entry counts as zeros.</summary>
        public readonly Dictionary<(int studentId, int courseId, int unit), UnitFigures> Figures = new Dictionary<(int, int, int), UnitFigures>();
        public readonly Dictionary<string, ScanCode> Codes = new Dictionary<string, ScanCode>();

        /// <summary>Units of every course (class/unit_info's max_unit_num).</summary>
        public const int CourseUnits = 10;

        public ServerState()
        {
            Seed();
        }

        public int NewId() => ++_seq;

        public static long Now => DateTimeOffset.UtcNow.ToUnixTimeSeconds();

        public Account Teacher(int id) => Accounts.TryGetValue(id, out var a) && a.Role == 4 ? a : null;

        public Account ByPhone(string phone, int role) => Accounts.Values.FirstOrDefault(a => a.Phone == phone && a.Role == role);

        public Team TeamOf(Account a) => a != null && Teams.TryGetValue(a.TeamId, out var t) ? t : null;

        public bool IsDean(Account a) => TeamOf(a)?.DeanId == a?.Id;

        public Course Course(int id) => Courses.FirstOrDefault(c => c.Id == id);

        /// <summary>"series book course", e.g. "珠心算 启蒙篇 上册".</summary>
        public string CourseName(int id)
        {
            var names = new List<string>();
            for (var c = Course(id); c != null; c = Course(c.ParentId))
            {
                names.Insert(0, c.Name);
            }
            return string.Join(" ", names);
        }

        void Seed()
        {
            // Course tree: series (level 1), book types (2), courses (3).
            void AddCourse(int id, int parent, string name, int level, int type) =>
                Courses.Add(new Course { Id = id, ParentId = parent, Name = name, Level = level, CourseType = type });
            AddCourse(1, 0, "珠心算", 1, 1);
            AddCourse(11, 1, "启蒙篇", 2, 1);
            AddCourse(101, 11, "上册", 3, 1);
            AddCourse(102, 11, "下册", 3, 1);
            AddCourse(12, 1, "提高篇", 2, 1);
            AddCourse(103, 12, "上册", 3, 1);
            AddCourse(104, 12, "下册", 3, 1);
            AddCourse(2, 0, "数学思维", 1, 2);
            AddCourse(21, 2, "基础教材", 2, 2);
            AddCourse(201, 21, "第一册", 3, 2);
            AddCourse(202, 21, "第二册", 3, 2);
            AddCourse(22, 2, "拓展教材", 2, 2);
            AddCourse(203, 22, "第一册", 3, 2);

            Teams[7] = new Team { Id = 7, Name = "星河教育", DeanId = 1001 };
            void AddAccount(int id, string phone, string name, int role, int team, int points, int termDays) =>
                Accounts[id] = new Account
                {
                    Id = id, Phone = phone, Password = "abc123", Name = name, Role = role, TeamId = team, Points = points,
                    TermDate = termDays > 0 ? DateTime.Today.AddDays(termDays) : (DateTime?)null
                };
            AddAccount(1001, "13800000001", "张老师", 4, 7, 20, 365);
            AddAccount(1002, "13800000002", "李老师", 4, 7, 5, 180);
            AddAccount(1003, "13800000003", "王老师", 4, 0, 0, 0);
            AddAccount(1101, "13900000001", "小明", 5, 0, 30, 0);
            AddAccount(1102, "13900000002", "小红", 5, 0, 10, 0);
            AddAccount(1103, "13900000003", "小刚", 5, 0, 15, 0);
            Accounts[1001].Medals.AddRange(new[] { (8, 2), (10, 1) });

            Classes[12] = new ClassRoom { Id = 12, Name = "启蒙一班", OwnerId = 1001, CourseId = 101, Students = { 1101 } };
            Classes[13] = new ClassRoom { Id = 13, Name = "启蒙二班", OwnerId = 1002, CourseId = 101, Students = { 1103 } };
            Classes[14] = new ClassRoom { Id = 14, Name = "思维一班", OwnerId = 1001, CourseId = 201 };

            Cards.Add(new Card { No = "80000000", Password = "654321", Code = "CARD80000000", CourseId = 101, UsedBy = 1101 });
            Cards.Add(new Card { No = "80000002", Password = "654321", Code = "CARD80000002", CourseId = 101, UsedBy = 1103 });
            Cards.Add(new Card { No = "80000001", Password = "123456", Code = "CARD80000001", CourseId = 101 });
            Activations.Add((1101, 101));
            Activations.Add((1103, 101));

            Goods.Add(new Goods { Id = 1, Code = "TEACHER_YEAR", Name = "教师账号年费", ValidTime = 365, Price = 19900 });
            foreach (var course in Courses.Where(c => c.Level == 3))
            {
                Goods.Add(new Goods { Id = NewId(), Code = "VIDEO_" + course.Id, Name = "视频课", ValidTime = 365, Price = 9900, CourseId = course.Id });
                Goods.Add(new Goods { Id = NewId(), Code = "PRACTICE_" + course.Id, Name = "每日一练", ValidTime = 365, Price = 4900, CourseId = course.Id });
                Goods.Add(new Goods { Id = NewId(), Code = "SUIT_" + course.Id, Name = "全套课程", IsSuit = true, ValidTime = 365, Price = 12900, CourseId = course.Id });
            }

            Grants.Add(new Grant { UserId = 1101, GoodsId = Goods.First(g => g.Code == "VIDEO_101").Id, Expires = DateTime.Today.AddDays(200) });

            Messages.Add(new ServerMessage
            {
                Id = 55, Type = 1, FromUser = "系统", SendTime = Now - 3600,
                Text = "欢迎使用星河教育教师端，请阅读用户服务协议", Link = "agreement.html"
            });

            // Class statistics of the seeded students in course 101 (units 1-3).
            void SetFigures(int student, int unit, int practice, int video, int a, int aPlus) =>
                Figures[(student, 101, unit)] = new UnitFigures { Practice = practice, Video = video, A = a, APlus = aPlus };
            SetFigures(1101, 1, 12, 3, 8, 4);
            SetFigures(1101, 2, 9, 2, 6, 2);
            SetFigures(1101, 3, 4, 0, 2, 1);
            SetFigures(1103, 1, 15, 4, 7, 6);
            SetFigures(1103, 2, 6, 1, 5, 3);

            // Scan-tab codes: one per operation the teacher app handles, and a student's.
            List<(string, string, string)> Blanks(params (string, string, string)[] blanks) => blanks.ToList();
            Codes["XH-LOGIN-0001"] = new ScanCode { Operation = 10, Title = "电脑端登录", Content = "星河教育电脑端请求使用您的账号登录" };
            Codes["XH-ANSWER-0101"] = new ScanCode
            {
                Operation = 20, Title = "启蒙篇上册 第1课 例题",
                Answers = { (1, Blanks(("", "x^2", ""))) },
                Question = "例题：边长为x的正方形，面积是多少？", Analysis = "解析：正方形面积等于边长乘边长。", Video = "视频：第1课 例题讲解"
            };
            Codes["XH-ANSWERS-0102"] = new ScanCode
            {
                Operation = 21, Title = "启蒙篇上册 第1单元 课后练习",
                Answers = { (1, Blanks(("", "25", ""))), (2, Blanks(("约", "3.5", "cm"), ("", "\\frac{1}{2}", ""))), (3, Blanks(("", "108", "个"))) },
                Analysis = "解析：第2题先估算再计算。"
            };
            Codes["XH-HOMEWORK-0103"] = new ScanCode { Operation = 30, Title = "启蒙篇上册 第1课 作业", Answers = { (1, Blanks(("", "36", ""))) } };
        }
    }
}
