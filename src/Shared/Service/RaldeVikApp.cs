using RaldeVik.Shared.Model;
using Xamarin.Forms;

namespace RaldeVik.Shared.Service
{
    /// <summary>
    /// The application: what the platform measured at start, the signed-in account, and the two
    /// main pages the app switches between.
    /// </summary>
    public abstract class RaldeVikApp : Application
    {
        private static LoginInfo _loginInfo;

        /// <summary>
        /// The signed-in account; replacing it raises LoginInfo.Updated.
        /// </summary>
        public static LoginInfo LoginInfo
        {
            get => _loginInfo;
            set
            {
                _loginInfo = value;
                LoginInfo.RaiseUpdated();
            }
        }

        /// <summary>
        /// Screen size in device-independent units.
        /// </summary>
        public static double ScreenWidth { get; set; }

        public static double ScreenHeight { get; set; }

        /// <summary>
        /// Insets the screen's cutouts leave free.
        /// </summary>
        public static double SafeTopMargin { get; set; }

        public static double SafeBottomMargin { get; set; }

        public static double SafeLeftMargin { get; set; }

        public static double SafeRightMargin { get; set; }

        public abstract void LoadLoginPage();

        public abstract void LoadAbacusPage();
    }
}
