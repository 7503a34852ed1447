// Stand-in for the app's backend: it replaces the PHP service behind
// "mobileqysw.php?m=restqysw&c={controller}&a={action}" that the teacher app talks to and that
// can't be had. ASP.NET Core from the SDK's shared framework; all state lives in memory
// (ServerState, seeded at start) and every reply is computed from it. Protocol: POST with form
// fields (urlencoded or multipart) plus the query string; reply {"code":N,"data":...}
// (0 Success, 1 Error, 2 ErrorParam, 3 NeeConfirm); session cookie PHPSESSID.
// Start: dotnet run --project stubs/Server -- --urls http://127.0.0.1:5080
using System.Text.Encodings.Web;
using System.Text.Json;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;

namespace StubServer
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            var urls = "http://127.0.0.1:5080";
            for (int i = 0; i < args.Length - 1; i++)
            {
                if (args[i] == "--urls")
                {
                    urls = args[i + 1];
                }
            }
            using (var host = ServerHost.Start(urls))
            {
                Console.WriteLine("StubServer listening on " + host.BaseUrl);
                host.WaitForShutdown();
            }
        }
    }

    /// <summary>
    /// The running server. Tests start it in-process on a free port with Start() and read State.
    /// </summary>
    public sealed class ServerHost : IDisposable
    {
        internal static readonly JsonSerializerOptions JsonOptions = new JsonSerializerOptions
        {
            Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping
        };

        WebApplication _app;

        public string BaseUrl { get; private set; }

        public ServerState State { get; } = new ServerState();

        public static ServerHost Start(string urls = "http://127.0.0.1:0")
        {
            var host = new ServerHost();
            var builder = WebApplication.CreateSlimBuilder();
            builder.WebHost.UseUrls(urls);
            builder.Logging.SetMinimumLevel(LogLevel.Warning);
            var app = builder.Build();
            app.MapPost("/mobileqysw.php", host.HandlePost);
            app.MapGet("/mobileqysw.php", ctx => Html(ctx, ctx.Request.Query["c"] == "share" && ctx.Request.Query["a"] == "teacher_agreement"
                ? Pages.TeacherAgreement : null));
            app.MapGet("/agreement.html", ctx => Html(ctx, Pages.Agreement));
            app.MapGet("/privacy.html", ctx => Html(ctx, Pages.Privacy));
            app.MapGet("/code/{code}/{part}", ctx => Html(ctx, Handlers.CodePage(host.State, (string)ctx.Request.RouteValues["code"], (string)ctx.Request.RouteValues["part"])));
            app.MapGet("/upload/{name}", (string name) => host.State.Uploads.TryGetValue(name, out var bytes)
                ? Results.File(bytes, "image/" + Path.GetExtension(name).TrimStart('.')) : Results.NotFound());
            app.StartAsync().GetAwaiter().GetResult();
            host._app = app;
            host.BaseUrl = app.Urls.First().TrimEnd('/') + "/";
            return host;
        }

        public void WaitForShutdown()
        {
            _app.WaitForShutdown();
        }

        public void Stop()
        {
            if (_app != null)
            {
                _app.StopAsync().GetAwaiter().GetResult();
                ((IDisposable)_app).Dispose();
                _app = null;
            }
        }

        public void Dispose()
        {
            Stop();
        }

        static Task Html(HttpContext ctx, string page)
        {
            if (page == null)
            {
                ctx.Response.StatusCode = 404;
                return Task.CompletedTask;
            }
            ctx.Response.ContentType = "text/html; charset=utf-8";
            return ctx.Response.WriteAsync(page);
        }

        async Task HandlePost(HttpContext ctx)
        {
            var fields = new Dictionary<string, string>();
            foreach (var q in ctx.Request.Query)
            {
                fields[q.Key] = q.Value.ToString();
            }
            IFormFileCollection files = null;
            if (ctx.Request.HasFormContentType)
            {
                var form = await ctx.Request.ReadFormAsync();
                foreach (var f in form)
                {
                    fields[f.Key] = f.Value.ToString();
                }
                files = form.Files;
            }
            fields.TryGetValue("c", out var controller);
            fields.TryGetValue("a", out var action);

            Reply reply;
            lock (State)
            {
                var call = new Call(State, ctx, fields, files);
                reply = Handlers.Dispatch(controller + "/" + action, call);
            }
            ctx.Response.ContentType = "application/json; charset=utf-8";
            await ctx.Response.WriteAsync(JsonSerializer.Serialize(new { code = reply.Code, data = reply.Data }, JsonOptions));
        }
    }

    public readonly record struct Reply(int Code, object Data);

    /// <summary>
    /// One request: its fields, the session behind its PHPSESSID cookie, and the state.
    /// </summary>
    public sealed class Call
    {
        readonly HttpContext _ctx;
        readonly Dictionary<string, string> _fields;
        Session _session;

        public Call(ServerState state, HttpContext ctx, Dictionary<string, string> fields, IFormFileCollection files)
        {
            State = state;
            _ctx = ctx;
            _fields = fields;
            Files = files;
            var sid = ctx.Request.Cookies["PHPSESSID"];
            if (sid != null)
            {
                state.Sessions.TryGetValue(sid, out _session);
            }
        }

        public ServerState State { get; }

        public IFormFileCollection Files { get; }

        public string BaseUrl => $"{_ctx.Request.Scheme}://{_ctx.Request.Host}/";

        /// <summary>A field value, trimmed; "" when absent.</summary>
        public string this[string key] => _fields.TryGetValue(key, out var v) && v != null ? v.Trim() : string.Empty;

        public int Int(string key) => int.TryParse(this[key], out var v) ? v : 0;

        /// <summary>The signed-in account, or null.</summary>
        public Account User => _session?.UserId is int id && State.Accounts.TryGetValue(id, out var a) ? a : null;

        /// <summary>The caller's session; a new one (and its cookie) when the caller has none.</summary>
        public Session Session => _session ?? NewSession(null);

        public Session NewSession(int? userId)
        {
            if (_session != null)
            {
                State.Sessions.Remove(_session.Id);
            }
            _session = new Session { Id = Guid.NewGuid().ToString("N"), UserId = userId };
            State.Sessions[_session.Id] = _session;
            _ctx.Response.Cookies.Append("PHPSESSID", _session.Id, new CookieOptions { Path = "/", HttpOnly = true });
            return _session;
        }

        public void EndSession()
        {
            if (_session != null)
            {
                State.Sessions.Remove(_session.Id);
                _session = null;
                _ctx.Response.Cookies.Delete("PHPSESSID", new CookieOptions { Path = "/" });
            }
        }
    }

    /// <summary>
    /// The dispatch table. Each handler file adds its controller's actions; "login" marks the calls
    /// that act for the signed-in user and answer "请先登录" without a session.
    /// </summary>
    public static partial class Handlers
    {
        static readonly Dictionary<string, (bool login, Func<Call, Reply> run)> Table = new Dictionary<string, (bool, Func<Call, Reply>)>();

        static Handlers()
        {
            MapAccount();
            MapCommon();
            MapTeacher();
            MapClass();
            MapPurchase();
        }

        static void Map(string name, bool login, Func<Call, Reply> run) => Table[name] = (login, run);

        public static Reply Dispatch(string name, Call c)
        {
            if (!Table.TryGetValue(name, out var h))
            {
                return Fail("接口不存在：" + name);
            }
            if (h.login && c.User == null)
            {
                return Fail("请先登录");
            }
            return h.run(c);
        }

        static Reply Ok(object data) => new Reply(0, data ?? string.Empty);

        static Reply Fail(string message) => new Reply(1, message);

        static Reply BadParam(string message) => new Reply(2, message);

        static Reply Confirm(string message) => new Reply(3, message);
    }

    static class Pages
    {
        const string Head = "<!DOCTYPE html><html><head><meta charset=\"utf-8\"><meta name=\"viewport\" content=\"width=device-width\"><title>{0}</title></head><body><h3>{0}</h3>{1}</body></html>";

        public static readonly string Agreement = string.Format(Head, "用户服务协议",
            "<p>欢迎使用星河教育教师端。使用本应用即表示您同意遵守本协议。</p><p>您应妥善保管账号和密码，对账号下的操作负责。</p>");

        public static readonly string Privacy = string.Format(Head, "隐私政策",
            "<p>我们仅收集提供服务所需的信息：手机号、姓名、头像以及班级和学生信息。</p><p>这些信息不会提供给第三方。</p>");

        public static readonly string TeacherAgreement = string.Format(Head, "教师用户服务协议",
            "<p>注册教师账号即表示您同意本协议。教师账号需由教务长开通并在有效期内使用。</p>");
    }
}
