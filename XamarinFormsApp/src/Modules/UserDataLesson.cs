/*
 * Per-lesson user entry: a lesson id with a string-to-string dictionary of values.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Modules
{
    [DataContract(Name = "UserDataLesson")]
    public class UserDataLesson
    {
        [DataMember(Name = "id")]
        public string? Id { get; set; }

        [DataMember(Name = "data")]
        public Dictionary<string, string>? Data { get; set; }
    }
}
