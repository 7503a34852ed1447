using RaldeVik.Shared;

namespace RaldeVik.Teacher
{
    /// <summary>
    /// A class of the dean's team with its teacher. The rows of one teacher share one TeacherInfo,
    /// the key the lists group by; a teacher with no class gets one row flagged IsNoClass.
    /// </summary>
    public class ClassInfoWithTeacher
    {
        public int Id { get; set; }

        public TeacherInfo TeacherInformation { get; set; }

        public string ClassName { get; set; }

        public int Points { get; set; }

        /// <summary>
        /// The course id as the server sends it (course_id).
        /// </summary>
        public string CourseId { get; set; }

        public bool IsNoClass { get; set; }
    }
}
