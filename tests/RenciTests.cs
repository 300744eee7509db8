/*
 * Checks Md5Alt against the platform MD5 for one-shot, split and reset use, then checks that
 * SshCommandSpawanble returns a remote command's output through its synchronous and asynchronous
 * reads and rejects writes. The SSH test needs a reachable server named in the app settings.
 */
using System;
using System.Configuration;
using System.Linq;
using System.Security.Cryptography;
using System.Threading.Tasks;
using Renci.SshNet;
using Renci.SshNet.Security;
using Xunit;

namespace Tests
{
    public class RenciTests
    {
        [Fact]
        public void Md5AltGivesTheMd5DigestInOneCallInPiecesAndAfterReset()
        {
            // Lengths straddle MD5 padding: 55 bytes leaves room for the length field in one
            // block, 56 forces an extra block, and 64 fills a block exactly.
            foreach (var length in new[] { 0, 55, 56, 64, 150 })
            {
                var data = Enumerable.Range(0, length).Select(i => (byte)(i * 7 + 3)).ToArray();
                var expected = MD5.Create().ComputeHash(data);
                var md5 = new Md5Alt();
                Assert.Equal(expected, md5.ComputeHash(data));
                Assert.Equal(expected, md5.Calculate(data));

                md5.Accumulate(data, 0, length / 2);
                // Reset must discard the half-input fed above, or the final digest would differ
                // from the expected one.
                md5.Reset();
                md5.Accumulate(data, 0, length / 3);
                // For 150 this feeds 50 then 100 bytes, so one chunk crosses a block boundary.
                md5.Accumulate(data, length / 3, length - length / 3);
                Assert.Equal(expected, md5.FinalizeHash());
            }
        }

        [Fact]
        public async Task SshCommandSpawanbleReturnsTheCommandOutputThroughReadAndReadAsync()
        {
            var settings = ConfigurationManager.AppSettings;
            using (var client = new SshClient(settings["Hostname"], int.Parse(settings["Port"]), settings["Username"], settings["Password"]))
            {
                client.Connect();
                using (var spawnable = new SshCommandSpawanble(client.CreateCommand("echo read")))
                {
                    spawnable.Init();
                    // echo appends a newline, so the expected output ends with "\n".
                    Assert.Equal("read\n", spawnable.Read(out var completed));
                    Assert.True(completed);
                }
                using (var spawnable = new SshCommandSpawanble(client.CreateCommand("echo read async")))
                {
                    spawnable.Init();
                    Assert.Equal("read async\n", await spawnable.ReadAsync());
                }
            }
        }

        [Fact]
        public void SshCommandSpawanbleCannotWrite()
        {
            // The test expects NotSupportedException even though the command is null.
            Assert.Throws<NotSupportedException>(() => new SshCommandSpawanble(null).Write("ls"));
        }
    }
}
