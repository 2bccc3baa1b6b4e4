/*
 * Signed request deleting one content item, addressed by its key inside a bucket; each must be a
 * non-empty, non-whitespace string.
 */
using System.Runtime.Serialization;
using Valdemex.StorageService.Contract.Attribute.Protocol;

namespace Valdemex.StorageService.Contract.Request.Content
{
    public class Delete : SignedRequest
    {
        [DataMember(Name = "key")]
        [Required(ErrorMessage = "Content Key is missing")]
        public string Key { get; set; }

        [DataMember(Name = "bucket")]
        [Required(ErrorMessage = "Bucket Name is missing")]
        public string Bucket { get; set; }

    }
}
