// Stand-in backend (replacement of the app's PHP backend): the class/* and student/* calls
// (classes, their students, course cards, and the class requests the dean approves).
namespace StubServer
{
    public static partial class Handlers
    {
        static void MapClass()
        {
            Map("class/edit", true, EditClass);
            Map("class/info", true, ClassInfoCall);
            Map("class/delete", true, DeleteClass);
            Map("class/upgrade", true, UpgradeClass);
            Map("class/man_student", true, ManStudent);
            Map("class/man_request", true, ManRequest);
            Map("class/transfer", true, TransferClass);
            Map("class/dean_class_list", true, DeanClassList);
            Map("class/student_transfer", true, StudentTransfer);
            Map("class/student_granted_func", true, StudentGrantedFunc);
            Map("class/unit_info", true, UnitInfo);
            Map("class/set_unit", true, SetUnit);
            Map("student/search", true, SearchStudent);
            Map("student/recharge", true, Recharge);
        }

        /// <summary>ClassInfo {id, class_name, school_name, course_id, course_type, current_book}.</summary>
        static object ClassJson(Call c, ClassRoom k) => new
        {
            id = k.Id,
            class_name = k.Name,
            school_name = c.State.TeamOf(c.State.Accounts[k.OwnerId])?.Name ?? string.Empty,
            course_id = k.CourseId,
            course_type = c.State.Course(k.CourseId)?.CourseType ?? 0,
            current_book = c.State.CourseName(k.CourseId)
        };

        /// <summary>
        /// Class id's class when the caller owns it, or (unless ownerOnly) is the dean of the owner's
        /// team; otherwise null and the reason.
        /// </summary>
        static ClassRoom Managed(Call c, int id, bool ownerOnly, out string error)
        {
            error = null;
            if (!c.State.Classes.TryGetValue(id, out var k))
            {
                error = "班级不存在";
                return null;
            }
            var owner = c.State.Accounts[k.OwnerId];
            if (k.OwnerId == c.User.Id || (!ownerOnly && owner.TeamId != 0 && c.State.TeamOf(owner).DeanId == c.User.Id))
            {
                return k;
            }
            error = "无权管理该班级";
            return null;
        }

        static Course Leaf(Call c, int id) => c.State.Course(id) is Course k && k.Level == 3 ? k : null;

        // class/edit {ope:"0", name, cid:<leaf course id>} → the new class id (int); {ope:"1", name, id:<class id>} → "" after renaming.
        static Reply EditClass(Call c)
        {
            if (!NameFormat.IsMatch(c["name"]))
            {
                return BadParam("班级名不正确(须由2-15个汉字、字母、数字组成)");
            }
            if (c["ope"] == "1")
            {
                var k = Managed(c, c.Int("id"), true, out var error);
                if (k == null)
                {
                    return Fail(error);
                }
                k.Name = c["name"];
                return Ok("");
            }
            if (!c.User.Active)
            {
                return Fail("账号未激活或已经过期，无法创建班级");
            }
            if (Leaf(c, c.Int("cid")) == null)
            {
                return BadParam("请选择正确的课程");
            }
            var created = new ClassRoom { Id = c.State.NewId(), Name = c["name"], OwnerId = c.User.Id, CourseId = c.Int("cid") };
            c.State.Classes[created.Id] = created;
            return Ok(created.Id);
        }

        // class/info {op:"1", cid, role} → ClassInfo; {op:"2", cid, role} → [StudentInfo {id, username, remark, head_url, points}].
        // role is not needed: the owner and the dean of the owner's team may read.
        static Reply ClassInfoCall(Call c)
        {
            var k = Managed(c, c.Int("cid"), false, out var error);
            if (k == null)
            {
                return Fail(error);
            }
            if (c["op"] == "2")
            {
                return Ok(k.Students.Select(id => c.State.Accounts[id]).Select(s => new { id = s.Id.ToString(), username = s.Phone, remark = s.Name, head_url = Head(s), points = s.Points }));
            }
            return Ok(ClassJson(c, k));
        }

        /// <summary>Files a request with the dean of the class owner's team; null and the reason when it can't.</summary>
        static ClassRequest NewRequest(Call c, ClassRoom k, int opCode, string detail, out string error)
        {
            error = null;
            var team = c.State.TeamOf(c.State.Accounts[k.OwnerId]);
            if (team == null)
            {
                error = "未加入教务组，无法提交申请";
                return null;
            }
            if (c.State.Requests.Any(r => r.ClassId == k.Id && r.Status == 0))
            {
                error = "该班级已有待处理的申请";
                return null;
            }
            var request = new ClassRequest
            {
                Id = c.State.NewId(), OpCode = opCode, ClassId = k.Id, RequesterId = c.User.Id, DeanId = team.DeanId,
                Detail = $"{c.User.Name}申请{detail}", SendTime = ServerState.Now
            };
            c.State.Requests.Add(request);
            return request;
        }

