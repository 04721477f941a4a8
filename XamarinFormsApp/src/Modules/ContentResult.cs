/*
 * Server result for one protected video: identifiers, date, hash, salt, password, iteration count,
 * chunk size, and plain and encrypted video names, plus the error fields inherited from Result.
 */
using System.Runtime.Serialization;

namespace Modules
{
    [DataContract(Name = "ContentResult")]
    public class ContentResult : Result
    {
        [DataMember(Name = "id")]
        public string? Id { get; set; }

        [DataMember(Name = "date")]
        public string? Date { get; set; }

        [DataMember(Name = "hash")]
        public string? Hash { get; set; }

        [DataMember(Name = "salt")]
        public string? Salt { get; set; }

        [DataMember(Name = "password")]
        public string? Password { get; set; }

        /// <summary>
        /// Several JSON keys here are hyphenated, so they differ from the property names; the
        /// server must send the DataMember names.
        /// </summary>
        [DataMember(Name = "video-name")]
        public string? VideoName { get; set; }

        [DataMember(Name = "product-id")]
        public string? ProductId { get; set; }

        /// <summary>
        /// Typed as string, like Iterations, so any numeric use needs parsing by the caller.
        /// </summary>
        [DataMember(Name = "chunk-size")]
        public string? ChunkSize { get; set; }

        [DataMember(Name = "iterations")]
        public string? Iterations { get; set; }

        [DataMember(Name = "encrypted-video-name")]
        public string? EncryptedVideoName { get; set; }
    }
}
