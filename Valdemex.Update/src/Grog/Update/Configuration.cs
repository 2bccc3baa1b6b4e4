namespace Valdemex.Grog.Update
{
    /// <summary>
    /// One key and its value as the update service's /config/get returns them.
    /// </summary>
    public class Configuration
    {
        public string Key { get; set; }
        public string Value { get; set; }
    }
}
