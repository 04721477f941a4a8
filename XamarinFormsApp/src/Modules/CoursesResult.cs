/*
 * Server response carrying the course list under "courses", plus the inherited error fields.
 */
using System.Runtime.Serialization;

namespace Modules
{
    [DataContract(Name = "CoursesResult")]
    public class CoursesResult : Result
    {
        [DataMember(Name = "courses")]
        public Course[]? Courses { get; set; }
    }
}
