using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace RaldeVik.Shared.Model
{
    /// <summary>
    /// The signed-in account as account/login sends it, plus the login call itself and the
    /// session-wide role.
    /// </summary>
    public class LoginInfo
    {
        /// <summary>
        /// Dean when teacher/is_admin says so.
        /// </summary>
        public static RoleType RoleType { get; set; }

        /// <summary>
        /// Raised when the app's login info is replaced (RaldeVikApp.LoginInfo).
        /// </summary>
        public static event Action Updated;

        internal static void RaiseUpdated()
        {
            Updated?.Invoke();
        }

        /// <summary>
        /// Signs in as a teacher and waits for the reply; on success Data is the
        /// LoginInfo JSON and the session cookie is kept for later calls. isAuto tells the
        /// start-up sign-in from the button; the server doesn't need it.
        /// </summary>
        public static RequestResult DoLogin(string user, string password, bool isAuto)
        {
            return RestService.SendRequest(new Dictionary<string, string>
            {
                { "account", user },
                { "password", password },
                { "role", ((int)RoleType.Teacher).ToString() }
            }, "account", "login").Result;
        }

        public string Id { get; set; }

        /// <summary>
        /// The account is active and its term not expired.
        /// </summary>
        public bool Actived { get; set; }

        public string Account { get; set; }

        public string Password { get; set; }
    }
}