        // class/delete {cid} → ""; files an OPCode 3 request for the dean (man_request op 1 flag 1 deletes the class).
        static Reply DeleteClass(Call c)
        {
            var k = Managed(c, c.Int("cid"), true, out var error);
            var request = k == null ? null : NewRequest(c, k, 3, $"删除班级【{k.Name}】", out error);
            return request == null ? Fail(error) : Ok("");
        }

        // class/upgrade {cid, course:<leaf course id>} → the class id (int) when applied at once; NeeConfirm when filed as a request.
        // Choice, from the client: UpgradeResult switches to the class id on Success and stays silent on NeeConfirm, while the
        // dean's OPCode 1 approval warns that an upgrade is irreversible. So the dean of the class's team (or a teacher with no
        // team) upgrades at once, keeping the class id; any other teacher's upgrade becomes an OPCode 1 request for the dean.
        static Reply UpgradeClass(Call c)
        {
            var k = Managed(c, c.Int("cid"), false, out var error);
            if (k == null)
            {
                return Fail(error);
            }
            var course = Leaf(c, c.Int("course"));
            if (course == null)
            {
                return BadParam("请选择正确的课程");
            }
            if (course.Id == k.CourseId)
            {
                return BadParam("新课程与当前课程相同");
            }
            var team = c.State.TeamOf(c.State.Accounts[k.OwnerId]);
            if (team == null || team.DeanId == c.User.Id)
            {
                k.CourseId = course.Id;
                return Ok(k.Id);
            }
            var request = NewRequest(c, k, 1, $"将班级【{k.Name}】的课程变更为【{c.State.CourseName(course.Id)}】", out error);
            if (request == null)
            {
                return Fail(error);
            }
            request.NewCourseId = course.Id;
            return Confirm("班级课程变更申请已提交，等待教务长处理");
        }

        // class/man_student {uid, ope:"0", cid} → "" after removing the student; {uid, ope:"1", cid} → "0" when added,
        // "1" when the student holds no activation (card) for the class's course (then nothing is added). A student sits in at
        // most one class of a course in a team.
        static Reply ManStudent(Call c)
        {
            var k = Managed(c, c.Int("cid"), false, out var error);
            if (k == null)
            {
                return Fail(error);
            }
            var id = c.Int("uid");
            if (c["ope"] == "0")
            {
                return k.Students.Remove(id) ? StudentsChanged(c, "", k) : Fail("该学生不在班级中");
            }
            if (!c.State.Accounts.TryGetValue(id, out var s) || s.Role != 5)
            {
                return Fail("学生不存在");
            }
            if (k.Students.Contains(id))
            {
                return Fail("该学生已在班级中");
            }
            var other = TeamClassOf(c, k, id);
            if (other != null)
            {
                return Fail($"该学生已在本教务组同课程的班级【{other.Name}】中");
            }
            if (!c.State.Activations.Contains((id, k.CourseId)))
            {
                return Ok("1");
            }
            k.Students.Add(id);
            return StudentsChanged(c, "0", k);
        }

        /// <summary>Ok(data), after queuing ClassStudentUpdate for the owners of the classes, when someone else changed them.</summary>
        static Reply StudentsChanged(Call c, string data, params ClassRoom[] classes)
        {
            c.State.StudentUpdates.AddRange(classes.Where(k => k.OwnerId != c.User.Id).Select(k => (k.OwnerId, k.Id)));
            return Ok(data);
        }

