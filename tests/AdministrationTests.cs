using System;
using System.IO;
using RenbeZo.Helium.DB;
using RenbeZo.Helium.DB.COM;
using RenbeZo.Helium.DB.Import;
using RenbeZo.Helium.DB.ThirdParty;
using Xunit;

namespace Tests
{
    // A plug-in of the test's own: ReadImporters finds it in a copy of this assembly.
    public class TestImporter : HMMImporter
    {
        public override string ImporterName => "Test importer";

        public override bool Import(IHMMImportNotification listener)
        {
            // ImportersAreLoadedFromTheFolderAndRun expects this code and text once per run.
            listener.ImportNotification(7, "imported");
            return true;
        }
    }

    /// <summary>
    /// Fails on every notification. TestNotify must swallow that failure, while ImportNotification
    /// must pass it on.
    /// </summary>
    public class Throwing : IBradevexDBNotificationObject
    {
        public void NotifyClient(int NotifyCode, string StringValue) => throw new InvalidOperationException("client failed");
    }

    public class AdministrationTests
    {
        [Fact]
        public void ServerChecksAnswerForARunningServerAndFailForAPortWithoutOne()
        {
            using var db = new TestDb(DatabaseType.DB_MYSQL);
            Assert.Contains(db.Name, db.Library.ServerDatabaseList().Split(','));
            Assert.True(db.Library.TestConnectMYSQL());
            Assert.True(db.Library.TestConnectMSSQL());
            int lowerCase = Convert.ToInt32(db.Sql("SELECT @@lower_case_table_names")[0][0]);
            // The expected result follows the server's lower_case_table_names: 0 gives 0, and any
            // other setting gives 1.
            Assert.Equal(lowerCase == 0 ? 0 : 1, db.Library.MySQLCaseOK(db.Type, "", db.Name, TestDb.Server, TestDb.User, TestDb.Password, 0));

            var library = new BradevexDBLibrary();
            // Same settings but with 1 as the last argument, where no server answers. Both checks
            // then fail, MySQLCaseOK gives -1, and a message is left behind.
            library.ConnectDatabase(db.Type, "", db.Name, TestDb.Server, TestDb.User, TestDb.Password, 1);
            Assert.False(library.TestConnectMYSQL());
            Assert.Equal(-1, library.MySQLCaseOK(db.Type, "", db.Name, TestDb.Server, TestDb.User, TestDb.Password, 1));
            Assert.NotEqual("", library.ErrorMessage);
        }

        [Theory]
        [InlineData(DatabaseType.DB_SQLSERVER_COMPACTSP3)]
        [InlineData(DatabaseType.DB_MYSQL)]
        public void UserAdministration(DatabaseType type)
        {
            using var db = new TestDb(type);
            // A new database holds only the default user.
            Assert.Equal(1, db.Library.GetDatabaseUserCount(type, db.File, db.Name, TestDb.Server, TestDb.User, TestDb.Password, 0));
            db.Library.UpdateDefaultUserPassword(type, db.File, db.Name, TestDb.Server, TestDb.User, TestDb.Password, 0, "secret");
            Assert.Equal("secret", db.Sql("SELECT Password FROM Users WHERE UserID=1")[0][0]);
            db.Library.createDefaultSMPs(1, type, db.File, db.Name, TestDb.Server, TestDb.User, TestDb.Password, 0);
            Assert.Contains(db.Sql("SELECT Name FROM SmartPlaylists WHERE UserID=1"), r => (string)r[0] == "Most played");
        }

        [Fact]
        public void ShrinkMakesAFileWithDeletedRowsSmaller()
        {
            using var db = new TestDb(DatabaseType.DB_SQLSERVER_COMPACTSP3);
            // 2000 rows, each with 1000 hex characters of random lyrics (the hex of 500 bytes),
            // about 2 MB. Deleting all but ten must therefore let the file shrink below a tenth.
            db.Sql("WITH RECURSIVE n(i) AS (SELECT 1 UNION ALL SELECT i + 1 FROM n WHERE i < 2000) INSERT INTO Tracks (Title, Lyrics) SELECT 'T' || i, hex(randomblob(500)) FROM n");
            db.Sql("DELETE FROM Tracks WHERE DetailID > 10");
            long before = new FileInfo(db.File).Length;
            db.Library.shrinkSQLCompactDatabase(db.File);
            Assert.True(new FileInfo(db.File).Length < before / 10);
            // Shrinking must keep the remaining rows under their IDs.
            Assert.Equal("T10", db.Sql("SELECT Title FROM Tracks WHERE DetailID=10")[0][0]);
        }

        [Fact]
        public void TestNotifyReachesTheClientAndOnlyImportNotificationLetsItsFailureThrough()
        {
            var library = new BradevexDBLibrary();
            var recorder = new Recorder();
            library.SetNotificationObject(recorder);
            library.TestNotify();
            // Exactly one notification, with code 0x0400.
            Assert.Equal(0x0400, Assert.Single(recorder.Heard).Item1);
            library.SetNotificationObject(new Throwing());
            library.TestNotify();
            Assert.Throws<InvalidOperationException>(() => library.ImportNotification(1, "x"));
        }

        [Fact]
        public void ImportersAreLoadedFromTheFolderAndRun()
        {
            string folder = Directory.CreateTempSubdirectory().FullName;
            // A fresh folder holds only this assembly, so exactly one importer is found and its
            // Filename is the bare file name.
            File.Copy(typeof(TestImporter).Assembly.Location, Path.Combine(folder, "Tests.dll"));
            var library = new BradevexDBLibrary();
            var recorder = new Recorder();
            library.SetNotificationObject(recorder);
            library.ReadImporters(folder);
            Assert.Equal(1, library.ImportersCount());
            Assert.Equal("Test importer", library.GetImporter(0).ImporterName);
            Assert.Equal("Tests.dll", library.GetImporter(0).Filename);
            Assert.True(library.ImportUsingImporter(0));
            Assert.True(library.ImportUsingImporterByFilename("Tests.dll"));
            // An unknown file name runs nothing, which the two recorded notifications below
            // confirm.
            Assert.False(library.ImportUsingImporterByFilename("Other.dll"));
            Assert.Equal(new[] { (7, "imported"), (7, "imported") }, recorder.Heard);
        }

        [Theory]
        [InlineData("<?xml version=\"1.0\"?>")]
        [InlineData("")]
        public void XMLToJSONConvertsTheRootElement(string declaration)
        {
            // Attributes become "@"-prefixed keys, and the XML declaration changes nothing.
            Assert.Equal("{\"lfm\":{\"@status\":\"ok\",\"name\":\"B\"}}",
                new BradevexDBLibrary().XMLToJSON(declaration + "<lfm status=\"ok\"><name>B</name></lfm>"));
        }
    }
}
