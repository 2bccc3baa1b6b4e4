/*
 * Lets configuration register InlineXsdInWsdlBehavior as a behavior extension; BehaviorType
 * reports that type and CreateBehavior builds a fresh instance on each call.
 */
namespace Valdemex.Common.WCF.Extensions.BehaviorExtensions
{
    using System;
    using System.ServiceModel.Configuration;

    public class InlineXsdInWsdlBehaviorExtensionElement : BehaviorExtensionElement
    {
        public override Type BehaviorType
        {
            get
            {
                return typeof(InlineXsdInWsdlBehavior);
            }
        }
        protected override object CreateBehavior()
        {
            return new InlineXsdInWsdlBehavior();
        }

    }
}
