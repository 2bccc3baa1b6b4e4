/*
 * On Init, registers FaultManagementInterceptor under the name FaultManagementInterceptor and adds
 * FaultManagementInspector as a contributor that runs while the kernel builds each component
 * model.
 */
namespace Valdemex.Common.WCF.Extensions.ErrorHandlers
{
    using Castle.Core;
    using Castle.Core.Interceptor;
    using Castle.MicroKernel.Facilities;
    using Castle.MicroKernel.Registration;
    using log4net;
    using Castle.MicroKernel;
    using Castle.MicroKernel.ModelBuilder;

    public class FaultManagementFacility : AbstractFacility
    {
        protected override void Init()
        {
            Kernel.Register(Component.For<FaultManagementInterceptor>().Named("FaultManagementInterceptor"));
            Kernel.ComponentModelBuilder.AddContributor(new FaultManagementInspector());
        }
    }
}
