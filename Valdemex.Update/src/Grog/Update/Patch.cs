using System.Collections.Generic;

namespace Valdemex.Grog.Update
{
    /// <summary>
    /// One revision of a package: its type ("diff" for the major update), where to download it,
    /// its checksum and parameter, and the revision that follows it.
    /// </summary>
    public class Patch
    {
        public string Revision { get; set; }
        public string PatchType { get; set; }
        public List<string> Http { get; set; }
        public List<string> Torrent { get; set; }
        public string Checksum { get; set; }
        public string Parameter { get; set; }
        public string NextVersion { get; set; }
    }
}
