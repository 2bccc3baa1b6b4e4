namespace Valdemex.Update
{
    public static class ApplicationConfig
    {
        /// <summary>
        /// Folder under an install's base directory that holds the update's own files.
        /// </summary>
        public const string MetadataDirectoryName = "Metadata";
    }
}
