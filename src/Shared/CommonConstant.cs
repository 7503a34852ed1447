using System;
using System.Text;
using System.Text.RegularExpressions;
using Newtonsoft.Json;

namespace RaldeVik.Shared
{
    public static class CommonConstant
    {
        /// <summary>
        /// Where the REST calls and the web pages go; the host and the tests point it at their
        /// own server.
        /// </summary>
        public static string URL_SERVER_DOMAIN = "http://app.example/";

        public static string URL_USER_AGREEMENT => URL_SERVER_DOMAIN + "agreement.html";

        public static string URL_PRIVACY_POLICY => URL_SERVER_DOMAIN + "privacy.html";

        /// <summary>
        /// A mainland mobile number: 11 digits starting with 13 to 19.
        /// </summary>
        public static bool CheckMobilephone(string phone)
        {
            return phone != null && Regex.IsMatch(phone, @"^1[3-9]\d{9}$");
        }

        /// <summary>
        /// 2-15 Chinese characters, letters or digits.
        /// </summary>
        public static bool CheckName(string name)
        {
            return name != null && Regex.IsMatch(name, @"^[\u4e00-\u9fa5A-Za-z0-9]{2,15}$");
        }

        /// <summary>
        /// 6-20 letters and digits.
        /// </summary>
        public static bool CheckPasswordFormat(string password)
        {
            return password != null && Regex.IsMatch(password, @"^[A-Za-z0-9]{6,20}$");
        }

        public static string DecodeBase64(string base64)
        {
            return Encoding.UTF8.GetString(Convert.FromBase64String(base64));
        }

        /// <summary>
        /// The object's JSON, as Base64 of its UTF-8 bytes.
        /// </summary>
        public static string EncodeToBase64(object data)
        {
            return Convert.ToBase64String(Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(data)));
        }

        /// <summary>
        /// A price in fen shown in yuan: 19900 gives "199", 1990 gives "19.9".
        /// </summary>
        public static string GetDisplayPrice(double price)
        {
            return (price / 100).ToString("0.##");
        }

        /// <summary>
        /// The sale unit for goods valid for the given number of days: 365 gives "元/年", 730
        /// "元/2年", 30 "元/月", 90 "元/3个月", 7 "元/7天"; no term gives "元".
        /// </summary>
        public static string GetSaleUnits(int validDays)
        {
            if (validDays <= 0)
            {
                return "元";
            }
            if (validDays % 365 == 0)
            {
                return validDays == 365 ? "元/年" : $"元/{validDays / 365}年";
            }
            if (validDays % 30 == 0)
            {
                return validDays == 30 ? "元/月" : $"元/{validDays / 30}个月";
            }
            return $"元/{validDays}天";
        }
    }
}
