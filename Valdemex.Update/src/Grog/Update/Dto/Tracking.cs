namespace Valdemex.Grog.Update.Dto
{
    /// <summary>
    /// One entry posted to the update service's /tracking/post.
    /// </summary>
    public class Tracking
    {
        public string GameTag { get; set; }
        public string TrackingItemType { get; set; }
        public string Message { get; set; }
    }
}
