namespace Valdemex.Common.WCF.Extensions.BehaviorExtensions
{
    using System;
    using System.ServiceModel.Channels;
    using System.ServiceModel.Dispatcher;
    using System.Collections.Generic;

    /// <summary>
    /// This advancedQueryStringConverter is built in order to add array support as well as nullable type
    /// 
    /// In order to know the parameter type of request, we use ' TryParseQueryString ' call stack
    /// RequestContext.TryCreate()
    ///     SyncMethodOperationInvoker.CreateSyncMethodInvoker()
    ///        ServiceModelAttributeHelper.TryCreateQueryStringValidator()
    ///           QueryStringConverter.TryParseQueryString()
    ///              query string converter :
    ///                     QueryStringConverter.CanConvert(parameterType)
    ///                     QueryStringConverter.ConvertStringToValue(value, parameterType)
    /// </summary>
    public class AdvancedQueryStringConverter : QueryStringConverter
    {
        /// <summary>
        /// Overrides the can convert type
        /// </summary>
        public override bool CanConvert(Type type)
        {
            // String array support
            if (type.IsArray)
            {
                // An array is convertible when its element type is. For an array of arrays, the
                // inner array type is passed to the base check.
                return base.CanConvert(type.GetElementType());
            }

            // Int? checking
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(Nullable<>))
            {
                // Nullable<T> is convertible when T is.
                return base.CanConvert(type.GetGenericArguments()[0]);
            }

            // Default operation
            return base.CanConvert(type);
        }

        /// <summary>
        /// Overrides ConvertStringToValue
        /// </summary>
        public override object ConvertStringToValue(string parameter, Type parameterType)
        {
            if (parameterType.IsArray)
            {
                // Get element type
                Type elType = parameterType.GetElementType();

                // Check empty array or empty
                if (string.IsNullOrEmpty(parameter))
                {
                    // A missing or empty value gives an empty array, never null.
                    return Array.CreateInstance(elType, 0);
                }
                else
                {
                    // Convert string list seperated by ','
                    string[] values = parameter.Split(new char[] { ',' });

                    // Initialize
                    Array retvalue = Array.CreateInstance(elType, values.Length);

                    // i only advances after a successful SetValue, so on failure it is the failing
                    // index. Example: "1,x" for int[] throws "Cannot convert value : x (index :
                    // 1)".
                    int i = 0;

                    foreach (string val in values)
                    {
                        // Strings are stored untrimmed: "a, b" gives "a" and " b", and "a,,b"
                        // keeps an empty middle entry.
                        if (elType.Equals(typeof(string)))
                        {
                            retvalue.SetValue(val, i++);
                        }
                        else
                        {
                            try
                            {
                                retvalue.SetValue(base.ConvertStringToValue(val, elType), i++);
                            }
                            catch
                            {
                                // Throw it up
                                throw new FormatException(string.Format("Cannot convert value : {0} (index : {1})",
                                                                            val, i));
                            }
                        }
                    }

                    return retvalue;
                }


            }

            // Handle nullable types
            if (parameterType.IsGenericType && parameterType.GetGenericTypeDefinition() == typeof(Nullable<>))
            {
                // Only null, meaning an absent parameter, gives null. An empty string still goes
                // to the base conversion of T.
                if (parameter == null)
                {
                    return null;
                }

                // Returns a boxed T, which is assigned to the Nullable<T> parameter.
                return base.ConvertStringToValue(parameter, parameterType.GetGenericArguments()[0]);
            }

            // Fallback to default
            return base.ConvertStringToValue(parameter, parameterType);
        }

        /// <summary>
        /// Overrides ConvertValueToString
        /// </summary>
        public override string ConvertValueToString(object parameter, Type parameterType)
        {
            if (parameterType.IsArray)
            {
                Array converting = parameter as Array;
                // A null array becomes a null string, as a null nullable does below.
                if (converting == null)
                {
                    return null;
                }

                List<string> builder = new List<string>();
                foreach (var item in converting)
                {
                    // Elements go back through this method, so arrays of nullables are handled.
                    // Example: {1,2,3} becomes "1,2,3".
                    builder.Add(this.ConvertValueToString(item, parameterType.GetElementType()));
                }

                return string.Join(",", builder.ToArray());
            }

            // Handle nullable types
            if (parameterType.IsGenericType && parameterType.GetGenericTypeDefinition() == typeof(Nullable<>))
            {
                // A null nullable becomes a null string rather than an empty one.
                if (parameter == null)
                {
                    return null;
                }

                return base.ConvertValueToString(parameter, parameterType.GetGenericArguments()[0]);
            }

            // Fallback to default
            return base.ConvertValueToString(parameter, parameterType);
        }
    }
}
