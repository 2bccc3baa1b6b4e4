/*
 * Request body for creating a storage account, with required name, owner e-mail, product and
 * requester and optional description and details.
 */
using System;
using System.Runtime.Serialization;
using Valdemex.StorageService.Contract.Attribute.Protocol;

namespace Valdemex.StorageService.Contract.Request.Account
{
    /// <summary>
    /// Model the Post request body
    /// </summary>
    [DataContract]
    public class RequestAccount : Request
    {
        /// <summary>
        /// Required strings fail when null, empty or whitespace.
        /// </summary>
        [DataMember(Name = "name")]
        [Required(ErrorMessage = "A name for the account is required")]
        public string Name { get; set; }

        [DataMember(Name = "description")]
        public string Description { get; set; }

        [DataMember(Name = "owner")]
        [Required(ErrorMessage = "An owner is required")]
        public string OwnerEmail { get; set; }

        /// <summary>
        /// A Guid is never null, so Required passes every value here, Guid.Empty included.
        /// </summary>
        [DataMember(Name = "product")]
        [Required(ErrorMessage = "A product is required")]
        public Guid ProductId { get; set; }

        [DataMember(Name = "requester")]
        [Required(ErrorMessage = "A requester is required")]
        public string Requester { get; set; }

        /// <summary>
        /// Optional and not validated.
        /// </summary>
        [DataMember(Name = "details")]
        public string Details { get; set; }
    }
}
