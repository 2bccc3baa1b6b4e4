namespace Valdemex.Update {
    using System;

    /// <summary>
    /// Called when the patcher is active
    /// </summary>
    public class PatcherProgressCallbackArgs : EventArgs {
        // Instances

        /// <summary>
        /// Reference back to the patcher
        /// </summary>
        public Patcher patcher;

        /// <summary>
        /// Base constructor
        /// </summary>
        public PatcherProgressCallbackArgs(Patcher patcher) {
            // The field is public and writable, so any listener can replace this reference before
            // later listeners see it.
            this.patcher = patcher;
        }
    }
}
