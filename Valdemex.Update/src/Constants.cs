namespace Valdemex.Update
{
    public static class Constants
    {
        public static class ValdemexError
        {
            /// <summary>
            /// What UpdateServiceApi.UtcNow returns when the service time cannot be had.
            /// </summary>
            public const string InvalidDate = "InvalidDate";
        }
    }
}
