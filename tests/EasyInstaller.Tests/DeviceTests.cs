using System.Collections.Generic;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows.Forms;
using NasDevice;
using Xunit;

namespace EasyInstaller.Tests
{
    /// <summary>
    /// The jobs that need a NAS, each against stand-in devices on this machine's loopback addresses.
    /// </summary>
    public class DeviceTests
    {
        /// <summary>
        /// 500107862016 bytes divided by 1024^3 is about 465.76, which the wizard shows as 465; a
        /// raid1 volume of two such disks has the same size.
        /// </summary>
        const string Disk = "500107862016"; // 465 GB

        [Fact]
        public void ScanListsEachDeviceOfTheModelOnce()
        {
            // All three devices announce every second. The third has another model, so only two
            // rows may appear, and repeated announcements from one device must not add rows.
            using (Device first = Nas.Start("--address", "127.0.0.2", "--name", "first"))
            using (Device second = Nas.Start("--address", "127.0.0.3", "--name", "second"))
            using (Device other = Nas.Start("--address", "127.0.0.4", "--name", "other", "--model", "OTHER-1"))
            using (Wizard wizard = new Wizard())
            {
                wizard.Click("next_Click");

                // Next on p1 starts the scan. The wait ends once p2 shows and the worker thread is
                // done, or after 20 seconds.
                Assert.Equal("p2", wizard.Leave("p1", 20));
                List<string> listed = new List<string>();
                foreach (DataGridViewRow row in wizard.Field<DataGridView>("GridView1").Rows)
                {
                    listed.Add(row.Cells["IP"].Value + " " + row.Cells["Name"].Value);
                }
                // The devices announce in no fixed order, so the rows are sorted before they are
                // compared.
                listed.Sort();
                Assert.Equal(new[] { "127.0.0.2 first", "127.0.0.3 second" }, listed);
            }
        }

        [Fact]
        public void CheckLeadsToFormatWithoutAVolumeAndToMountWithOne()
        {
            // The first device has two disks but no volume. The second starts with a raid1 volume
            // built from its two default disks.
            using (Device empty = Nas.Start("--address", "127.0.0.2", "--disks", Disk + "," + Disk))
            using (Device formatted = Nas.Start("--address", "127.0.0.3", "--volume", "raid1"))
            using (Wizard wizard = new Wizard())
            {
                // Rows are added directly instead of by a scan, so the test does not wait for
                // announcements.
                wizard.List("127.0.0.2", "empty");
                wizard.List("127.0.0.3", "formatted");

                wizard.Select(0);
                wizard.Click("next_Click");
                Assert.Equal("p3", wizard.Leave("p2", 20));
                // Row 1 of the label grid describes disk 1: the name from Physical_Disks and the
                // size in GB.
                Label[,] disks = wizard.Field<Label[,]>("deviceInfo");
                Assert.Equal("HDD1", disks[1, 0].Text);
                Assert.Equal("465", disks[1, 1].Text);
                Assert.Equal("Format", wizard.Field<Label>("next").Text);

                wizard.Click("back_Click");
                Assert.Equal("p2", wizard.Current);

                // Picking the formatted device skips formatting and goes to p5, after the wizard
                // has asked the device for its guest quota.
                wizard.Select(1);
                wizard.Click("next_Click");
                Assert.Equal("p5", wizard.Leave("p2", 20));
                Assert.Contains("getGuestQuota", formatted.Requests);
            }
        }

        [Fact]
        public void CheckStaysOnTheListWithNoRowOrNoAnswer()
        {
            using (Wizard wizard = new Wizard())
            {
                // This shows the list with no row in it, so Next has nothing to check and answers
                // with a message box.
                wizard.Call("p2");
                wizard.Click("next_Click");
                Assert.True(wizard.CloseMessageBox(10));
                Assert.Equal("p2", wizard.Current);

                // Loopback answers the ping, but no device serves HTTP there.
                wizard.List("127.0.0.5", "silent");
                wizard.Select(0);
                wizard.Click("next_Click");
                Assert.True(wizard.CloseMessageBox(30));
                Assert.Equal("p2", wizard.Current);
                Assert.True(wizard.Field<Label>("next").Visible);
            }
        }