        // class/man_request {op:"0"[, id]} → [EducationalNews {id, op_code, news_detail, send_time, class_id}] pending for the
        // signed-in dean; {op:"1", id, flag:"1"|"2"} → "" after carrying out (1) or refusing (2) the request, either way
        // with a notice of it for the requester.
        static Reply ManRequest(Call c)
        {
            var pending = c.State.Requests.Where(r => r.DeanId == c.User.Id && r.Status == 0 && (c["id"] == "" || r.Id == c.Int("id")));
            if (c["op"] != "1")
            {
                return Ok(pending.Select(r => new { id = r.Id, op_code = r.OpCode, news_detail = r.Detail, send_time = r.SendTime, class_id = r.ClassId }).ToList());
            }
            var request = c["id"] == "" ? null : pending.FirstOrDefault();
            if (request == null)
            {
                return Fail("该申请不存在或已处理");
            }
            if (c["flag"] != "1" && c["flag"] != "2")
            {
                return BadParam("参数错误");
            }
            request.Status = c["flag"] == "1" ? 1 : 2;
            if (request.Status == 2)
            {
                return Decided(c, request);
            }
            if (!c.State.Classes.TryGetValue(request.ClassId, out var k))
            {
                request.Status = 2;
                return Decided(c, request, "班级已不存在");
            }
            if (request.OpCode == 3)
            {
                c.State.Classes.Remove(k.Id);
            }
            else if (request.OpCode == 2)
            {
                var to = c.State.Teacher(request.ToTeacherId);
                if (to == null || to.TeamId != c.User.TeamId)
                {
                    request.Status = 2;
                    return Decided(c, request, "接收班级的老师已不在本教务组");
                }
                k.OwnerId = to.Id;
            }
            else
            {
                k.CourseId = request.NewCourseId;
            }
            return Decided(c, request);
        }

        /// <summary>
        /// Puts the decision on a request (ClassAdminResult) into the requester's feed as a notice from the dean, with the
        /// reason the server could not carry it out, if any: then answers Ok, or Fail with that reason.
        /// </summary>
        static Reply Decided(Call c, ClassRequest request, string error = null)
        {
            c.State.Messages.Add(new ServerMessage
            {
                Id = c.State.NewId(), Type = 2, ToUserId = request.RequesterId, FromUser = c.User.Name, SendTime = ServerState.Now, Link = "",
                Text = $"{request.Detail}：{(request.Status == 1 ? "已批准" : "已拒绝")}{(error == null ? "" : "（" + error + "）")}"
            });
            return error == null ? Ok("") : Fail(error);
        }

        // class/transfer {cid, to:<teacher id>} → ""; files an OPCode 2 request (approval makes `to` the owner).
        static Reply TransferClass(Call c)
        {
            var k = Managed(c, c.Int("cid"), true, out var error);
            if (k == null)
            {
                return Fail(error);
            }
            var to = c.State.Teacher(c.Int("to"));
            if (to == null || to.Id == c.User.Id || to.TeamId == 0 || to.TeamId != c.User.TeamId)
            {
                return Fail("请选择本教务组的其他老师");
            }
            var request = NewRequest(c, k, 2, $"将班级【{k.Name}】转让给{to.Name}", out error);
            if (request == null)
            {
                return Fail(error);
            }
            request.ToTeacherId = to.Id;
            return Ok("");
        }

        // class/dean_class_list {cid} → [{id, teacher_id, username, name, head_url, points, class_name, course_id}], one row per
        // class of the team's teachers (only classes of cid's course when cid names a class); a teacher with none gets one row
        // with null id/class_name/points/course_id.
        static Reply DeanClassList(Call c)
        {
            c.State.Classes.TryGetValue(c.Int("cid"), out var current);
            var rows = new List<object>();
            foreach (var t in TeamMembers(c))
            {
                var classes = c.State.Classes.Values.Where(k => k.OwnerId == t.Id && (current == null || k.CourseId == current.CourseId)).OrderBy(k => k.Id).ToList();
                foreach (var k in classes)
                {
                    rows.Add(new
                    {
                        id = (int?)k.Id, teacher_id = t.Id.ToString(), username = t.Phone, name = t.Name, head_url = Head(t),
                        points = (int?)k.Students.Sum(s => c.State.Accounts[s].Points), class_name = k.Name, course_id = k.CourseId.ToString()
                    });
                }
                if (classes.Count == 0)
                {
                    rows.Add(new
                    {
                        id = (int?)null, teacher_id = t.Id.ToString(), username = t.Phone, name = t.Name, head_url = Head(t),
                        points = (int?)null, class_name = (string)null, course_id = (string)null
                    });
                }
            }
            return Ok(rows);
        }

        // class/student_transfer {cid:<target class>, sid} → ""; moves the student out of the team's class of the same course
        // holding them into the target.
        static Reply StudentTransfer(Call c)
        {
            var target = Managed(c, c.Int("cid"), false, out var error);
            if (target == null)
            {
                return Fail(error);
            }
            var sid = c.Int("sid");
            if (target.Students.Contains(sid))
            {
                return Fail("该学生已在目标班级中");
            }
            var from = TeamClassOf(c, target, sid);
            if (from == null)
            {
                return Fail("该学生不在本教务组的班级中");
            }
            from.Students.Remove(sid);
            target.Students.Add(sid);
            return StudentsChanged(c, "", from, target);
        }

