using System;
using System.ComponentModel;
using System.Globalization;
using System.IO;

namespace Microsoft.Test.CommandLineParsing
{
    /// <summary>
    /// Lets a command-line option declared as FileInfo be filled from the path typed by the user,
    /// and written back out as that path.
    /// </summary>
    public class FileInfoConverter : TypeConverter
    {
        /// <summary>
        /// Converts from the specified source value (string) to a FileInfo.
        /// </summary>
        /// <param name="context">Unused.</param>
        /// <param name="culture">Unused.</param>
        /// <param name="value">String representation of a file path.</param>
        /// <returns>The source value converted to a FileInfo.</returns>
        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            if (value is string)
            {
                // The file need not exist; an empty or malformed path makes the FileInfo
                // constructor throw rather than return null.
                return new FileInfo((string)value);
            }
            if (value != null)
            {
                return new FileInfo((string)value);
            }
            // A null value converts to null instead of throwing.
            return null;
        }

        /// <summary>
        /// Determines whether this converter can convert an object in the given source type to the native type of the converter.
        /// </summary>
        /// <param name="context">Unused.</param>
        /// <param name="sourceType">The Type you want to convert from.</param>
        /// <returns>true if sourceType is string (this converter can only convert from string). </returns>
        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
        {
            return sourceType == typeof(string);
        }

        /// <summary>
        /// Converts a FileInfo to the specified type.
        /// </summary>
        /// <param name="context">Unused.</param>
        /// <param name="culture">Unused.</param>
        /// <param name="value">The FileInfo to convert.</param>
        /// <param name="destinationType">The Type to convert the name into.</param>
        /// <returns>The filename if destinationType was a string, otherwise null.</returns>
        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
        {
            if (value is FileInfo)
            {
                if (destinationType == typeof(string))
                {
                    // FileInfo.ToString gives the path as it was passed in, not the full path, so
                    // a relative path typed on the command line stays relative.
                    return ((FileInfo)value).ToString();
                }
                // Any destination type other than string, and any value that is not a FileInfo,
                // yields null.
                return null;
            }
            return null;
        }

        /// <summary>
        /// Determines whether this converter can convert an object to the specified type, using the specified context.
        /// </summary>
        /// <param name="context">Unused.</param>
        /// <param name="destinationType">Type to convert to (we can only convert to string).</param>
        /// <returns>true if destinationType is string, false for all other Types.</returns>
        public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType)
        {
            return destinationType == typeof(string);
        }
    }
}
