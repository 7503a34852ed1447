using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace RaldeVik.Shared.Model
{
    /// <summary>
    /// A node of the course tree from common/course_list: series (level 1), book types (level 2)
    /// and courses (level 3), each linked to its parent by Parent_id.
    /// </summary>
    public class HomeworkCourse
    {
        public static List<HomeworkCourse> HomeworkSeriesList { get; private set; } = new List<HomeworkCourse>();

        public static List<HomeworkCourse> BookTypeList { get; private set; } = new List<HomeworkCourse>();

        public static List<HomeworkCourse> CourseTypeList { get; private set; } = new List<HomeworkCourse>();

        public int Id { get; set; }

        public int Parent_id { get; set; }

        public string Name { get; set; }

        public int Level { get; set; }

        /// <summary>
        /// Fetches the tree and fills the three lists; a failed call leaves them as they were.
        /// Blocks until the reply, so callers run it off the UI thread.
        /// </summary>
        public static void LoadCourseList()
        {
            var result = RestService.SendRequest(null, "common", "course_list").Result;
            if (result.Code != RequestResultCode.Success)
                return;
            var all = JsonConvert.DeserializeObject<List<HomeworkCourse>>(result.Data.ToString()) ?? new List<HomeworkCourse>();
            HomeworkSeriesList = all.Where(x => x.Level == 1).ToList();
            BookTypeList = all.Where(x => x.Level == 2).ToList();
            CourseTypeList = all.Where(x => x.Level == 3).ToList();
        }

        /// <summary>
        /// The name of a course, loading the tree first if it isn't; empty if there's no such course.
        /// </summary>
        public static async Task<string> GetCourseName(int courseId)
        {
            if (CourseTypeList.Count == 0)
            {
                await Task.Run(() => LoadCourseList()).ConfigureAwait(false);
            }
            return CourseTypeList.FirstOrDefault(x => x.Id == courseId)?.Name ?? string.Empty;
        }

        public override string ToString()
        {
            return Name;
        }
    }
}
