/*
 * Copies the container this extension is added to into a static property that the instance
 * provider reads.
 */
namespace Valdemex.Common.WCF.ServiceBehaviors.WCFUnityBehavior
{
    using Unity;
    using Unity.Extension;

    public class WCFUnityContainerExtension : UnityContainerExtension
    {
        public static new IUnityContainer Container { get; set; }

        protected override void Initialize()
        {
            Container = base.Container;
        }
    }
}
