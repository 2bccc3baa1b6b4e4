/*
 * Wraps three remote storage services behind typed WCF client proxies: each client class builds
 * one channel to an address made by appending a fixed ".svc" name to a base URL, and implements
 * the service's own contract interface by forwarding every call to that channel. Each forwarding
 * method opens an OperationContextScope on the inner channel, so per-request settings such as
 * suppressing the body or adding headers apply only to that one outgoing request. Overloads that
 * take a request object unpack its fields and delegate to the parameter-list methods, so both call
 * styles share one path. The generic base owns the factory and channel and releases both on
 * Dispose.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;
using System.ServiceModel.Web;
using System.Text;
using Valdemex.StorageService.Contract;
using Valdemex.StorageService.Contract.WCF;
using Valdemex.StorageService.Contract.Request.Bucket;
using Valdemex.StorageService.Contract.Response;
using Valdemex.StorageService.Contract.Request.Content;
using Valdemex.StorageService.Contract.Request.Account;
using Valdemex.StorageService.Contract.Request.Configuration;

using RequestAccount = Valdemex.StorageService.Contract.Request.Account.RequestAccount;

namespace Valdemex.StorageService.Proxy
{
    /// <summary>
    /// T is the service contract. The constructor creates the factory and a single channel, and
    /// that channel is reused for every call made through one client instance.
    /// </summary>
    public abstract class RESTServiceClient<T> : IDisposable
        where T : class
    {
        private string url;
        private ChannelFactory<T> channelFactory;
        /// <summary>
        /// The proxy returned by CreateChannel; InnerChannel exposes the same object as
        /// IClientChannel.
        /// </summary>
        private T channel;

        public RESTServiceClient(string url)
        {
            URL = url;

            // System.Uri throws UriFormatException here unless the combined URL is a valid
            // absolute URI.
            ChannelFactory = new WebHttpJSONFaultChannelFactory<T>(new System.Uri(URL));

            // The as-cast yields null when the endpoint binding is not a WebHttpBinding, and then
            // the binding's default receive limit is left as it is.
            WebHttpBinding webBinding = ChannelFactory.Endpoint.Binding as WebHttpBinding;

            if (webBinding != null)
            {
                // Set before CreateChannel below, because creating a channel opens the factory and
                // its binding settings can no longer be changed after that; responses larger than
                // 655360 bytes are rejected.
                webBinding.MaxReceivedMessageSize = 655360;
            }

            Channel = ChannelFactory.CreateChannel();
        }

        /// <summary>
        /// Changing URL after construction does not retarget anything, since the factory and
        /// channel were built from the value the constructor saw.
        /// </summary>
        public string URL
        {
            get { return url; }
            set { url = value; }
        }

        public ChannelFactory<T> ChannelFactory
        {
            get { return channelFactory; }
            private set { channelFactory = value; }
        }

        public T Channel
        {
            get { return channel; }
            private set { channel = value; }
        }

        /// <summary>
        /// OperationContextScope and the state check in Dispose need the channel as IClientChannel;
        /// a proxy from CreateChannel implements it.
        /// </summary>
        public IClientChannel InnerChannel
        {
            get { return channel as IClientChannel; }
        }

        /// <summary>
        /// The channel is disposed before the factory that created it. A faulted channel cannot be
        /// closed, so it is aborted instead.
        /// </summary>
        public void Dispose()
        {
            if (InnerChannel.State == CommunicationState.Faulted)
                InnerChannel.Abort();
            else
                ((IDisposable)this.Channel).Dispose();
            ((IDisposable)this.ChannelFactory).Dispose();
        }
    }

    /// <summary>
    /// The base URL is concatenated with "Content.svc" with no separator, so it must end in "/": a
    /// base ending in ".../storage/" gives ".../storage/Content.svc".
    /// </summary>
    public class ContentServiceClient : RESTServiceClient<IContent>, IContent
    {
        public ContentServiceClient(string url)
            :
            base(url + "Content.svc")
        {

        }

        #region IContent Members
        public ContentSearchResultDTO GetContents(string apiKey, string signature, string bucket, int offset, int maxResult)
        {
            // The scope makes this channel's context current for the block, so
            // WebOperationContext.Current refers to this request; nothing is customised here and
            // the scope ends when the call returns.
            using (OperationContextScope scope = new OperationContextScope(InnerChannel))
            {
                return Channel.GetContents(apiKey, signature, bucket, offset, maxResult);
            }
        }

        public UploadInformationDTO GetUploadInformation(string apiKey, string signature, string bucket, string key, string mime)
        {
            using (OperationContextScope scope = new OperationContextScope(InnerChannel))
            {
                return Channel.GetUploadInformation(apiKey, signature, bucket, key, mime);
            }
        }

        public void UploadEnd(string apiKey, string signature, string bucket, string key, int length)
        {
            using (OperationContextScope scope = new OperationContextScope(InnerChannel))
            {
                Channel.UploadEnd(apiKey, signature, bucket, key, length);
            }
        }

        public void Delete(string apiKey, string signature, string bucket, string key)
        {
            using (OperationContextScope scope = new OperationContextScope(InnerChannel))
            {
                // Every parameter travels in the URI; without this Mono writes an empty JSON body
                // and fails.
                WebOperationContext.Current.OutgoingRequest.SuppressEntityBody = true;
                // The flag must be set inside the scope and before the call, because it lives on
                // the scope's outgoing context and is read when the request is sent.
                Channel.Delete(apiKey, signature, bucket, key);
            }
        }

        public void Restore(string apiKey, string signature, string bucket, string key)
        {
            using (OperationContextScope scope = new OperationContextScope(InnerChannel))
            {
                // Every parameter travels in the URI; without this Mono writes an empty JSON body
                // and fails.
                WebOperationContext.Current.OutgoingRequest.SuppressEntityBody = true;
                Channel.Restore(apiKey, signature, bucket, key);
            }
        }

        /// <summary>
        /// Request-object overloads copy fields one to one into the parameter-list methods, which
        /// open the scope.
        /// </summary>
        public ContentSearchResultDTO GetContents(GetContents request)
        {
            return GetContents(request.ApiKey, request.Signature, request.Bucket, request.Offset, request.MaxResult);
        }

        /// <summary>
        /// Maps to GetUploadInformation with the same five fields.
        /// </summary>
        public UploadInformationDTO GetUploadInformationForSAN(GetUploadInformation request)
        {
            return GetUploadInformation(request.ApiKey, request.Signature, request.Bucket, request.Key, request.Mime);
        }

        public void UploadEnd(UploadEnd request)
        {
            UploadEnd(request.ApiKey, request.Signature, request.Bucket, request.Key, request.Length);
        }

        public void Delete(Delete request)
        {
            Delete(request.ApiKey, request.Signature, request.Bucket, request.Key);
        }

        public void Restore(Restore request)
        {
            Restore(request.ApiKey, request.Signature, request.Bucket, request.Key);
        }

        #endregion
    }

    /// <summary>
    /// Talks to "Account.svc". All four constructors end in the one taking a product list, which
    /// converts the token once and stores it for the per-request headers.
    /// </summary>
    public class AdministrationServiceClient : RESTServiceClient<IAccount>, IAccount
    {
        /// <summary>
        /// Header names sent on outgoing requests; the values come from Token and from
        /// ProductListToString.
        /// </summary>
        private const string UBI_TOKEN_HEADER = "Ubi-token";
        private const string UBI_PRODUCT = "Ubi-product";

        public AdministrationServiceClient(string url)
            :
            this(url, null)
        {
        }

        public AdministrationServiceClient(string url, byte[] token)
            :
           this(url, token, null)
        {
        }

        /// <summary>
        /// A single product id is wrapped in a one-element list so every constructor ends up with
        /// the same shape.
        /// </summary>
        public AdministrationServiceClient(string url, byte[] token, Guid productId)
            :
           this(url, token, new List<Guid>() { productId })
        {
        }

        public AdministrationServiceClient(string url, byte[] token, List<Guid> productId)
            :
         base(url + "Account.svc")
        {
            // A null or zero-length token becomes an empty string, not null; otherwise the bytes
            // are Base64-encoded, so {1, 2, 3} gives "AQID".
            Token = token != null && token.Length > 0 ? Convert.ToBase64String(token) : string.Empty;
            // May be null when the shorter constructors are used; ProductListToString then returns
            // an empty string.
            Product = productId;
        }

        private List<Guid> Product { get; set; }
        private string Token { get; set; }

        #region IAccount Members
        public StorageAccountDTO RequestAccount(string name, string description, string owner, string product, string requester, string details)
        {
            using (OperationContextScope scope = new OperationContextScope(InnerChannel))
            {
                // Headers are added per call inside the scope, so each request starts with a fresh
                // outgoing context and the token is added again every time.
                WebOperationContext.Current.OutgoingRequest.Headers.Add(UBI_TOKEN_HEADER, Token);

                return Channel.RequestAccount(name, description, owner, product, requester, details);
            }
        }

        public StorageAccountDTO ConfirmAccount(string apikey, string name, string description, string owner, string requester, string product, string approver)
        {
            using (OperationContextScope scope = new OperationContextScope(InnerChannel))
            {
                WebOperationContext.Current.OutgoingRequest.Headers.Add(UBI_TOKEN_HEADER, Token);

                return Channel.ConfirmAccount(apikey, name, description, owner, requester, product, approver);
            }
        }

        public StorageAccountDTO ResetPrivateKey(string apiKey)
        {
            using (OperationContextScope scope = new OperationContextScope(InnerChannel))
            {
                WebOperationContext.Current.OutgoingRequest.Headers.Add(UBI_TOKEN_HEADER, Token);

                return Channel.ResetPrivateKey(apiKey);
            }
        }

        public bool DeleteTemporaryAccount(string apiKey)
        {
            using (OperationContextScope scope = new OperationContextScope(InnerChannel))
            {
                WebOperationContext.Current.OutgoingRequest.Headers.Add(UBI_TOKEN_HEADER, Token);

                return Channel.DeleteTemporaryAccount(apiKey);
            }
        }

        public List<StorageAccountDTO> GetStorageAccountsByProduct(string productIds)
        {
            using (OperationContextScope scope = new OperationContextScope(InnerChannel))
            {
                WebOperationContext.Current.OutgoingRequest.Headers.Add(UBI_TOKEN_HEADER, Token);
                // The product header comes from the list given to the constructor and is
                // independent of the productIds argument passed to the service call.
                WebOperationContext.Current.OutgoingRequest.Headers.Add(UBI_PRODUCT, ProductListToString());

                return Channel.GetStorageAccountsByProduct(productIds);
            }
        }

        public List<StorageAccountDTO> GetAllStorageAccounts()
        {
            using (OperationContextScope scope = new OperationContextScope(InnerChannel))
            {
                WebOperationContext.Current.OutgoingRequest.Headers.Add(UBI_TOKEN_HEADER, Token);

                return Channel.GetAllStorageAccounts();
            }
        }

        public List<Guid> GetDistinctProducts()
        {
            // Unlike the other account calls in this region, no header is added to this request.
            using (OperationContextScope scope = new OperationContextScope(InnerChannel))
            {
                return Channel.GetDistinctProducts();
            }
        }
        #endregion

        #region IAccount Compatibility 2.14 Members
        public StorageAccountDTO RequestAccount(RequestAccount request)
        {
            // ProductId is passed as its ToString text because the parameter-list method takes the
            // product as a string.
            return RequestAccount(request.Name, request.Description, request.OwnerEmail, request.ProductId.ToString(), request.Requester, request.Details);
        }

        public StorageAccountDTO ConfirmAccount(ConfirmAccount request)
        {
            return ConfirmAccount(request.ApiKey, request.Name, request.Description, request.Owner, request.Requester, request.ProductId, request.Approver);
        }

        public StorageAccountDTO ResetPrivateKey(ResetKey request)
        {
            return ResetPrivateKey(request.ApiKey);
        }

        public bool DeleteTemporaryAccount(DeleteAccount request)
        {
            return DeleteTemporaryAccount(request.ApiKey);
        }

        public List<StorageAccountDTO> GetStorageAccountsByProduct(GetStorageAccountsByProduct request)
        {
            // Joins the ids with commas and trims the trailing comma: ids A and B give "A,B," and
            // then "A,B"; an empty list gives "".
            StringBuilder productBuilder = new StringBuilder();
            foreach (var p in request.ProductId)
            {
                productBuilder.Append(p + ",");
            }

            var productIds = productBuilder.ToString().TrimEnd(',');

            return this.GetStorageAccountsByProduct(productIds);
        }
        #endregion

        /// <summary>
        /// Same join as the request overload, using each Guid's default hyphenated text; one
        /// product gives its id with no comma, and a null or empty list gives an empty string.
        /// </summary>
        private string ProductListToString()
        {
            if (Product != null && Product.Count > 0)
            {
                StringBuilder result = new StringBuilder();
                Product.ForEach(p => result.Append(string.Format("{0},", p.ToString())));
                return result.ToString().TrimEnd(',');
            }

            return string.Empty;
        }
    }

    /// <summary>
    /// Talks to "Bucket.svc" under the same base-URL rule as the content client: the base must end
    /// in "/".
    /// </summary>
    public class ConfigurationServiceClient : RESTServiceClient<IBucket>, IBucket
    {
        public ConfigurationServiceClient(string url)
            :
            base(url + "Bucket.svc")
        {

        }

        #region IBucket Members
        public List<BucketDTO> ListBuckets(string apiKey, string signature)
        {
            using (OperationContextScope scope = new OperationContextScope(InnerChannel))
            {
                return Channel.ListBuckets(apiKey, signature);
            }
        }

        public BucketDTO SANSubscribeBucket(string apiKey, string signature, string bucket, string description)
        {
            using (OperationContextScope scope = new OperationContextScope(InnerChannel))
            {
                return Channel.SANSubscribeBucket(apiKey, signature, bucket, description);
            }
        }

        public void UnsubscribeBucket(string apiKey, string signature, string bucket)
        {
            using (OperationContextScope scope = new OperationContextScope(InnerChannel))
            {
                Channel.UnsubscribeBucket(apiKey, signature, bucket);
            }            
        }
        #endregion

        #region IBucket Members
        /// <summary>
        /// Maps the request object to ListBuckets, passing only the API key and signature.
        /// </summary>
        public List<BucketDTO> GetBuckets(ListBuckets request)
        {
            return ListBuckets(request.ApiKey, request.Signature);
        }

        public BucketDTO SANSubscribeBucket(SANSubscribeBucket request)
        {
            return SANSubscribeBucket(request.ApiKey, request.Signature, request.Bucket, request.Description);
        }

        /// <summary>
        /// Forwards the three request fields to the parameter-list overload, which runs the call
        /// inside its own scope.
        /// </summary>
        public void UnsubscribeBucket(UnsubscribeBucket request)
        {
            UnsubscribeBucket(request.ApiKey, request.Signature, request.Bucket);
        }
        #endregion
    }
}
