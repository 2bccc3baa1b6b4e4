/*
 * Priority levels for validation attributes; Highest is zero and therefore the default.
 */
namespace Valdemex.StorageService.Contract
{
    public enum ValidationPriorityCode
    {
        Highest=0,
        None=10
    }
}
