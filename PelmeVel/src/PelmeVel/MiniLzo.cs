/*
 * Wraps the native LZO1X-1 compressor and safe decompressor of liblzo2 through P/Invoke. Compress
 * fills an oversized scratch buffer, lets the native call report the real output length through
 * its ref argument, then copies exactly that many bytes out. Decompress writes straight into the
 * caller's array and returns the length the library reports. Both pass the native return code to
 * Check, which lets only 0 through and turns every other code into a MiniLzoException.
 */
using System;
using System.Runtime.InteropServices;

namespace PelmeVel
{
    /// <summary>
    /// LZO1X-1 compression through the system's liblzo2 (Debian package liblzo2-2).
    /// </summary>
    public static class MiniLzo
    {
        private const string LzoLibrary = "liblzo2.so.2";
        // LZO1X_1_MEM_COMPRESS: 16384 dictionary entries of one pointer each.
        private static readonly int WorkMemorySize = 16384 * IntPtr.Size;

        [DllImport(LzoLibrary)]
        private static extern int lzo1x_1_compress(byte[] src, UIntPtr srcLen, byte[] dst, ref UIntPtr dstLen, byte[] wrkmem);

        [DllImport(LzoLibrary)]
        private static extern int lzo1x_decompress_safe(byte[] src, UIntPtr srcLen, byte[] dst, ref UIntPtr dstLen, IntPtr wrkmem);

        public static void Compress(byte[] src, out byte[] dst)
        {
            // Worst case of LZO1X: the input grows by a sixteenth plus 67 bytes.
            byte[] buffer = new byte[src.Length + src.Length / 16 + 64 + 3];
            // Goes in as the buffer's capacity and comes back as the bytes written; a 1600-byte
            // input gets 1600 + 100 + 67 = 1767 bytes of room.
            UIntPtr length = new UIntPtr((uint)buffer.Length);
            // A fresh work array on each call, so concurrent calls share no dictionary.
            Check(lzo1x_1_compress(src, new UIntPtr((uint)src.Length), buffer, ref length, new byte[WorkMemorySize]));
            dst = new byte[(int)length.ToUInt32()];
            Array.Copy(buffer, dst, dst.Length);
        }

        /// <summary>
        /// Returns the decompressed length; dst must be large enough for it.
        /// </summary>
        public static uint Decompress(byte[] src, byte[] dst)
        {
            // The capacity of dst bounds what the safe decompressor may write, so too small an
            // array surfaces as an output overrun rather than a write past its end.
            UIntPtr length = new UIntPtr((uint)dst.Length);
            Check(lzo1x_decompress_safe(src, new UIntPtr((uint)src.Length), dst, ref length, IntPtr.Zero));
            return length.ToUInt32();
        }

        /// <summary>
        /// Codes without a case of their own become ErrorCodes.Unknown, with the raw number kept in
        /// the message.
        /// </summary>
        private static void Check(int result)
        {
            switch (result)
            {
                case 0:
                    return;
                case -4:
                    throw new MiniLzoException("LZO input overrun", MiniLzoException.ErrorCodes.InputOverrun);
                case -5:
                    throw new MiniLzoException("LZO output overrun", MiniLzoException.ErrorCodes.OutputOverrun);
                case -6:
                    throw new MiniLzoException("LZO lookbehind overrun", MiniLzoException.ErrorCodes.LookbehindOverrun);
                case -7:
                    throw new MiniLzoException("LZO end of stream marker not found", MiniLzoException.ErrorCodes.EOFMarkerNotFound);
                case -8:
                    throw new MiniLzoException("LZO input not consumed", MiniLzoException.ErrorCodes.InputNotConsumed);
                default:
                    throw new MiniLzoException(string.Format("LZO error {0}", result), MiniLzoException.ErrorCodes.Unknown);
            }
        }
    }
}
