/*
 * Calls an HTTP configuration and update service at Url to read configuration values by key, get
 * the server's current time, post tracking entries and list packages for an environment. Each call
 * opens its own WebClient with the system proxy and uses JavaScriptSerializer for JSON bodies.
 * Failures become a null, false or invalid-date result. The exception is an HTTP 403 reply, which
 * ProcessException rethrows as IpBlockedException.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Web.Script.Serialization;
using Valdemex.Grog.Update;
using Valdemex.Grog.Update.Dto;
using Valdemex.Utils;

namespace Valdemex.Update
{
    public class UpdateServiceApi
    {
        public string Url { set; get; }

        /// <summary>
        /// Passes a one-element array to GetValues, so a missing key, a failed request or an "ack"
        /// reply all yield null.
        /// </summary>
        public string GetValue(string key)
        {
            if (key == null) return null;

            var values = GetValues(new[] { key });

            if (values != null && values.ContainsKey(key))
                return values[key];
            return null;
        }

        public Dictionary<string, string> GetValues(string[] keys)
        {
            try
            {
                if (keys == null || keys.Length == 0)
                    return null;
                using (var webClient = new WebClient())
                {
                    webClient.Proxy = WebRequest.GetSystemWebProxy();
                    // Each key becomes a repeated query parameter, so keys {"a","b"} give
                    // "/config/get?key=a&key=b".
                    var data = webClient.DownloadString(Url + "/config/get?key=" + string.Join("&key=", keys));
                    var serializer = new JavaScriptSerializer();
                    var config = serializer.Deserialize<List<Configuration>>(data);
                    // ToDictionary throws on a duplicate Key in the reply. That is not a
                    // WebException, so the catch returns null.
                    var values = config.ToDictionary(configuration => configuration.Key, configuration => configuration.Value);
                    // An "ack" entry in the reply is treated as a server-side error. Its value
                    // becomes the exception message, the catch swallows it, and the caller gets
                    // null.
                    if (values.ContainsKey("ack"))
                        throw new Exception(values["ack"]);
                    return values;
                }
            }
            catch (Exception ex)
            {
                ProcessException(ex);
                return null;
            }
        }

        public string UtcNow()
        {
            if (Url == null) return Constants.ValdemexError.InvalidDate;

            try
            {
                using (var webClient = new WebClient())
                {
                    webClient.Proxy = WebRequest.GetSystemWebProxy();
                    // The response body is returned as raw text without parsing.
                    return webClient.DownloadString(Url + "/config/now");
                }
            }
            catch (Exception ex)
            {
                ProcessException(ex);
                return Constants.ValdemexError.InvalidDate;
            }
        }

        public bool Tracking(string gameTag, string trackingType, string message)
        {
            if (Url == null) return false;

            try
            {
                var url = Url + "/tracking/post";
                var entry = new Tracking();
                entry.GameTag = gameTag;
                entry.TrackingItemType = trackingType;
                entry.Message = message;
                var serializer = new JavaScriptSerializer();
                var serializedEntry = serializer.Serialize(entry);
                using (var webClient = new WebClient())
                {
                    webClient.Proxy = WebRequest.GetSystemWebProxy();
                    webClient.Headers[HttpRequestHeader.ContentType] = "application/json";
                    var result = webClient.UploadString(url, serializedEntry);
                    // Convert.ToBoolean accepts "True" or "False" in any letter case. Any other
                    // reply throws FormatException, which is caught and yields false.
                    return Convert.ToBoolean(result);
                }
            }
            catch (Exception ex)
            {
                ProcessException(ex);
                return false;
            }
        }

        public List<Package> Packages(string environment)
        {
            if (Url == null) return null;

            try
            {
                using (var webClient = new WebClient())
                {
                    webClient.Proxy = WebRequest.GetSystemWebProxy();
                    // Concatenating a null environment gives an empty q value.
                    var data = webClient.DownloadString(Url + "/package/get?q=" + environment);
                    var serializer = new JavaScriptSerializer();
                    return serializer.Deserialize<List<Package>>(data);
                }
            }
            catch (Exception ex)
            {
                ProcessException(ex);
                return null;
            }
        }

        /// <summary>
        /// Runs inside the public methods' catch blocks, so only a 403 escapes them, as
        /// IpBlockedException with the status description. Other exceptions, including a
        /// WebException without a response such as a connection failure, return normally, and the
        /// caller falls back to its default result.
        /// </summary>
        private void ProcessException(Exception e)
        {
            if (!(e is WebException)) return;
            var response = (HttpWebResponse)((WebException)e).Response;
            if (response == null) return;
            if (response.StatusCode == HttpStatusCode.Forbidden) throw new IpBlockedException(response.StatusDescription);
        }
    }
}
