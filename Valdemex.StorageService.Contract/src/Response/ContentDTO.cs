/*
 * Response item for a stored content: its key, MIME type, length, created and modified dates,
 * status text and a download URL.
 */
using System;
using System.Runtime.Serialization;

namespace Valdemex.StorageService.Contract.Response
{
    /// <summary>
    /// Model a file content. The status could be "LOCKED", "UNLOCKED", "REMOVED", "LOCKED_BY_BRIDGE" or "USE_LOCKED"
    /// </summary>
    [DataContract]
    public class ContentDTO
    {
        [DataMember(Name = "key")]
        public string Key { get; set; }

        [DataMember(Name = "mime")]
        public string MimeType { get; set; }

        [DataMember(Name = "length")]
        public int Length { get; set; }

        /// <summary>
        /// Date members use camelCase wire names here, unlike date_created in BucketDTO.
        /// </summary>
        [DataMember(Name = "dateCreated")]
        public DateTime DateCreated { get; set; }

        [DataMember(Name = "dateModified")]
        public DateTime DateModified { get; set; }

        /// <summary>
        /// Status is a plain string; nothing here limits it to the listed values.
        /// </summary>
        [DataMember(Name = "status")]
        public string Status { get; set; }

        [DataMember(Name = "downloadUrl")]
        public string DownloadUrl { get; set; }
    }
}