        /// <summary>
        /// The other class of the same course, of the class owner or of the owner's team, that holds the student; null if none.
        /// </summary>
        static ClassRoom TeamClassOf(Call c, ClassRoom k, int studentId)
        {
            var teamId = c.State.Accounts[k.OwnerId].TeamId;
            return c.State.Classes.Values.FirstOrDefault(other => other.Id != k.Id && other.CourseId == k.CourseId && other.Students.Contains(studentId)
                && (other.OwnerId == k.OwnerId || (teamId != 0 && c.State.Accounts[other.OwnerId].TeamId == teamId)));
        }

        // class/student_granted_func {cid:<class id>} → [UserFeeBasedFunction {user_id, goods_id, enabled}] of the class's students.
        static Reply StudentGrantedFunc(Call c)
        {
            var k = Managed(c, c.Int("cid"), false, out var error);
            if (k == null)
            {
                return Fail(error);
            }
            return Ok(c.State.Grants.Where(g => k.Students.Contains(g.UserId))
                .Select(g => new { user_id = g.UserId.ToString(), goods_id = g.GoodsId, enabled = g.Expires >= DateTime.Today }).ToList());
        }

        /// <summary>
        /// The class's current unit and its students' figures in it: {unit_num, max_unit_num, students:[{username (the student's
        /// name), everypracticecount, watchvideocount, aid, apid, order}]}, ranked by A+, then A, then practice (ties share a rank).
        /// </summary>
        static object UnitJson(Call c, ClassRoom k)
        {
            var figures = k.Students.Select(id => (s: c.State.Accounts[id], f: c.State.Figures.TryGetValue((id, k.CourseId, k.Unit), out var f) ? f : new UnitFigures())).ToList();
            var key = new Func<UnitFigures, (int, int, int)>(f => (f.APlus, f.A, f.Practice));
            return new
            {
                unit_num = k.Unit,
                max_unit_num = ServerState.CourseUnits,
                students = figures
                    .Select(x => new
                    {
                        username = x.s.Name, everypracticecount = x.f.Practice, watchvideocount = x.f.Video, aid = x.f.A, apid = x.f.APlus,
                        order = 1 + figures.Count(y => key(y.f).CompareTo(key(x.f)) > 0)
                    })
                    .OrderBy(x => x.order).ToList()
            };
        }

        // class/unit_info {cid} → UnitJson of the class.
        static Reply UnitInfo(Call c)
        {
            var k = Managed(c, c.Int("cid"), false, out var error);
            return k == null ? Fail(error) : Ok(UnitJson(c, k));
        }

        // class/set_unit {cid, unit:1..max_unit_num} → UnitJson of the class in its new current unit.
        static Reply SetUnit(Call c)
        {
            var k = Managed(c, c.Int("cid"), false, out var error);
            if (k == null)
            {
                return Fail(error);
            }
            if (c.Int("unit") < 1 || c.Int("unit") > ServerState.CourseUnits)
            {
                return BadParam("单元不正确");
            }
            k.Unit = c.Int("unit");
            return Ok(UnitJson(c, k));
        }

        // student/search {account} → {id, name, username, head_url, unionid} of the student with that phone; null when none.
        static Reply SearchStudent(Call c)
        {
            var s = c.State.ByPhone(c["account"], 5);
            return s == null ? new Reply(0, null) : Ok(new { id = s.Id.ToString(), name = s.Name, username = s.Phone, head_url = Head(s), unionid = string.Empty });
        }

        // student/recharge {sid, course, cid:<card no>, cpw} or {sid, course, code:<scanned card code>} → ""; uses the card and
        // grants the student an activation for its course (class/man_student ope 1 then answers "0").
        static Reply Recharge(Call c)
        {
            if (!c.State.Accounts.TryGetValue(c.Int("sid"), out var s) || s.Role != 5)
            {
                return Fail("学生不存在");
            }
            var card = c["code"] != ""
                ? c.State.Cards.FirstOrDefault(k => k.Code == c["code"])
                : c.State.Cards.FirstOrDefault(k => k.No == c["cid"] && k.Password == c["cpw"]);
            if (card == null)
            {
                return Fail(c["code"] != "" ? "无效的充值卡" : "卡号或卡密错误");
            }
            if (card.UsedBy != 0)
            {
                return Fail("该卡已使用");
            }
            if (card.CourseId != c.Int("course"))
            {
                return Fail("该卡不适用于本班课程");
            }
            card.UsedBy = s.Id;
            c.State.Activations.Add((s.Id, card.CourseId));
            return Ok("");
        }
    }
}
