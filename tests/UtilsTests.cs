/*
 * Unit tests of launcher helpers that don't need the stub service. They cover binary message
 * framing and IPC server shutdown, and the ISO 8601 date helpers. They also cover INI sections,
 * values and files, ClickOnce install detection through the current user's uninstall registry
 * keys, and FileInfoConverter. The last cases are URL shortcut files and the single-instance
 * check. Tests that touch the file system or registry use GUID names and remove what they create
 * in finally blocks or at the end of the test.
 */
using System;
using System.IO;
using Microsoft.Test.CommandLineParsing;
using Microsoft.Win32;
using Valdemex.Ipc;
using Valdemex.Utils;
using Xunit;

namespace Valdemex.Tests
{
    public class UtilsTests
    {
        [Fact]
        public void MessageStreamFramesEverySupportedType()
        {
            byte[] bytes = new MessageStream((byte)1, (short)-2, 3, 4L, 5.5f, 6.25, true, "ok").ToArray();
            // The bool is not a supported type and is left out: 1+2+4+8+4+8 bytes, then 4+4 for "ok".
            Assert.Equal(35, bytes.Length);

            // Values must be read back in the order they were written, each with its type's own
            // read method.
            var reader = new MessageStream(new BinaryReader(new MemoryStream(bytes)));
            Assert.Equal(1, reader.ReadByte());
            Assert.Equal(-2, reader.ReadInt16());
            Assert.Equal(3, reader.ReadInt32());
            Assert.Equal(4L, reader.ReadInt64());
            Assert.Equal(5.5f, reader.ReadFloat());
            Assert.Equal(6.25, reader.ReadDouble());
            Assert.Equal("ok", reader.ReadString());
        }

        [Fact]
        public void IpcServerStopReturnsWhenNotRunning()
        {
            // This server was never started; wrapping Stop in a task with a 10 second limit turns
            // a hang into a failure.
            var idle = new Server("valdemex-test-idle", 2, m => null);
            Assert.True(System.Threading.Tasks.Task.Run(() => idle.Stop()).Wait(10000));

            // Message-mode pipes fail here, so the started workers end at once; the second Stop finds none.
            var server = new Server("valdemex-test-twice", 2, m => null);
            server.Start();
            server.Stop();
            Assert.True(System.Threading.Tasks.Task.Run(() => server.Stop()).Wait(10000));
        }

        [Fact]
        public void DateTimeUtilsWritesAndReadsBothIsoForms()
        {
            // Written to whole seconds with a "Z" suffix.
            Assert.Equal("2024-01-02T03:04:05Z", DateTimeUtils.GetIso8601DateTimeUtc(new DateTime(2024, 1, 2, 3, 4, 5, DateTimeKind.Utc)));

            DateTime parsed;
            // Fractional seconds are accepted and the result is marked Utc; a form with a space
            // and no "Z" is rejected.
            Assert.True(DateTimeUtils.ParseIso8601DateTimeUtc("2024-01-02T03:04:05.250Z", out parsed));
            Assert.Equal(new DateTime(2024, 1, 2, 3, 4, 5, 250, DateTimeKind.Utc), parsed);
            Assert.Equal(DateTimeKind.Utc, parsed.Kind);
            Assert.False(DateTimeUtils.ParseIso8601DateTimeUtc("2024-01-02 03:04:05", out parsed));

            long epoch;
            // 1.5 seconds after the epoch gives 1, so the fraction is dropped. Null input returns
            // false and leaves epoch at 0.
            Assert.True(DateTimeUtils.UtcIso8601ToEpoch("1970-01-01T00:00:01.500Z", out epoch));
            Assert.Equal(1, epoch);
            Assert.False(DateTimeUtils.UtcIso8601ToEpoch(null, out epoch));
            Assert.Equal(0, epoch);
        }

        [Fact]
        public void IniSectionAndValueParsingRules()
        {
            var section = new IniSection();
            // The key is trimmed, and a line with several '=' signs splits at the first, so url's
            // value is "a=b". The "[NET]" and empty lines add no keys.
            section.Add(" port = 80");
            section.Add("url=a=b");
            section.Add("[NET]");
            section.Add("");
            Assert.Equal(new[] { "port", "url" }, section.GetKeys());
            // Lookups trim the key too.
            Assert.True(section.HasKey(" url "));
            Assert.Equal("port=  80", section.ToString("port"));
            Assert.Equal("a=b", (string)section["url"]);
            // A key that is already present can't be added again.
            Assert.Throws<ArgumentException>(() => section.Add("port=81"));

            Assert.Equal(80, (int)new Value("80"));
            Assert.Equal(0.5, (double)new Value("0.5"));
            // "true" converts to true but "True" to false, so the match is case-sensitive; text
            // that isn't a number throws FormatException.
            Assert.True(new Value("true"));
            Assert.False(new Value("True"));
            Assert.True(Value.IsNullOrEmpty(new Value("")));
            Assert.Throws<FormatException>(() => { int bad = new Value("x"); });
        }

