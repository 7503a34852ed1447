// Stand-in backend (replacement of the app's PHP backend): the teacher/* calls (the signed-in
// teacher, the dean's team and its members).
namespace StubServer
{
    public static partial class Handlers
    {
        static void MapTeacher()
        {
            Map("teacher/class_list", true, ClassList);
            Map("teacher/is_admin", true, c => Ok(c.State.IsDean(c.User) ? "1" : "0"));
            Map("teacher/info", true, TeacherInfoCall);
            Map("teacher/man_team", true, ManTeam);
            Map("teacher/remove", true, RemoveTeacher);
            Map("teacher/search", true, SearchTeacher);
            Map("teacher/check_teacher", true, c => CanJoin(c, c.State.Teacher(c.Int("tid"))) is string e ? Fail(e) : Ok(""));
            Map("teacher/add", true, AddTeacher);
            Map("teacher/dean_edit", true, DeanEdit);
            Map("teacher/team_teacher_list", true, TeamTeacherList);
            Map("teacher/account_term", true, AccountTerm);
        }

        /// <summary>TeacherInfo {id, name, username, head_url, school_name, role, points}.</summary>
        static object TeacherJson(Call c, Account a) => new
        {
            id = a.Id.ToString(),
            name = a.Name,
            username = a.Phone,
            head_url = Head(a),
            school_name = c.State.TeamOf(a)?.Name ?? string.Empty,
            role = c.State.IsDean(a) ? "教务长" : "教师",
            points = a.Points
        };

        /// <summary>The teachers of the caller's team, the dean first; just the caller without a team.</summary>
        static IEnumerable<Account> TeamMembers(Call c)
        {
            var team = c.State.TeamOf(c.User);
            if (team == null)
            {
                return new[] { c.User };
            }
            return c.State.Accounts.Values.Where(a => a.Role == 4 && a.TeamId == team.Id).OrderBy(a => a.Id == team.DeanId ? 0 : 1).ThenBy(a => a.Id);
        }

        /// <summary>The caller's team when the caller is its dean, else null.</summary>
        static Team DeanTeam(Call c) => c.State.IsDean(c.User) ? c.State.TeamOf(c.User) : null;

        // teacher/class_list → [ClassInfo] owned by the signed-in teacher; null when there is none.
        static Reply ClassList(Call c)
        {
            var list = c.State.Classes.Values.Where(k => k.OwnerId == c.User.Id).OrderBy(k => k.Id).Select(k => ClassJson(c, k)).ToList();
            return list.Count == 0 ? new Reply(0, null) : Ok(list);
        }

        // teacher/info {ope:"0"} → TeacherInfo of the signed-in teacher; {ope:"1", name} → "" after renaming them.
        static Reply TeacherInfoCall(Call c)
        {
            if (c["ope"] == "1")
            {
                if (!NameFormat.IsMatch(c["name"]))
                {
                    return BadParam("名字不正确(须由2-15个汉字、字母、数字组成)");
                }
                c.User.Name = c["name"];
                return Ok("");
            }
            return Ok(TeacherJson(c, c.User));
        }

        // teacher/man_team {op:"0"} → {team:{id, team_name}, list:[TeacherInfo]}; {op:"1", name} (dean) → "" after renaming the team.
        static Reply ManTeam(Call c)
        {
            var team = c.State.TeamOf(c.User);
            if (team == null)
            {
                return Fail("您还没有加入教务组");
            }
            if (c["op"] == "1")
            {
                if (team.DeanId != c.User.Id)
                {
                    return Fail("只有教务长可以修改教务组名");
                }
                if (!NameFormat.IsMatch(c["name"]))
                {
                    return BadParam("教务组名不正确(须由2-15个汉字、字母、数字组成)");
                }
                team.Name = c["name"];
                return Ok("");
            }
            return Ok(new { team = new { id = team.Id, team_name = team.Name }, list = TeamMembers(c).Select(a => TeacherJson(c, a)) });
        }

