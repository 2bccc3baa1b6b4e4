/*
 * Declares a delegate type that receives processed and total sizes during hashing.
 */
using System.Security.Cryptography;

namespace Valdemex.Utils
{
    public delegate bool FileHashingProgressCallback(long processedSize, long totalSize);
}
