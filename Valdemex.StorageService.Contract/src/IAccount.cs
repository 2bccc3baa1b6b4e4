/*
 * WCF service contract for storage accounts, exposed over REST with JSON requests and responses.
 * Every operation carries FaultExceptionWrapper. All operations except RequestAccount and
 * GetDistinctProducts also carry ValidateToken, which names the privileges a caller must hold.
 * With the wrapped body style, a JSON request body is an object keyed by parameter name, and the
 * result is wrapped in an object as well. So RequestAccount expects a body such as
 * {"name":…,"owner":…}, not bare values.
 */
using System.Collections.Generic;
using System.ServiceModel;
using System.ServiceModel.Web;


using Valdemex.StorageService.Contract.Attribute.Service;
using Valdemex.StorageService.Contract.Privilege;

using Valdemex.StorageService.Contract.Response;


namespace Valdemex.StorageService.Contract
{
    [ServiceContract]
    public interface IAccount
    {
        /// <summary>
        /// Posted to the service root with no token check; name, description, owner, product,
        /// requester and details are all read from the JSON body.
        /// </summary>
        [OperationContract]
        [FaultExceptionWrapper]
        [WebInvoke(Method="POST", UriTemplate="", BodyStyle = WebMessageBodyStyle.Wrapped, RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        StorageAccountDTO RequestAccount(string name, string description, string owner, string product, string requester, string details);

        /// <summary>
        /// Uses the same empty UriTemplate as RequestAccount and DeleteTemporaryAccount, so only
        /// the PUT verb selects this operation; admin privilege is required.
        /// </summary>
        [OperationContract]
        [ValidateToken(StorageServicePrivilege.STORAGE_SERVICE_ADMIN)]
        [FaultExceptionWrapper]
        [WebInvoke(Method = "PUT", UriTemplate = "", BodyStyle = WebMessageBodyStyle.Wrapped, RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        StorageAccountDTO ConfirmAccount(string apiKey, string name, string description, string owner, string requester, string product, string approver);

        /// <summary>
        /// A GET that reads apiKey from the api_key query parameter, as in
        /// ResetPrivateKey?api_key=abc; admin only.
        /// </summary>
        [OperationContract]
        [ValidateToken(StorageServicePrivilege.STORAGE_SERVICE_ADMIN)]
        [FaultExceptionWrapper]
        [WebGet(UriTemplate = "ResetPrivateKey?api_key={apiKey}", ResponseFormat = WebMessageFormat.Json, RequestFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
        StorageAccountDTO ResetPrivateKey(string apiKey);

        /// <summary>
        /// Either listed privilege is accepted; productIds arrives as one raw query-string value
        /// under the name products.
        /// </summary>
        [OperationContract]
        [ValidateToken(StorageServicePrivilege.STORAGE_SERVICE_ADMIN, StorageServicePrivilege.STORAGE_SERVICE_ACCOUNT_USER)]
        [FaultExceptionWrapper]
        [WebGet(UriTemplate = "GetStorageAccountsByProduct?products={productIds}", ResponseFormat = WebMessageFormat.Json, RequestFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
        List<StorageAccountDTO> GetStorageAccountsByProduct(string productIds);

        [OperationContract]
        [ValidateToken(StorageServicePrivilege.STORAGE_SERVICE_ADMIN)]
        [FaultExceptionWrapper]
        [WebGet(UriTemplate = "GetAllStorageAccounts", ResponseFormat = WebMessageFormat.Json, RequestFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
        List<StorageAccountDTO> GetAllStorageAccounts();

        /// <summary>
        /// No ValidateToken, so no privilege is checked; RequestFormat is omitted because a GET
        /// carries no body.
        /// </summary>
        [OperationContract]
        [FaultExceptionWrapper]
        [WebGet(UriTemplate = "GetDistinctProducts", ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
        List<System.Guid> GetDistinctProducts();
        
        /// <summary>
        /// DELETE at the root; apiKey is read from the wrapped JSON body, not from the URL.
        /// </summary>
        [OperationContract]
        [ValidateToken(StorageServicePrivilege.STORAGE_SERVICE_ADMIN)]
        [FaultExceptionWrapper]
        [WebInvoke(Method = "DELETE", UriTemplate = "", BodyStyle = WebMessageBodyStyle.Wrapped, RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        bool DeleteTemporaryAccount(string apiKey);
    }
}