        // teacher/remove {tid} (dean) → ""; the teacher leaves the team and their classes move to the dean.
        static Reply RemoveTeacher(Call c)
        {
            var team = DeanTeam(c);
            var t = c.State.Teacher(c.Int("tid"));
            if (team == null)
            {
                return Fail("只有教务长可以移除老师");
            }
            if (t == null || t.TeamId != team.Id || t.Id == c.User.Id)
            {
                return Fail("该老师不在本教务组");
            }
            t.TeamId = 0;
            foreach (var k in c.State.Classes.Values.Where(k => k.OwnerId == t.Id))
            {
                k.OwnerId = c.User.Id;
            }
            return Ok("");
        }

        // teacher/search {account[, ignor_dean:"1"]} → {id, name, username, head_url, unionid, school_name, role, points};
        // without ignor_dean a dean's account is not offered.
        static Reply SearchTeacher(Call c)
        {
            var t = c.State.ByPhone(c["account"], 4);
            if (t == null)
            {
                return Fail("该教师账号不存在");
            }
            if (c["ignor_dean"] != "1" && c.State.IsDean(t))
            {
                return Fail("该账号为教务长账号");
            }
            return Ok(new
            {
                id = t.Id.ToString(), name = t.Name, username = t.Phone, head_url = Head(t), unionid = string.Empty,
                school_name = c.State.TeamOf(t)?.Name ?? string.Empty, role = c.State.IsDean(t) ? "教务长" : "教师", points = t.Points
            });
        }

        /// <summary>Why teacher t can't join the caller's team, or null when it can.</summary>
        static string CanJoin(Call c, Account t)
        {
            if (DeanTeam(c) == null)
            {
                return "只有教务长可以添加老师";
            }
            if (t == null)
            {
                return "该教师账号不存在";
            }
            if (t.Id == c.User.Id || t.TeamId != 0)
            {
                return "该老师已加入教务组";
            }
            return null;
        }

        // teacher/add {tid} (dean) → ""; needs a teacher seat paid by this dean (TEACHER_YEAR order verified for tid).
        static Reply AddTeacher(Call c)
        {
            var t = c.State.Teacher(c.Int("tid"));
            if (CanJoin(c, t) is string error)
            {
                return Fail(error);
            }
            if (!c.State.PaidSeats.Remove((c.User.Id, t.Id)))
            {
                return Fail("请先为该老师购买教师账号");
            }
            t.TeamId = c.User.TeamId;
            return Ok("");
        }

        // teacher/dean_edit {tid, account} (dean) → ""; the account of that phone takes the member's place, classes and term.
        static Reply DeanEdit(Call c)
        {
            var team = DeanTeam(c);
            var old = c.State.Teacher(c.Int("tid"));
            var now = c.State.ByPhone(c["account"], 4);
            if (team == null)
            {
                return Fail("只有教务长可以变更教师账号");
            }
            if (old == null || old.TeamId != team.Id || old.Id == c.User.Id)
            {
                return Fail("该老师不在本教务组");
            }
            if (now == null)
            {
                return Fail("新账号不存在");
            }
            if (now.Id == old.Id)
            {
                return Fail("新账号与原账号相同");
            }
            if (now.TeamId != 0)
            {
                return Fail("新账号已加入教务组");
            }
            now.TeamId = team.Id;
            old.TeamId = 0;
            if (old.TermDate > (now.TermDate ?? DateTime.MinValue))
            {
                now.TermDate = old.TermDate;
            }
            old.TermDate = null;
            foreach (var k in c.State.Classes.Values.Where(k => k.OwnerId == old.Id))
            {
                k.OwnerId = now.Id;
            }
            return Ok("");
        }

        // teacher/team_teacher_list → [TeacherInfo] of the caller's team without the caller.
        static Reply TeamTeacherList(Call c)
        {
            return Ok(TeamMembers(c).Where(a => a.Id != c.User.Id).Select(a => TeacherJson(c, a)));
        }

        // teacher/account_term → [{id, head_url, username, name, term_date:"yyyy-MM-dd" or ""}] of the team's accounts.
        static Reply AccountTerm(Call c)
        {
            return Ok(TeamMembers(c).Select(a => new { id = a.Id.ToString(), head_url = Head(a), username = a.Phone, name = a.Name, term_date = Day(a.TermDate) }));
        }
    }
}
