/*
 * Packs streams into, and unpacks them from, a framed LZO format built on MiniLzo. The format is a
 * 4-byte header constant, then a 4-byte total uncompressed length, then one or more blocks, each
 * prefixed by its 4-byte compressed length. Compress either reads the whole input into memory and
 * emits one block, or in chunk mode cuts it into pieces of at most SafeWriteSize bytes.
 * ExtractStream reads blocks back until the declared total is used up. Both entry points let their
 * own exceptions and MiniLzo exceptions pass through unchanged and wrap anything else with the
 * Unknown error code.
 */
using System;
using System.IO;

namespace PelmeVel
{
    public class GearLzoCompressor
    {
        private const uint GearLzoHeader = 0x47434631;
        private const uint MaxUncompressedFileSize = 134217728; // 128Mb
        private const int InternalBufferSize = 32768; // 32Kb
        /// <summary>
        /// Largest plain piece produced in chunk mode, and the largest decompressed block
        /// ExtractStream accepts; it stays below the 32768-byte decompression buffer.
        /// </summary>
        private const int SafeWriteSize = 30777;

        private const int DefaultBufferSize = 2097152; // 2 megs

        public static Stream ExtractStream(Stream inStream)
        {
            try
            {
                var outStream = new MemoryStream();

                var buffer = new byte[4];
                // A short read is not reported here; the zero-filled remainder of the buffer then
                // fails the header comparison.
                EnsureChunkIsRead(inStream, buffer, 4);

                if (BitConverter.ToInt32(buffer, 0) != GearLzoHeader)
                    throw new GearLzoCompressorException("Bad Lzo header", GearLzoCompressorException.ErrorCodes.BadHeader);

                EnsureChunkIsRead(inStream, buffer, 4);
                var uncompressedTotalSize = BitConverter.ToUInt32(buffer, 0);

                // The declared total bounds the loop: zero, or more than 128 MiB (134217728
                // bytes), is rejected before any block is read.
                if (uncompressedTotalSize == 0 || uncompressedTotalSize > MaxUncompressedFileSize)
                    throw new GearLzoCompressorException(string.Format("Bad uncompressedTotalSize {0} ", uncompressedTotalSize),
                        GearLzoCompressorException.ErrorCodes.BadUncompressedTotalSize );

                while (uncompressedTotalSize > 0)
                {
                    // Zero bytes read means the input has ended; the loop breaks and the leftover
                    // check below reports how many bytes were still expected.
                    var chunkSize = EnsureChunkIsRead(inStream, buffer, 4);
                    if (chunkSize > 0)
                    {
                        var compressedSize = BitConverter.ToUInt32(buffer, 0);
                        // A compressed block must be 1 to 32767 bytes long.
                        if (compressedSize == 0 || compressedSize > InternalBufferSize - 1)
                            throw new GearLzoCompressorException(
                                string.Format("Bad compressedSize {0} ", compressedSize),
                                GearLzoCompressorException.ErrorCodes.BadCompressedSize  );

                        // read the block
                        buffer = new byte[compressedSize];
                        chunkSize = EnsureChunkIsRead(inStream, buffer, (int) compressedSize);

                        if (chunkSize != compressedSize)
                            throw new GearLzoCompressorException(
                                string.Format("Could not read complete buffer only read {0} of {1} ", chunkSize,
                                              compressedSize),
                                GearLzoCompressorException.ErrorCodes.BadBlockBuffer );

                        // decompress
                        var output = new byte[InternalBufferSize];
                        // MiniLzo writes into a fresh 32768-byte buffer, but only results of 1 to
                        // 30777 bytes, the chunk-mode limit, are accepted.
                        var uncompressedDataSize = (int) MiniLzo.Decompress(buffer, output);

                        if (uncompressedDataSize <= 0 || uncompressedDataSize > SafeWriteSize)
                            throw new GearLzoCompressorException(
                                string.Format("Bad uncompressedDataSize {0} ", uncompressedDataSize),
                                GearLzoCompressorException.ErrorCodes.BadUncompressedDataSize );

                        // write
                        outStream.Write(output, 0, uncompressedDataSize);
                        // Example: a 70000-byte total written in chunk mode arrives as blocks of
                        // 30777, 30777 and 8446 bytes, which brings the counter to exactly 0.
                        uncompressedTotalSize -= (uint) uncompressedDataSize;
                    }
                    else
                        break;
                }

                if (uncompressedTotalSize > 0)
                    throw new GearLzoCompressorException(
                        string.Format("Could not decompress the file. Their is {0} bytes remaining",
                                      uncompressedTotalSize),
                        GearLzoCompressorException.ErrorCodes.LeftOverData);

                // Rewound so callers read the decompressed data from its start.
                outStream.Position = 0;
                return outStream;
            }
            catch (GearLzoCompressorException)
            {
                throw;
            }
            catch (MiniLzoException)
            {
                throw;
            }
            catch (Exception ex)
            {
                // Any other failure, such as an I/O error, is wrapped with ErrorCodes.Unknown and
                // kept as the inner exception.
                throw new GearLzoCompressorException("Error in decompression", ex,
                                                     GearLzoCompressorException.ErrorCodes.Unknown );
            }
        }


