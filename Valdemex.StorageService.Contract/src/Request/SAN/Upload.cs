/*
 * Signed upload request for a key in a bucket. It has an optional MIME type and optional
 * redirection URLs for success and error, all included in the signature when they are set.
 */
using System.Runtime.Serialization;
using Valdemex.StorageService.Contract.Attribute.Protocol;

namespace Valdemex.StorageService.Contract.Request.SAN
{
    [DataContract]
    public class Upload : SignedRequest
    {
        [DataMember(Name = "key")]
        [Required(ErrorMessage = "Key is required")]
        [StringLength(256, ErrorMessage = "Key must be 256 characters long or less.")]
        public string Key { get; set; }

        [DataMember(Name = "mime")]
        public string Mime { get; set; }

        [DataMember(Name = "bucket")]
        [Required(ErrorMessage = "Bucket is required")]
        public string Bucket { get; set; }

        [DataMember(Name = "success")]
        public string RedirectionUrlSuccess { get; set; }

        [DataMember(Name = "error")]
        public string RedirectionUrlError { get; set; }
    }
}
