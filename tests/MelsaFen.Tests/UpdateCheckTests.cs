using System.IO;
using MelsaFen.Business;
using MelsaFen.Props;
using MelsaFen.utils;
using Xunit;

namespace MelsaFen.Tests
{
    /// <summary>The update check against the update store stand-in (check.xml and its files).</summary>
    [Collection("StockDatabase")]
    public class UpdateCheckTests : IClassFixture<FreshStockDatabase>
    {
        public UpdateCheckTests(FreshStockDatabase fx) { BackupServersForTests.PointSettings(); }

        [Fact]
        public void UpdateCheck_NewerVersionDownloadedMd5Checked_WrongMd5Refused()
        {
            ServerHelper.InvalidateCheckXmlCache();
            Assert.True(new Update().CheckUpdate());

            var model = ServerHelper.XMLReader();
            string local = Path.Combine(BackupServersForTests.Dir, "FenriraUpdater.zip");
            Assert.True(ServerHelper.DownloadFile(local, model.UpdaterApplication.UpdaterZipName));
            Assert.Equal(model.UpdaterApplication.ZipMd5, HashHelper.HashFile(local, HashType.MD5));

            // check.xml lists tbackup.zip with another file's MD5: it is downloaded, then refused and not installed.
            Assert.False(new GarneRixInstallation().GarneRixInstallationStart());
            Assert.True(File.Exists(FileProps.BackupTempFolder + "tbackup.zip"));
            Assert.False(File.Exists(Path.Combine(FileProps.StartupPath, "tbackup.zip")));
        }
    }
}
