/*
 * Holds two plain enums: QRCodeType with None as zero, and AlertType starting from zero, each
 * member one more than the last.
 */
using RaldeVik.Shared.Model;
using RaldeVik.Shared.Service;
using Xamarin.Forms;

namespace RaldeVik.Teacher
{
    public enum QRCodeType
    {
        None = 0,
        UserAccount ,//个人账号
        Card//次元卡
    }
    public enum AlertType
    {
        DeleteClass,//删除班级
        UpgradeClass,//升版本
        DeleteStudent,//删除学生
        CreateClass//创建班级
    }
}
