using System;
using System.IO;
using System.Security.Cryptography;

namespace Valdemex.Utils
{
    /// <summary>
    /// A collection of static methods for generating MD5 hash codes.
    /// </summary>
    internal sealed class Md5
    {
        /// <summary>
        /// Generates an MD5 hash code for the specified file.
        /// </summary>
        /// <param name="fileName">The physical or network file path of the flie to be hashed.</param>
        /// <returns>The MD5 hash code of the specified file.</returns>
        internal static byte[] CalculateFromFile(string fileName)
        {
            // Never returned as null: the using block either assigns it or throws, including when
            // the file is missing.
            byte[] hashBytes = null;
            // Although we should obviously think about the efficiency of this code, I'm delibratly not using a
            // StreamReader/MemoryStream to keep the memory usage at a sane level
            using (FileStream stream = new FileStream(fileName, FileMode.Open, FileAccess.Read))
            {
                MD5 md5 = new MD5CryptoServiceProvider();
                hashBytes = md5.ComputeHash(stream);
            }
            return hashBytes;
        }

        /// <summary>
        /// Generates an MD5 hash code for the specified file.
        /// </summary>
        /// <param name="fileName">The physical or network file path of the flie to be hashed.</param>
        /// <param name="progressCallback">Progress callback.</param>
        /// <returns>The MD5 hash code of the specified file.</returns>
        internal static byte[] CalculateFromFile(string fileName, FileHashingProgressCallback progressCallback)
        {
            byte[] hashBytes = null;
            // Although we should obviously think about the efficiency of this code, I'm delibratly not using a
            // StreamReader/MemoryStream to keep the memory usage at a sane level
            using (FileStream stream = new FileStream(fileName, FileMode.Open, FileAccess.Read))
            {
                // Same stream read as the overload above, but MD5 is wrapped in
                // AsyncFileHashAlgorithm together with progressCallback.
                AsyncFileHashAlgorithm md5 = new AsyncFileHashAlgorithm(MD5.Create(), progressCallback);
                hashBytes = md5.ComputeHash(stream);
            }
            return hashBytes;
        }


        /// <summary>
        /// Determines whether two MD5 hashes are equal.
        /// </summary>
        /// <param name="lhs">The 'left hand side' of the comparison.</param>
        /// <param name="rhs">The 'right hand side' of the comparison.</param>
        /// <returns><i>true</i> if the hashes are equal; otherwise <i>false</i>.</returns>
        internal static bool IsEqual(byte[] lhs, byte[] rhs)
        {
            // Either side null counts as unequal, even when both are null.
            if (lhs == null) return false;
            if (rhs == null) return false;
            // Checking lengths first keeps the loop from reading past the end of rhs.
            if (lhs.Length != rhs.Length) return false;

            int position = 0;
            // Stops at the first differing byte.
            while(position < lhs.Length && lhs[position] == rhs[position])
            {
                position++;
            }

            // Equal only if the scan reached the end; two empty arrays give 0 == 0 and count as
            // equal.
            return (position == lhs.Length);
        }
    }
}
