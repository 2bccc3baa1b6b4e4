/*
 * Signed request that closes an upload of one key in a bucket, reporting its final length.
 */
using System.Runtime.Serialization;
using Valdemex.StorageService.Contract.Attribute.Protocol;

namespace Valdemex.StorageService.Contract.Request.Content
{
    public class UploadEnd : SignedRequest
    {
        [Required(ErrorMessage = "Bucket is missing")]
        [DataMember(Name = "bucket")]
        public string Bucket { get; set; }

        [Required(ErrorMessage = "Key is missing")]
        [DataMember(Name = "key")]
        public string Key { get; set; }

        /// <summary>
        /// The length is signed as en-US text, so a length of 1024 adds "length1024" to the signed
        /// string.
        /// </summary>
        [Required(ErrorMessage = "Length is missing")]
        [DataMember(Name = "length")]
        public int Length { get; set; }
    }
}
