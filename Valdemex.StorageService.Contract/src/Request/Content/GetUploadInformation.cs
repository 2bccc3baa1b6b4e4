/*
 * Data contract for an upload-information request, extending SignedRequest with bucket, key and
 * MIME type under lowercase JSON names. Each field carries Required with its own error message.
 * Key must also pass a Filename check that additionally allows '/'.
 */
using System.Runtime.Serialization;

using Valdemex.StorageService.Contract.Attribute.Protocol;

namespace Valdemex.StorageService.Contract.Request.Content
{
    [DataContract]
    public class GetUploadInformation : SignedRequest
    {
        [DataMember(Name = "bucket")]
        [Required(ErrorMessage = "Bucket name is missing")]    
        public string Bucket { get; set; }

        [DataMember(Name = "key")]
        [Required(ErrorMessage = "Key is missing")]
        [Filename(ErrorMessage = "The key must be a valid filename", AllowedCharacters = new []{'/'})]
        public string Key { get; set; }
        
        [Required(ErrorMessage = "Mime is missing")]
        [DataMember(Name = "mime")]  
        public string Mime { get; set; }
    }
}
