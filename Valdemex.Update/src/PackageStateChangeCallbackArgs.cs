/*
 * Event arguments for a patch whose state changed, with the patch's package copied into its own
 * property at construction so handlers can read both directly.
 */
namespace Valdemex.Update {
    using System;

    /// <summary>
    /// Called when a package state changed
    /// </summary>
    public class PackageStateChangeCallbackArgs : EventArgs {
        public UpdaterPackage Package {
            get;
            private set;
        }

        public UpdaterPatch ActivePatch {
            get;
            private set;
        }

        public PackageStateChangeCallbackArgs(UpdaterPatch activePatch) {
            // A null activePatch throws here, before either property is set.
            Package = activePatch.Package;
            ActivePatch = activePatch;
        }
    }
}
