/*
 * REST contract, with JSON responses, for listing, subscribing to and unsubscribing from buckets
 * under an account's apiKey. Every operation reads apiKey from the URL path, takes a signature and
 * carries FaultExceptionWrapper but no ValidateToken. Subscribe and unsubscribe share the
 * {apiKey}/{bucket} template, and only the PUT or DELETE verb tells them apart.
 */
using System.Collections.Generic;
using System.ServiceModel;
using System.ServiceModel.Web;


using Valdemex.StorageService.Contract.Attribute.Service;
using Valdemex.StorageService.Contract.Response;


namespace Valdemex.StorageService.Contract
{
    [ServiceContract]
    public interface IBucket
    {
        /// <summary>
        /// Here the signature comes from the sig query parameter; the other two operations read sig
        /// from the JSON body instead.
        /// </summary>
        [OperationContract]
        [FaultExceptionWrapper]
        [WebGet(UriTemplate = "{apiKey}?sig={signature}", BodyStyle = WebMessageBodyStyle.Wrapped, RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        List<BucketDTO> ListBuckets(string apiKey, string signature);

        [OperationContract]
        [FaultExceptionWrapper]
        [WebInvoke(Method = "PUT", UriTemplate = "{apiKey}/{bucket}", BodyStyle = WebMessageBodyStyle.Wrapped, ResponseFormat = WebMessageFormat.Json)]
        BucketDTO SANSubscribeBucket(string apiKey, string sig, string bucket, string description);

        /// <summary>
        /// The body holds only sig, since apiKey and bucket come from the path.
        /// </summary>
        [OperationContract]
        [FaultExceptionWrapper]
        [WebInvoke(Method = "DELETE", UriTemplate = "{apiKey}/{bucket}", BodyStyle = WebMessageBodyStyle.Wrapped, ResponseFormat = WebMessageFormat.Json)]
        void UnsubscribeBucket(string apiKey, string sig, string bucket);
    }
}
