using System;

namespace Valdemex.Update {
    public class StatsCallbackArgs : EventArgs {
        public StatsCallbackArgs() {
        }

        /// <summary>
        /// Auto layout lets the runtime order the fields, so this struct cannot be marshaled to
        /// unmanaged code.
        /// </summary>
        [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto)]
        internal struct PackageHolder {
            internal UpdaterPackage Package;
        }
    }
}
