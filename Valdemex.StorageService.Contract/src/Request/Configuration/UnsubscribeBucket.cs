/*
 * Signed request naming one required bucket to unsubscribe; as a DataMember, the bucket name is
 * part of the signature.
 */
using System.Runtime.Serialization;
using Valdemex.StorageService.Contract.Attribute.Protocol;

namespace Valdemex.StorageService.Contract.Request.Configuration
{
    [DataContract]
    public class UnsubscribeBucket : SignedRequest
    {
        [DataMember(Name = "bucket")]
        [Required(ErrorMessage = "Bucket name is missing")]
        public string Bucket { get; set; }
    }
}
