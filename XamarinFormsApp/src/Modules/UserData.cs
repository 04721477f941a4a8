/*
 * Per-user data attached to a course: a list of lesson entries plus an exception field.
 */
using System;
using System.Runtime.Serialization;

namespace Modules
{
    [DataContract(Name = "UserData")]
    public class UserData
    {
        [DataMember(Name = "lessons")]
        public UserDataLesson[]? Lessons { get; set; }

        [DataMember(Name = "exception")]
        public Exception? Exception { get; set; }
    }
}
