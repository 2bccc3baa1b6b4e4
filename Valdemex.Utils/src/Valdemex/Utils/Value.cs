/*
 * Holds a raw setting string and converts it implicitly to int, string, bool or double on
 * assignment, parsing again on each conversion.
 */
namespace Valdemex.Utils
{
    public class Value
    {
        public string val;

        /// <summary>
        /// Determine if a value contains some information
        /// </summary>
        /// <param name="value">Value to test</param>
        /// <returns>if the value was null or empty</returns>
        public static bool IsNullOrEmpty(Value value)
        {
            if (value == null || value.val == null || value.val == "")
            {
                return true;
            }
            return false;
        }

        public Value(string value)
        {
            val = value;
        }

        public static implicit operator int (Value value)
        {
            // int.Parse accepts surrounding spaces, so " 42" gives 42; other text throws
            // FormatException.
            return int.Parse(value.val);
        }

        public static implicit operator string (Value value)
        {
            return value.val;
        }

        public static implicit operator bool (Value value)
        {
            // Exact, case-sensitive match: "True" or " true" converts to false, and so does a null
            // string.
            return string.Equals(value.val, "true");
        }

        public static implicit operator double (Value value)
        {
            return double.Parse(value.val);
        }
    }
}
