/*
 * Two EventArgs subclasses with no fields or properties, only parameterless constructors, so
 * instances carry no data.
 */
using System;

namespace Valdemex.Update
{
    public class ApplyPatchStartedArgs : EventArgs
    {
        public ApplyPatchStartedArgs()
            : base()
        {}
    }
    public class ApplyPatchEndedArgs : EventArgs
    {
        public ApplyPatchEndedArgs()
            : base()
        { }
    }
}
