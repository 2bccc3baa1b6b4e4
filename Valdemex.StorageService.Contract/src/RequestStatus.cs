/*
 * Request states; Pending is zero, so an unset value reads as Pending.
 */
namespace Valdemex.StorageService.Contract
{
    public enum RequestStatus
    {
        Pending=0,
        Closed=1
    }
}
