/*
 * Depot kinds, SAN or S3, with Unknown as the zero default.
 */
namespace Valdemex.StorageService.Contract
{
    public enum DepotType
    {
        Unknown=0,
        SAN=1,
        S3=2
    }
}
