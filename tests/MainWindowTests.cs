/*
 * Drives MainWindow through its controls, looked up by name, against temp install folders and the
 * shared CDN. Installation fakes an install by writing launcher.settings, whose PatchingMode value
 * is itself JSON held inside a string. The tests set directoryText and read back which of
 * buttonLive and buttonPTS is enabled and what Console shows. One test plants an Uninstall key
 * under HKLM. Another runs a whole Live download, pumping the message loop until downloadLabel
 * reports Done.
 */
using System;
using System.IO;
using System.Windows.Forms;
using Microsoft.Win32;
using Xunit;

namespace SWTOR_Predownloader.Tests
{
    [Collection("cdn")]
    public class MainWindowTests
    {
        /// <summary>
        /// In a verbatim string \"" yields \", so Live reads \"swtor\": \"SSN\", escaped for the
        /// outer JSON string.
        /// </summary>
        private const string Live = @"\""swtor\"": \""SSN\""";
        private const string PTS = @"\""publictest\"": \""SSN\""";
        private readonly Cdn _Cdn;

        public MainWindowTests(Cdn cdn)
        {
            _Cdn = cdn;
        }

        private static string Installation(string launcherSettings)
        {
            string folder = Temp.NewFolder();
            if (launcherSettings != null)
            {
                // With Live this writes {"PatchingMode": "{ \"swtor\": \"SSN\" }"}; null writes no
                // file at all.
                Temp.Write(folder + "launcher.settings", @"{""PatchingMode"": ""{ " + launcherSettings + @" }""}");
            }
            return folder;
        }

        [Fact]
        public void FolderCheckEnablesTheButtonsTheLauncherSettingsName()
        {
            using (var form = new MainWindow())
            {
                Control directory = form.Controls["directoryText"], live = form.Controls["buttonLive"], pts = form.Controls["buttonPTS"];

                // Each Text assignment is checked straight after, so the buttons must update on
                // the change itself.
                directory.Text = Installation(Live);
                Assert.True(live.Enabled);
                Assert.False(pts.Enabled);

                // A folder without its trailing separator must work the same.
                directory.Text = Installation(PTS).TrimEnd(Path.DirectorySeparatorChar);
                Assert.False(live.Enabled);
                Assert.True(pts.Enabled);

                // With no launcher.settings, PTS is turned off again.
                directory.Text = Installation(null);
                Assert.False(pts.Enabled);

                // Both modes are set and then at once replaced by a BR-only folder; only that last
                // state is checked.
                directory.Text = Installation(Live + ", " + PTS);
                directory.Text = Installation(@"\""swtor\"": \""BR\""");
                Assert.False(live.Enabled);
                Assert.False(pts.Enabled);
                Assert.EndsWith("\nOnly found a Bitraider installation. We can not pre-download patches for Bitraider", form.Controls["Console"].Text);

                directory.Text = Installation(Live);
                // An empty path disables Live even right after a valid folder.
                directory.Text = "";
                Assert.False(live.Enabled);
            }
        }

        [Fact]
        public void FindsTheInstallationFromTheUninstallRegistryKey()
        {
            string folder = Installation(Live);
            // Writing under HKLM needs administrator rights; the finally removes the key even if
            // an assertion fails.
            string keyPath = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\SWTOR_Predownloader.Tests";
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(keyPath))
            {
                key.SetValue("DisplayName", "Star Wars: The Old Republic");
                // The readme sits one folder down, and the test expects directoryText to be the
                // install folder itself.
                key.SetValue("Readme", folder + @"readmes\readme.txt");
            }
            try
            {
                using (var form = new MainWindow())
                {
                    // The registry lookup must already have run in the constructor, since nothing
                    // else happens before this check.
                    Assert.Equal(folder, form.Controls["directoryText"].Text);
                    Assert.True(form.Controls["buttonLive"].Enabled);
                }
            }
            finally
            {
                Registry.LocalMachine.DeleteSubKeyTree(keyPath);
            }
        }

        [Fact]
        public void DownloadLiveFetchesEveryPartIntoItsFolder()
        {
            string folder = Installation(Live);
            Temp.Write(folder + @"Assets\live_gfx_version.txt", "version file 5,0");
            Temp.Write(folder + @"Assets\live_gfx_test_version.txt", "version file 5,0");
            Temp.Write(folder + @"swtor\retailclient\version.txt", "version file 100,0");
            // From versions 5 and 100 the test expects 5to6, 6to7 and 100to101 to be fetched;
            // 70000 bytes makes the first part far larger than the rest.
            byte[] first = _Cdn.AddPart("patch/live_gfx/live_gfx_5to6/live_gfx_5to6.z01", 70000);
            byte[] second = _Cdn.AddPart("patch/live_gfx/live_gfx_5to6/live_gfx_5to6.z02", 300);
            byte[] next = _Cdn.AddPart("patch/live_gfx/live_gfx_6to7/live_gfx_6to7.z01", 200);
            _Cdn.AddPart("patch/live_gfx/live_gfx_6to7/live_gfx_6to7.z02", 200);
            byte[] client = _Cdn.AddPart("patch/swtor/retailclient_swtor/retailclient_swtor_100to101/retailclient_swtor_100to101.z01", 100);
            // This part is on the CDN, but a Live download must leave it alone.
            _Cdn.AddPart("patch/live_gfx_test/live_gfx_test_5to6/live_gfx_test_5to6.z01", 100);

            using (var form = new MainWindow())
            {
                form.Show();
                form.Controls["directoryText"].Text = folder;
                ((Button)form.Controls["buttonLive"]).PerformClick();
                Control label = form.Controls["downloadLabel"], console = form.Controls["Console"];
                // The deadline keeps a stuck download from hanging the test; a timeout then fails
                // the assertion below.
                DateTime deadline = DateTime.Now.AddSeconds(60);
                while (label.Text != "Download Status: Done" && DateTime.Now < deadline)
                {
                    // The test thread is the form's UI thread, so queued updates to the label and
                    // console run only here.
                    Application.DoEvents();
                    // Once Console shows "Have to download", the part is deleted, on every later
                    // pass as well; File.Delete does not throw when the file is already gone.
                    if (console.Text.Contains("Have to download"))
                    {
                        // the CDN withdraws a part after the check: its download fails for good
                        File.Delete(Path.Combine(_Cdn.Folder, "patch/live_gfx/live_gfx_6to7/live_gfx_6to7.z02"));
                    }
                }

                Assert.Equal("Download Status: Done", label.Text);
                Assert.Equal(first, File.ReadAllBytes(folder + "live_gfx_5to6/live_gfx_5to6.z01"));
                Assert.Equal(second, File.ReadAllBytes(folder + "live_gfx_5to6/live_gfx_5to6.z02"));
                Assert.Equal(next, File.ReadAllBytes(folder + "live_gfx_6to7/live_gfx_6to7.z01"));
                // The withdrawn part is reported as skipped, while the other parts still arrive
                // and Done is still reached.
                Assert.Contains("\nSkipping http://cdn-patch.swtor.com/patch/live_gfx/live_gfx_6to7/live_gfx_6to7.z02", console.Text);
                Assert.Equal(client, File.ReadAllBytes(folder + "retailclient_swtor_100to101/retailclient_swtor_100to101.z01"));
                Assert.False(Directory.Exists(folder + "live_gfx_test_5to6"));
                // Live is enabled again once the download finishes.
                Assert.True(form.Controls["buttonLive"].Enabled);
            }
        }
    }
}
