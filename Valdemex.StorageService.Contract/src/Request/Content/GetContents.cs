/*
 * Signed request for a page of a bucket's contents, given by an offset and a maximum result count.
 */
using System.Runtime.Serialization;
using Valdemex.StorageService.Contract.Attribute.Protocol;

namespace Valdemex.StorageService.Contract.Request.Content
{
    [DataContract]
    public class GetContents : SignedRequest
    {
        [DataMember(Name = "bucket")]
        [Required(ErrorMessage = "Bucket Name is missing")]
        public string Bucket { get; set; }

        /// <summary>
        /// Required never fails on an int, so 0 or an absent member passes for Offset and
        /// MaxResult.
        /// </summary>
        [DataMember(Name = "offset")]
        [Required(ErrorMessage = "Offset value is missing")]
        public int Offset { get; set; }

        [DataMember(Name = "maxResult")]
        [Required(ErrorMessage = "Maximum result is missing")]
        public int MaxResult { get; set; }
    }
}
