/*
 * Signed download request for one key in a bucket, with an expiry time that ExpiredCheck validates
 * against the message "The url has expired".
 */
using System;
using System.Runtime.Serialization;
using Valdemex.StorageService.Contract.Attribute.Protocol;

namespace Valdemex.StorageService.Contract.Request.Download
{
    [DataContract]
    public class Download : SignedRequest
    {
        [DataMember(Name = "key")]
        [Required(ErrorMessage = "Key is required")]
        public string Key { get; set; }

        [DataMember(Name = "bucket")]
        [Required(ErrorMessage = "Bucket is required")]
        public string Bucket { get; set; }

        /// <summary>
        /// The expiry is signed as en-US text, so client and server must format the same DateTime
        /// identically for the signatures to match.
        /// </summary>
        [DataMember(Name = "expire")]
        [Required(ErrorMessage = "Expire time is required")]
        [ExpiredCheck(ErrorMessage = "The url has expired")]
        public DateTime ExpireDateTime { get; set; }
    }
}
