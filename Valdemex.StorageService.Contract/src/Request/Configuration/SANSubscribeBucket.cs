/*
 * Signed request subscribing a bucket, with an optional description.
 */
using System.Runtime.Serialization;
using Valdemex.StorageService.Contract.Attribute.Protocol;

namespace Valdemex.StorageService.Contract.Request.Configuration
{
    [DataContract]
    public class SANSubscribeBucket : SignedRequest
    {
        /// <summary>
        /// The bucket name must be present and contain no character invalid in a file name; e.g.
        /// "a/b" fails with BadBucketNameFormat.
        /// </summary>
        [DataMember(Name = "bucket")]
        [Required(ErrorMessage = "Bucket name is missing")]
        [Filename(ErrorMessage = "The bucket name must be a valid folder name.", SenderFaultErrorCode = SenderFaultErrorCode.BadBucketNameFormat)]
        public string Bucket { get; set; }

        [DataMember(Name = "description")]
        public string Description { get; set; }
    }
}
