/*
 * Client for a storage service. Bucket listing and subscription go through a lazily created
 * configuration proxy, while file upload and download are plain HTTP requests to upload.ashx and
 * download.ashx. Every request carries the public API key and a signature computed with the
 * private key. StorageServiceURL must end with a separator, because handler names are appended to
 * it directly. It and the keys must be set before the first call, since each proxy captures the
 * URL when first created.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Text;
using Valdemex.StorageService.Contract;
using Valdemex.StorageService.Contract.Request.Bucket;
using Valdemex.StorageService.Contract.Request.Configuration;
using Valdemex.StorageService.Proxy;
using Valdemex.StorageService.Contract.Response;

namespace StorageServiceHelper
{
    public class StorageServiceClient
    {
        public string StorageServiceURL { get; set; }
        public string ApiPublicKey { get; set; }
        public string ApiPrivateKey { get; set; }
        private ContentServiceClient m_ContentServiceClient;
        /// <summary>
        /// Created on first access with the URL current at that time. Later changes to
        /// StorageServiceURL do not reach an existing proxy.
        /// </summary>
        private ContentServiceClient ContentServiceClient
        {
            get
            {
                if (m_ContentServiceClient == null)
                {
                    m_ContentServiceClient = new ContentServiceClient(StorageServiceURL);
                }
                return m_ContentServiceClient;
            }
        }

        private ConfigurationServiceClient m_ConfigurationServiceClient;
        private ConfigurationServiceClient ConfigurationServiceClient
        {
            get
            {
                if (m_ConfigurationServiceClient == null)
                {
                    m_ConfigurationServiceClient = new ConfigurationServiceClient(StorageServiceURL);
                }
                return m_ConfigurationServiceClient;
            }
        }

        public StorageServiceClient()
        {
        }

        public List<String> GetBucketList()
        {
            ConfigurationServiceClient client = ConfigurationServiceClient;
            var request = new ListBuckets() { ApiKey = ApiPublicKey };
            var buckets = client.GetBuckets(request.ComputeSignature<ListBuckets>(ApiPrivateKey));

            // Only the bucket names are returned from the signed ListBuckets response.
            return buckets.ConvertAll(x => x.BucketName);
        }

        public void SubscribeBucket(string bucketName, string description)
        {
            ConfigurationServiceClient client = ConfigurationServiceClient;
            var request = new SANSubscribeBucket()
            {
                ApiKey = ApiPublicKey,
                Bucket = bucketName,
                Description = description
            };

            client.SANSubscribeBucket(request.ComputeSignature<SANSubscribeBucket>(ApiPrivateKey));
        }

        /// <summary>
        /// Returns the HTTP status of the PUT. Redirects are not followed, so a 3xx comes back as
        /// its status, while 4xx and 5xx statuses make GetResponse throw a WebException instead of
        /// returning.
        /// </summary>
        public HttpStatusCode UploadFile(string bucketName, string contentKey, string fileToUpload, string mimeType)
        {
            var queryString = new Dictionary<string, string>
                    {
                        { "key", contentKey },
                        { "mime", mimeType },
                        { "bucket", bucketName},
                        { "api_key", ApiPublicKey}
                    };

            // The signature covers the four parameters above; "sig" is added only after it is
            // computed.
            queryString.Add("sig", SignatureBuilder.ComputeSignature(queryString, ApiPrivateKey));

            // FileShare.Read lets other readers keep the file open during the upload.
            using (FileStream fs = File.Open(fileToUpload, FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                HttpStatusCode statusCode;
                String redirectUrl;
                // Example: a URL ending in "/svc/" yields
                // ".../svc/upload.ashx?key=a.log&mime=...&sig=...&".
                var url = String.Format("{0}{1}?{2}", StorageServiceURL, "upload.ashx", ConvertToQueryString(queryString));
                Upload(url, fs, out statusCode, out redirectUrl);
                return statusCode;
            }
        }

        public HttpStatusCode DownloadFile(string bucketName, string contentKey, string downloadedFileName)
        {
            Dictionary<string, string> queryString = new Dictionary<string, string>()
            {
                { "api_key", ApiPublicKey},
                { "key", contentKey },
                { "bucket", bucketName },
                { "expire", DateTime.UtcNow.AddDays(1).ToString("G", CultureInfo.CreateSpecificCulture("en-us")) }
            };
            queryString.Add("sig", SignatureBuilder.ComputeSignature(queryString, ApiPrivateKey));

            String url = String.Format("{0}{1}?{2}", StorageServiceURL, "download.ashx", ConvertToQueryString(queryString));

            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
            request.Method = "GET";

            using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
            {
                // A file is created only for an OK response. Other returned statuses leave no file
                // behind.
                if (response.StatusCode == HttpStatusCode.OK)
                {
                    // Data is available, write it out.
                    using (FileStream fs = File.Create(downloadedFileName))
                    {
                        Stream s = response.GetResponseStream();
                        if (s != null)
                        {
                            // The body is copied in 1024-byte chunks until Read returns 0.
                            byte[] buffer = new byte[1024];
                            int bytesRead = 0;
                            while ((bytesRead = s.Read(buffer, 0, buffer.Length)) != 0)
                            {
                                fs.Write(buffer, 0, bytesRead);
                            }
                        }
                    }
                }
                return response.StatusCode;
            }
        }

        /// <summary>
        /// Values are URL-encoded, keys are written as given, and every pair ends with '&amp;', so
        /// the result carries a trailing '&amp;'.
        /// </summary>
        private string ConvertToQueryString(Dictionary<string, string> queryString)
        {
            var buffer = new StringBuilder();
            foreach (var parameter in queryString)
            {
                buffer.Append(String.Format("{0}={1}&", parameter.Key, System.Web.HttpUtility.UrlEncode(parameter.Value)));
            }
            return buffer.ToString();
        }

        /// <summary>
        /// Sends the whole stream as the PUT body. It reports the status and redirect target
        /// through out parameters and returns the response body as text.
        /// </summary>
        private static string Upload(string url, Stream fileStream, out HttpStatusCode statusCode, out String redirectUrl)
        {
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
            request.Method = "PUT";
            request.KeepAlive = true;
            request.Accept = "text/xml,application/xml,application/xhtml+xml,text/html;q=0.9,text/plain;q=0.8,image/png,*/*;q=0.5";
            request.AllowAutoRedirect = false;
            // ContentLength is fixed before writing, so the bytes written must equal the stream
            // length.
            request.ContentLength = fileStream.Length;

            // Rewinds so the whole file is sent even if the stream was read before.
            fileStream.Position = 0;

            using (Stream requestStream = request.GetRequestStream())
            {
                // The entire file is held in memory at once, so memory use grows with file size.
                byte[] buffer = new byte[fileStream.Length];
                fileStream.Read(buffer, 0, buffer.Length);
                requestStream.Write(buffer, 0, buffer.Length);
                requestStream.Close();
            }

            using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
            {
                statusCode = response.StatusCode;
                // Location is present on redirects; otherwise the final response URI is reported.
                redirectUrl = response.Headers["Location"] ?? response.ResponseUri.ToString();
                using (var reader = new StreamReader(response.GetResponseStream()))
                {
                    return reader.ReadToEnd();
                }
            }
        }
    }
}
