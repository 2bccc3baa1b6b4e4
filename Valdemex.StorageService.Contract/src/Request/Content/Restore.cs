/*
 * Signed request to restore one content item, identified by a required bucket and key. Both have
 * DataMember names, so SignatureBuilder includes them in the signature.
 */
using System.Runtime.Serialization;
using Valdemex.StorageService.Contract.Attribute.Protocol;

namespace Valdemex.StorageService.Contract.Request.Content
{
    public class Restore : SignedRequest
    {
        [DataMember(Name = "key")]
        [Required(ErrorMessage = "Content Key is missing")]
        public string Key { get; set; }

        [DataMember(Name = "bucket")]
        [Required(ErrorMessage = "Bucket Name is missing")]
        public string Bucket { get; set; }
    }
}
