/*
 * Base response whose "error" and "exception" keys ContentResult and CoursesResult inherit.
 */
using System;
using System.Runtime.Serialization;

#pragma warning disable CS1591

namespace Modules
{
    [DataContract(Name = "Result")]
    public class Result
    {
        [DataMember(Name = "error")]
        public string? Error { get; set; }

        [DataMember(Name = "exception")]
        public Exception? Exception { get; set; }
    }
}
