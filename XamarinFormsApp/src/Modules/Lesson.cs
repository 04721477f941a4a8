/*
 * Lesson as the server sends it, with its video id, URL and optional attachment and description.
 */
using System.Runtime.Serialization;

namespace Modules
{
    [DataContract(Name = "Lesson")]
    public record Lesson(
        [property: DataMember(Name = "Id")]
        string Id,

        [property: DataMember(Name = "Url")]
        string Url,

        [property: DataMember(Name = "Name")]
        string Name,

        [property: DataMember(Name = "VideoId")]
        string VideoId,

        [property: DataMember(Name = "Attachment")]
        string? Attachment,

        [property: DataMember(Name = "Description")]
        string? Description
    )
    {
        /// <summary>
        /// Has no DataMember attribute inside a DataContract type, so the serializer skips it when
        /// reading and when writing JSON.
        /// </summary>
        public string? VideoFile { get; set; }
    }
}
