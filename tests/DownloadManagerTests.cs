/*
 * Checks DownloadManager and SwtorAsset against version files written into a fresh install folder
 * and parts placed on the shared CDN. The CDN folder outlives each test, and the asset names each
 * test uses are distinct, so one test's parts never answer another's lookups.
 */
using System;
using System.IO;
using System.Linq;
using Xunit;

namespace SWTOR_Predownloader.Tests
{
    [Collection("cdn")]
    public class DownloadManagerTests
    {
        private readonly Cdn _Cdn;

        public DownloadManagerTests(Cdn cdn)
        {
            _Cdn = cdn;
        }

        [Fact]
        public void PTSTakesOnlyTestAssetsAndThePublicTestClient()
        {
            string folder = Temp.NewFolder();
            // Files read "version file N,0"; from version 3 the test expects the 3to4 part to be
            // picked.
            Temp.Write(folder + @"Assets\pts_gfx_version.txt", "version file 3,0");
            Temp.Write(folder + @"Assets\pts_gfx_test_version.txt", "version file 3,0");
            Temp.Write(folder + @"swtor\retailclient\version.txt", "version file 40,0");
            Temp.Write(folder + @"publictest\retailclient\version.txt", "version file 41,0");
            // All four assets have a next part, so the assertions show which ones a manager built
            // with true keeps.
            _Cdn.AddPart("patch/pts_gfx/pts_gfx_3to4/pts_gfx_3to4.z01", 10);
            _Cdn.AddPart("patch/pts_gfx_test/pts_gfx_test_3to4/pts_gfx_test_3to4.z01", 10);
            _Cdn.AddPart("patch/swtor/retailclient_swtor/retailclient_swtor_40to41/retailclient_swtor_40to41.z01", 10);
            _Cdn.AddPart("patch/publictest/retailclient_publictest/retailclient_publictest_41to42/retailclient_publictest_41to42.z01", 10);

            // The second argument is the install folder with its trailing separator.
            var manager = new DownloadManager(true, folder);

            // Two of the four count: pts_gfx and swtor are left out even though their parts exist.
            Assert.Equal(2, manager.FindNewVersions());
            // The order is asserted too: the test asset first, then the public test client.
            Assert.Equal(new[] { "pts_gfx_test", "retailclient_publictest" }, manager.SwtorAssets.Select(asset => asset.Name));
            // URLs name the real CDN host plus the part's path; the proxy sends them to the local
            // server.
            Assert.Equal(new[]
            {
                "http://cdn-patch.swtor.com/patch/pts_gfx_test/pts_gfx_test_3to4/pts_gfx_test_3to4.z01",
                "http://cdn-patch.swtor.com/patch/publictest/retailclient_publictest/retailclient_publictest_41to42/retailclient_publictest_41to42.z01"
            }, manager.SwtorAssets.SelectMany(asset => asset.AvailableDownloads).Select(part => part.URL));
        }

        [Fact]
        public void FindNewVersionsIsZeroWhenTheCdnHasNoNextVersion()
        {
            string folder = Temp.NewFolder();
            Temp.Write(folder + @"Assets\current_gfx_version.txt", "version file 9,0");
            // Only the older 8to9 part exists for an installed 9, so there is no 9to10 and the
            // count is 0.
            _Cdn.AddPart("patch/current_gfx/current_gfx_8to9/current_gfx_8to9.z01", 10);

            Assert.Equal(0, new DownloadManager(false, folder).FindNewVersions());
        }

        [Fact]
        public void GetVersionRejectsAShortVersionFile()
        {
            string path = Temp.NewFolder() + "short_version.txt";
            // "version 9" lacks the shape the parser expects.
            Temp.Write(path, "version 9");

            // Assert.Throws matches the exact type, so a subclass of Exception would fail this
            // test.
            Exception error = Assert.Throws<Exception>(() => new SwtorAsset(path, false).GetVersion());
            Assert.Equal("Version file isn't in expected format.", error.Message);
        }
    }
}
