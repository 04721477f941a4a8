/*
 * Course as the server sends it, with its lessons and optional per-user data. The positional
 * parameters become properties, and each one gets its JSON key from a DataMember attribute applied
 * through the property: target.
 */
using System.Runtime.Serialization;

namespace Modules
{
    [DataContract(Name = "Course")]
    public record Course(
        [property: DataMember(Name = "Name")]
        string Name,

        [property: DataMember(Name = "Lessons")]
        Lesson[] Lessons,

        [property: DataMember(Name = "Serial")]
        string? Serial,

        [property: DataMember(Name = "Watermark")]
        string? Watermark,

        [property: DataMember(Name = "ProductId")]
        string ProductId,

        [property: DataMember(Name = "ProductName")]
        string ProductName,

        [property: DataMember(Name = "DisplayName")]
        string? DisplayName,

        [property: DataMember(Name = "UrlTelegram")]
        string? UrlTelegram
    )
    {
        /// <summary>
        /// Declared in the body rather than as a positional parameter, so it is a settable property
        /// and not part of the constructor.
        /// </summary>
        [DataMember(Name = "UserData")]
        public UserData? UserData { get; set; }
    }
}
