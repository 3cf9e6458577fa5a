using System.Net;
using System.Text;
using System.Threading;
using NasDevice;
using Xunit;

namespace EasyInstaller.Tests
{
    /// <summary>
    /// The rules that the jobs rest on, called as Form1 calls them.
    /// </summary>
    public class RuleTests
    {
        [Theory]
        [InlineData("nas-01.home_2", true)]
        [InlineData("-nas", false)]
        [InlineData("my nas", false)]
        public void CheckWordAllowsOnlyNameCharactersAndNoLeadingDash(string word, bool allowed)
        {
            Assert.Equal(allowed, Form1.checkWord(word));
        }

        [Fact]
        public void GetWebResponseKeepsTheBodyAndFailsWithoutTagsOrAnswer()
        {
            using (Device device = Nas.Start("--address", "127.0.0.2", "--name", "body"))
            using (HttpListener plain = new HttpListener())
            {
                string text = "before";
                Form1.NAS_Status.ip = "127.0.0.2";
                Assert.True(Form1.getWebResponse("/", ref text));
                Assert.Equal("body", text);

                plain.Prefixes.Add("http://127.0.0.3:80/");
                plain.Start();
                // The bare listener answers a single request with lower-case tags, which
                // getWebResponse must reject, leaving text as it was.
                ThreadPool.QueueUserWorkItem(delegate
                {
                    HttpListenerContext context = plain.GetContext();
                    byte[] page = Encoding.ASCII.GetBytes("<html><body>lower case</body></html>");
                    context.Response.OutputStream.Write(page, 0, page.Length);
                    context.Response.Close();
                });
                Form1.NAS_Status.ip = "127.0.0.3";
                Assert.False(Form1.getWebResponse("/", ref text));
                Assert.Equal("body", text);

                // Nothing listens on this address, so the request fails.
                Form1.NAS_Status.ip = "127.0.0.4";
                Assert.False(Form1.getWebResponse("/", ref text));
                Assert.Equal("body", text);
            }
        }

        [Fact]
        public void GetNasStatusReadsASingleDiskVolumeFromItsOwnList()
        {
            using (Device device = Nas.Start("--address", "127.0.0.2", "--disks", "500107862016,0", "--volume", "single"))
            {
                Form1.NAS_Status.ip = "127.0.0.2";
                // Status reports 0 for a single-disk volume, so the size can only come from
                // SingleDisk_Volumes.
                Form1.Get_NAS_Status();
                Assert.Equal("SingleDisk", Form1.NAS_Status.raid_mode);
                // Disk 1 holds 500107862016 bytes, which is 488386584 KB; divided by 1024×1024,
                // that comes to 465.76, and 465 once the fraction is dropped.
                Assert.Equal(465, Form1.NAS_Status.logical_size);
            }
        }
    }
}
