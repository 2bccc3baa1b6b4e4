using System;
using System.Runtime.Serialization;

namespace Valdemex.StorageService.Contract.Response
{
    /// <summary>
    /// Represent a DTO for a storage account
    /// </summary>
    [DataContract]
    public class StorageAccountDTO
    {
        /// <summary>
        /// JSON names are lower or snake case, except "PendingActivation", which keeps its
        /// PascalCase.
        /// </summary>
        [DataMember(Name = "api_key")]
        public string ApiKey { get; set; }
        
        /// <summary>
        /// Carries the private key alongside the public ApiKey.
        /// </summary>
        [DataMember(Name = "api_key_private")]
        public string ApiKeyPrivate { get; set; }

        [DataMember(Name = "product")]
        public Guid ProductId { get; set; }

        [DataMember(Name = "name")]
        public string Name { get; set; }

        [DataMember(Name = "description")]
        public string Description { get; set; }

        [DataMember(Name = "owner")]
        public string OwnerEmail { get; set; }

        /// <summary>
        /// If true, the account is still in "PendingActivation" stage
        /// </summary>
        [DataMember(Name = "PendingActivation")]
        public bool PendingActivation { get; set; }
    }
}
