// Stand-in backend (replacement of the app's PHP backend): the account/* and common/* calls.
using System.Text;
using System.Text.Json;
using System.Text.RegularExpressions;

namespace StubServer
{
    public static partial class Handlers
    {
        static readonly Regex PhoneFormat = new Regex(@"^1[3-9]\d{9}$");
        static readonly Regex NameFormat = new Regex(@"^[\u4e00-\u9fa5A-Za-z0-9]{2,15}$");
        static readonly Regex PasswordFormat = new Regex(@"^[A-Za-z0-9]{6,20}$");

        static void MapAccount()
        {
            Map("account/login", false, Login);
            Map("account/get_head", false, GetHead);
            Map("account/check_register", false, CheckRegister);
            Map("account/send_msg", false, SendMsg);
            Map("account/check_msg", false, CheckMsg);
            Map("account/add_admin", false, AddAdmin);
            Map("account/reset_password", false, ResetPassword);
            Map("account/exception", false, CrashReport);
        }

        static void MapCommon()
        {
            Map("common/course_list", false, CourseList);
            Map("common/achieve", true, Achieve);
            Map("common/modify_password", true, ModifyPassword);
            Map("common/logout", false, Logout);
            Map("common/set_head", true, SetHead);
            Map("common/feedback", true, Feedback);
            Map("common/message", true, Message);
            Map("common/im_sync", true, ImSync);
            Map("common/code_info", true, CodeInfo);
            Map("common/code_process", true, CodeProcess);
            Map("common/upload", true, Upload);
        }

        static string Base64(string text) => Convert.ToBase64String(Encoding.UTF8.GetBytes(text));

        static string FromBase64(string text) => Encoding.UTF8.GetString(Convert.FromBase64String(text));

        /// <summary>The head URL, null when none is set (so the client keeps its default image).</summary>
        static string Head(Account a) => a.HeadUrl == "" ? null : a.HeadUrl;

        static string Day(DateTime? d) => d.HasValue ? d.Value.ToString("yyyy-MM-dd") : string.Empty;

        // account/login {account, password, role} → LoginInfo {id, account, name, actived, head_url}; new PHPSESSID session.
        static Reply Login(Call c)
        {
            var a = c.State.ByPhone(c["account"], 4);
            if (a == null || a.Password != c["password"])
            {
                return Fail("账号或密码错误");
            }
            c.NewSession(a.Id);
            return Ok(new { id = a.Id.ToString(), account = a.Phone, name = a.Name, actived = a.Active, head_url = Head(a) });
        }

        // account/get_head {account, role} → Base64(UTF8(head_url)), "" when the account or its head is unknown.
        static Reply GetHead(Call c)
        {
            var a = c.State.ByPhone(c["account"], 4);
            return Ok(string.IsNullOrEmpty(a?.HeadUrl) ? "" : Base64(a.HeadUrl));
        }

        // account/check_register {account, role} → "" when the phone may register; error when taken.
        static Reply CheckRegister(Call c)
        {
            if (!PhoneFormat.IsMatch(c["account"]))
            {
                return BadParam("请输入正确的手机号");
            }
            return c.State.ByPhone(c["account"], 4) != null ? Fail("该手机号已注册") : Ok("");
        }

        // account/send_msg {account, role} → ""; a random 6-digit code kept in State.SmsCodes and printed.
        static Reply SendMsg(Call c)
        {
            var phone = c["account"];
            if (!PhoneFormat.IsMatch(phone))
            {
                return BadParam("请输入正确的手机号");
            }
            var code = Random.Shared.Next(0, 1000000).ToString("D6");
            c.State.SmsCodes[phone] = code;
            Console.WriteLine($"短信验证码 {phone}: {code}");
            return Ok("");
        }

        // account/check_msg {account, code} → ""; marks the phone verified in the caller's session.
        static Reply CheckMsg(Call c)
        {
            var phone = c["account"];
            if (!c.State.SmsCodes.TryGetValue(phone, out var code) || code != c["code"])
            {
                return Fail("验证码错误");
            }
            c.State.SmsCodes.Remove(phone);
            c.Session.VerifiedPhone = phone;
            return Ok("");
        }