        [Fact]
        public void IniFileReadsAnInstallerConfig()
        {
            string path = Path.GetTempFileName();
            File.WriteAllLines(path, new[] {
                "[NET]", "CLICKONCE_URL=http://launcher.invalid/Launcher.application", "UPDATE_SERVICE_URL=http://127.0.0.1:1",
                "", "[APPLICATION]", "PRODUCT_NAME=Valdemex Launcher" });
            try
            {
                // The file path is given up front and read by Load, which returns false once the
                // file no longer exists.
                var config = new IniFile(path);
                Assert.True(config.Load());
                Assert.Equal("http://launcher.invalid/Launcher.application", (string)config.GetValue("NET", "CLICKONCE_URL", ""));
                Assert.Equal("Valdemex Launcher", (string)config.GetValue("APPLICATION", "PRODUCT_NAME", ""));
                // GetValue returns the default given for a missing key or section.
                Assert.Equal("1.0.0.1", (string)config.GetValue("APPLICATION", "LAUNCHER_VERSION", "1.0.0.1"));
                Assert.Equal("", (string)config.GetValue("MISSING", "CLICKONCE_URL", ""));
            }
            finally { File.Delete(path); }
            Assert.False(new IniFile(path).Load());
        }

        [Fact]
        public void ClickOnceFindsAnInstallOfTheCurrentUser()
        {
            string name = "Valdemex Test " + Guid.NewGuid();
            // A random Uninstall subkey under the current user, removed in finally whether or not
            // the assertion passes.
            string keyPath = @"Software\Microsoft\Windows\CurrentVersion\Uninstall\" + Guid.NewGuid().ToString("N");
            // Checked before the key exists, so the true result below comes from the DisplayName
            // written here.
            Assert.False(ClickOnce.IsApplicationInstalled(name));
            using (var key = Registry.CurrentUser.CreateSubKey(keyPath))
                key.SetValue("DisplayName", name);
            try { Assert.True(ClickOnce.IsApplicationInstalled(name)); }
            finally { Registry.CurrentUser.DeleteSubKeyTree(keyPath); }
        }

        [Fact]
        public void FileInfoConverterKeepsThePathAsTyped()
        {
            var converter = new FileInfoConverter();
            Assert.True(converter.CanConvertFrom(typeof(string)));
            Assert.False(converter.CanConvertFrom(typeof(int)));
            // The relative path is kept as typed: ConvertTo returns the same string.
            var info = (FileInfo)converter.ConvertFrom("logs/out.txt");
            Assert.Equal("out.txt", info.Name);
            Assert.Equal("logs/out.txt", converter.ConvertTo(info, typeof(string)));
            // A non-string target type or null input gives null, not an exception.
            Assert.Null(converter.ConvertTo(info, typeof(int)));
            Assert.Null(converter.ConvertFrom(null, null, null));
        }

        [Fact]
        public void UrlShortcutIsWrittenAndDeleted()
        {
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".url");
            // The shortcut is a two-line INI file with an InternetShortcut section.
            Assert.True(Shortcut.CreateUrlShortcut(path, "http://launcher.invalid/"));
            Assert.Equal(new[] { "[InternetShortcut]", "URL=http://launcher.invalid/" }, File.ReadAllLines(path));
            Shortcut.DeleteShortcut(path);
            Assert.False(File.Exists(path));
            // A path below a file that is not a folder makes creation return false instead of
            // throwing.
            Assert.False(Shortcut.CreateUrlShortcut(Path.Combine(path, "missing", "x.url"), "http://launcher.invalid/"));
        }

        [Fact]
        public void SingleApplicationRunsOnlyOnce()
        {
            string name = Guid.NewGuid().ToString();
            // A GUID name keeps this check apart from other runs; the second call with the same
            // name in the same process returns false.
            Assert.True(SingleApplication.Run(name, true));
            Assert.False(SingleApplication.Run(name, true));
        }
    }
}
