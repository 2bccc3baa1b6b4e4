/*
 * Request for deleting an account; its only member is api_key, which fails validation when null,
 * empty or whitespace.
 */
using System.Runtime.Serialization;
using Valdemex.StorageService.Contract.Attribute.Protocol;

namespace Valdemex.StorageService.Contract.Request.Account
{
    [DataContract]
    public class DeleteAccount : Request
    {
        [DataMember(Name = "api_key")]
        [Required(ErrorMessage = "API key is missing")]
        public string ApiKey { get; set; }
    }
}
