/*
 * Exposes WebHttpExtBehavior to configuration: BehaviorType names the type and CreateBehavior
 * returns a new instance, which adds WebErrorHandler and picks the query string converter.
 */
namespace Valdemex.Common.WCF.Extensions.BehaviorExtensions
{
    using System;
    using System.ServiceModel.Configuration;

    public class WebHttpExtBehaviorBehaviorElement : BehaviorExtensionElement
    {
        public override Type BehaviorType
        {
            get
            {
                return typeof(WebHttpExtBehavior);
            }
        }
        protected override object CreateBehavior()
        {
            return new WebHttpExtBehavior();
        }

    }
}
