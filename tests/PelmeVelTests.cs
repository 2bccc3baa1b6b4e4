/*
 * Tests the crash-report pieces: the GearLzoCompressor container, the HdReportManager that
 * compresses, uploads and deletes report files, and OnlineConfigProxy lookups. The container tests
 * round-trip data and then corrupt single fields to check each refusal code. The manager tests put
 * .hdr files in a folder and call Start. They then poll with WaitFor for the folder to change and
 * always call Stop in a finally block. Online config requests reach the stub through the
 * process-wide default web proxy, which is restored afterwards.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using PelmeVel;
using StorageServiceHelper;
using Xunit;

namespace Valdemex.Tests
{
    public class PelmeVelTests : IClassFixture<StubServer>
    {
        private readonly StubServer stub;

        public PelmeVelTests(StubServer stub)
        {
            this.stub = stub;
        }

        private static byte[] Compress(byte[] data)
        {
            // Compress writes the whole container into this in-memory stream, whose bytes are
            // returned.
            var output = new MemoryStream();
            GearLzoCompressor.Compress(new MemoryStream(data), output, true);
            return output.ToArray();
        }

        private static byte[] Extract(byte[] data)
        {
            // The tests rely on ExtractStream returning a MemoryStream; the cast fails otherwise.
            return ((MemoryStream)GearLzoCompressor.ExtractStream(new MemoryStream(data))).ToArray();
        }

        private static GearLzoCompressorException.ErrorCodes Refusal(byte[] data)
        {
            // Fails the test unless extraction throws GearLzoCompressorException, and returns its
            // error code for comparison.
            return Assert.Throws<GearLzoCompressorException>(() => Extract(data)).ErrorCode;
        }

        [Fact]
        public void CompressorRoundTripsOverSeveralChunks()
        {
            var data = new byte[70000];
            var random = new Random(7);
            // In each 251-byte stretch, the first 200 bytes repeat with period 13 and the other 51
            // come from a Random seeded with 7. The data therefore compresses, but not to almost
            // nothing, and the run is repeatable.
            for (int i = 0; i < data.Length; i++)
                data[i] = (byte)(i % 251 < 200 ? i % 13 : random.Next(256));
            byte[] packed = Compress(data);
            // The container stores the uncompressed total, 70000 here, as an Int32 at offset 4;
            // the refusal tests below overwrite these same bytes.
            Assert.Equal(70000, BitConverter.ToInt32(packed, 4));
            Assert.True(packed.Length < data.Length);
            Assert.Equal(data, Extract(packed));

            // A stream read from its middle packs only what is left of it.
            var rest = new MemoryStream(data) { Position = 100 };
            var output = new MemoryStream();
            // The compression runs on a task with a 10 second limit, so a stream that starts
            // mid-way can't hang the whole run.
            Assert.True(System.Threading.Tasks.Task.Run(() => GearLzoCompressor.Compress(rest, output, true)).Wait(10000));
            Assert.Equal(data.Skip(100).ToArray(), Extract(output.ToArray()));
        }

        [Fact]
        public void CompressorRefusesBrokenContainers()
        {
            byte[] packed = Compress(new byte[40000]);

            var badHeader = (byte[])packed.Clone();
            // Flipping the first byte breaks the header.
            badHeader[0] ^= 0xff;
            Assert.Equal(GearLzoCompressorException.ErrorCodes.BadHeader, Refusal(badHeader));

            var badTotal = (byte[])packed.Clone();
            // A total of 0 bytes is refused on its own.
            Array.Copy(BitConverter.GetBytes(0), 0, badTotal, 4, 4);
            Assert.Equal(GearLzoCompressorException.ErrorCodes.BadUncompressedTotalSize, Refusal(badTotal));

            // Cutting the last 3 bytes leaves the final block short.
            Assert.Equal(GearLzoCompressorException.ErrorCodes.BadBlockBuffer, Refusal(packed.Take(packed.Length - 3).ToArray()));

            var moreThanSent = (byte[])packed.Clone();
            // Claiming 50000 bytes when 40000 were packed is reported as LeftOverData.
            Array.Copy(BitConverter.GetBytes(50000), 0, moreThanSent, 4, 4);
            Assert.Equal(GearLzoCompressorException.ErrorCodes.LeftOverData, Refusal(moreThanSent));
        }

        /// <summary>
        /// Checks up to 100 times, 100 ms apart (about 10 seconds), then asserts once more so a
        /// timeout fails with the condition's last value.
        /// </summary>
        private static void WaitFor(Func<bool> condition)
        {
            for (int i = 0; i < 100 && !condition(); i++)
                Thread.Sleep(100);
            Assert.True(condition());
        }

        private HdReportManager Manager(string folder, string privateKey)
        {
            // Taking the private key as a parameter lets one test pass a key the stub rejects. The
            // folder and ".hdr" extension name the files the manager handles.
            return new HdReportManager(new Settings(StubServer.ApiKey, privateKey, "reports", stub.Url, 100, folder, ".hdr", 30000, 0));
        }

        [Fact]
        public void ReportManagerUploadsCompressedReportsAndDeletesThem()
        {
            string folder = Path.Combine(stub.Data, "reports-sent");
            Directory.CreateDirectory(folder);
            // 500 copies of one line make the report large and highly compressible.
            byte[] report = System.Text.Encoding.UTF8.GetBytes(string.Concat(Enumerable.Repeat("crash at 0x0040f00d\n", 500)));
            File.WriteAllBytes(Path.Combine(folder, "crash.hdr"), report);
            // An empty file that already has the compressed extension: it is expected to disappear
            // from the folder but never to be uploaded, so downloading it throws.
            File.WriteAllBytes(Path.Combine(folder, "empty.hdr.lzma"), new byte[0]);

            var manager = Manager(folder, StubServer.PrivateKey);
            manager.Start();
            try { WaitFor(() => Directory.GetFiles(folder).Length == 0); }
            finally { manager.Stop(); }

            var storage = new StorageServiceClient { StorageServiceURL = stub.Url, ApiPublicKey = StubServer.ApiKey, ApiPrivateKey = StubServer.PrivateKey };
            Assert.Contains("reports", storage.GetBucketList());
            string downloaded = Path.Combine(stub.Data, "downloaded.lzma");
            // The stored key is the local file name plus ".lzma"; its content extracts back to the
            // original report bytes.
            Assert.Equal(HttpStatusCode.OK, storage.DownloadFile("reports", "crash.hdr.lzma", downloaded));
            Assert.Equal(report, Extract(File.ReadAllBytes(downloaded)));
            Assert.Throws<WebException>(() => storage.DownloadFile("reports", "empty.hdr.lzma", downloaded));
        }

        [Fact]
        public void RefusedUploadLeavesTheCompressedReport()
        {
            string folder = Path.Combine(stub.Data, "reports-refused");
            Directory.CreateDirectory(folder);
            File.WriteAllText(Path.Combine(folder, "crash.hdr"), "report");

            // The stub refuses uploads signed with this key.
            var manager = Manager(folder, "wrong-private-key");
            manager.Start();
            try
            {
                // Waits until the compressed file has replaced the original report.
                WaitFor(() => File.Exists(Path.Combine(folder, "crash.hdr.lzma")) && !File.Exists(Path.Combine(folder, "crash.hdr")));
                // Gives the refused upload time to run, then checks that the compressed file was
                // kept for a later try.
                Thread.Sleep(500);
                Assert.True(File.Exists(Path.Combine(folder, "crash.hdr.lzma")));
            }
            finally { manager.Stop(); }
        }

        [Fact]
        public void OnlineConfigGivesTheStorageUrlAndMapsRefusals()
        {
            // DefaultWebProxy is process-wide, so it is saved here and restored in finally. The
            // stub answers these requests from the onlineconfig.json that StubServer wrote.
            IWebProxy saved = WebRequest.DefaultWebProxy;
            WebRequest.DefaultWebProxy = new WebProxy(stub.Url);
            try
            {
                var proxy = new OnlineConfigProxy("pelmevel", false);
                proxy.Fetch();
                Assert.Equal(stub.Url, proxy.GetStorageUrl());

                // "locked" has a token in onlineconfig.json and is refused as unauthorized; an id
                // that isn't in the file gives a QResultException with the qresult text instead.
                Assert.Throws<UnauthorizedException>(() => new OnlineConfigProxy("locked", true).Fetch());
                var unknown = Assert.Throws<QResultException>(() => new OnlineConfigProxy("nobody", false).Fetch());
                Assert.StartsWith("qresult=UnknownOnlineConfigID", unknown.QResult);

                using (var blocked = new BlockedStubServer())
                {
                    WebRequest.DefaultWebProxy = new WebProxy(blocked.Url);
                    Assert.Throws<ForbiddenException>(() => new OnlineConfigProxy("pelmevel", false).Fetch());
                }
            }
            finally { WebRequest.DefaultWebProxy = saved; }
        }
    }
}
