/*
 * Response item describing a bucket by name, description and creation date, serialized as name,
 * description and date_created.
 */
using System;
using System.Runtime.Serialization;

namespace Valdemex.StorageService.Contract.Response
{
    [DataContract]
    public class BucketDTO
    {
        [DataMember(Name = "name")]
        public string BucketName { get; set; }

        [DataMember(Name = "description")]
        public string BucketDescription { get; set; }

        [DataMember(Name = "date_created")]
        public DateTime DateCreated { get; set; }
    }
}
