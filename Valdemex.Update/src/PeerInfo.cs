namespace Valdemex.Update
{
    /// <summary>
    /// One source of a version's pieces, with the version it serves and what it has moved so far.
    /// </summary>
    public class PeerInfo
    {
        public string VersionName { get; set; }
        public long VersionSize { get; set; }
        public int NumVersionPieces { get; set; }
        public int PieceSize { get; set; }
        public int VersionPiecesCompleted { get; set; }
        public PeerType Type { get; set; }
        public int DownloadSpeed { get; set; }
        public long VersionDataBytesUploaded { get; set; }
    }
}
