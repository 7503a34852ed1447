// Stand-in backend (replacement of the app's PHP backend): the purchase/* calls. Orders are kept
// in memory and placed with the payment providers' stand-in (PaymentProvider); an order counts as
// paid only when a verify call's receipt names an existing order still in the "created" state and
// that stand-in says it was paid. The order strings handed to the app's payment stand-in are built
// here from the order.
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;

namespace StubServer
{
    public static partial class Handlers
    {
        static void MapPurchase()
        {
            Map("purchase/account_goods", true, c => Ok(c.State.Goods.First(g => g.CourseId == 0).Code));
            Map("purchase/goods_list", true, GoodsList);
            Map("purchase/calc_price", true, CalcPrice);
            Map("purchase/alipay_batch_order", true, c => BatchOrder(c, "A"));
            Map("purchase/wxpay_batch_order", true, c => BatchOrder(c, "W"));
            Map("purchase/alipay_verify", true, c => Verify(c, "A"));
            Map("purchase/wxpay_verify", true, c => Verify(c, "W"));
            Map("purchase/fail_order", true, FailOrder);
        }

        /// <summary>
        /// Decodes data = Base64(UTF8(JSON [{idKey, listKey:[...]}])) into goods and member ids; null and the reason when
        /// a goods code or member is unknown.
        /// </summary>
        static List<(Goods goods, List<int> members)> ReadLines(Call c, string idKey, string listKey, bool perMember, out string error)
        {
            error = null;
            var lines = new List<(Goods, List<int>)>();
            try
            {
                using (var doc = JsonDocument.Parse(FromBase64(c["data"])))
                {
                    foreach (var item in doc.RootElement.EnumerateArray())
                    {
                        var ids = perMember ? new[] { item.GetProperty(idKey).GetString() } : item.GetProperty(listKey).EnumerateArray().Select(e => e.GetString()).ToArray();
                        var codes = perMember ? item.GetProperty(listKey).EnumerateArray().Select(e => e.GetString()).ToArray() : new[] { item.GetProperty(idKey).GetString() };
                        foreach (var code in codes)
                        {
                            var goods = c.State.Goods.FirstOrDefault(g => g.Code == code);
                            if (goods == null)
                            {
                                error = "商品不存在：" + code;
                                return null;
                            }
                            var members = ids.Select(i => int.TryParse(i, out var n) && c.State.Accounts.ContainsKey(n) ? n : 0).ToList();
                            if (members.Contains(0) || members.Count == 0)
                            {
                                error = "订阅成员不存在";
                                return null;
                            }
                            lines.Add((goods, members));
                        }
                    }
                }
            }
            catch (Exception)
            {
                error = "参数错误";
                return null;
            }
            if (lines.Count == 0)
            {
                error = "没有选择任何订阅项";
                return null;
            }
            return lines;
        }

        // purchase/goods_list {cid:<course id>} → [GoodsItem {id, code, name, is_suit, valid_time, price}] of that course.
        static Reply GoodsList(Call c)
        {
            if (Leaf(c, c.Int("cid")) == null)
            {
                return BadParam("课程不存在");
            }
            return Ok(c.State.Goods.Where(g => g.CourseId == c.Int("cid"))
                .Select(g => new { id = g.Id, code = g.Code, name = g.Name, is_suit = g.IsSuit, valid_time = g.ValidTime, price = g.Price }).ToList());
        }

        // purchase/calc_price {data:Base64(JSON [{student_id, codes:[...]}])} → [GoodsItemForDisplay {code, name, price:<fen per member>, students:[ids]}].
        static Reply CalcPrice(Call c)
        {
            var lines = ReadLines(c, "student_id", "codes", true, out var error);
            if (lines == null)
            {
                return BadParam(error);
            }
            return Ok(lines.GroupBy(l => l.goods).Select(g => new
            {
                code = g.Key.Code,
                name = g.Key.Name,
                price = g.Key.Price,
                students = g.SelectMany(l => l.members).Distinct().Select(m => m.ToString()).ToList()
            }).ToList());
        }

        /// <summary>Whether member already holds goods: an unexpired account term, or an enabled grant of the function.</summary>
        static bool Holds(Call c, Goods goods, int member) => goods.CourseId == 0
            ? c.State.Accounts[member].Active
            : c.State.Grants.Any(g => g.UserId == member && g.GoodsId == goods.Id && g.Expires >= DateTime.Today);

