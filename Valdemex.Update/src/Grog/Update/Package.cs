using System.Collections.Generic;

namespace Valdemex.Grog.Update
{
    /// <summary>
    /// A package of an environment, as /package/get returns it, with its patches in order.
    /// </summary>
    public class Package
    {
        public string PackageName { get; set; }
        public List<Patch> Patches { get; set; }
    }
}
