// Stand-in backend (replacement of the app's PHP backend): the codes the scan tab reads (common/code_info,
// common/code_process) and the question, analysis and video pages they link to.
namespace StubServer
{
    public static partial class Handlers
    {
        static readonly string[] CodeParts = { "question.html", "analysis.html", "video.html" };

        /// <summary>The page at code/{code}/{part} (one of CodeParts), or null when the code has none.</summary>
        public static string CodePage(ServerState s, string code, string part)
        {
            lock (s)
            {
                if (code == null || !s.Codes.TryGetValue(code, out var k))
                {
                    return null;
                }
                var text = part == CodeParts[0] ? k.Question : part == CodeParts[1] ? k.Analysis : part == CodeParts[2] ? k.Video : string.Empty;
                return text == string.Empty ? null
                    : $"<!DOCTYPE html><html><head><meta charset=\"utf-8\"><meta name=\"viewport\" content=\"width=device-width\"><title>{k.Title}</title></head><body><h3>{k.Title}</h3><p>{text}</p></body></html>";
            }
        }

        // common/code_info {code} → {operation:CodeOperationType, title, content, answers:[AnswerTitleItem {Id, GroupId,
        // Blanks:[{Editable:1|0, ContentType:"1", Prefix, Content, Suffix}]}], question_url ("" when none),
        // analysis:[{type:CodeContentType (2 picture, 1 video), url}]}.
        static Reply CodeInfo(Call c)
        {
            if (!c.State.Codes.TryGetValue(c["code"], out var k))
            {
                return Fail("无法识别该二维码");
            }
            string Url(int part) => $"{c.BaseUrl}code/{Uri.EscapeDataString(c["code"])}/{CodeParts[part]}";
            var analysis = new List<object>();
            if (k.Analysis != string.Empty)
            {
                analysis.Add(new { type = 2, url = Url(1) });
            }
            if (k.Video != string.Empty)
            {
                analysis.Add(new { type = 1, url = Url(2) });
            }
            return Ok(new
            {
                operation = k.Operation,
                title = k.Title,
                content = k.Content,
                answers = k.Answers.Select(t => new
                {
                    Id = t.id,
                    GroupId = string.Empty,
                    Blanks = t.blanks.Select(b => new { Editable = 1, ContentType = "1", Prefix = b.prefix, Content = b.content, Suffix = b.suffix })
                }),
                question_url = k.Question == string.Empty ? string.Empty : Url(0),
                analysis
            });
        }

        // common/code_process {code} → "" after the signed-in teacher confirms a desktop login code (operation 10); a code
        // already confirmed, or of another operation, fails.
        static Reply CodeProcess(Call c)
        {
            if (!c.State.Codes.TryGetValue(c["code"], out var k))
            {
                return Fail("无法识别该二维码");
            }
            if (k.Operation != 10)
            {
                return Fail("该二维码无需处理");
            }
            if (k.UsedBy != 0)
            {
                return Fail("二维码已失效，请在电脑端刷新后重新扫码");
            }
            k.UsedBy = c.User.Id;
            return Ok("");
        }
    }
}
