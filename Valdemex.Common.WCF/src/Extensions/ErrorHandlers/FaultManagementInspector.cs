using Castle.Core;
using Castle.MicroKernel;
using Castle.MicroKernel.ModelBuilder;

namespace Valdemex.Common.WCF.Extensions.ErrorHandlers
{
    /// <summary>
    /// This classes inspects components to detect classes using the <see cref="FaultManagementAttribute"/>.
    /// When the attribute is detected, the castle based FaultManagement interceptor is attached.
    /// </summary>
    public class FaultManagementInspector : IContributeComponentModelConstruction
    {
        /// <summary>
        /// Runs for every component registered in the kernel.
        /// </summary>
        public void ProcessModel(IKernel kernel, ComponentModel model)
        {
            // The inherit flag lets subclasses of a marked class get the interceptor too.
            if (model.Implementation.GetCustomAttributes(typeof(FaultManagementAttribute), true).Length > 0)
            {
                // Registers the interceptor as a service dependency so the container resolves it,
                // and so it must itself be registered.
                model.Dependencies.Add(new DependencyModel(null, typeof(FaultManagementInterceptor), false));
                // AddFirst puts fault handling outermost, ahead of any other interceptors.
                model.Interceptors.AddFirst(new InterceptorReference(typeof(FaultManagementInterceptor)));
            }
        }
    }
}
