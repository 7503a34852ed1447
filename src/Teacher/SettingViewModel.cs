using RaldeVik.Shared.Model;
using RaldeVik.Shared.Service;
using Xamarin.Forms;

namespace RaldeVik.Teacher
{
    /// <summary>
    /// 设置框架页面
    /// </summary>
    public enum FramePageIndex
    {
        /// <summary>
        /// Values run 0 to 3 in declared order.
        /// </summary>
        UserInformation = 0,
        ChangeName,
        Medal,
        ChangePassword
    }

    public enum SettingPageIndex
    {
        /// <summary>
        /// Values run 0 to 2 in declared order.
        /// </summary>
        SystemSetting = 0,
        HelpSetting,
        RuleSetting
    }
}
