/*
 * Two enums that number, from zero, the pages of the profile frame and of the settings screen.
 */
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
        UserInformation = 0,
        ChangeName,
        Medal,
        ChangePassword
    }

    public enum SettingPageIndex
    {
        SystemSetting = 0,
        HelpSetting,
        RuleSetting
    }
}
