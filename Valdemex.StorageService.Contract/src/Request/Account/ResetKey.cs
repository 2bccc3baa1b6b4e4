/*
 * Unsigned request naming the API key to reset; its wire name is "api_key", unlike "apiKey" in
 * ConfirmAccount.
 */
using System.Runtime.Serialization;
using Valdemex.StorageService.Contract.Attribute.Protocol;

namespace Valdemex.StorageService.Contract.Request.Account
{
    [DataContract]
    public class ResetKey : Request
    {
        [DataMember(Name = "api_key")]
        [Required(ErrorMessage = "API key is missing")]
        public string ApiKey { get; set; }

    }
}
