namespace RaldeVik.Shared.Model
{
    /// <summary>
    /// Values start at 101 and skip 107, so default zero matches no member.
    /// </summary>
    public enum ImMessageSubType
    {
        Homework = 101,//给学生布置作业
        HintStudent = 102,//提醒学生作
        AccountStop = 103,//封停帐号
        AccountActive = 104,//激活帐号
        StudentReport = 105,//学生报告
        ClassAdmin = 106,//设置班级管理员
        ClassAdminResult = 108,//班主任结果
        PurchaseResult = 109,//购买结果
        CommonMessage = 110,//通用结果
        ClassUpgrade = 111, //班级升级
        ClassStudentUpdate = 112//更换班级
    }
}
