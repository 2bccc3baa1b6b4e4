/*
 * Error codes for faults caused by the sender, grouped in hex blocks. Generic is 0x100, the apiKey
 * and signature errors sit at 0x191–0x193, and the bucket, key and content errors start at 0x259.
 */
namespace Valdemex.StorageService.Contract
{
    public enum SenderFaultErrorCode
    {
        Generic = 0x100,

        MissingRequiredParameter = 0x12D,
        Unauthorized = 0x12E,
        UnsupportedDepotType = 0X12F,
        InvalidVerb = 0x130,
 
        NonexistentApiKey = 0x191,
        InvalidSignature = 0x192,
        UnconfirmedApiKey = 0x193,

        InvalidProductId = 0x1F5,

        InvalidBucketName = 0x259,
        BucketNameAlreadyExists = 0x25A,
        BadBucketNameFormat = 0x25B,

        InvalidKey = 0x25C,

        ContentUnavailable = 0x25D,
        UrlExpired=0x25E,
        FileUploadIncomplete = 0x25F
        }
}
