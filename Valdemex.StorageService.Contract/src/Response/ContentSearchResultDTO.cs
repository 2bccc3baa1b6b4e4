using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Valdemex.StorageService.Contract.Response
{
    /// <summary>
    /// Represent a DTO for a page of content search results
    /// </summary>
    [DataContract]
    public class ContentSearchResultDTO
    {
        [DataMember(Name = "contents")]
		public List<ContentDTO> Contents { get; set; }

        /// <summary>
        /// Total matches across all pages, so it can exceed Contents.Count. Offset and MaxResult
        /// describe this page only.
        /// </summary>
        [DataMember(Name = "total")]
        public long TotalCount { get; set; }

        [DataMember(Name = "offset")]
        public int Offset { get; set; }

        [DataMember(Name = "maxResult")]
        public int MaxResult { get; set; }
    }
}
