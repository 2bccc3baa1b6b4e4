/*
 * Tests the update-service client, patch selection from a package file, EULA persistence and the
 * IoUtils file helpers. UpdateServiceApi is pointed at the stub, and its answers come from the
 * update.json that StubServer copied into the data folder. The blocked test expects exceptions
 * from a BlockedStubServer, and fixed fallback values from a loopback port the test expects to be
 * unreachable. File tests write only inside the stub's data folder, which Dispose deletes.
 */
using System;
using System.IO;
using System.Linq;
using Valdemex.Grog.Update;
using Valdemex.Update;
using Valdemex.Utils;
using Xunit;

namespace Valdemex.Tests
{
    public class UpdateTests : IClassFixture<StubServer>
    {
        private readonly StubServer stub;

        public UpdateTests(StubServer stub)
        {
            this.stub = stub;
        }

        private UpdateServiceApi Service(string url)
        {
            // The trailing slash of the stub URL is trimmed before it is used as the service base.
            return new UpdateServiceApi { Url = url.TrimEnd('/') };
        }

        [Fact]
        public void UpdateServiceAnswersValuesTimeTrackingAndPackages()
        {
            var service = Service(stub.Url);
            Assert.Equal("2.1.0", service.GetValue("LauncherVersion"));
            var values = service.GetValues(new[] { "LauncherVersion", "EulaVersion" });
            Assert.Equal("3", values["EulaVersion"]);
            // One unknown key makes GetValues return null for the whole request, not a partial
            // result.
            Assert.Null(service.GetValues(new[] { "LauncherVersion", "NoSuchKey" }));

            DateTime now;
            // UtcNow returns ISO 8601 text; the parsed time must be within a minute of this
            // machine's clock.
            Assert.True(DateTimeUtils.ParseIso8601DateTimeUtc(service.UtcNow(), out now));
            Assert.InRange(now, DateTime.UtcNow.AddMinutes(-1), DateTime.UtcNow.AddMinutes(1));

            Assert.True(service.Tracking("GRO", "FunnelTracking", "{\"step\":1}"));
            // The stub appends tracking items to tracking.jsonl in its data folder.
            Assert.Contains("\"TrackingItemType\": \"FunnelTracking\"", File.ReadAllText(Path.Combine(stub.Data, "tracking.jsonl")));

            var package = service.Packages("LIVE").Single();
            Assert.Equal("Game", package.PackageName);
            // Patches keep the order given in the package data, which is not sorted.
            Assert.Equal(new[] { "1.0", "1.1", "0.9" }, package.Patches.Select(p => p.Revision));
            // An unknown package set gives an empty list, while an unreachable service gives null.
            Assert.Empty(service.Packages("NONE"));
        }

        [Fact]
        public void BlockedAddressIsIpBlockedAndUnreachableServiceGivesFallbacks()
        {
            using (var blocked = new BlockedStubServer())
            {
                // A 403 from the blocked stub becomes IpBlockedException for both value and
                // tracking calls.
                Assert.Throws<IpBlockedException>(() => Service(blocked.Url).GetValue("LauncherVersion"));
                Assert.Throws<IpBlockedException>(() => Service(blocked.Url).Tracking("GRO", "FunnelTracking", "{}"));
            }

            var gone = Service("http://127.0.0.1:1");
            // Each call has its own fallback when the service can't be reached: null, InvalidDate,
            // false and null. A client with no Url set also gives InvalidDate.
            Assert.Null(gone.GetValue("LauncherVersion"));
            Assert.Equal(Constants.ValdemexError.InvalidDate, gone.UtcNow());
            Assert.False(gone.Tracking("GRO", "FunnelTracking", "{}"));
            Assert.Null(gone.Packages("LIVE"));
            Assert.Equal(Constants.ValdemexError.InvalidDate, new UpdateServiceApi().UtcNow());
        }

