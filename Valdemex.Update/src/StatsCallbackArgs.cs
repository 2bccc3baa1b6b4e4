/*
 * Event data for stats callbacks that carries no values of its own.
 */
using System;

namespace Valdemex.Update {
    public class StatsCallbackArgs : EventArgs {
        public StatsCallbackArgs() {
        }

    }
}
