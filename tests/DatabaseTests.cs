/*
 * Runs xUnit tests against each supported database type, building a fresh TestDb per case inside a
 * using block so that it is disposed when the test ends. They cover creating a database with its
 * version row and default user, a refused login, detecting and restoring a dropped table, and
 * deleting the database.
 */
using System.IO;
using RenbeZo.Helium.DB;
using Xunit;

namespace Tests
{
    public class DatabaseTests
    {
        [Theory]
        [InlineData(DatabaseType.DB_SQLSERVER_COMPACTSP3)]
        [InlineData(DatabaseType.DB_MYSQL)]
        public void CreateNewDatabaseMakesSchemaVersionAndDefaultUser(DatabaseType type)
        {
            using var db = new TestDb(type);
            // The stored version must match CurrentDBVersion, which is also why NeedsUpgrade is
            // expected to be false right after creation.
            Assert.Equal(db.Library.CurrentDBVersion(), db.Sql("SELECT Version FROM DBVersion")[0][0]);
            Assert.Equal("Default", db.Sql("SELECT Name FROM Users WHERE UserID=1")[0][0]);
            Assert.True(db.Library.VerifyDatabase());
            Assert.False(db.Library.NeedsUpgrade());
            Assert.True(db.Library.TestConnect());
        }

        [Fact]
        public void ConnectDatabaseReturnsTheServersMessageForARefusedLogin()
        {
            using var db = new TestDb(DatabaseType.DB_MYSQL);
            // An empty first string plus the wrong password must make the call return the server's
            // refusal text rather than throw.
            string message = db.Library.ConnectDatabase(db.Type, "", db.Name, TestDb.Server, TestDb.User, "wrong", 0);
            Assert.Contains("Access denied", message);
            Assert.False(db.Library.TestConnect());
            Assert.False(db.Library.CreateNewDatabase(db.Type, "", db.Name, TestDb.Server, TestDb.User, "wrong", 0));
            // The failed CreateNewDatabase must leave ErrorMessage equal to the text that
            // ConnectDatabase returned.
            Assert.Equal(message, db.Library.ErrorMessage);
        }

        [Theory]
        [InlineData(DatabaseType.DB_SQLSERVER_COMPACTSP3)]
        [InlineData(DatabaseType.DB_MYSQL)]
        public void VerifyDatabaseNamesAMissingTable(DatabaseType type)
        {
            using var db = new TestDb(type);
            // The table is dropped with raw SQL, bypassing the library, so VerifyDatabase has to
            // detect it from the schema itself.
            db.Sql("DROP TABLE Podcasts");
            Assert.False(db.Library.VerifyDatabase());
            Assert.Contains("Podcasts", db.Library.ErrorMessage);
        }

        [Theory]
        [InlineData(DatabaseType.DB_SQLSERVER_COMPACTSP3)]
        [InlineData(DatabaseType.DB_MYSQL)]
        public void UpgradeDatabaseRestoresMissingTablesAndTellsTheClient(DatabaseType type)
        {
            using var db = new TestDb(type);
            db.Sql("DROP TABLE Videos");
            // Lowering the stored version makes NeedsUpgrade true, so UpgradeDatabase runs with
            // one table missing.
            db.Sql("UPDATE DBVersion SET Version='3.10'");
            var recorder = new Recorder();
            db.Library.SetNotificationObject(recorder);
            Assert.True(db.Library.NeedsUpgrade());
            db.Library.UpgradeDatabase();
            // An empty ErrorMessage is the success signal, and exactly one notification, whose
            // text names Videos, must reach the recorder.
            Assert.Equal("", db.Library.ErrorMessage);
            Assert.Contains(recorder.Heard, n => n.Item2.Contains("Videos"));
            Assert.Single(recorder.Heard);
            Assert.False(db.Library.NeedsUpgrade());
            Assert.True(db.Library.VerifyDatabase());
        }

        [Theory]
        [InlineData(DatabaseType.DB_SQLSERVER_COMPACTSP3)]
        [InlineData(DatabaseType.DB_MYSQL)]
        public void DeleteDatabaseRemovesIt(DatabaseType type)
        {
            using var db = new TestDb(type);
            db.Library.DeleteDatabase();
            // Deletion is checked through a newly built manager and on disk, not through the
            // library that did the deletion.
            Assert.False(db.NewManager().DatabaseExists);
            Assert.False(File.Exists(db.File));
        }
    }
}
