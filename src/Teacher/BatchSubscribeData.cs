/*
 * One account entry of the batch price request built by the resubscribe list.
 */
using System.Collections.Generic;

namespace RaldeVik.Teacher
{
    public class BatchSubscribeData
    {
        public string student_id { get; set; }

        public List<string> codes { get; set; }
    }
}
