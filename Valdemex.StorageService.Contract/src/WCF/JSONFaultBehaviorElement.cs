/*
 * Lets WCF configuration register JSONFaultBehavior; BehaviorType names the type and
 * CreateBehavior returns a new instance on each call.
 */
using System;
using System.ServiceModel.Configuration;

namespace Valdemex.StorageService.Contract.WCF
{
    public class JSONFaultBehaviorElement : BehaviorExtensionElement
    {
        public override Type BehaviorType
        {
            get { return typeof(JSONFaultBehavior); }
        }

        protected override object CreateBehavior()
        {
            return new JSONFaultBehavior();
        }
    }
}
