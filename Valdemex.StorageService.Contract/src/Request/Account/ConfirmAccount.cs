/*
 * Unsigned request that confirms an account: it derives from Request rather than SignedRequest, so
 * it carries no signature. Only its API key has a Required check; the other members are optional
 * and sent under their DataMember names.
 */
using System.Runtime.Serialization;
using Valdemex.StorageService.Contract.Attribute.Protocol;

namespace Valdemex.StorageService.Contract.Request.Account
{
    [DataContract]
    public class ConfirmAccount : Request
    {
        [DataMember(Name = "apiKey")]
        [Required(ErrorMessage = "An API Key is required")]
        public string ApiKey { get; set; }

        [DataMember(Name = "name")]
        public string Name { get; set; }

        [DataMember(Name = "description")]
        public string Description { get; set; }

        [DataMember(Name = "product")]
        public string ProductId { get; set; }

        [DataMember(Name = "owner")]
        public string Owner { get; set; }

        [DataMember(Name = "requester")]
        public string Requester { get; set; }

        [DataMember(Name = "approver")]
        public string Approver { get; set; }
    }
}
