using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.ServiceModel;
using Valdemex.Common.WCF.Extensions.ErrorHandlers;
using Valdemex.StorageService.Contract.Attribute.Protocol;

namespace Valdemex.StorageService.Contract.Validator
{
    /// <summary>
    /// Validate all the <see cref="IValidationAttribute"/> in the entity and throw a <see cref="FaultException"/> for SenderFault if any INVALID.
    /// </summary>
    [DebuggerStepThrough]
    public class AttributeValidator
    {
        /// <summary>
        /// Fails fast: the first invalid attribute throws FaultException&lt;SenderFault&gt;, with
        /// the numeric SenderFaultErrorCode in both the fault body and the fault code text. Within
        /// one property, attributes run in ascending ValidationPriority. Inherited public
        /// properties, such as those on SignedRequest, are checked too.
        /// </summary>
        public void Validate(object entity)
        {
            // get all properties
            foreach (var property in entity.GetType().GetProperties())
            {
                // enumerate all attribute.
                foreach (var attrValidator in property.GetCustomAttributes(typeof (IValidationAttribute), true).Cast<IValidationAttribute>().OrderBy(v => v.ValidationPriority))
                {
                    // if invalid
                    if (!attrValidator.IsValid(property.GetValue(entity, null)))
                    {
                        // make a fault senderfault for the client
                        throw new FaultException<SenderFault>(new SenderFault((int) attrValidator.SenderFaultErrorCode,
                                                                              attrValidator.ErrorMessage),
                                                              attrValidator.ErrorMessage,
                                                              new FaultCode(((int) attrValidator.SenderFaultErrorCode).
                                                                                ToString()));
                    }
                }
            }
        }
    }
}