        // account/add_admin {account, password, name} → ""; registers a teacher (no team, not yet active) for the verified phone.
        static Reply AddAdmin(Call c)
        {
            var phone = c["account"];
            if (c.Session.VerifiedPhone != phone)
            {
                return Fail("手机号未验证，请先获取验证码");
            }
            if (c.State.ByPhone(phone, 4) != null)
            {
                return Fail("该手机号已注册");
            }
            if (!NameFormat.IsMatch(c["name"]))
            {
                return BadParam("名字不正确(须由2-15个汉字、字母、数字组成)");
            }
            if (!PasswordFormat.IsMatch(c["password"]))
            {
                return BadParam("密码格式错误（6-20位字母数字组合）");
            }
            var a = new Account { Id = c.State.NewId(), Phone = phone, Password = c["password"], Name = c["name"] };
            c.State.Accounts[a.Id] = a;
            c.Session.VerifiedPhone = null;
            return Ok("");
        }

        // account/reset_password {account, password, role} → ""; only for the phone verified in this session.
        static Reply ResetPassword(Call c)
        {
            var phone = c["account"];
            if (c.Session.VerifiedPhone != phone)
            {
                return Fail("手机号未验证，请先获取验证码");
            }
            var a = c.State.ByPhone(phone, 4);
            if (a == null)
            {
                return Fail("该账号不存在");
            }
            if (!PasswordFormat.IsMatch(c["password"]))
            {
                return BadParam("密码格式错误（6-20位字母数字组合）");
            }
            a.Password = c["password"];
            c.Session.VerifiedPhone = null;
            return Ok("");
        }

        // account/exception {data, platform, type, user_id, device_*, version_*} → ""; kept in State.CrashReports.
        static Reply CrashReport(Call c)
        {
            c.State.CrashReports.Add(new[] { "data", "platform", "type", "user_id", "device_base", "device_id", "device_brand",
                "device_model", "device_cpu", "device_display", "version_code", "version_name" }.ToDictionary(k => k, k => c[k]));
            return Ok("");
        }

        // common/course_list (no session) → [{id, parent_id, name, level, course_type}]: level 1 series, 2 book type, 3 course.
        static Reply CourseList(Call c)
        {
            return Ok(c.State.Courses.Select(k => new { id = k.Id, parent_id = k.ParentId, name = k.Name, level = k.Level, course_type = k.CourseType }));
        }

        // common/achieve → [{medal_id, medal_level}] of the signed-in user.
        static Reply Achieve(Call c)
        {
            return Ok(c.User.Medals.Select(m => new { medal_id = m.medalId, medal_level = m.level }));
        }

        // common/modify_password {old, new} → ""; error when old is wrong.
        static Reply ModifyPassword(Call c)
        {
            if (c.User.Password != c["old"])
            {
                return Fail("原密码错误");
            }
            if (!PasswordFormat.IsMatch(c["new"]))
            {
                return BadParam("新密码格式错误（6-20位字母数字组合）");
            }
            c.User.Password = c["new"];
            return Ok("");
        }

        // common/logout → ""; ends the session.
        static Reply Logout(Call c)
        {
            c.EndSession();
            return Ok("");
        }

        // common/set_head {head} → ""; stores the head URL (seen by teacher/info, get_head, lists).
        static Reply SetHead(Call c)
        {
            if (c["head"] == "")
            {
                return BadParam("头像地址不能为空");
            }
            c.User.HeadUrl = c["head"];
            return Ok("");
        }

        // common/upload multipart {file1} → the URL it is served at (GET upload/{name}); the file storage
        // of the messaging service (its stand-in uploads head images here).
        static Reply Upload(Call c)
        {
            var file = c.Files?.FirstOrDefault();
            if (file == null)
            {
                return BadParam("没有文件");
            }
            using (var ms = new MemoryStream())
            {
                file.CopyTo(ms);
                var name = c.State.NewId() + Path.GetExtension(file.FileName).ToLowerInvariant();
                c.State.Uploads[name] = ms.ToArray();
                return Ok(c.BaseUrl + "upload/" + name);
            }
        }

