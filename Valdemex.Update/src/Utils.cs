/*
 * Reads two binary listing formats made of repeated records, each starting with a 32-bit length
 * followed by that many UTF-16 characters of file name. One reader returns the relative paths that
 * exist under a base directory, with their combined size; the other returns each name with its
 * 16-byte old and new hashes.
 */
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace Valdemex.Update
{
    internal sealed class Utils
    {
        /// <summary>
        /// The base directory is joined to each name by plain string concatenation, so one of them
        /// must supply the path separator.
        /// </summary>
        internal static List<string> ReadFileListing(string fileName, string baseDir, out long totalSize)
        {
            totalSize = 0;
            List<string> fileList = new List<string>();

            using (BinaryReader reader = new BinaryReader(File.Open(fileName, FileMode.Open, FileAccess.Read, FileShare.Read)))
            {
                int fileLen = (int)reader.BaseStream.Length;
                // Reading stops once the position reaches the stream length; a length prefix cut
                // off at the end makes ReadInt32 throw.
                while (reader.BaseStream.Position < fileLen)
                {
                    // read in name length.
                    int fileNameLength = reader.ReadInt32();

                    // read in file name.
                    string filePath = Encoding.Unicode.GetString(reader.ReadBytes(fileNameLength * 2));
                    string absolutePath = baseDir + filePath;

                    // Names with no file on disk are dropped and add nothing to totalSize.
                    if (File.Exists(absolutePath))
                    {
                        fileList.Add(filePath);

                        FileInfo info = new FileInfo(baseDir + filePath);
                        totalSize += info.Length;
                    }
                }

            }

            return fileList;
        }

        internal static List<FilePatchRecord> ReadPatchRecords(string fileName)
        {
            List<FilePatchRecord> records = new List<FilePatchRecord>();

            // This overload opens for read and write with no sharing, unlike the shared read-only
            // open above.
            using (BinaryReader reader = new BinaryReader(File.Open(fileName, FileMode.Open)))
            {
                int fileLen = (int)reader.BaseStream.Length;

                while (reader.BaseStream.Position < fileLen)
                {
                    // record in file:
                    // name length
                    // name
                    // old hash (16 bytes)
                    // new hash (16 bytes)

                    // read in name length.
                    int fileNameLength = reader.ReadInt32();

                    FilePatchRecord record = new FilePatchRecord();

                    // The prefix counts characters, so a prefix of 5 reads 10 bytes before the two
                    // hashes.
                    record.fileName     = Encoding.Unicode.GetString(reader.ReadBytes(fileNameLength * 2));
                    record.fileSize     = 0;
                    record.oldHash      = reader.ReadBytes(16);
                    record.newHash      = reader.ReadBytes(16);
                    records.Add(record);
                }
            }

            return records;
        }
    }

    internal class FilePatchRecord
    {
        public string fileName;
        public long fileSize;
        public byte[] oldHash;
        public byte[] newHash;
    }
}