        [Fact]
        public void VersionFileChoosesTheNextPatch()
        {
            string path = Path.Combine(stub.Data, "packages.json");
            // The package list is fetched from the stub's package endpoint into a file, then
            // loaded back.
            VersionFile.Download(stub.Url + "package/get?q=LIVE", path);
            var versions = VersionFile.LoadFromPackageFile(path);
            VersionInfo info;

            // From 1.0 the next patch is 1.1, carrying the "-fast" parameter and the package name.
            Assert.Equal(VersionFile.Result.New, versions.GetNewVersion("1.0", out info));
            Assert.Equal("1.1", info.version);
            Assert.Equal("-fast", info.param);
            Assert.Equal("Game", info.packageName);

            // The running version is already 1.1, so the result is Same.
            Assert.Equal(VersionFile.Result.Same, versions.GetNewVersion("1.1", out info));

            // A version not in the list, or none at all, gets the first patch, 1.0, of type
            // "diff".
            Assert.Equal(VersionFile.Result.New, versions.GetNewVersion("5.0", out info));
            Assert.Equal("1.0", info.version);
            Assert.Equal("diff", info.type);
            Assert.Equal(VersionFile.Result.New, versions.GetNewVersion(null, out info));
            Assert.Equal("1.0", info.version);

            // 0.9 is in the list but is still refused with a null info; an empty VersionFile also
            // gives Error.
            Assert.Equal(VersionFile.Result.Error, versions.GetNewVersion("0.9", out info));
            Assert.Null(info);
            Assert.Equal(VersionFile.Result.Error, new VersionFile().GetNewVersion("1.0", out info));
        }

        [Fact]
        public void EulaIsWrittenAndReadBackWithFallbacks()
        {
            string path = Path.Combine(stub.Data, "eula.json");
            var eula = new Eula { Accepted = true };
            EulaHelper.Write(path, ref eula);
            Assert.True(EulaHelper.Read(path).Accepted);

            // Broken JSON and a missing file both read back as not accepted, without throwing.
            File.WriteAllText(path, "{ not json");
            Assert.False(EulaHelper.Read(path).Accepted);
            Assert.False(EulaHelper.Read(Path.Combine(stub.Data, "missing.json")).Accepted);
        }

        [Fact]
        public void IoUtilsDeletesForcedlyAndCreatesFolders()
        {
            string root = Path.Combine(stub.Data, "install");
            // The path ends in a file name; the folders down to "cache" are created.
            IoUtils.CreateDirectoryStructure(Path.Combine(root, "Metadata", "cache", "file.bin"));
            Assert.True(Directory.Exists(Path.Combine(root, "Metadata", "cache")));

            string locked = Path.Combine(root, "Metadata", "cache", "locked.bin");
            File.WriteAllText(locked, "x");
            // Read-only, so the forced delete must work past the attribute.
            File.SetAttributes(locked, FileAttributes.ReadOnly);
            string manifest = Path.Combine(root, "Metadata", "manifest.txt");
            File.WriteAllText(manifest, "x");
            string kept = Path.Combine(root, "Metadata", "kept.txt");
            File.WriteAllText(kept, "x");

            // The names are resolved under root\Metadata: the cache folder and manifest.txt go,
            // "absent.txt" is ignored, and kept.txt stays.
            IoUtils.ForceDeleteFiles(new[] { "cache", "manifest.txt", "absent.txt" }, root);
            Assert.False(Directory.Exists(Path.Combine(root, "Metadata", "cache")));
            Assert.False(File.Exists(manifest));
            Assert.True(File.Exists(kept));

            string keep = Path.Combine(root, "keep");
            Directory.CreateDirectory(Path.Combine(keep, "inner"));
            File.WriteAllText(Path.Combine(keep, "inner", "k.txt"), "x");
            // Deletes under root except the excluded folder, which keeps its contents.
            IoUtils.ForceDeleteDirectory(root, new[] { keep });
            Assert.True(File.Exists(Path.Combine(keep, "inner", "k.txt")));
            Assert.False(Directory.Exists(Path.Combine(root, "Metadata")));

            // Without exclusions the root itself is removed.
            IoUtils.ForceDeleteDirectory(root);
            Assert.False(Directory.Exists(root));
        }
    }
}