        // purchase/alipay_batch_order {data:Base64(JSON [{item_code, members:[ids]}]), force} → {order, data:<Alipay order string>};
        // purchase/wxpay_batch_order (same) → {order, return_data:Base64(JSON {appid, partnerid, prepayid, noncestr, timestamp, package, sign})};
        // NeeConfirm (the members named) when force != "1" and some members already hold the goods.
        static Reply BatchOrder(Call c, string platform)
        {
            var lines = ReadLines(c, "item_code", "members", false, out var error);
            if (lines == null)
            {
                return BadParam(error);
            }
            if (c["force"] != "1")
            {
                var held = lines.SelectMany(l => l.members.Where(m => Holds(c, l.goods, m)).Select(m => $"{c.State.Accounts[m].Name}【{l.goods.Name}】")).ToList();
                if (held.Count > 0)
                {
                    return Confirm($"{string.Join("、", held)}已订阅且未到期，继续订阅将顺延有效期，是否继续？");
                }
            }
            var order = new Order
            {
                No = $"{platform}{DateTime.Now:yyyyMMddHHmmss}{c.State.NewId()}",
                Platform = platform,
                BuyerId = c.User.Id,
                Lines = lines,
                Amount = lines.Sum(l => l.goods.Price * l.members.Count)
            };
            c.State.Orders[order.No] = order;
            c.State.Payments.Placed(order.No);
            var subject = string.Join(",", lines.Select(l => l.goods.Name).Distinct());
            if (platform == "A")
            {
                return Ok(new { order = order.No, data = $"app_id=stub&method=alipay.trade.app.pay&out_trade_no={order.No}&total_amount={order.Amount / 100.0:F2}&subject={Uri.EscapeDataString(subject)}" });
            }
            var pay = new SortedDictionary<string, string>
            {
                ["appid"] = "stub",
                ["partnerid"] = "stub",
                ["prepayid"] = "wx" + order.No,
                ["noncestr"] = Guid.NewGuid().ToString("N"),
                ["timestamp"] = ServerState.Now.ToString(),
                ["package"] = "Sign=WXPay"
            };
            pay["sign"] = Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(string.Join("&", pay.Select(p => p.Key + "=" + p.Value)))));
            return Ok(new { order = order.No, return_data = Base64(JsonSerializer.Serialize(pay)) });
        }

        // purchase/alipay_verify | wxpay_verify {receipt:<order no>} → "" when the receipt names a created order of the caller on
        // that platform that the payment provider says was paid ("未支付" otherwise); marks it paid and fulfils it: TEACHER_YEAR
        // extends each member's term (and gives the buyer a seat for a member outside the team, used by teacher/add), function
        // goods add or extend the members' grants.
        static Reply Verify(Call c, string platform)
        {
            if (!c.State.Orders.TryGetValue(c["receipt"], out var order) || order.Platform != platform || order.BuyerId != c.User.Id)
            {
                return Fail("订单不存在");
            }
            if (order.Status != "created")
            {
                return Fail(order.Status == "paid" ? "订单已支付" : "订单已失效");
            }
            if (!c.State.Payments.IsPaid(order.No))
            {
                return Fail("未支付");
            }
            order.Status = "paid";
            foreach (var (goods, members) in order.Lines)
            {
                foreach (var m in members)
                {
                    var a = c.State.Accounts[m];
                    if (goods.CourseId == 0)
                    {
                        a.TermDate = (a.Active ? a.TermDate.Value : DateTime.Today).AddDays(goods.ValidTime);
                        if (a.TeamId == 0 || a.TeamId != c.User.TeamId)
                        {
                            c.State.PaidSeats.Add((c.User.Id, a.Id));
                        }
                        continue;
                    }
                    var grant = c.State.Grants.FirstOrDefault(g => g.UserId == m && g.GoodsId == goods.Id);
                    if (grant == null)
                    {
                        grant = new Grant { UserId = m, GoodsId = goods.Id, Expires = DateTime.Today };
                        c.State.Grants.Add(grant);
                    }
                    grant.Expires = (grant.Expires >= DateTime.Today ? grant.Expires : DateTime.Today).AddDays(goods.ValidTime);
                }
            }
            return Ok("");
        }

        // purchase/fail_order {order, platform:"A"|"W"} → ""; a created order of the caller becomes failed.
        static Reply FailOrder(Call c)
        {
            if (!c.State.Orders.TryGetValue(c["order"], out var order) || order.BuyerId != c.User.Id || order.Platform != c["platform"])
            {
                return Fail("订单不存在");
            }
            if (order.Status == "created")
            {
                order.Status = "failed";
            }
            return Ok("");
        }
    }
}
