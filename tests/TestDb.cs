using System;
using System.Collections.Generic;
using System.IO;
using RenbeZo.Helium.DB;
using RenbeZo.Helium.DB.COM;
using Xunit;

namespace Tests
{
    // A new database of either type, made and connected through the library as its COM client does,
    // on the MariaDB login that .ci/run creates or in a temporary file.
    public sealed class TestDb : IDisposable
    {
        public const string Server = "localhost", User = "bradevex", Password = "bradevex";
        public readonly DatabaseType Type;
        public readonly string File = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".sdf");
        public readonly string Name = "test_" + Guid.NewGuid().ToString("N").Substring(0, 12);
        public readonly BradevexDBLibrary Library = new BradevexDBLibrary();
        private Manager data;

        public TestDb(DatabaseType type)
        {
            Type = type;
            Library.InitGeneralHelper(Path.Combine(AppContext.BaseDirectory, "templates"));
            Assert.True(Library.CreateNewDatabase(type, File, Name, Server, User, Password, 0), Library.ErrorMessage);
            Assert.Equal("", Connect());
        }

        public string Connect() => Library.ConnectDatabase(Type, File, Name, Server, User, Password, 0);

        public Manager NewManager() => new Manager(Type, File, Name, Server, User, Password, 0);

        // The test's own SQL, as the program that fills the library would run it.
        public List<object[]> Sql(string sql, params object[] args) => Manager.Read((data ??= NewManager()).ActiveConnection, sql, args).Item2;

        public void Dispose()
        {
            data?.ActiveConnection.Close();
            Library.DeleteDatabase();
        }
    }

    public class Recorder : IBradevexDBNotificationObject
    {
        public readonly List<(int, string)> Heard = new List<(int, string)>();
        public void NotifyClient(int NotifyCode, string StringValue) => Heard.Add((NotifyCode, StringValue));
    }
}
