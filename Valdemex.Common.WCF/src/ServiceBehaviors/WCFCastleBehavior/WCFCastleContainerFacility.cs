/*
 * Exposes the owning kernel through static Container once Init runs; adding the facility to
 * another kernel replaces it.
 */
namespace Valdemex.Common.WCF.ServiceBehaviors.WCFCastleBehavior
{
    using Castle.MicroKernel;
    using Castle.MicroKernel.Facilities;

    public class WCFCastleContainerFacility : AbstractFacility
    {
        public static IKernel Container { get; private set; }

        protected override void Init()
        {
            Container = Kernel;
        }

    }
}
