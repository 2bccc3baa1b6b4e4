/*
 * Reads a binary manifest as a run of records, either to list the names that already exist as
 * files under a directory and total their sizes, or to build ManifestEntry objects. Both readers
 * compute an end offset once, then loop while the stream position stays below it, reading a length
 * and then a name for each record. Small generic wrappers forward single calls to WebClient,
 * string.Concat and SharpZipLib's ZipFile.
 */
namespace Valdemex.Update.Internal {
    internal sealed class ManifestReader {
        /// <summary>
        /// Names whose files are missing are skipped, so neither the list nor totalSize counts
        /// them.
        /// </summary>
        internal static System.Collections.Generic.List<string> ReadExistingFiles(string manifestPath, string directory, out long totalSize) {
            totalSize = 0L;
            System.Collections.Generic.List<string> names = new System.Collections.Generic.List<string>();
            using (System.IO.BinaryReader binaryReader = new System.IO.BinaryReader((System.IO.Stream)Valdemex.Update.PeerInfo.ႠႭ<string>(manifestPath, System.IO.FileMode.Open, 713, 'ʥ'))) {
                int end = (int)Valdemex.Update.PortMapper.Ⴜ<System.IO.Stream>(Valdemex.Update.BaseDownloader.Ⴅ<System.IO.BinaryReader>(binaryReader, '\u0014', 92), 266, 368);
                // A record that stops partway past the end offset is still read in full, because
                // the check runs only before each record.
                while (binaryReader.BaseStream.Position < end) {
                    int length = Valdemex.Update.BaseDownloader.Ⴐ<System.IO.BinaryReader>(binaryReader, 1023, 'ϡ');
                    string name = (string)Valdemex.Update.VersionInfo.Ⴄ<System.Text.Encoding>(Valdemex.Update.PortMapper.ႤႷ(925, 1006), Valdemex.Update.EulaHelper.Ⴐ<System.IO.BinaryReader>(binaryReader, length * 2, 181, 'ó'), 'ɫ', 626);
                    // The name is appended with no separator, so directory must already end with
                    // one, or the checked path merges the two.
                    string path = Concat<string, string>(directory, name);
                    if (Valdemex.Update.PortMapperMessageCallbackArgs.FileExists<string>(path)) {
                        names.Add(name);
                        System.IO.FileInfo fileInfo = new System.IO.FileInfo(directory + name);
                        // totalSize adds the length of each existing file, for example files of
                        // 100 and 250 bytes give 350.
                        totalSize += fileInfo.Length;
                    }
                }
            }
            return names;
        }
        internal static System.Collections.Generic.List<ManifestEntry> ReadEntries(string manifestPath) {
            System.Collections.Generic.List<ManifestEntry> entries = new System.Collections.Generic.List<ManifestEntry>();
            using (System.IO.BinaryReader binaryReader = new System.IO.BinaryReader((System.IO.Stream)Valdemex.Update.PeerInfo.ႠႭ<string>(manifestPath, System.IO.FileMode.Open, 217, 'µ'))) {
                int end = (int)Valdemex.Update.PortMapper.Ⴜ<System.IO.Stream>(Valdemex.Update.BaseDownloader.Ⴅ<System.IO.BinaryReader>(binaryReader, 'ď', 327), 689, 715);
                while (binaryReader.BaseStream.Position < end) {
                    int length = Valdemex.Update.BaseDownloader.Ⴐ<System.IO.BinaryReader>(binaryReader, 423, 'ƹ');
                    long size = 0L;
                    // C# runs initializer assignments in written order, so Name, Hash and
                    // SecondHash are read in the same order as the bytes in the record. SecondHash
                    // comes from ReadBytes(16), which returns fewer bytes only when the stream
                    // ends.
                    ManifestEntry entry = new ManifestEntry { Name = (string)Valdemex.Update.VersionInfo.Ⴄ<System.Text.Encoding>(Valdemex.Update.PortMapper.ႤႷ(725, 678), Valdemex.Update.EulaHelper.Ⴐ<System.IO.BinaryReader>(binaryReader, length * 2, 547, 'ɥ'), 'ʷ', 686), Size = size, Hash = Valdemex.Update.EulaHelper.Ⴐ<System.IO.BinaryReader>(binaryReader, 16, 508, 'ƺ'), SecondHash = binaryReader.ReadBytes(16) };
                    entries.Add(entry);
                }
            }
            return entries;
        }
        internal static void DownloadFile<T0, T1, T2>(T0 client, T2 address, T1 fileName) where T0 : System.Net.WebClient where T1 : class where T2 : class {
            // Arguments that are not strings become null through as, and WebClient.DownloadFile
            // throws ArgumentNullException on a null address or file name.
            client.DownloadFile(address as string, fileName as string);
        }
        internal static string Concat<T0, T1>(T0 first, T1 second) where T0 : class where T1 : class {
            return string.Concat(first as string, second as string);
        }
        internal static System.Collections.IEnumerator GetEnumerator<T0>(T0 zipFile) where T0 : ICSharpCode.SharpZipLib.Zip.ZipFile {
            return zipFile.GetEnumerator();
        }
    }
}
