/*
 * REST contract for the contents of a bucket: paged listing, the upload calls, delete and restore.
 * Every operation takes apiKey and bucket from the path plus a signature, and carries
 * FaultExceptionWrapper but no ValidateToken. GetUploadInformation returns an UploadInformationDTO
 * for a key and MIME type. UploadEnd reports the stored length for a key. Delete and Restore share
 * the {apiKey}/{bucket}/{key} template, and only the DELETE or PUT verb separates them.
 */
using System.ServiceModel;
using System.ServiceModel.Web;

using Valdemex.StorageService.Contract.Attribute.Service;
using Valdemex.StorageService.Contract.Response;



namespace Valdemex.StorageService.Contract
{
    [ServiceContract]
    public interface IContent
    {
        /// <summary>
        /// offset and maxResult are converted from the query string to int by WCF, as in
        /// ?sig=s&amp;offset=20&amp;maxResult=10; a non-numeric value fails before the method runs.
        /// </summary>
        [OperationContract]        
        [FaultExceptionWrapper]
        [WebGet(UriTemplate = "{apiKey}/{bucket}?sig={signature}&offset={offset}&maxResult={maxResult}", BodyStyle = WebMessageBodyStyle.Wrapped, ResponseFormat = WebMessageFormat.Json)]
        ContentSearchResultDTO GetContents(string apiKey, string signature, string bucket, int offset, int maxResult);


        /// <summary>
        /// WebInvoke with no Method defaults to POST; sig, key and mime come from the wrapped JSON
        /// body.
        /// </summary>
        [OperationContract]
        [FaultExceptionWrapper]
        [WebInvoke(UriTemplate="Info/{apiKey}/{bucket}", BodyStyle=WebMessageBodyStyle.Wrapped, RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        UploadInformationDTO GetUploadInformation(string apiKey, string sig, string bucket, string key, string mime);

        /// <summary>
        /// Also a POST; length is an int, so it cannot exceed Int32.MaxValue.
        /// </summary>
        [OperationContract]
        [FaultExceptionWrapper]
        [WebInvoke(UriTemplate = "UploadEnd/{apiKey}/{bucket}", BodyStyle = WebMessageBodyStyle.Wrapped, RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        void UploadEnd(string apiKey, string sig, string bucket, string key, int length);

        /// <summary>
        /// The key is one path segment, and the signature comes from the sig query parameter.
        /// </summary>
        [OperationContract]
        [FaultExceptionWrapper]
        [WebInvoke(Method = "DELETE", UriTemplate = "{apiKey}/{bucket}/{key}?sig={signature}", BodyStyle = WebMessageBodyStyle.Wrapped, RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        void Delete(string apiKey, string signature, string bucket, string key);
        
        [OperationContract]
        [FaultExceptionWrapper]
        [WebInvoke(Method="PUT", UriTemplate="{apiKey}/{bucket}/{key}?sig={signature}", BodyStyle = WebMessageBodyStyle.Wrapped, RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        void Restore(string apiKey, string signature, string bucket, string key);
        }
        
    
    
}