        // common/feedback multipart {file1..n, data=Base64(JSON{content, telephone, ...})} → ""; kept in State.Feedbacks.
        static Reply Feedback(Call c)
        {
            Dictionary<string, string> data;
            try
            {
                data = JsonSerializer.Deserialize<Dictionary<string, string>>(FromBase64(c["data"]));
            }
            catch (Exception)
            {
                return BadParam("参数错误");
            }
            if (data == null || !data.TryGetValue("content", out var content) || string.IsNullOrWhiteSpace(content))
            {
                return BadParam("反馈意见不能为空");
            }
            var files = new Dictionary<string, byte[]>();
            foreach (var f in c.Files?.ToList() ?? new List<Microsoft.AspNetCore.Http.IFormFile>())
            {
                using (var ms = new MemoryStream())
                {
                    f.CopyTo(ms);
                    files[f.Name + ":" + f.FileName] = ms.ToArray();
                }
            }
            c.State.Feedbacks.Add(new Dictionary<string, object> { ["user_id"] = c.User.Id, ["data"] = data, ["files"] = files });
            return Ok("");
        }

        // common/message {id} → [ServerCommonMessage {id, type, from_user, send_time, content}] (that message, now read by the
        // caller, or all when id is empty; only those for every user or for the caller); content is the
        // CommonMessageContentDetails JSON {content_type:1, display_content, attach_data:URL} when the message has a link.
        static Reply Message(Call c)
        {
            c.State.Messages.Where(m => m.Id.ToString() == c["id"]).ToList().ForEach(m => c.State.ReadMessages.Add((c.User.Id, m.Id)));
            var list = c.State.Messages.Where(m => m.IsFor(c.User.Id) && (c["id"] == "" || m.Id.ToString() == c["id"])).Select(m => new
            {
                id = m.Id,
                type = m.Type,
                from_user = m.FromUser,
                send_time = m.SendTime,
                content = m.Link == "" ? m.Text : JsonSerializer.Serialize(new { content_type = 1, display_content = m.Text, attach_data = c.BaseUrl + m.Link }, ServerHost.JsonOptions)
            });
            return Ok(list);
        }

        // common/im_sync {remove:<session id>, optional} → {sessions:[MessageListItem {session_id, message_type, attach_data, avatar,
        // from_name, from_time, outline, is_unread}], updates:[class id]}: what the IM service holds for the caller, oldest first (the
        // notices for everyone or for the caller not removed, "m<id>", type 10001; the pending requests to the caller as dean,
        // "r<id>", type 10002), and the classes whose students others changed since the last call. Removing "m<id>" drops that
        // notice for the caller.
        static Reply ImSync(Call c)
        {
            var me = c.User.Id;
            c.State.Messages.Where(m => "m" + m.Id == c["remove"]).ToList().ForEach(m => c.State.RemovedMessages.Add((me, m.Id)));
            var sessions = c.State.Messages.Where(m => m.IsFor(me) && !c.State.RemovedMessages.Contains((me, m.Id)))
                .Select(m => new { session_id = "m" + m.Id, message_type = 10001, attach_data = m.Id.ToString(), avatar = (string)null, from_name = m.FromUser, from_time = m.SendTime, outline = m.Text, is_unread = !c.State.ReadMessages.Contains((me, m.Id)) })
                .Concat(c.State.Requests.Where(r => r.DeanId == me && r.Status == 0).Select(r => (r, a: c.State.Accounts[r.RequesterId])).Select(x =>
                    new { session_id = "r" + x.r.Id, message_type = 10002, attach_data = x.r.Id.ToString(), avatar = Head(x.a), from_name = x.a.Name, from_time = x.r.SendTime, outline = x.r.Detail, is_unread = true }))
                .OrderBy(x => x.from_time).ToList();
            var updates = c.State.StudentUpdates.Where(u => u.userId == me).Select(u => u.classId).Distinct().ToList();
            c.State.StudentUpdates.RemoveAll(u => u.userId == me);
            return Ok(new { sessions, updates });
        }
    }
}