        /// <summary>
        /// chunkMode chooses the framing: many bounded blocks, or a single block holding the whole
        /// input.
        /// </summary>
        public static void Compress(Stream input, Stream output, bool chunkMode)
        {
            try
            {
                if (chunkMode)
                    CompressChunkMode(input, output);
                else
                    CompressWholeFile(input, output);
            }
            catch (GearLzoCompressorException)
            {
                throw;
            }
            catch (MiniLzoException)
            {
                throw;
            }
            catch (Exception ex)
            {
                throw new GearLzoCompressorException("Error in compression", ex,
                                                     GearLzoCompressorException.ErrorCodes.Unknown );
            }
        }

        private static void CompressChunkMode(Stream input, Stream output)
        {
            // Only what is left after the stream's position is packed, as in whole-file mode.
            var totalLengthLeft = input.Length - input.Position;

            output.Write(BitConverter.GetBytes(GearLzoHeader), 0, 4);
            // GetBytes on a long yields 8 bytes; writing only the first 4 keeps the low 32 bits on
            // a little-endian machine.
            output.Write(BitConverter.GetBytes(totalLengthLeft), 0, 4);

            var buffer = new byte[SafeWriteSize];
            while (totalLengthLeft > 0)
            {
                // Each pass reads up to SafeWriteSize bytes, so every block decompresses to a size
                // ExtractStream accepts.
                int lengthRead = EnsureChunkIsRead(input, buffer, SafeWriteSize);
                // A stream that ends before its reported length fails the compression.
                if (lengthRead == 0)
                    throw new EndOfStreamException();
                // The last piece is usually shorter; resizing makes MiniLzo compress only the
                // bytes actually read.
                if (lengthRead < SafeWriteSize)
                    Array.Resize(ref buffer, lengthRead);

                byte[] dst = null;
                MiniLzo.Compress(buffer, out dst);

                output.Write(BitConverter.GetBytes(dst.Length), 0, 4);
                output.Write(dst, 0, dst.Length);

                totalLengthLeft -= lengthRead;
            }

            output.Flush();
        }

        private static void CompressWholeFile(Stream input, Stream output)
        {
            // Reads from the current position to the end into one array, starting from a 2 MiB
            // guess and growing as needed.
            byte[] uncompressedBytes = ReadFully(input, DefaultBufferSize);

            byte[] compressedBytes;
            MiniLzo.Compress(uncompressedBytes, out compressedBytes);

            // Header, uncompressed length and compressed length come before the single compressed
            // block.
            output.Write(BitConverter.GetBytes(GearLzoHeader), 0, 4);
            output.Write(BitConverter.GetBytes(uncompressedBytes.Length), 0, 4);
            output.Write(BitConverter.GetBytes(compressedBytes.Length), 0, 4);
            output.Write(compressedBytes, 0, compressedBytes.Length);

            output.Flush();
        }

        /// <summary>
        /// Calls Read repeatedly, filling the buffer from offset 0, until length bytes have arrived
        /// or the stream returns 0. It returns the count actually read, which falls short of length
        /// only at end of stream, and it never throws for a short read.
        /// </summary>
        private static int EnsureChunkIsRead(Stream stream, byte[] buffer, int length)
        {
            int totalRead = 0;
            while (length > 0)
            {
                var read = stream.Read(buffer, totalRead, length);
                if (read <= 0)
                    break;

                length -= read;
                totalRead += read;
            }
            return totalRead;
        }

        public static byte[] ReadFully(Stream stream, int initialLength)
        {
            // If we've been passed an unhelpful initial length, just
            // use 32K.
            if (initialLength < 1)
                initialLength = InternalBufferSize;

            var buffer = new byte[initialLength];
            var read = 0;

            int chunk;
            while ((chunk = stream.Read(buffer, read, buffer.Length - read)) > 0)
            {
                read += chunk;

                // When the buffer is exactly full, one byte is probed: at end of stream the buffer
                // is returned as is, with no copy; otherwise capacity doubles and the probed byte
                // is kept. Example with initialLength 4 and a 10-byte stream: full at 4, grow to 8
                // holding 5, full at 8, grow to 16 holding 9, read 1 more, then trim to 10 bytes.
                if (read == buffer.Length)
                {
                    int nextByte = stream.ReadByte();

                    if (nextByte == -1)
                        return buffer;

                    var newBuffer = new byte[buffer.Length * 2];
                    Array.Copy(buffer, newBuffer, buffer.Length);
                    newBuffer[read] = (byte) nextByte;
                    buffer = newBuffer;
                    read++;
                }
            }

            var ret = new byte[read];
            Array.Copy(buffer, ret, read);
            return ret;
        }
    }
}
