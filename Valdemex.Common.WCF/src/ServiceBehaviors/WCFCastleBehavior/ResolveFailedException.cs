/*
 * Signals that a service type could not be resolved. Each constructor builds a "Cannot resolve
 * type" message and logs it at error level as soon as the exception is created.
 */
using log4net;

namespace Valdemex.Common.WCF.ServiceBehaviors.WCFCastleBehavior
{
    using System;

    public class ResolveFailedException : ApplicationException
    {
        public ResolveFailedException(Type resolvetype) : base(string.Format("Cannot resolve type: {0}", resolvetype))
        {
            logger.Error(Message, this);
        }

        public ResolveFailedException(Type resolvetype, Exception innerException) : base(string.Format("Cannot resolve type: {0}", resolvetype), innerException)
        {
            logger.Error(Message, this);
        }

        private static readonly ILog logger = LogManager.GetLogger(typeof(ResolveFailedException));
    }
}
