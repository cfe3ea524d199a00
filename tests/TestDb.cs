/*
 * Builds a throwaway database of the chosen type through the library, connects to it, and lets a
 * test seed it with plain SQL over a second connection. The constructor creates and connects
 * through the library first. The seeding Manager is made only on the first Sql call and is closed
 * in Dispose before the library deletes the database. Recorder keeps every notification passed to
 * it, in arrival order.
 */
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
        /// <summary>
        /// Each instance makes both a unique file path and a unique database name, and both go to
        /// every create and connect call whatever the type.
        /// </summary>
        public readonly string File = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".sdf");
        public readonly string Name = "test_" + Guid.NewGuid().ToString("N").Substring(0, 12);
        public readonly BradevexDBLibrary Library = new BradevexDBLibrary();
        /// <summary>
        /// Stays null until Sql first runs, and Dispose only closes it if it was made.
        /// </summary>
        private Manager data;

        public TestDb(DatabaseType type)
        {
            Type = type;
            Library.InitGeneralHelper(Path.Combine(AppContext.BaseDirectory, "templates"));
            // On failure the assertion message carries the library's ErrorMessage.
            Assert.True(Library.CreateNewDatabase(type, File, Name, Server, User, Password, 0), Library.ErrorMessage);
            // An empty string from ConnectDatabase means success.
            Assert.Equal("", Connect());
        }

        public string Connect() => Library.ConnectDatabase(Type, File, Name, Server, User, Password, 0);

        public Manager NewManager() => new Manager(Type, File, Name, Server, User, Password, 0);

        // The test's own SQL, as the program that fills the library would run it.
        public List<object[]> Sql(string sql, params object[] args) => Manager.Read((data ??= NewManager()).ActiveConnection, sql, args).Item2;

        // A small library: Alpha's album Dawn, Beta's album Echoes (on which Alpha appears), Gamma's album Fjord.
        public TestDb Seed()
        {
            Sql("INSERT INTO Artists VALUES (1,'Alpha','UK',1990,2000,'alpha.jpg'),(2,'Beta','Sweden',1995,NULL,'beta.jpg'),(3,'Gamma','UK',2001,NULL,'gamma.jpg')");
            // The three dates bind to @p0, @p1 and @p2 in order.
            Sql("INSERT INTO Albums VALUES (1,1,'Dawn',1999,'North',1,@p0,'dawn.jpg'),(2,2,'Echoes',2005,'South',2,@p1,'echoes.jpg'),(3,3,'Fjord',2005,'South',1,@p2,'fjord.jpg')",
                new DateTime(2026, 1, 1), new DateTime(2026, 3, 1), new DateTime(2026, 2, 1));
            Sql("INSERT INTO Tracks VALUES (1,1,1,'Sunrise','Rock',200,NULL,'la la'),(2,1,1,'Noon','Rock',180,'Beta',NULL),(3,2,2,'Tide','Pop',240,NULL,NULL)," +
                "(4,2,1,'Guest','Pop',210,NULL,NULL),(5,3,3,'Ice','Jazz',300,NULL,NULL)");
            // All ten rows reuse the single @p0 date.
            Sql("INSERT INTO Plays VALUES (1,3,@p0),(1,3,@p0),(1,3,@p0),(1,1,@p0),(1,1,@p0),(1,5,@p0),(2,5,@p0),(2,5,@p0),(2,5,@p0),(2,5,@p0)", new DateTime(2020, 1, 1));
            Sql("INSERT INTO Ratings VALUES (1,1,5),(1,3,3)");
            Sql("INSERT INTO Favourites VALUES (1,1,2),(1,2,1),(1,3,3)");
            Sql("INSERT INTO Relations VALUES (1,2,'Influenced by')");
            Sql("INSERT INTO Videos VALUES (1,'Live','http://v/1')");
            Sql("INSERT INTO Podcasts VALUES (1,'Cast','http://p','About music')");
            Sql("INSERT INTO GenreCategories VALUES (1,'Popular')");
            Sql("INSERT INTO GenreStyles VALUES (1,1,'Guitar'),(2,1,'Mainstream')");
            Sql("INSERT INTO Genres VALUES ('Rock',1),('Pop',2),('Jazz',2)");
            return this;
        }

        public void Dispose()
        {
            // The seeding connection is closed first so it is not left open while the library
            // deletes the database.
            data?.ActiveConnection.Close();
            Library.DeleteDatabase();
        }
    }

    public class Recorder : IBradevexDBNotificationObject
    {
        public readonly List<(int, string)> Heard = new List<(int, string)>();
        /// <summary>
        /// Duplicates are kept, and each call adds one entry.
        /// </summary>
        public void NotifyClient(int NotifyCode, string StringValue) => Heard.Add((NotifyCode, StringValue));
    }
}
