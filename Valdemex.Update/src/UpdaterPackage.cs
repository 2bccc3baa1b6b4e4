using System;
using System.Linq;
using System.Collections.Generic;

using Valdemex.Grog.Update;

namespace Valdemex.Update
{
    public class UpdaterPackage
    {
        private Package package;
        private List<UpdaterPatch> patches;
        private FileSet folder;

        /// <summary>
        /// Gets the package name.
        /// </summary>
        public string Name
        {
            get { return package.Name; }
        }

        /// <summary>
        /// Gets the package type.
        /// </summary>
        public PackageType Type
        {
            get { return package.Type; }
        }

        /// <summary>
        /// Gets the package patches.
        /// </summary>
        public List<UpdaterPatch> Patches
        {
            get { return patches; }
            private set { patches = value; }
        }

        /// <summary>
        /// Holds the hash computed in the constructor; GetHashCode only reads it.
        /// </summary>
        private DownloadStartedCallbackArgs.IntBox packageHash = new DownloadStartedCallbackArgs.IntBox();

        public UpdaterPackage(Package package, string fileSetPath)
        {
            this.package = package;
            this.Files = new FileSet(fileSetPath);
            Patches = new List<UpdaterPatch>(package.Patches.Count);
            foreach (var patch in package.Patches)
            {
                // Each patch gets a back-reference to this package.
                Patches.Add(new UpdaterPatch(this, patch as Patch));
            }

            // Must run after Patches is filled, because the hash includes every patch.
            ComputeHashCode();
        }

        /// <summary>
        /// Gets the package file set.
        /// </summary>
        public FileSet Files
        {
            get { return folder; }
            internal set { folder = value; }
        }

        /// <summary>
        /// Gets the package total size.
        /// </summary>
        public long TotalSize
        {
            // Summed as long starting from 0L; with no patches the total is 0.
            get { return Patches.Aggregate(0L, (sum, patch) => sum + patch.Size); }
        }

        /// <summary>
        /// Gets the cumulated size of the patches that have been downloaded.
        /// </summary>
        public long TotalDownloaded
        {
            get { return Patches.Aggregate(0L, (sum, patch) => sum + patch.TotalDownloaded); }
        }

        /// <summary>
        /// Gets the cumulated size of the patches that have been downloaded during this session.
        /// </summary>
        public long SessionDownloaded
        {
            get { return Patches.Aggregate(0L, (sum, patch) => sum + patch.SessionDownloaded); }
        }

        /// <summary>
        /// Indicates if all the package patches have been applied.
        /// </summary>
        public bool IsApplied
        {
            // True for a package with no patches.
            get { return Patches.All(patch => patch.State == PatchState.Applied); }
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as UpdaterPackage);
        }

        public bool Equals(UpdaterPackage other)
        {
            if (other == null)
                return false;

            // Type is compared as well, since it is mixed into the hash.
            if (Name != other.Name || Type != other.Type)
                return false;

            if (Patches.Count != other.Patches.Count)
                return false;

            // Patches are compared position by position, so the same patches in a different order
            // are not equal.
            for (int i = 0; i < Patches.Count; ++i)
            {
                if (!Patches[i].Equals(other.Patches[i]))
                    return false;
            }

            return true;
        }

        public override int GetHashCode()
        {
            return packageHash.x;
        }

        #region Auxiliary Methods

        /// <summary>
        /// Runs once from the constructor, so the cached value reflects the name, type and patches
        /// at construction time. Later changes to the Patches list do not update it. The arithmetic
        /// wraps on overflow in the default unchecked context.
        /// </summary>
        void ComputeHashCode()
        {
            packageHash.x = 13;
            packageHash.x = (packageHash.x * 7) + Name.GetHashCode();
            packageHash.x = (packageHash.x * 7) + Type.GetHashCode();
            // XOR makes the patch contribution independent of patch order. An empty list adds 0.
            packageHash.x = (packageHash.x * 7) + Patches.Aggregate(0, (hash, patch) => hash.GetHashCode() ^ patch.GetHashCode());
        }

        #endregion // Auxiliary Methods

    }
}
