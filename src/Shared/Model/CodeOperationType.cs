namespace RaldeVik.Shared.Model
{
    /// <summary>
    /// Values are grouped by tens per action family, so related variants share a decade, e.g. 30
    /// and 31.
    /// </summary>
    public enum CodeOperationType
    {
        None = 0,
        DesktopLogin = 10,
        TeacherViewAnswer = 20, //老师查看答案
        TeacherViewListAnswer = 21, //老师查看列表答案
        StudentDoHomework = 30, //学生做题
        StudentDoHomeworkWithAnswer = 31, //学生做题带答案
        StudentOneTitleWithAnswer = 40, //学生单题带答案
        StudentOneTitle = 41,//学生单题
        StudentGift = 50,//学生获得礼物
        StudentDailyExercise = 60,//学生练习训练
        StudentAnalysis = 70,//学生分析训练
        StudentVideo=80,//学生课程
    }

}
