namespace RaldeVik.Teacher
{
    /// <summary>
    /// A student's figures in the class's current unit, as class/unit_info sends them (the rows of
    /// the class statistics page).
    /// </summary>
    public class ClassRankingItem
    {
        public string Username { get; set; }

        /// <summary>
        /// Daily practice runs.
        /// </summary>
        public int Everypracticecount { get; set; }

        /// <summary>
        /// Videos watched.
        /// </summary>
        public int Watchvideocount { get; set; }

        /// <summary>
        /// Marks A.
        /// </summary>
        public int Aid { get; set; }

        /// <summary>
        /// Marks A+.
        /// </summary>
        public int Apid { get; set; }

        /// <summary>
        /// Rank in the class.
        /// </summary>
        public int Order { get; set; }
    }
}