        [Fact]
        public void FormatMakesAMirrorOfTwoEqualDisksThenConfigures()
        {
            using (Device device = Nas.Start("--address", "127.0.0.2", "--name", "fresh", "--disks", Disk + "," + Disk))
            using (Wizard wizard = new Wizard())
            {
                Assert.Equal("p3", wizard.Check("127.0.0.2", "fresh"));

                wizard.Click("next_Click");
                // Formatting runs on the worker thread and lasts about as long as the format bar,
                // so 60 seconds are allowed.
                Assert.Equal("p4", wizard.Leave("p3", 60));
                Assert.Contains("format&raid1", device.Requests);
                TextBox[] values = wizard.Field<TextBox[]>("configure_values");
                Assert.Equal("fresh", values[0].Text);
                Assert.NotEqual("", values[1].Text);
                // values[2] must start at the wizard's default quota size.
                Assert.Equal(Form1.NAS_Status.quota_size.ToString(), values[2].Text);
            }
        }

        [Fact]
        public void FormatOfADeviceThatStopsAnsweringEndsInAFormatError()
        {
            using (Wizard wizard = new Wizard())
            {
                using (Device device = Nas.Start("--address", "127.0.0.2", "--disks", Disk + "," + Disk))
                {
                    // The device is disposed here, so the format started below gets no answer.
                    Assert.Equal("p3", wizard.Check("127.0.0.2", "NAS"));
                }
                // A bar of 2 s instead of 50 s; the box comes on the UI thread, so another closes it.
                typeof(Form1).GetField("format_time", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(wizard.Form, 2000);
                Task<bool> error = Task.Run(() => wizard.CloseMessageBox(10));

                wizard.Click("next_Click");
                // When the format fails, the wizard stays on p3.
                Assert.Equal("p3", wizard.Leave("p3", 5));
                // The test host outlives a worker thread that throws, so this checks the format
                // thread instead: it kept asking until the bar was full, and was never seen ended,
                // which would have sped the ticks up to 10 ms.
                Assert.Equal(1000, wizard.Field<Timer>("formatTimer").Interval);
                // Mono does not abort a thread inside a web request: the device comes back with a
                // volume, so that the format thread ends before the next test.
                using (Device device = Nas.Start("--address", "127.0.0.2", "--volume", "raid1"))
                {
                    // The result is true only if a message box appeared and was closed.
                    Assert.True(error.Result);
                }
            }
        }

        [Fact]
        public void ConfigureSendsWhatChangedWithTheQuotaClampedAndRefusesABadName()
        {
            using (Device device = Nas.Start("--address", "127.0.0.2", "--name", "old", "--volume", "raid1"))
            using (Wizard wizard = new Wizard())
            {
                // The device already has a volume, so the check goes straight to p5.
                Assert.Equal("p5", wizard.Check("127.0.0.2", "old"));
                wizard.Call("p4"); // as the format's end shows it
                TextBox[] values = wizard.Field<TextBox[]>("configure_values");

                // A name with a space must be refused before any request goes out.
                values[0].Text = "my nas";
                wizard.Click("next_Click");
                Assert.True(wizard.CloseMessageBox(10));
                Assert.Equal("p4", wizard.Current);
                Assert.DoesNotContain(device.Requests, request => request.StartsWith("SetDevice") || request.StartsWith("Quota"));

                values[0].Text = "nas-01";
                // 900 is larger than the 465 GB volume, so the Quota request carries 465 instead.
                values[2].Text = "900";
                wizard.Click("next_Click");
                Assert.Equal("p5", wizard.Leave("p4", 20));
                // The second SetDevice argument is the group text as the box holds it.
                Assert.Contains("SetDevice&nas-01&" + values[1].Text, device.Requests);
                Assert.Contains("Quota&465", device.Requests);
            }
        }

        /// <summary>
        /// Needs stubs/bin on PATH, as the README's test command puts it, for rundll32.exe.
        /// </summary>
        [Fact]
        public void MountStartsTheMapNetworkDriveDialogAndCloses()
        {
            using (Device device = Nas.Start("--address", "127.0.0.2", "--volume", "raid1"))
            using (Wizard wizard = new Wizard())
            {
                Assert.Equal("p5", wizard.Check("127.0.0.2", "NAS"));

                wizard.Click("next_Click");
                // Next on p5 starts the dialog and then closes the form.
                Assert.True(wizard.Form.IsDisposed);
            }
        }
    }
}
