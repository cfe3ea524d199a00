/*
 * Wraps one database behind an ActiveConnection chosen at construction: a SQL Server Compact file
 * or a MySQL database. It offers administration steps plus HTML pages, fragments and XML built
 * from parameterized queries. Every query goes through Read, Exec or Scalar, which bind arguments
 * by position as @p0, @p1 and so on, so each SQL text must number its placeholders in argument
 * order. Rendered rows pass through Show, which collects the AlbumID and ArtistID values seen.
 * Page publishes those values as ActiveAlbumIDs and ActiveArtistIDs, and Page and Fragment both
 * clear them for the next document. Most administration steps run inside Try, which turns
 * exceptions into ErrorMessage and a failure value, while page builders let exceptions reach the
 * caller.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Data.SqlServerCe;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Xml;
using MySqlConnector;
using RenbeZo.Helium.DB.Data;
using RenreNix;

namespace RenbeZo.Helium.DB
{
    /// <summary>
    /// DB_MYSQL builds a MySqlConnection from server settings. Any other value,
    /// DB_SQLSERVER_COMPACTSP3 included, is treated as a SQL Server Compact file.
    /// </summary>
    public enum DatabaseType
    {
        DB_SQLSERVER_COMPACTSP3,
        DB_MYSQL
    }

    /// <summary>
    /// Receives the notices UpgradeDatabase sends, one per added table, each with code 0. When no
    /// listener is set, no notices go out.
    /// </summary>
    public interface INotificationObject
    {
        void NotifyClient(Int32 NotifyCode, string StringValue);
    }

    // The music library database: its administration and the documents built from its queries.
    public class Manager
    {
        /// <summary>
        /// Written into DBVersion by CreateDatabase and UpgradeDatabase. NeedsUpgrade compares the
        /// stored text with it exactly, as strings.
        /// </summary>
        public const string CurrentDBVersion = "3.24";

        // The SELECTs that several documents share. @p0 is the user ID wherever a user's plays or ratings are shown.
        const string AlbumsSql = "SELECT al.AlbumID, al.ArtistID, al.Title, ar.Name AS Artist, al.Year, al.Publisher FROM Albums al JOIN Artists ar ON ar.ArtistID=al.ArtistID ";
        const string TracksSql = "SELECT t.DetailID, t.AlbumID, t.ArtistID, t.Title, ar.Name AS Artist, al.Title AS Album, al.Year, t.Length, r.Rating, " +
            "(SELECT COUNT(*) FROM Plays p WHERE p.DetailID=t.DetailID AND p.UserID=@p0) AS PlayCount FROM Tracks t JOIN Albums al ON al.AlbumID=t.AlbumID " +
            "JOIN Artists ar ON ar.ArtistID=t.ArtistID LEFT JOIN Ratings r ON r.DetailID=t.DetailID AND r.UserID=@p0 ";
        /// <summary>
        /// The user's 20 most recent plays, newest first. It already ends in ORDER BY and LIMIT, so
        /// callers use it whole.
        /// </summary>
        const string PlaysSql = "SELECT p.Played, t.DetailID, t.AlbumID, t.ArtistID, t.Title, ar.Name AS Artist FROM Plays p JOIN Tracks t ON t.DetailID=p.DetailID " +
            "JOIN Artists ar ON ar.ArtistID=t.ArtistID WHERE p.UserID=@p0 ORDER BY p.Played DESC LIMIT 20";
        const string DiscographySql = AlbumsSql + "WHERE ar.Name=@p0 ORDER BY al.Year, al.Title";
        const string PublishersSql = "SELECT Publisher AS Name, COUNT(*) AS Count, MAX(Cover) AS Image FROM Albums WHERE Publisher LIKE @p1 GROUP BY Publisher ORDER BY Publisher";
        /// <summary>
        /// Chart uses each list both as the selected and as the grouped columns. Including AlbumID
        /// or ArtistID lets Show record them.
        /// </summary>
        const string ChartArtist = "ar.ArtistID, ar.Name", ChartAlbum = "al.AlbumID, al.ArtistID, al.Title", ChartTrack = "t.DetailID, t.AlbumID, t.ArtistID, t.Title, ar.Name";

        static string ArtistsSql(string where) =>
            "SELECT ar.ArtistID, ar.Name, ar.Country, COUNT(al.AlbumID) AS Count, ar.Formed, ar.Disbanded, ar.Picture AS Image, (SELECT COUNT(*) FROM Plays p " +
            "JOIN Tracks t ON t.DetailID=p.DetailID WHERE t.ArtistID=ar.ArtistID AND p.UserID=@p0) AS PlayCount FROM Artists ar LEFT JOIN Albums al ON al.ArtistID=ar.ArtistID " +
            "WHERE " + where + " GROUP BY ar.ArtistID, ar.Name, ar.Country, ar.Formed, ar.Disbanded, ar.Picture ORDER BY ar.Name";

        static string AlbumListSql(string where, string order = "al.Title") =>
            "SELECT al.AlbumID, al.ArtistID, al.Title AS Name, ar.Name AS Artist, COUNT(t.DetailID) AS Items, SUM(t.Length) AS Length, al.Year, al.Publisher, al.ReleaseType, " +
            "AVG(r.Rating) AS Rating, al.Cover AS Image, (SELECT COUNT(*) FROM Plays p JOIN Tracks t2 ON t2.DetailID=p.DetailID WHERE t2.AlbumID=al.AlbumID AND p.UserID=@p0) AS PlayCount " +
            "FROM Albums al JOIN Artists ar ON ar.ArtistID=al.ArtistID LEFT JOIN Tracks t ON t.AlbumID=al.AlbumID LEFT JOIN Ratings r ON r.DetailID=t.DetailID AND r.UserID=@p0 " +
            "WHERE " + where + " GROUP BY al.AlbumID, al.ArtistID, al.Title, ar.Name, al.Year, al.Publisher, al.ReleaseType, al.Cover, al.Added ORDER BY " + order;

        /// <summary>
        /// Example: TopSql("Year", "Albums", "Albums") gives SELECT Year, COUNT(*) AS Albums FROM
        /// Albums GROUP BY Year ORDER BY Albums DESC, Year LIMIT 20, so ties are broken by the
        /// grouped value.
        /// </summary>
        static string TopSql(string column, string table, string count) =>
            "SELECT " + column + ", COUNT(*) AS " + count + " FROM " + table + " GROUP BY " + column + " ORDER BY " + count + " DESC, " + column + " LIMIT 20";

        private readonly DatabaseType databaseType;
        /// <summary>
        /// serverConnectionString is set only for MySQL and names no database, so OnServer can
        /// create, drop and list databases through it.
        /// </summary>
        private readonly string filename, databaseName, serverConnectionString;
        private INotificationObject listener;
        /// <summary>
        /// IDs gathered by Show from rendered rows, held as strings without duplicates. Page copies
        /// them out, and both Page and Fragment clear them.
        /// </summary>
        private readonly List<string> albumIDs = new List<string>(), artistIDs = new List<string>();

        /// <summary>
        /// Opened by the constructor when the database exists, and by CreateDatabase otherwise.
        /// DeleteDatabase and ShrinkSQLCompactDB close it.
        /// </summary>
        public DbConnection ActiveConnection { get; }
        /// <summary>
        /// Set by Try when a step throws and by VerifyDatabase. Nothing here clears it, so it keeps
        /// the latest failure even after later successes.
        /// </summary>
        public string ErrorMessage { get; private set; } = String.Empty;
        /// <summary>
        /// The comma-joined IDs from the tables of the last document built by Page, in first-seen
        /// order, for example "4,17,9". Fragments leave it unchanged.
        /// </summary>
        public string ActiveAlbumIDs { get; private set; } = String.Empty;
        public string ActiveArtistIDs { get; private set; } = String.Empty;

        public Manager(DatabaseType databaseType, string filename, string databaseName, string serverName, string userName, string password, int port)
        {
            this.databaseType = databaseType;
            this.filename = filename;
            this.databaseName = databaseName;
            if (databaseType == DatabaseType.DB_MYSQL)
            {
                // A port of 0 means the MySQL default, 3306. The connection string is saved before
                // Database is set, so serverConnectionString reaches the server without choosing a
                // database, while ActiveConnection includes it.
                var builder = new MySqlConnectionStringBuilder { Server = serverName, Port = (uint)(port == 0 ? 3306 : port), UserID = userName, Password = password };
                serverConnectionString = builder.ConnectionString;
                builder.Database = databaseName;
                ActiveConnection = new MySqlConnection(builder.ConnectionString);
            }
            else
                ActiveConnection = new SqlCeConnection("Data Source=" + filename);
            // The connection opens only when the database is there, so a new Manager can still run
            // CreateDatabase. A failed check or open sets ErrorMessage instead of throwing from
            // the constructor.
            Try(() => { if (DatabaseExists) ActiveConnection.Open(); return true; }, false);
        }

        //
        // Administration
        //
        public bool DatabaseExists => databaseType == DatabaseType.DB_MYSQL ? ServerDatabases().Contains(databaseName) : File.Exists(filename);

        /// <summary>
        /// Creates the empty database, opens ActiveConnection, runs the schema, then stores
        /// CurrentDBVersion and user 1 named Default with an empty password. The schema needs the
        /// open connection and the inserts need its tables, so the order matters. Any exception
        /// gives false with its message in ErrorMessage, and steps already done stay done.
        /// </summary>
        public bool CreateDatabase() => Try(() =>
        {
            if (databaseType == DatabaseType.DB_MYSQL)
                OnServer(c => Exec(c, "CREATE DATABASE " + QuotedName));
            else
                new SqlCeEngine("Data Source=" + filename).CreateDatabase();
            ActiveConnection.Open();
            RunSchema();
            Exec(ActiveConnection, "INSERT INTO DBVersion (Version) VALUES (@p0)", CurrentDBVersion);
            Exec(ActiveConnection, "INSERT INTO Users (UserID, Name, Password) VALUES (1, @p0, @p1)", "Default", String.Empty);
            return true;
        }, false);

        /// <summary>
        /// Convert.ToString turns the null of a missing row into an empty string, which differs
        /// from CurrentDBVersion, so an empty DBVersion reads as needing an upgrade. A failed
        /// query, such as one on a missing DBVersion table, also gives true.
        /// </summary>
        public bool NeedsUpgrade => Try(() => Convert.ToString(Scalar("SELECT Version FROM DBVersion")) != CurrentDBVersion, true);

        // Runs the schema again and reports each table that it adds.
        public void UpgradeDatabase()
        {
            // Missing tables are listed before RunSchema, since afterwards every schema table
            // exists and none would be reported. This step is not wrapped in Try, so failures
            // reach the caller.
            List<string> missing = SchemaTables().Where(t => !TableExists(t)).ToList();
            RunSchema();
            // The old version row is removed first, so DBVersion keeps one row for NeedsUpgrade to
            // read.
            Exec(ActiveConnection, "DELETE FROM DBVersion");
            Exec(ActiveConnection, "INSERT INTO DBVersion (Version) VALUES (@p0)", CurrentDBVersion);
            foreach (string table in missing)
                listener?.NotifyClient(0, "Added table " + table);
        }

        /// <summary>
        /// True when a trivial query over ActiveConnection returns a value. Any exception gives
        /// false and sets ErrorMessage.
        /// </summary>
        public bool TestConnection() => Try(() => Scalar("SELECT 1") != null, false);

        /// <summary>
        /// Checks tables in schema order and reports only the first missing one. It leaves
        /// ErrorMessage untouched when all exist.
        /// </summary>
        public bool VerifyDatabase()
        {
            string missing = SchemaTables().FirstOrDefault(t => !TableExists(t));
            if (missing != null)
                ErrorMessage = "Table " + missing + " is missing";
            return missing == null;
        }

        /// <summary>
        /// ActiveConnection is closed before the file is deleted or the database dropped. A MySQL
        /// drop runs over a separate server connection.
        /// </summary>
        public void DeleteDatabase() => Try(() =>
        {
            ActiveConnection.Close();
            if (databaseType == DatabaseType.DB_MYSQL)
                OnServer(c => Exec(c, "DROP DATABASE " + QuotedName));
            else
                File.Delete(filename);
            return true;
        }, false);

        /// <summary>
        /// Names from SHOW DATABASES joined by commas, such as "a,b". The value is empty when the
        /// listing fails.
        /// </summary>
        public string ServerDatabaseList => Try(() => string.Join(",", ServerDatabases()), String.Empty);

        /// <summary>
        /// For MySQL, only the opening of a server connection is tested, and the lambda's 0 is just
        /// a value to compare. Other types fall back to a query on ActiveConnection.
        /// </summary>
        public bool TestServerConnection() =>
            databaseType == DatabaseType.DB_MYSQL ? Try(() => OnServer(c => 0) == 0, false) : TestConnection();

        /// <summary>
        /// Returns 0 when the server's lower_case_table_names is 0, and 1 for any other value or
        /// for SQL Server Compact. It returns -1 when the query fails.
        /// </summary>
        public int TestMySQLCase() => databaseType == DatabaseType.DB_MYSQL
            ? Try(() => OnServer(c => Convert.ToInt32(Read(c, "SELECT @@lower_case_table_names").Item2[0][0]) == 0 ? 0 : 1), -1)
            : 1;

        public void createDefaultSMPs(int userID)
        {
            // Each insert has its own Try, so one failing playlist does not stop the others;
            // ErrorMessage then holds the last failure.
            foreach (var (name, criteria) in new[] { ("Recently added", "Added DESC"), ("Most played", "PlayCount DESC"), ("Top rated", "Rating DESC") })
                Try(() => Exec(ActiveConnection, "INSERT INTO SmartPlaylists (UserID, Name, Criteria) VALUES (@p0, @p1, @p2)", userID, name, criteria), 0);
        }

        /// <summary>
        /// Closes ActiveConnection before shrinking the given file, and leaves it closed.
        /// </summary>
        public void ShrinkSQLCompactDB(string file) => Try(() =>
        {
            ActiveConnection.Close();
            new SqlCeEngine("Data Source=" + file).Shrink();
            return true;
        }, false);

        /// <summary>
        /// -1 signals a failed count, distinct from the 0 of an empty Users table.
        /// </summary>
        public int getUserDBCount() => Try(() => Convert.ToInt32(Scalar("SELECT COUNT(*) FROM Users")), -1);

        /// <summary>
        /// Changes only the user with ID 1, the one CreateDatabase inserts.
        /// </summary>
        public void updateDefaultUserPassword(string password) =>
            Try(() => Exec(ActiveConnection, "UPDATE Users SET Password=@p0 WHERE UserID=1", password), 0);

        public void setListener(INotificationObject listener)
        {
            this.listener = listener;
        }

        //
        // Pages
        //
        public string GetMIBYearDocument(int year, int userID) => Page("Year " + year, Table(AlbumsSql + "WHERE al.Year=@p0 ORDER BY al.Title", year));
        public string GetMIBGenreDocument(string genre, int userID) =>
            Page(genre, Table(AlbumsSql + "WHERE al.AlbumID IN (SELECT AlbumID FROM Tracks WHERE Genre=@p0) ORDER BY al.Title", genre));
        public string GetMIBPublisherDocument(string publisher, int userID) => Page(publisher, Table(AlbumsSql + "WHERE al.Publisher=@p0 ORDER BY al.Title", publisher));
        public string GetMIBAlbumDocument(int albumID, int userID) => Page("Album", Table(AlbumListSql("al.AlbumID=@p1"), userID, albumID),
            Table(TracksSql + "WHERE t.AlbumID=@p1 ORDER BY t.DetailID", userID, albumID));
        public string GetMIBArtistDocument(string artist, int userID) => Page(artist, Table(ArtistsSql("ar.Name=@p1"), userID, artist), Table(DiscographySql, artist));
        public string GetMIBCountryDocument(string country, int userID) => Page(country, Table(ArtistsSql("ar.Country=@p1"), userID, country));
        /// <summary>
        /// The second table lists each time this user played the track, newest first.
        /// </summary>
        public string GetMIBTrackDocument(int userID, int detailID) => Page("Track", Table(TracksSql + "WHERE t.DetailID=@p1", userID, detailID),
            Table("SELECT Played FROM Plays WHERE UserID=@p0 AND DetailID=@p1 ORDER BY Played DESC", userID, detailID));
        /// <summary>
        /// Three tables: the user's name, the 20 most recently added albums, and the user's last 20
        /// plays. The album query has no placeholder, so Table gets no arguments for it.
        /// </summary>
        public string GetMIBStartDocument(int userID) => Page("Start", Table("SELECT Name FROM Users WHERE UserID=@p0", userID),
            Table(AlbumsSql + "ORDER BY al.Added DESC LIMIT 20"), Table(PlaysSql, userID));
        public string GetMIBStatisticsDocument(int userID) => Page("Statistics", Table("SELECT (SELECT COUNT(*) FROM Artists) AS Artists, (SELECT COUNT(*) FROM Albums) AS Albums, " +
            "(SELECT COUNT(*) FROM Tracks) AS Tracks, (SELECT SUM(Length) FROM Tracks) AS TotalLength, (SELECT COUNT(*) FROM Plays WHERE UserID=@p0) AS Plays, " +
            "(SELECT COUNT(*) FROM Favourites WHERE UserID=@p0) AS Favourites, (SELECT COUNT(*) FROM Ratings WHERE UserID=@p0) AS RatedTracks", userID));
        /// <summary>
        /// The LEFT JOINs keep a category with no styles, or a style with no genres or tracks, as a
        /// row whose Tracks is 0.
        /// </summary>
        public string GetMIBGenreOverviewDocument(int userID) => Page("Genres", Table("SELECT c.CategoryID, c.Name AS Category, s.StyleID, s.Name AS Style, " +
            "COUNT(t.DetailID) AS Tracks FROM GenreCategories c LEFT JOIN GenreStyles s ON s.CategoryID=c.CategoryID LEFT JOIN Genres g ON g.StyleID=s.StyleID " +
            "LEFT JOIN Tracks t ON t.Genre=g.Name GROUP BY c.CategoryID, c.Name, s.StyleID, s.Name ORDER BY c.Name, s.Name"));
        public string GetMIBGenreCategoryDocument(int categoryID, int userID) => Page("Genre category", Table("SELECT s.StyleID, s.Name AS Style, g.Name AS Genre, " +
            "COUNT(t.DetailID) AS Tracks FROM GenreStyles s LEFT JOIN Genres g ON g.StyleID=s.StyleID LEFT JOIN Tracks t ON t.Genre=g.Name WHERE s.CategoryID=@p0 " +
            "GROUP BY s.StyleID, s.Name, g.Name ORDER BY s.Name, g.Name", categoryID));
        /// <summary>
        /// DISTINCT drops the repeated album rows that several tracks of one album would give.
        /// Genres without tracks still show, with empty album columns.
        /// </summary>
        public string GetMIBGenreStyleDocument(int styleID, int userID) => Page("Genre style", Table("SELECT DISTINCT g.Name AS Genre, al.AlbumID, al.ArtistID, al.Title " +
            "FROM Genres g LEFT JOIN Tracks t ON t.Genre=g.Name LEFT JOIN Albums al ON al.AlbumID=t.AlbumID WHERE g.StyleID=@p0 ORDER BY g.Name, al.Title", styleID));
        /// <summary>
        /// Artists without a Country form their own group.
        /// </summary>
        public string GetMIBCountriesListDocument(int userID) => Page("Countries", Table("SELECT Country, COUNT(*) AS Artists FROM Artists GROUP BY Country ORDER BY Country"));

        //
        // Artist sections
        //
        public string GetMIBAjaxDiscography(string artist, int userID) => Fragment(Table(DiscographySql, artist));
        /// <summary>
        /// Tracks credited to the artist on albums whose album artist is someone else.
        /// </summary>
        public string GetMIBAjaxAppearances(string artist, int userID) =>
            Fragment(Table(TracksSql + "WHERE ar.Name=@p1 AND al.ArtistID<>t.ArtistID ORDER BY al.Title", userID, artist));
        public string GetMIBAjaxRemixes(string artist, int userID) => Fragment(Table(TracksSql + "WHERE t.Remixer=@p1 ORDER BY t.Title", userID, artist));
        /// <summary>
        /// Artists is joined twice: a is the named artist, and ar is the related artist whose ID
        /// and name are shown with the relation.
        /// </summary>
        public string GetMIBAjaxRelations(string artist, int userID) => Fragment(Table("SELECT ar.ArtistID, ar.Name, rl.Relation FROM Relations rl " +
            "JOIN Artists a ON a.ArtistID=rl.ArtistID JOIN Artists ar ON ar.ArtistID=rl.RelatedID WHERE a.Name=@p0 ORDER BY ar.Name", artist));
        public string GetMIBAjaxVideos(int artistID, int userID) => Fragment(Table("SELECT Title, Url FROM Videos WHERE ArtistID=@p0 ORDER BY Title", artistID));

        //
        // Paged lists
        //
        public string GetMIBFavArtistsDocument(int pageID, int userID, FavArtistsPagingList list) => Page("Favourite artists",
            Paged(list, pageID, false, ArtistsSql("ar.ArtistID IN (SELECT ItemID FROM Favourites WHERE UserID=@p0 AND ItemType=1)"), userID));
        /// <summary>
        /// Favourites marks artists with ItemType 1, albums with 2 and tracks with 3, as these
        /// three lists show.
        /// </summary>
        public string GetMIBFavAlbumsDocument(int pageID, int userID, FavAlbumsPagingList list) => Page("Favourite albums",
            Paged(list, pageID, false, AlbumListSql("al.AlbumID IN (SELECT ItemID FROM Favourites WHERE UserID=@p0 AND ItemType=2)"), userID));
        public string GetMIBFavTracksDocument(int pageID, int userID, TracksPagingList list) => Page("Favourite tracks",
            Paged(list, pageID, false, TracksSql + "WHERE t.DetailID IN (SELECT ItemID FROM Favourites WHERE UserID=@p0 AND ItemType=3) ORDER BY t.Title", userID));
        /// <summary>
        /// The condition 1=1 selects every album, so only the order, newest added first, shapes the
        /// list.
        /// </summary>
        public string GetMIBRecentAlbumsDocument(int pageID, int userID, AlbumsPagingList list) => Page("Recently added albums",
            Paged(list, pageID, false, AlbumListSql("1=1", "al.Added DESC"), userID));
        public string GetMIBAlbumDetailsListDocument(int pageID, int userID, AlbumsPagingList list, int filter) => AlbumsPage(pageID, userID, list, filter, false);
        public string GetMIBAlbumThumbsListDocument(int pageID, int userID, AlbumsPagingList list, int filter) => AlbumsPage(pageID, userID, list, filter, true);
        public string GetMIBArtistDetailsListDocument(int pageID, int userID, ArtistsPagingList list, int filter) => ArtistsPage(pageID, userID, list, filter, false);
        public string GetMIBArtistThumbsListDocument(int pageID, int userID, ArtistsPagingList list, int filter) => ArtistsPage(pageID, userID, list, filter, true);
        /// <summary>
        /// The filter becomes a name initial through Initial, matched with LIKE.
        /// </summary>
        public string GetMIBPublisherDetailsListDocument(int pageID, int userID, PublishersPagingList list, int filter) =>
            Page("Publishers", Paged(list, pageID, false, PublishersSql, userID, Initial(filter)));
        public string GetMIBPublisherThumbsListDocument(int pageID, int userID, PublishersPagingList list, int filter) =>
            Page("Publishers", Paged(list, pageID, true, PublishersSql, userID, Initial(filter)));

        string AlbumsPage(int pageID, int userID, AlbumsPagingList list, int filter, bool tiles) =>
            Page("Albums", Paged(list, pageID, tiles, AlbumListSql("(@p1=0 OR al.ReleaseType=@p1)"), userID, filter));
        string ArtistsPage(int pageID, int userID, ArtistsPagingList list, int filter, bool tiles) =>
            Page("Artists", Paged(list, pageID, tiles, ArtistsSql("ar.Name LIKE @p1"), userID, Initial(filter)));

        // 0: every name; 1 to 26: the names that begin with A to Z.
        static string Initial(int filter) => filter == 0 ? "%" : (char)('A' + filter - 1) + "%";

        //
        // Top lists and charts
        //
        public string GetMIBTopArtistsDocument(int userID) => Page("Top artists", Table("SELECT ar.ArtistID, ar.Name, COUNT(*) AS Tracks FROM Tracks t " +
            "JOIN Artists ar ON ar.ArtistID=t.ArtistID GROUP BY ar.ArtistID, ar.Name ORDER BY Tracks DESC, ar.Name LIMIT 20"));
        public string GetMIBTopGenresDocument(int userID) => Page("Top genres", Table(TopSql("Genre", "Tracks", "Tracks")));
        public string GetMIBTopYearsDocument(int userID) => Page("Top years", Table(TopSql("Year", "Albums", "Albums")));
        public string GetMIBTopPublishersDocument(int userID) => Page("Top publishers", Table(TopSql("Publisher", "Albums", "Albums")));
        public string GetMIBTopCountriesDocument(int userID) => Page("Top countries", Table(TopSql("Country", "Artists", "Artists")));
        /// <summary>
        /// Most played artists and tracks are the overall charts, which cover all of the user's
        /// plays.
        /// </summary>
        public string GetMIBMostPlayedArtistsDocument(int userID) => GetMIBRollingOverallChartByArtist(userID);
        /// <summary>
        /// Genres chart by t.Genre alone, so each genre gives one row.
        /// </summary>
        public string GetMIBMostPlayedGenresDocument(int userID) => Chart("Most played genres", "t.Genre", userID, 0, 'o');
        public string GetMIBMostPlayedTracksDocument(int userID) => GetMIBRollingOverallChartByTrack(userID);
        public string GetMIBLastPlayedTracksDocument(int userID) => Page("Last played tracks", Table(PlaysSql, userID));
        /// <summary>
        /// Gives XML rather than HTML and bypasses Show, so it collects no IDs.
        /// </summary>
        public string GetLastPlayedTracksDocumentWS(int userID) => Xml("LastPlayedTracks", "Track", PlaysSql, userID);

        public string GetMIBRolling3MonthChartByArtist(int userID) => Chart("Artists of the last 3 months", ChartArtist, userID, 0, '3');
        public string GetMIBRolling6MonthChartByArtist(int userID) => Chart("Artists of the last 6 months", ChartArtist, userID, 0, '6');
        public string GetMIBRollingYearlyChartByArtist(int userID) => Chart("Artists of the last year", ChartArtist, userID, 0, 'y');
        public string GetMIBRollingOverallChartByArtist(int userID) => Chart("Most played artists", ChartArtist, userID, 0, 'o');
        public string GetMIBRolling3MonthChartByAlbum(int userID) => Chart("Albums of the last 3 months", ChartAlbum, userID, 0, '3');
        public string GetMIBRolling6MonthChartByAlbum(int userID) => Chart("Albums of the last 6 months", ChartAlbum, userID, 0, '6');
        public string GetMIBRollingYearlyChartByAlbum(int userID) => Chart("Albums of the last year", ChartAlbum, userID, 0, 'y');
        public string GetMIBRollingOverallChartByAlbum(int userID) => Chart("Most played albums", ChartAlbum, userID, 0, 'o');
        public string GetMIBRolling3MonthChartByTrack(int userID) => Chart("Tracks of the last 3 months", ChartTrack, userID, 0, '3');
        public string GetMIBRolling6MonthChartByTrack(int userID) => Chart("Tracks of the last 6 months", ChartTrack, userID, 0, '6');
        public string GetMIBRollingYearlyChartByTrack(int userID) => Chart("Tracks of the last year", ChartTrack, userID, 0, 'y');
        public string GetMIBRollingOverallChartByTrack(int userID) => Chart("Most played tracks", ChartTrack, userID, 0, 'o');

        public string GetMIBAlbumChartsByDateDocument(int userID, int date) => Chart("Albums of the day", ChartAlbum, userID, date, 'd');
        public string GetMIBAlbumChartsForWeekDocument(int userID, int date) => Chart("Albums of the week", ChartAlbum, userID, date, 'w');
        public string GetMIBAlbumChartsForMonthDocument(int userID, int date) => Chart("Albums of the month", ChartAlbum, userID, date, 'm');
        public string GetMIBAlbumChartsForYearDocument(int userID, int date) => Chart("Albums of the year", ChartAlbum, userID, date, 'Y');
        public string GetMIBArtistChartsByDateDocument(int userID, int date) => Chart("Artists of the day", ChartArtist, userID, date, 'd');
        public string GetMIBArtistChartsForWeekDocument(int userID, int date) => Chart("Artists of the week", ChartArtist, userID, date, 'w');
        public string GetMIBArtistChartsForMonthDocument(int userID, int date) => Chart("Artists of the month", ChartArtist, userID, date, 'm');
        public string GetMIBArtistChartsForYearDocument(int userID, int date) => Chart("Artists of the year", ChartArtist, userID, date, 'Y');
        public string GetMIBTrackChartsByDateDocument(int userID, int date) => Chart("Tracks of the day", ChartTrack, userID, date, 'd');
        public string GetMIBTrackChartsForWeekDocument(int userID, int date) => Chart("Tracks of the week", ChartTrack, userID, date, 'w');
        public string GetMIBTrackChartsForMonthDocument(int userID, int date) => Chart("Tracks of the month", ChartTrack, userID, date, 'm');
        public string GetMIBTrackChartsForYearDocument(int userID, int date) => Chart("Tracks of the year", ChartTrack, userID, date, 'Y');
        /// <summary>
        /// Groups the user's plays by the first seven characters of Played, newest group first.
        /// </summary>
        public string GetMIBChartsDocument(int userID) => Page("Charts", Table("SELECT SUBSTR(Played, 1, 7) AS Month, COUNT(*) AS PlayCount FROM Plays " +
            "WHERE UserID=@p0 GROUP BY SUBSTR(Played, 1, 7) ORDER BY Month DESC", userID));

        // Ranks by the user's plays from a start to an end: the last 3 or 6 months or year ('3', '6', 'y'),
        // ever ('o'), or the day, Monday-to-Sunday week, month or year ('d', 'w', 'm', 'Y') of date (yyyymmdd).
        string Chart(string title, string columns, int userID, int date, char window)
        {
            // A date of 0 means today. Any other value must read as a valid yyyyMMdd date, or
            // ParseExact throws and the page fails. Rolling windows start at the current time of
            // day.
            DateTime now = DateTime.Now, day = date == 0 ? now.Date : DateTime.ParseExact(date.ToString(), "yyyyMMdd", CultureInfo.InvariantCulture);
            // Week start: DayOfWeek counts Sunday as 0, so (d+6)%7 is the number of days since
            // Monday; a Wednesday (3) steps back 2 and a Sunday (0) steps back 6. Month start: day
            // 15 steps back 14 to day 1. Any other window character, 'Y' included, starts on 1
            // January of that year.
            DateTime from = window switch
            {
                '3' => now.AddMonths(-3), '6' => now.AddMonths(-6), 'y' => now.AddYears(-1), 'o' => new DateTime(1900, 1, 1), 'd' => day,
                'w' => day.AddDays(-(((int)day.DayOfWeek + 6) % 7)), 'm' => day.AddDays(1 - day.Day), _ => new DateTime(day.Year, 1, 1)
            };
            // Calendar windows end one day, week, month or year after their start, and that end is
            // excluded. The other windows end 100 years ahead, which leaves them open.
            DateTime to = window switch { 'd' => from.AddDays(1), 'w' => from.AddDays(7), 'm' => from.AddMonths(1), 'Y' => from.AddYears(1), _ => now.AddYears(100) };
            // columns is pasted into SELECT, GROUP BY and ORDER BY, so ties in PlayCount fall back
            // to those columns, and only the top 20 rows remain. The bounds go in as @p1 and @p2.
            return Page(title, Table("SELECT " + columns + ", COUNT(*) AS PlayCount FROM Plays p JOIN Tracks t ON t.DetailID=p.DetailID JOIN Albums al ON al.AlbumID=t.AlbumID " +
                "JOIN Artists ar ON ar.ArtistID=t.ArtistID WHERE p.UserID=@p0 AND p.Played>=@p1 AND p.Played<@p2 GROUP BY " + columns +
                " ORDER BY PlayCount DESC, " + columns + " LIMIT 20", userID, from, to));
        }

        //
        // Search
        //
        public string GetMIBSearchDocument(int userID, string arg, int searchType, ArtistsPagingList artists, AlbumsPagingList albums,
                                           PublishersPagingList publishers, GenresPagingList genres, TracksPagingList tracks)
        {
            // A searchType of 0 shows all five sections, and 1 to 5 picks one in this order:
            // artists, albums, publishers, genres, tracks. The search text goes in as @p1, wrapped
            // as %text%. userID stays @p0, even for the publisher and genre queries that do not
            // refer to it.
            var kinds = new (string, PagingList, string)[] { ("Artists", artists, ArtistsSql("ar.Name LIKE @p1")), ("Albums", albums, AlbumListSql("al.Title LIKE @p1")),
                ("Publishers", publishers, PublishersSql), ("Genres", genres, "SELECT Genre AS Name, COUNT(*) AS Count FROM Tracks WHERE Genre LIKE @p1 GROUP BY Genre ORDER BY Genre"),
                ("Tracks", tracks, TracksSql + "WHERE t.Title LIKE @p1 ORDER BY t.Title") };
            string body = String.Empty;
            for (int i = 0; i < kinds.Length; i++)
                if (searchType == 0 || searchType == i + 1)
                {
                    var (name, list, sql) = kinds[i];
                    // Each chosen list is cleared and reloaded, so later paging calls page through
                    // these results.
                    list.Clear();
                    string page = Paged(list, 1, false, sql, userID, "%" + arg + "%");
                    // The heading counts every matching row the list holds, while the section
                    // shows page 1 only.
                    body += "<h2>" + name + " (" + list.Rows.Count + ")</h2>" + page;
                }
            return Page("Search: " + arg, body);
        }

        /// <summary>
        /// No query is passed, so these functions page through rows the list already holds, such as
        /// those that GetMIBSearchDocument loaded. They return fragments, which leave
        /// ActiveAlbumIDs unchanged.
        /// </summary>
        public string GetMIBSearchArtistPagingDocument(int userID, int pageID, ArtistsPagingList list) => Fragment(Paged(list, pageID, false, null));
        public string GetMIBSearchAlbumPagingDocument(int userID, int pageID, AlbumsPagingList list) => Fragment(Paged(list, pageID, false, null));
        public string GetMIBSearchPublisherPagingDocument(int userID, int pageID, PublishersPagingList list) => Fragment(Paged(list, pageID, false, null));
        public string GetMIBSearchGenrePagingDocument(int userID, int pageID, GenresPagingList list) => Fragment(Paged(list, pageID, false, null));
        public string GetMIBSearchTrackPagingDocument(int userID, int pageID, TracksPagingList list) => Fragment(Paged(list, pageID, false, null));

        //
        // Now playing, summaries and gadgets
        //
        public string GetNowPlayingDocument(int userID, int detailID, bool useLastFM) => Page("Now playing", Table(TracksSql + "WHERE t.DetailID=@p1", userID, detailID),
            Table(TracksSql + "WHERE t.AlbumID=(SELECT AlbumID FROM Tracks WHERE DetailID=@p1) ORDER BY t.DetailID", userID, detailID),
            useLastFM ? "<div id=\"lastfm\" data-artist=\"" + GeneralHelper.Encode(Scalar("SELECT ar.Name FROM Tracks t JOIN Artists ar ON ar.ArtistID=t.ArtistID WHERE t.DetailID=@p0", detailID)) + "\"></div>" : "");
        public string GetNowPlayingNoFileDocument() => Page("Now playing", "<p>Nothing is playing.</p>");
        public string GetNowPlayingNotInDBDocument() => Page("Now playing", "<p>The file playing is not in the library.</p>");

        public string GetSummaryForAlbum(int albumID, int userID) => Fragment(Table(AlbumListSql("al.AlbumID=@p1"), userID, albumID));
        public string GetSummaryForArtist(int artistID, int userID) => Fragment(Table(ArtistsSql("ar.ArtistID=@p1"), userID, artistID));
        public string GetSummaryForTrack(int detailID, int userID) => Fragment(Table(TracksSql + "WHERE t.DetailID=@p1", userID, detailID));
        public string GetSummaryForPodcast(int podcastID, int userID) => Fragment(Table("SELECT Title, Url, Description FROM Podcasts WHERE PodcastID=@p0", podcastID));
        public string GetSummaryMulti(string data)
        {
            // Each comma-separated part must parse as an int: "5,9,12" gives three IDs, while an
            // empty string or a blank part throws FormatException.
            object[] ids = data.Split(',').Select(id => (object)int.Parse(id)).ToArray();
            // One placeholder is generated per ID, so "5,9,12" gives IN (@p0,@p1,@p2), which
            // Command binds in the same order.
            return Fragment(Table("SELECT COUNT(*) AS Tracks, SUM(Length) AS Length, COUNT(DISTINCT ArtistID) AS Artists, COUNT(DISTINCT AlbumID) AS Albums FROM Tracks " +
                "WHERE DetailID IN (" + string.Join(",", ids.Select((id, i) => "@p" + i)) + ")", ids));
        }
        /// <summary>
        /// Fixed fragments that need no query.
        /// </summary>
        public string GetSummaryForAlbumEmpty() => "<p>No album selected.</p>";
        public string GetSummaryForArtistEmpty() => "<p>No artist selected.</p>";
        public string GetSummaryForTrackEmpty() => "<p>No track selected.</p>";
        public string GetSummaryForTrackNotInDB() => "<p>The track is not in the library.</p>";

        public string GetGadgetFavourites(int detailID, int userID) => Fragment(Table("SELECT t.DetailID, t.AlbumID, t.ArtistID, " +
            "(SELECT COUNT(*) FROM Favourites f WHERE f.UserID=@p1 AND f.ItemType=3 AND f.ItemID=t.DetailID) AS FavouriteTrack, " +
            "(SELECT COUNT(*) FROM Favourites f WHERE f.UserID=@p1 AND f.ItemType=2 AND f.ItemID=t.AlbumID) AS FavouriteAlbum, " +
            "(SELECT COUNT(*) FROM Favourites f WHERE f.UserID=@p1 AND f.ItemType=1 AND f.ItemID=t.ArtistID) AS FavouriteArtist FROM Tracks t WHERE t.DetailID=@p0", detailID, userID));
        public string GetGadgetLyrics(int detailID, int userID) => Fragment(Table("SELECT Title, Lyrics FROM Tracks WHERE DetailID=@p0", detailID));
        /// <summary>
        /// Up to 20 other tracks sharing the given track's genre, those the user played most first.
        /// </summary>
        public string GetGadgetSuggested(int detailID, int userID) => Fragment(Table(TracksSql +
            "WHERE t.Genre=(SELECT Genre FROM Tracks WHERE DetailID=@p1) AND t.DetailID<>@p1 ORDER BY PlayCount DESC, t.Title LIMIT 20", userID, detailID));
        public string GetGadgetAlbum(int albumID, int userID) => Fragment(Table(AlbumListSql("al.AlbumID=@p1"), userID, albumID),
            Table(TracksSql + "WHERE t.AlbumID=@p1 ORDER BY t.DetailID", userID, albumID));
        /// <summary>
        /// The argument is a track ID, so the artist is found through that track.
        /// </summary>
        public string GetGadgetArtist(int detailID, int userID) => Fragment(Table(ArtistsSql("ar.ArtistID=(SELECT ArtistID FROM Tracks WHERE DetailID=@p1)"), userID, detailID));

        //
        // Discover
        //
        public string GetMIBDiscoverArtists(string artist, int userID) => Page(artist, Table(ArtistsSql("ar.Name=@p1"), userID, artist));
        public string GetMIBDiscoverArtistsPageMain(string artist, int userID) => Fragment(Table(AlbumListSql("ar.Name=@p1", "al.Year"), userID, artist));
        public string GetMIBDiscoverArtistsTracklist(string artist, int userID) =>
            Fragment(Table(TracksSql + "WHERE ar.Name=@p1 ORDER BY PlayCount DESC, t.Title", userID, artist));
        /// <summary>
        /// The same album rows as the discover page, as XML with root Discography and one Album
        /// element per row. Column names become element names.
        /// </summary>
        public string GetDiscoverArtistsAsXML(string artist, int userID) => Xml("Discography", "Album", AlbumListSql("ar.Name=@p1", "al.Year"), userID, artist);
        /// <summary>
        /// Each artist name from the similarartists XML is looked up. COUNT makes the query always
        /// return one row, with InLibrary 0 for an unknown name.
        /// </summary>
        public string GetMIBDiscoverArtistsPageSimilar(string artist, int userID, string xmlData) => Similar(xmlData, "//similarartists/artist",
            "SELECT COUNT(DISTINCT ar.ArtistID) AS InLibrary, COUNT(al.AlbumID) AS Albums FROM Artists ar LEFT JOIN Albums al ON al.ArtistID=ar.ArtistID WHERE ar.Name=@p0", "name");
        public string GetMIBDiscoverTracks(int detailID, int userID) => Page("Discover", Table(TracksSql + "WHERE t.DetailID=@p1", userID, detailID));
        public string GetMIBDiscoverTracksPageMain(int detailID, int userID) => Fragment(Table(TracksSql +
            "WHERE t.ArtistID=(SELECT ArtistID FROM Tracks WHERE DetailID=@p1) AND t.DetailID<>@p1 ORDER BY PlayCount DESC, t.Title", userID, detailID));
        public string GetMIBDiscoverTracksPageAjax(int detailID, string xmlData, int userID) => Similar(xmlData, "//similartracks/track",
            "SELECT t.DetailID FROM Tracks t JOIN Artists ar ON ar.ArtistID=t.ArtistID WHERE t.Title=@p0 AND ar.Name=@p1", "name", "artist/name");

        // One row for each item of last.fm's answer: the fields named, then the first row that the query gives for them.
        string Similar(string xmlData, string path, string sql, params string[] fields)
        {
            XmlDocument document = new XmlDocument();
            document.LoadXml(xmlData);
            string[] columns = fields;
            List<object[]> rows = new List<object[]>();
            foreach (XmlNode item in document.SelectNodes(path))
            {
                // A field path with no node gives null, which Command sends as DBNull.
                object[] keys = fields.Select(f => (object)item.SelectSingleNode(f)?.InnerText).ToArray();
                var (found, result) = Read(ActiveConnection, sql, keys);
                // The columns are rebuilt for each item: first the first segment of each field
                // path, so "artist/name" shows as artist, then the query's columns. With no items,
                // only the field names remain, with no rows.
                columns = fields.Select(f => f.Split('/')[0]).Concat(found).ToArray();
                // An item with no match is padded with nulls, one per query column, so every row
                // has as many cells as there are columns.
                rows.Add(keys.Concat(result.Count > 0 ? result[0] : new object[found.Length]).ToArray());
            }
            return Fragment(Show(columns, rows, false));
        }

        //
        // Helpers
        //
        public static (string[], List<object[]>) Read(DbConnection connection, string sql, params object[] args)
        {
            using DbDataReader reader = Command(connection, sql, args).ExecuteReader();
            // Column names come from the reader in result order. Cells keep DBNull wherever the
            // database has NULL.
            string[] columns = Enumerable.Range(0, reader.FieldCount).Select(reader.GetName).ToArray();
            List<object[]> rows = new List<object[]>();
            while (reader.Read())
            {
                object[] row = new object[reader.FieldCount];
                reader.GetValues(row);
                rows.Add(row);
            }
            return (columns, rows);
        }

        static DbCommand Command(DbConnection connection, string sql, object[] args)
        {
            DbCommand command = connection.CreateCommand();
            command.CommandText = sql;
            for (int i = 0; i < args.Length; i++)
            {
                DbParameter parameter = command.CreateParameter();
                // Names follow argument position: the first argument is @p0 and the third is @p2,
                // and SQL texts refer to them by these names.
                parameter.ParameterName = "@p" + i;
                // A null argument is sent as DBNull.Value.
                parameter.Value = args[i] ?? DBNull.Value;
                command.Parameters.Add(parameter);
            }
            return command;
        }

        /// <summary>
        /// Returns the affected row count, which the callers here do not read.
        /// </summary>
        static int Exec(DbConnection connection, string sql, params object[] args) => Command(connection, sql, args).ExecuteNonQuery();

        /// <summary>
        /// Always runs on ActiveConnection, and returns null when the query yields no row.
        /// </summary>
        object Scalar(string sql, params object[] args) => Command(ActiveConnection, sql, args).ExecuteScalar();

        // Runs an administration step; a failure is kept in ErrorMessage and gives the value for failure.
        T Try<T>(Func<T> step, T failure)
        {
            try
            {
                return step();
            }
            catch (Exception e)
            {
                ErrorMessage = e.Message;
                return failure;
            }
        }

        /// <summary>
        /// Runs the step over a new server connection with no database, closed when the step
        /// returns or throws. It is used only for MySQL work.
        /// </summary>
        T OnServer<T>(Func<DbConnection, T> step)
        {
            using MySqlConnection connection = new MySqlConnection(serverConnectionString);
            connection.Open();
            return step(connection);
        }

        List<string> ServerDatabases() => OnServer(c => Read(c, "SHOW DATABASES").Item2.Select(r => (string)r[0]).ToList());

        /// <summary>
        /// Backticks inside the name are doubled, so a`b becomes `a``b`.
        /// </summary>
        string QuotedName => "`" + databaseName.Replace("`", "``") + "`";

        static string Schema()
        {
            using Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream("Schema.sql");
            // Reads the script embedded as the resource Schema.sql, so the resource must exist
            // under that exact name.
            return new StreamReader(stream).ReadToEnd();
        }

        /// <summary>
        /// Lists only the tables declared with the exact text CREATE TABLE IF NOT EXISTS, in script
        /// order.
        /// </summary>
        static IEnumerable<string> SchemaTables() => Regex.Matches(Schema(), @"CREATE TABLE IF NOT EXISTS (\w+)").Select(m => m.Groups[1].Value);

        void RunSchema()
        {
            // For SQL Server Compact, the AUTO_INCREMENT keyword and its leading space are
            // removed.
            string schema = databaseType == DatabaseType.DB_MYSQL ? Schema() : Schema().Replace(" AUTO_INCREMENT", "");
            // Statements are split at every semicolon, so the script must not contain one inside a
            // statement. Blank pieces, such as the one after the last semicolon, are skipped.
            foreach (string statement in schema.Split(';').Where(s => s.Trim() != ""))
                Exec(ActiveConnection, statement);
        }

        bool TableExists(string table)
        {
            try
            {
                // The query returns no rows but succeeds whenever the table can be read. Any
                // exception, not only a missing table, counts as absent.
                Read(ActiveConnection, "SELECT 1 FROM " + table + " WHERE 1=0");
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        // Renders rows as a table, or as tiles of their Image and Name, and keeps their album and artist IDs for the page.
        string Show(string[] columns, List<object[]> rows, bool tiles)
        {
            foreach (var (name, ids) in new[] { ("AlbumID", albumIDs), ("ArtistID", artistIDs) })
            {
                // For each ID column present in the result, only new non-empty IDs are appended.
                // NULL converts to an empty string and is skipped, and an ID already collected is
                // not added again.
                int i = Array.IndexOf(columns, name);
                if (i >= 0)
                    ids.AddRange(rows.Select(r => Convert.ToString(r[i])).Where(id => id != "" && !ids.Contains(id)).Distinct());
            }
            // Tiles need both an Image and a Name column in the result, while the table view shows
            // every column.
            return tiles ? GeneralHelper.Tiles(rows, Array.IndexOf(columns, "Image"), Array.IndexOf(columns, "Name")) : GeneralHelper.Table(columns, rows);
        }

        string Table(string sql, params object[] args)
        {
            var (columns, rows) = Read(ActiveConnection, sql, args);
            return Show(columns, rows, false);
        }

        // Page pageID of the list, which the query fills unless the list holds its rows already.
        string Paged(PagingList list, int pageID, bool tiles, string sql, params object[] args)
        {
            if (sql != null)
                list.Load(sql, args);
            // The footer reads like "Page 2 of 5", built from pageID and the list's PageCount.
            return Show(list.Columns, list.Page(pageID), tiles) + "<p>Page " + pageID + " of " + list.PageCount + "</p>";
        }

        string Xml(string root, string row, string sql, params object[] args)
        {
            // XML output skips Show, so it collects no IDs.
            var (columns, rows) = Read(ActiveConnection, sql, args);
            return GeneralHelper.Xml(root, row, columns, rows);
        }

        string Page(string title, params string[] body)
        {
            // The body strings are built before Page runs, so the IDs their tables collected are
            // copied here; then Fragment clears them for the next document.
            ActiveAlbumIDs = string.Join(",", albumIDs);
            ActiveArtistIDs = string.Join(",", artistIDs);
            return GeneralHelper.Page(title, Fragment(body));
        }

        string Fragment(params string[] body)
        {
            // Clearing here keeps one document's IDs from reaching the next. A fragment publishes
            // none.
            albumIDs.Clear();
            artistIDs.Clear();
            return string.Concat(body);
        }
    }
}
