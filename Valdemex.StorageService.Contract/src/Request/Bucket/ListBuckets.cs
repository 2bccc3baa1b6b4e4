/*
 * Carries only the API key and signature inherited from SignedRequest.
 */
using System.Runtime.Serialization;
using System.ServiceModel;
using Valdemex.StorageService.Contract.Attribute.Protocol;

namespace Valdemex.StorageService.Contract.Request.Bucket
{
    [DataContract]
    public class ListBuckets : SignedRequest
    {
    }
}
