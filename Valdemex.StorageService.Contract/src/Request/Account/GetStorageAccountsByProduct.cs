/*
 * Request listing storage accounts filtered by one or more product ids.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Runtime.Serialization;

namespace Valdemex.StorageService.Contract.Request.Account
{
    /// <summary>
    /// Required here is the DataAnnotations one, so only a null list fails; an empty list passes.
    /// </summary>
    [DataContract]
    public class GetStorageAccountsByProduct : Request
    {
        /// <summary>
        /// The products to filter on
        /// </summary>
        [DataMember(Name = "product")]
        [Required(ErrorMessage = "The product id is required.")]
        public List<Guid> ProductId { get; set; }
    }
}
