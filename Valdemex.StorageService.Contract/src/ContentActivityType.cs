/*
 * Kinds of content activity, with Unknown as the zero default.
 */
namespace Valdemex.StorageService.Contract
{
    public enum ContentActivityType
    {
        Unknown=0,
        Upload=1,
        Download=2,
        Delete=3,
        Restore=4
    }

}
