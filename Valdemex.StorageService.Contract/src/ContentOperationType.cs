/*
 * Steps of a content operation, with Unknown as the zero default.
 */
namespace Valdemex.StorageService.Contract
{
    public enum ContentOperationType
    {
        Unknown=0,
        Initiate=1,
        Complete=2,
        Cancel=3,
        Pause=4,
        Restart=5 
    }
}
