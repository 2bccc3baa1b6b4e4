/*
 * Response describing an upload: a url, a method string, header and body name-value maps, a file
 * name and a content type.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Valdemex.StorageService.Contract.Response
{
    [DataContract]
    public class UploadInformationDTO
    {
        [DataMember(Name = "url")]
        public string Url { get; set; }

        [DataMember(Name = "method")]
        public string Method { get; set; }

        /// <summary>
        /// Both maps hold string keys and string values.
        /// </summary>
        [DataMember(Name = "header")]
        public Dictionary<string, string> Header { get; set; }

        [DataMember(Name = "body")]
        public Dictionary<string, string> Body { get; set; }

        [DataMember(Name = "filename")]
        public string Filename { get; set; }

        [DataMember(Name = "contentType")]
        public string ContentType { get; set; }
    }
}
