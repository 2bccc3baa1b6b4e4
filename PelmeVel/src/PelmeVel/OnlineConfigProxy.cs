/*
 * Fetches a client-side configuration from a remote service with an HTTP GET, choosing the UAT or
 * production base address by IsUat, and keeps the returned JSON array as a list of name/values
 * parameters. Fetch must run before GetStorageUrl, because Parameters stays null until a response
 * has been parsed. Web errors are turned by HandleExceptions into specific exception types.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Runtime.Serialization;
using System.Web.Script.Serialization;

namespace PelmeVel
{
    public class OnlineConfigProxy
    {
        const string UatServerUrl = "http://uat-onlineconfigservice.example/OnlineConfigService.svc/";

        const string ProdServerUrl = "http://onlineconfigservice.example/OnlineConfigService.svc/";

        List<Parameter> Parameters { get; set; }

        string OnlineConfigId { get; set; }

        bool IsUat { get; set; }

        public OnlineConfigProxy(string onlineConfigId, bool isUat)
        {
            OnlineConfigId = onlineConfigId;
            IsUat = isUat;
        }

        public void Fetch()
        {
            try
            {
                var serverUrl = IsUat ? UatServerUrl : ProdServerUrl;

                // The config id is inserted as given, with no URL encoding, and the target is
                // fixed to client.
                serverUrl = string.Format("{0}GetOnlineConfig?onlineConfigID={1}&target=client",
                                  serverUrl,
                                  OnlineConfigId);

                // No token and no body, so this is a plain GET.
                HttpWebRequest request = GetWebRequest(serverUrl, WebRequestMethods.Http.Get, null, null);

                ExtractParameters(request);
            }
            catch (WebException ex)
            {
                HandleExceptions(ex);
                return;
            }
            catch (Exception)
            {
                throw;
            }
        }

        public string GetStorageUrl()
        {
            return GetParameterValue("StorageServiceURL");
        }

        private Parameter GetParameter(string name)
        {
            // Exact, case-sensitive match; the first parameter with the name wins, or null when
            // there is none.
            return Parameters.Find(p => p.Name == name);
        }
        
        private string GetParameterValue(string name)
        {
            Parameter param = GetParameter(name);

            if (param == null)
                return null;

            // Only the first of a parameter's values is returned; an empty Values list throws
            // ArgumentOutOfRangeException.
            return param.Values[0];
        }

        private void ExtractParameters(HttpWebRequest request)
        {
            // Sends the request and reads the whole body as text before deserializing it.
            using (Stream stream = request.GetResponse().GetResponseStream())
            {
                using (var streamReader = new StreamReader(stream))
                {
                    var jsonParameters = streamReader.ReadToEnd();
                    var serializer = new JavaScriptSerializer();
                    // Expects a JSON array of objects with Name and Values, which
                    // JavaScriptSerializer binds by property name.
                    Parameters = serializer.Deserialize<List<Parameter>>(jsonParameters);
                }
            }
        }

        private HttpWebRequest GetWebRequest(string url, string requestMethod, string token, object args)
        {
            var webRequest = WebRequest.Create(url) as HttpWebRequest;
            var serializer = new JavaScriptSerializer();

            webRequest.Method = requestMethod;
            webRequest.ContentType = "application/json";

            if (token != null)
                webRequest.Headers.Add("UBI-Token", token);

            // With args, the JSON body has to be written before the request is sent, since
            // GetRequestStream cannot be used after GetResponse.
            if (args != null)
            {
                using (var writer = webRequest.GetRequestStream())
                {
                    using (var streamWriter = new StreamWriter(writer))
                    {
                        streamWriter.Write(serializer.Serialize(args));
                    }
                }
            }

            return webRequest;
        }

        protected void HandleExceptions(WebException ex)
        {
            if (ex.Response != null)
            {
                var response = (HttpWebResponse)ex.Response;
                var status = response.StatusCode;

                // 401 and 403 become dedicated exceptions, 580 carries the response in a
                // QResultException, and any other status, or a failure with no response, rethrows
                // the original WebException.
                switch ((int)status)
                {
                    case (int)HttpStatusCode.Unauthorized:
                        throw new UnauthorizedException();
                    case (int)HttpStatusCode.Forbidden:
                        throw new ForbiddenException();
                    case 580:
                        throw new QResultException(response);
                    default:
                        throw ex;
                }
            }
            else
            {
                throw ex;
            }
        }
    }


    [DataContract]
    public class Parameter
    {
        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public List<String> Values { get; set; }
    }
}
