/*
 * Event arguments that carry an Updater, set once in the constructor; the private setter stops
 * handlers from replacing it.
 */
using System;

namespace Valdemex.Update
{
    public class StateChangeCallbackArgs : EventArgs
    {
        private Updater _updater;
        public Updater Updater
        {
            private set
            {
                _updater = value;
            }
            get
            {
                return _updater;
            }
        }

        public StateChangeCallbackArgs(Updater updater)
        {
            Updater = updater;
        }
    }
}
