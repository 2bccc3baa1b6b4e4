/*
 * Privilege identifiers as GUID strings; they are const so ValidateToken attributes can take them
 * as arguments.
 */
namespace Valdemex.StorageService.Contract.Privilege
{
    public static class StorageServicePrivilege
    {
        public const string STORAGE_SERVICE_ADMIN = "D84E5FC0-368B-474D-A89B-6478877261DB";

        public const string STORAGE_SERVICE_ACCOUNT_USER = "606FB19C-25DC-4546-A6A5-B14BEEAC4C3E";
    }
}
