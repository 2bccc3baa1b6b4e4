/*
 * Empty base type for all request bodies, both unsigned and signed.
 */
using System.Runtime.Serialization;

namespace Valdemex.StorageService.Contract.Request
{
    [DataContract]
    public class Request
    {
    }
}
