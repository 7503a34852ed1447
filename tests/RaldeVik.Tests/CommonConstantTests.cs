/*
 * Pins the input rules and conversions of CommonConstant with table-driven cases. It covers the
 * phone, name and password checks, a base64 round trip carrying JSON with Chinese text, and the
 * fen-to-yuan price display. Each case calls one static method and compares its single result, so
 * the tests share no state.
 */
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using RaldeVik.Shared;
using Xunit;

namespace RaldeVik.Tests
{
    public class CommonConstantTests
    {
        /// <summary>
        /// The cases accept only eleven digits starting with 13. A different second digit, ten or
        /// twelve characters, a letter or null are rejected.
        /// </summary>
        [Theory]
        [InlineData("13800000001", true)]
        [InlineData("12800000001", false)]
        [InlineData("1380000000", false)]
        [InlineData("138000000012", false)]
        [InlineData("1380000000a", false)]
        [InlineData(null, false)]
        public void CheckMobilephone(string phone, bool valid)
        {
            Assert.Equal(valid, CommonConstant.CheckMobilephone(phone));
        }

        /// <summary>
        /// A name passes with 2 to 15 letters, digits or Chinese characters. One character, 16
        /// characters, a space, punctuation or null fail.
        /// </summary>
        [Theory]
        [InlineData("一年级1班", true)]
        [InlineData("Ab", true)]
        [InlineData("张", false)]
        [InlineData("一二三四五六七八九十一二三四五", true)]
        [InlineData("一二三四五六七八九十一二三四五六", false)]
        [InlineData("张 老师", false)]
        [InlineData("张老师!", false)]
        [InlineData(null, false)]
        public void CheckName(string name, bool valid)
        {
            Assert.Equal(valid, CommonConstant.CheckName(name));
        }

        /// <summary>
        /// Passwords pass at 6 to 20 characters. Five, 21, an embedded space or null fail.
        /// </summary>
        [Theory]
        [InlineData("abc123", true)]
        [InlineData("12345678901234567890", true)]
        [InlineData("abc12", false)]
        [InlineData("123456789012345678901", false)]
        [InlineData("abc 123", false)]
        [InlineData(null, false)]
        public void CheckPasswordFormat(string password, bool valid)
        {
            Assert.Equal(valid, CommonConstant.CheckPasswordFormat(password));
        }

        [Fact]
        public void Base64_CarriesJsonAndUnicodeBothWays()
        {
            var data = new List<object> { new { student_id = "5001", codes = new[] { "视频课" } } };

            var json = JArray.Parse(CommonConstant.DecodeBase64(CommonConstant.EncodeToBase64(data)));

            Assert.Equal("5001", (string)json[0]["student_id"]);
            Assert.Equal("视频课", (string)json[0]["codes"][0]);
            // A fixed base64 text must decode to a string with Chinese characters, so the decoded
            // bytes are read in an encoding that keeps them.
            Assert.Equal("http://host/h/头像.png", CommonConstant.DecodeBase64("aHR0cDovL2hvc3QvaC/lpLTlg48ucG5n"));
        }

        /// <summary>
        /// The value is divided by 100 and shown without trailing zeros: 19900 gives 199, 1990
        /// gives 19.9, 1 gives 0.01 and 0 gives 0.
        /// </summary>
        [Theory]
        [InlineData(19900, "199")]
        [InlineData(1990, "19.9")]
        [InlineData(1, "0.01")]
        [InlineData(0, "0")]
        public void GetDisplayPrice_ShowsFenAsYuan(double fen, string shown)
        {
            Assert.Equal(shown, CommonConstant.GetDisplayPrice(fen));
        }
    }
}
