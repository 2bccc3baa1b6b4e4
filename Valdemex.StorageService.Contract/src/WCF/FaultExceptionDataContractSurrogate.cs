using System;
using System.Runtime.Serialization;
using System.ServiceModel;
using System.CodeDom;
using System.Collections.ObjectModel;
using System.Reflection;
using Valdemex.Common.WCF.Extensions.ErrorHandlers;

namespace Valdemex.StorageService.Contract.WCF
{
    /// <summary>
    /// This class wraps a FaultException into a Data Contract instead of a Serializable Fault.
    /// </summary>
    /// <remarks>The original Exception is still available: if the sender is the WCF engine,
    /// then the Exception will be deserialized. Otherwise, we will get a new FaultException{SenderFault} or a FaultException{ReceiverFault}
    /// </remarks>
    public class FaultExceptionDataContractSurrogate : IDataContractSurrogate
    {
        /// <summary>
        /// Retrieves custom data that must be saved with the type.
        /// </summary>
        /// <param name="clrType">The CLR type of the object being serialized.</param><param name="dataContractType">The data contract type to which it is being mapped.</param>
        /// <returns>
        /// The data that is contained in a <see cref="T:System.ServiceModel.Syndication.SyndicationElementExtension"/>. or null.
        /// </returns>
        public object GetCustomDataToExport(Type clrType, Type dataContractType)
        {
            return null;
        }

        /// <summary>
        /// Retrieves custom data that must be saved with the schema member that corresponds to the specified CLR member.
        /// </summary>
        /// <param name="memberInfo">The <see cref="T:System.Reflection.MemberInfo"/> of the CLR member being mapped to a schema member.</param><param name="dataContractType">The data contract type to which the type is being mapped.</param>
        /// <returns>
        /// The data that is contained in a <see cref="T:System.ServiceModel.Syndication.SyndicationElementExtension"/>. or null.
        /// </returns>
        public object GetCustomDataToExport(MemberInfo memberInfo, Type dataContractType)
        {
            return null;
        }

        /// <summary>
        /// Returns the type that should be used to perform the XML Schema generation and serialization on the specified type.
        /// </summary>
        /// <param name="type">The CLR type.</param>
        /// <returns>
        /// The type that should be used to perform the XML Schema generation and serialization. This can be the same type as the one that was originally passed, if the type is not being substituted.
        /// </returns>
        public Type GetDataContractType(Type type)
        {
            // Any FaultException or subclass is swapped for the private surrogate, so the
            // serializer only ever sees the three flat members instead of the exception's own
            // state.
            if (typeof(FaultException).IsAssignableFrom(type))
            {
                return typeof(FaultExceptionSurrogate);
            }
            else
            {
                return type;
            }
        }

        /// <summary>
        /// Returns an object to use in place of the deserialized object.
        /// </summary>
        /// <param name="obj">The deserialized object.</param><param name="targetType">The target CLR type to which the object will be serialized.</param>
        /// <returns>
        /// A substituted deserialized object to use instead. This can be the same object that was passed in, an object found in a scoped context, or a null reference.
        /// </returns>
        public object GetDeserializedObject(object obj, Type targetType)
        {
            // Objects read as the surrogate become a typed FaultException again; anything else
            // passes through unchanged.
            if (obj is FaultExceptionSurrogate)
            {
                FaultExceptionSurrogate surrogate = (FaultExceptionSurrogate)obj;

                // IsSenderFault picks the fault family: true gives FaultException of SenderFault,
                // false gives FaultException of ReceiverFault, keeping ErrorNumber and
                // Description.
                if (surrogate.IsSenderFault)
                {
                    return BuildFaultException<SenderFault>(new SenderFault(surrogate.ErrorNumber, surrogate.Description));
                }
                
                return BuildFaultException<ReceiverFault>(new ReceiverFault(surrogate.ErrorNumber, surrogate.Description));
            }
            else
            {
                return obj;
            }
        }

        public void GetKnownCustomDataTypes(Collection<Type> customDataTypes)
        {
        }

        /// <summary>
        /// Returns the object that should be serialized in place of the original object that was passed in.
        /// </summary>
        /// <param name="obj">The original serialized object.</param><param name="targetType">The type that is required to be generated for that object. </param>
        /// <returns>
        /// A substituted serialized object to use instead of the original.
        /// </returns>
        public object GetObjectToSerialize(object obj, Type targetType)
        {
            FaultException faultException = obj as FaultException;
            // Only a fault is swapped; its BaseFault detail gives the three members.
            if (faultException == null)
            {
                return obj;
            }

            var property = faultException.GetType().GetProperty("Detail");
            BaseFault detail = property != null ? property.GetValue(faultException, null) as BaseFault : null;

            return new FaultExceptionSurrogate
                       {
                           ErrorNumber = detail != null ? detail.ErrorNumber : 1,
                           Description = detail != null ? detail.Description : string.Empty,
                           IsSenderFault = detail != null && detail.IsSenderFault
                       };
        }

        /// <summary>
        /// Returns a type that should be used to import or export the specified data.
        /// </summary>
        /// <param name="typeName">The CLR type name or the typeName mapped to a schema type.</param><param name="typeNamespace">The CLR namespace or the mapped schema namespace.</param><param name="customData">The custom data found in the schema or from the overridden CLR type.</param>
        /// <returns>
        /// A CLR type that should be used during the import or export process. This can be the same type that was originally passed in or a type found in a scoped context or a null reference (Nothing in Visual Basic), which stops the data contract serializer from importing or exporting the type.
        /// </returns>
        public Type GetReferencedTypeOnImport(string typeName, string typeNamespace, object customData)
        {
            // Only a schema type named exactly ServiceExceptionSurrogate maps to FaultException on
            // import; every other name returns null, which makes the serializer skip that type.
            return typeName.Equals("ServiceExceptionSurrogate") ? typeof (FaultException) : null;
        }

        /// <summary>
        /// Allows a surrogate to post-process a dynamically generated type.
        /// </summary>
        /// <param name="typeDeclaration">The <see cref="T:System.CodeDom.CodeTypeDeclaration"/> generated, but not compiled into the assembly yet.</param><param name="compileUnit">The code compile unit defining the assembly into which the type will be generated.</param>
        /// <returns>
        /// A dynamically generated class type with extensions that are generated by the surrogate.
        /// </returns>
        public CodeTypeDeclaration ProcessImportedType(CodeTypeDeclaration typeDeclaration, CodeCompileUnit compileUnit)
        {
            return typeDeclaration;
        }

        /// <summary>
        /// The fault's Description doubles as the exception reason, so the client sees the same
        /// text in Message and in Detail.
        /// </summary>
        private FaultException<T> BuildFaultException<T> (T fault) where T : BaseFault
        {
            return new FaultException<T>(fault, fault.Description);
        }


        /// <summary>
        /// These member names are the wire shape of a fault; renaming them changes the JSON that
        /// both sides must agree on.
        /// </summary>
        [DataContract]
        private class FaultExceptionSurrogate
        {
            [DataMember]
            public int ErrorNumber { get; set; }

            [DataMember]
            public string Description { get; set; }

            [DataMember]
            public bool IsSenderFault { get; set; }
        }
    }
}
