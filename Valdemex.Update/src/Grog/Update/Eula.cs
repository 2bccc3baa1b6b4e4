namespace Valdemex.Grog.Update
{
    /// <summary>
    /// The user's answer to the licence, kept on disk by EulaHelper; a fresh one is not accepted.
    /// </summary>
    public class Eula
    {
        public bool Accepted { get; set; }
    }
}
