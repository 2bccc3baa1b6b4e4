/*
 * Base for requests authenticated by an API key and signature. SignatureBuilder signs every
 * DataMember property except those marked IgnoreForSignature, which is why the signature itself is
 * left out.
 */
using System.Runtime.Serialization;
using Valdemex.StorageService.Contract.Attribute.Protocol;

namespace Valdemex.StorageService.Contract.Request
{
    [DataContract]
    public abstract class SignedRequest : Request
    {
        [DataMember(Name = "api_key")]
        [Required(ErrorMessage = "API key is missing")]
        public string ApiKey { get; set; }

        [Required(ErrorMessage = "Request signature is missing")]
        [IgnoreForSignature]
        [DataMember(Name = "sig")]
        public string Signature { get; set; }

        /// <summary>
        /// Compute the signature for the request and return the request.
        /// </summary>
        public T ComputeSignature<T>(string privateKey) where T : class
        {
            // Call this after all other members are set; changing a signed member afterwards
            // leaves a signature that no longer matches.
            Signature = SignatureBuilder.ComputeSignature(this, privateKey);
            // Returns null when the request is not a T.
            return this as T;
        }
    }
}
