/*
 * Exposes the music database library to COM clients through one object that connects to a
 * database, builds and serves page documents, and relays progress notifications. ConnectDatabase
 * stores a Manager in _sqlManager and builds twelve paging lists over its active connection. The
 * page getters, sort methods and cache clearing all use that shared state, so ConnectDatabase has
 * to run before them. Several other methods build a temporary Manager from their own arguments and
 * leave _sqlManager untouched. Results and failures reach callers as return values or through
 * lastErrorMessage, which ErrorMessage exposes, and notifications from the importer framework and
 * Manager are forwarded to the client's notification object.
 */
using System;
using System.Runtime.InteropServices;
using System.Xml;
using RenreNix;
using RenbeZo.Helium.DB;
using RenbeZo.Helium.DB.Data;
using RenbeZo.Helium.DB.Import;
using RenbeZo.Helium.DB.ThirdParty;
using Newtonsoft.Json;

namespace RenbeZo.Helium.DB.COM
{
	/// <summary>
	/// The Guid fixes the COM class identity, and the ProgId is the name COM clients use to create
	/// the object. ClassInterfaceType.None generates no class interface, so clients see only the
	/// explicitly implemented interfaces, such as IBradevexDBLibrary.
	/// </summary>
	[Guid("5EA1E305-29D8-4cd0-9206-C013E00DCA46")]
	[ProgId("Bradevex.DBLibrary")]
	[ClassInterface(ClassInterfaceType.None)]
    [ComVisible(true)]
	public class BradevexDBLibrary : IBradevexDBLibrary, INotificationObject, IHMMImportNotification
	{	
		/// <summary>
		/// The Windows message base value, used here only as the notify code that TestNotify sends.
		/// </summary>
		const int WM_USER = 0x0400;
        /// <summary>
        /// Holds the text of the last failure and is returned by ErrorMessage. It stays null until
        /// some method assigns it, and methods that succeed often leave an earlier message in
        /// place, so callers should read it only right after a failing call.
        /// </summary>
        private string lastErrorMessage;
        /// <summary>
        /// Stays null until ConnectDatabase assigns it. The maintenance methods check it for null,
        /// but the page, summary and gadget getters use it directly and need ConnectDatabase to
        /// have run.
        /// </summary>
        private Manager _sqlManager;
        /// <summary>
        /// The client callback that NotifyClient and ImportNotification forward to. It is null
        /// until SetNotificationObject runs, and while it is null notifications are dropped.
        /// </summary>
        private IBradevexDBNotificationObject internalNotificationObject;
        /// <summary>
        /// ConnectDatabase rebuilds all twelve paging lists over the same active connection. Each
        /// one is passed into the matching Manager page call and keeps that view's state, including
        /// its sort order, between calls until ClearMIBCahe empties it.
        /// </summary>
        private FavArtistsPagingList _favArtistsPagingList;
        private FavAlbumsPagingList _favAlbumsPagingList;
        private TracksPagingList _favTracksPagingList;
        private AlbumsPagingList _recentAlbumsPagingList;
        private AlbumsPagingList _albumsPagingList;
        private ArtistsPagingList _artistsPagingList;
        private PublishersPagingList _publishersPagingList;
        /// <summary>
        /// These five lists hold search results: GetMIBSearch passes all five, and the per-type
        /// search paging and sort methods read them back.
        /// </summary>
        private ArtistsPagingList _searchArtistsPagingList;
        private AlbumsPagingList _searchAlbumsPagingList;
        private PublishersPagingList _searchPublishersPagingList;
        private GenresPagingList _searchGenresPagingList;
        private TracksPagingList _searchTracksPagingList;

        /// <summary>
        /// Created once in the constructor and kept for the object's lifetime, so the importer
        /// methods work before any database connection exists.
        /// </summary>
        private HMMImporterFramework importerFramework;

        public BradevexDBLibrary()
		{
            //
            // Create the importer framework object and set the class as the framework notification object
            //
            importerFramework = new HMMImporterFramework();
            // Registers this object as the framework's listener, so import progress arrives at
            // ImportNotification and is passed on to the client.
            importerFramework.setListener(this);

		}

		//
		// IBradevexDBLibrary Interface
		//
		public bool CreateNewDatabase(DatabaseType databaseType, string filename, string databaseName, string serverName, string userName, string password, int port)
		{
            // Null arguments become empty strings so Manager always receives non-null connection
            // values, and the same normalisation appears in every method that builds a Manager
            // from parameters.
            if(filename == null)
                filename = String.Empty;
            if (databaseName == null)
                databaseName = String.Empty;
            if (serverName == null)
                serverName = String.Empty;
            if (userName == null)
                userName = String.Empty;
            if (password == null)
                password = String.Empty;
			
			// The Manager is local and is not stored in _sqlManager, so creating a database does
			// not connect this object; ConnectDatabase is still needed afterwards.
			Manager sqlManager = new Manager(databaseType, filename, databaseName, serverName, userName, password, port);

            //check the manager was created OK
            if(sqlManager.ErrorMessage != String.Empty)
            {
                // A non-empty ErrorMessage right after construction means the Manager could not be
                // set up, so the create, upgrade and test steps below are skipped.
                this.lastErrorMessage = sqlManager.ErrorMessage;
                return false;
            }

            //create the database if it does not exist
            if (!sqlManager.DatabaseExists)
                if(!sqlManager.CreateDatabase())
                {
                    // Creation runs only when DatabaseExists is false, so calling this on an
                    // existing database goes straight to the upgrade check.
                    this.lastErrorMessage = sqlManager.ErrorMessage;
                    return false;
                }

            //check if the database needs upgrading
            if (sqlManager.NeedsUpgrade)
            {
                // Upgrade failures arrive as exceptions, unlike the other steps here that report
                // through ErrorMessage. They are caught and prefixed, so an exception with message
                // "X" leaves lastErrorMessage as "Upgrade error: X".
                try
                {
                    sqlManager.UpgradeDatabase();
                }
                catch(Exception e)
                {
                    this.lastErrorMessage = "Upgrade error: " + e.Message;
                    return false;
                }
            }

            //finally test the database connection
			if(sqlManager.TestConnection())
            {
                // This is the only path that clears the error, so the method returns true only
                // after Manager setup, creation, any needed upgrade and the connection test all
                // succeed.
                lastErrorMessage = String.Empty;
				return true;
            }
            else
            {
                this.lastErrorMessage = sqlManager.ErrorMessage;
				return false;
            }
        }

        /// <summary>
        /// Read-only view of lastErrorMessage; it returns null if no method has assigned a message
        /// yet.
        /// </summary>
        public string ErrorMessage
        {
            get { return lastErrorMessage; }
        }

		/// <summary>
		/// Each call replaces _sqlManager and all twelve paging lists, which discards cached pages
		/// and sort orders from any earlier connection. The lists are created whatever the
		/// connection outcome, and the Manager's error text is returned directly while
		/// lastErrorMessage is left unchanged.
		/// </summary>
		public string ConnectDatabase(DatabaseType databaseType, string filename, 
                                      string databaseName, string serverName, string userName, string password, int port)
		{
            if (filename == null)
                filename = String.Empty;
            if (databaseName == null)
                databaseName = String.Empty;
            if (serverName == null)
                serverName = String.Empty;
            if (userName == null)
                userName = String.Empty;
            if (password == null)
                password = String.Empty;

            //create the database object with given connection variables
			this._sqlManager = new Manager(databaseType, filename, databaseName, serverName, userName, password, port);
            //set the notification object
            _sqlManager.setListener(this);

            //initialise the paging lists
            _favArtistsPagingList = new FavArtistsPagingList(_sqlManager.ActiveConnection);
            _favAlbumsPagingList = new FavAlbumsPagingList(_sqlManager.ActiveConnection);
            _favTracksPagingList = new TracksPagingList(_sqlManager.ActiveConnection);
            _recentAlbumsPagingList = new AlbumsPagingList(_sqlManager.ActiveConnection);
            _albumsPagingList = new AlbumsPagingList(_sqlManager.ActiveConnection);
            _artistsPagingList = new ArtistsPagingList(_sqlManager.ActiveConnection);
            _publishersPagingList = new PublishersPagingList(_sqlManager.ActiveConnection);

            _searchAlbumsPagingList = new AlbumsPagingList(_sqlManager.ActiveConnection);
            _searchArtistsPagingList = new ArtistsPagingList(_sqlManager.ActiveConnection);
            _searchPublishersPagingList = new PublishersPagingList(_sqlManager.ActiveConnection);
            _searchGenresPagingList = new GenresPagingList(_sqlManager.ActiveConnection);
            _searchTracksPagingList = new TracksPagingList(_sqlManager.ActiveConnection);

            //return an empty string if no error - this will be updated if there was an error connecting
			return _sqlManager.ErrorMessage;
        }

        //
        // ServerDatabaseList
        // Retrieve a list of databases from the server.
        //
        // Returns empty string upon error.
        // The error can be retrieved from the public property ErrorMessage
        //
        public string ServerDatabaseList()
        {
            // The error text is copied from Manager whether or not the call failed. With no
            // Manager the method returns an empty string and does not touch lastErrorMessage, so
            // an empty result by itself does not say which case happened.
            if (_sqlManager != null)
            {
                string returnValue = _sqlManager.ServerDatabaseList;
                this.lastErrorMessage = _sqlManager.ErrorMessage;
                return returnValue;
            }

            return string.Empty;
        }

        public void UpgradeDatabase()
        {
            // The error is cleared first, so after the call it holds only the upgrade's own
            // ErrorMessage, or stays empty when there is no Manager or no upgrade is needed.
            this.lastErrorMessage = string.Empty;

            if (_sqlManager != null)
                if (_sqlManager.NeedsUpgrade)
                {
                    // Unlike CreateNewDatabase, this does not catch exceptions from
                    // UpgradeDatabase, so they reach the COM caller.
                    _sqlManager.UpgradeDatabase();
                    this.lastErrorMessage = this._sqlManager.ErrorMessage;
                }
        }

        public void DeleteDatabase()
        {
            // Does nothing when not connected and sets no error text in either case.
            if (_sqlManager != null)
                _sqlManager.DeleteDatabase();
        }

		public bool TestConnect()
		{
			if(_sqlManager != null)
			{
                // The message is copied only on failure, so a successful test leaves any earlier
                // error text in lastErrorMessage.
                bool ok = _sqlManager.TestConnection();
                if(!ok)
                    this.lastErrorMessage = _sqlManager.ErrorMessage;
				return ok;
			}

            this.lastErrorMessage = "_sqlManager not assigned";
			return false;
		}

		public bool VerifyDatabase()
		{
			if(_sqlManager != null)
			{
                // Same pattern as TestConnect: the Manager's message is copied only when
                // verification fails.
                bool ok = _sqlManager.VerifyDatabase();
                if(!ok)
                    this.lastErrorMessage = _sqlManager.ErrorMessage;
				return ok;
			}
            this.lastErrorMessage = "_sqlManager not assigned";
			return false;
		}

        public bool NeedsUpgrade()
        {
            // Returns false both when no upgrade is needed and when there is no Manager, so
            // callers have to check ErrorMessage to tell the two apart.
            if (_sqlManager != null)
                return _sqlManager.NeedsUpgrade;

            this.lastErrorMessage = "_sqlManager not assigned";
            return false;
        }

        public String CurrentDBVersion()
        {
            // Read from a static member of Manager, so this works without a connection.
            return Manager.CurrentDBVersion;
        }

        public void SetNotificationObject(IBradevexDBNotificationObject notificationObject)
        {
            // Passing null turns off forwarding of notifications.
            internalNotificationObject = notificationObject;
        }

        public void NotifyClient(Int32 NotifyCode, string StringValue)
        {
            if (internalNotificationObject != null)
            {
                // Any exception thrown by the client callback is swallowed here, so a failing
                // client cannot break the Manager or TestNotify code that called NotifyClient.
                try
                {
                    internalNotificationObject.NotifyClient(NotifyCode, StringValue);                                        
                }
                catch (Exception)
                {
                }
            }
        }

        public int ImportersCount()
        {
            // Counts the importers currently held by the framework, which ReadImporters loads from
            // a directory.
            return importerFramework.importerCount();
        }

        public IBradevexDBImporter GetImporter(int index)
        {
            // The index goes straight to the framework without a range check here.
            HMMImporter aHMMImporter = importerFramework.getImporter(index);
            // Only the name and filename are copied into a fresh client-side object, so later
            // changes to it do not reach the framework's importer.
            BradevexDBImporter aClientImporter = new BradevexDBImporter();
            aClientImporter.ImporterName = aHMMImporter.ImporterName;
            aClientImporter.Filename = aHMMImporter.Filename;
            
            return aClientImporter;
        }

        public void ReadImporters(string importerPath)
        {
            // Loads importers from importerPath into the framework that ImportersCount,
            // GetImporter and the import methods read.
            importerFramework.loadAvailableImporters(importerPath);
        }

        public bool ImportUsingImporter(int index)
        {
            // Selects an importer by the same index that GetImporter uses, and progress during the
            // import is reported through ImportNotification.
            return importerFramework.ImportData(index);                                   
        }

        public bool ImportUsingImporterByFilename(string filename)
        {
            // Picks the importer by its filename instead of its position.
            return importerFramework.ImportDataByFilename(filename);                                   
        }

        public bool TestConnectMSSQL()
        {
            // Returns the Manager's server test result as is. On failure with a connected Manager
            // no error text is copied into lastErrorMessage.
            if (_sqlManager != null)
                return _sqlManager.TestServerConnection();

            this.lastErrorMessage = "_sqlManager not assigned";
            return false;
        }

        public bool TestConnectMYSQL()
        {
            // Makes the same TestServerConnection call as TestConnectMSSQL, so the server type
            // depends on how the current Manager was constructed.
            if (_sqlManager != null)
                return _sqlManager.TestServerConnection();

            this.lastErrorMessage = "_sqlManager not assigned";
            return false;
        }

        public void TestNotify()
        {
            // Sends a fixed code and text through NotifyClient so a client can check that its
            // callback is wired up.
            NotifyClient(WM_USER, "TestNotify");
        }

        public string XMLToJSON(string xml)
        {
            //
            // Convert XML to JSON
            //
            XmlDocument xDoc = new XmlDocument();
            // LoadXml throws on malformed input, and the exception reaches the caller.
            xDoc.LoadXml(xml);
            XmlNode xNode = xDoc.FirstChild;
            // An XML declaration is skipped and its next sibling, the root element, converted,
            // so the JSON has no declaration entry.
            if (xNode is XmlDeclaration)
                xNode = xNode.NextSibling;
            // Json.NET maps elements to properties, so "<a><b>1</b></a>" becomes {"a":{"b":"1"}}.
            return JsonConvert.SerializeXmlNode(xNode);
        }

        public Int32 MySQLCaseOK(DatabaseType databaseType, string filename,
                                string databaseName, string serverName, string userName, string password, int port)
        {
            if (filename == null)
                filename = String.Empty;
            if (databaseName == null)
                databaseName = String.Empty;
            if (serverName == null)
                serverName = String.Empty;
            if (userName == null)
                userName = String.Empty;
            if (password == null)
                password = String.Empty;

            // Uses a temporary Manager built from the arguments, so the check can run against a
            // server this object is not connected to.
            Manager sqlManager = new Manager(databaseType, filename, databaseName, serverName, userName, password, port);

            int result = sqlManager.TestMySQLCase();
            // Overwritten on every call, including success, so it always reflects this check
            // alone.
            this.lastErrorMessage = sqlManager.ErrorMessage;

            return result;
        }

        public void createDefaultSMPs(Int32 aUserID, DatabaseType databaseType, string filename,
                                string databaseName, string serverName, string userName, string password, int port)
        {
            if (filename == null)
                filename = String.Empty;
            if (databaseName == null)
                databaseName = String.Empty;
            if (serverName == null)
                serverName = String.Empty;
            if (userName == null)
                userName = String.Empty;
            if (password == null)
                password = String.Empty;

            // Uses a temporary Manager and reports nothing back. Any failure shows up only as an
            // exception from createDefaultSMPs.
            Manager sqlManager = new Manager(databaseType, filename, databaseName, serverName, userName, password, port);
            sqlManager.createDefaultSMPs(aUserID);

        }

        public void shrinkSQLCompactDatabase(string databaseName)
        {
            // The single argument is used both as the filename in the constructor and as the
            // argument to ShrinkSQLCompactDB. The server fields are empty and the port is 0, since
            // only the file matters for this database type.
            Manager sqlManager = new Manager(DatabaseType.DB_SQLSERVER_COMPACTSP3, databaseName, string.Empty, string.Empty, string.Empty, string.Empty, 0);
            sqlManager.ShrinkSQLCompactDB(databaseName);
        }

        public Int32 GetDatabaseUserCount(DatabaseType databaseType, string filename,
                                string databaseName, string serverName, string userName, string password, int port)
        {
            if (filename == null)
                filename = String.Empty;
            if (databaseName == null)
                databaseName = String.Empty;
            if (serverName == null)
                serverName = String.Empty;
            if (userName == null)
                userName = String.Empty;
            if (password == null)
                password = String.Empty;

            // The count comes from a temporary Manager, so it can be read before or without
            // ConnectDatabase.
            Manager sqlManager = new Manager(databaseType, filename, databaseName, serverName, userName, password, port);
            return sqlManager.getUserDBCount();

        }

        public void UpdateDefaultUserPassword(DatabaseType databaseType, string filename,
                                string databaseName, string serverName, string userName, string password, int port, string newPassword)
        {
            if (filename == null)
                filename = String.Empty;
            if (databaseName == null)
                databaseName = String.Empty;
            if (serverName == null)
                serverName = String.Empty;
            if (userName == null)
                userName = String.Empty;
            if (password == null)
                password = String.Empty;

            // The password argument is used to connect, while newPassword is the value handed to
            // Manager to store.
            Manager sqlManager = new Manager(databaseType, filename, databaseName, serverName, userName, password, port);
            sqlManager.updateDefaultUserPassword(newPassword);
        }
        

        public String GetMIBYearPage(int year, int userID)
        {
                // This and the MIB getters below pass straight through to the connected Manager
                // and return the string it builds, with no null check on _sqlManager.
                return _sqlManager.GetMIBYearDocument(year, userID);
        }

        public String GetMIBGenrePage(string genre, int userID)
        {
            return _sqlManager.GetMIBGenreDocument(genre, userID);
        }

        public String GetMIBPublisherPage(string publisher, int userID)
        {
            return _sqlManager.GetMIBPublisherDocument(publisher, userID);
        }

        public String GetMIBAlbumPage(int albumID, int userID)
        {
            return _sqlManager.GetMIBAlbumDocument(albumID, userID);
        }

        public String GetMIBStartPage(int userID)
        {
            return _sqlManager.GetMIBStartDocument(userID);
        }

        public String GetMIBGenreOverviewPage(int userID)
        {
            return _sqlManager.GetMIBGenreOverviewDocument(userID);
        }

        public String GetMIBStatisticsPage(int userID)
        {
            return _sqlManager.GetMIBStatisticsDocument(userID);
        }

        public String GetMIBGenreCategoryPage(int categoryID, int userID)
        {
            return _sqlManager.GetMIBGenreCategoryDocument(categoryID, userID);
        }

        public String GetMIBGenreStylePage(int styleID, int userID)
        {
            return _sqlManager.GetMIBGenreStyleDocument(styleID, userID);
        }

        public String GetMIBFavArtistPage(int pageID, int userID)
        {
            // Page-based getters pass the long-lived paging list, so pageID indexes into results
            // kept between calls rather than a fresh query each time.
            return _sqlManager.GetMIBFavArtistsDocument(pageID, userID, _favArtistsPagingList);
        }

        public String GetMIBFavAlbumPage(int pageID, int userID)
        {
            return _sqlManager.GetMIBFavAlbumsDocument(pageID, userID, _favAlbumsPagingList);
        }

        public String GetMIBAjaxDiscographyPage(string artist, int userID)
        {
            return _sqlManager.GetMIBAjaxDiscography(artist, userID);
        }

        public String GetMIBAjaxApperancesPage(string artist, int userID)
        {
            return _sqlManager.GetMIBAjaxAppearances(artist, userID);
        }

        public String GetMIBAjaxRemixesPage(string artist, int userID)
        {
            return _sqlManager.GetMIBAjaxRemixes(artist, userID);
        }

        public String GetMIBAjaxRelationsPage(string artist, int userID)
        {
            return _sqlManager.GetMIBAjaxRelations(artist, userID);
        }

        public String GetMIBCountryPage(string country, int userID)
        {
            return _sqlManager.GetMIBCountryDocument(country, userID);
        }

        public String GetMIBArtistPage(string artist, int userID)
        {
            return _sqlManager.GetMIBArtistDocument(artist, userID);
        }

        public String GetMIBFavTracksPage(int pageID, int userID)
        {
            // Uses _favTracksPagingList, a TracksPagingList separate from the search track list,
            // so favourite and search track paging keep their own state.
            return _sqlManager.GetMIBFavTracksDocument(pageID, userID, _favTracksPagingList);
        }


        public String GetMIBRolling3MonthChartsByArtist(int userID)
        {
            // The twelve rolling chart getters differ only by period (3 months, 6 months, yearly,
            // overall) and by subject (artist, album, track), and each maps one-to-one onto a
            // Manager method.
            return _sqlManager.GetMIBRolling3MonthChartByArtist(userID);
        }

        public String GetMIBRolling6MonthChartsByArtist(int userID)
        {
            return _sqlManager.GetMIBRolling6MonthChartByArtist(userID);
        }

        public String GetMIBRollingYearlyChartsByArtist(int userID)
        {
            return _sqlManager.GetMIBRollingYearlyChartByArtist(userID);
        }

        public String GetMIBRollingOverallChartsByArtist(int userID)
        {
            return _sqlManager.GetMIBRollingOverallChartByArtist(userID);
        }

        public String GetMIBRolling3MonthChartsByAlbum(int userID)
        {
            return _sqlManager.GetMIBRolling3MonthChartByAlbum(userID);
        }

        public String GetMIBRolling6MonthChartsByAlbum(int userID)
        {
            return _sqlManager.GetMIBRolling6MonthChartByAlbum(userID);
        }

        public String GetMIBRollingYearlyChartsByAlbum(int userID)
        {
            return _sqlManager.GetMIBRollingYearlyChartByAlbum(userID);
        }

        public String GetMIBRollingOverallChartsByAlbum(int userID)
        {
            return _sqlManager.GetMIBRollingOverallChartByAlbum(userID);
        }

        public String GetMIBRolling3MonthChartsByTrack(int userID)
        {
            return _sqlManager.GetMIBRolling3MonthChartByTrack(userID);
        }

        public String GetMIBRolling6MonthChartsByTrack(int userID)
        {
            return _sqlManager.GetMIBRolling6MonthChartByTrack(userID);
        }

        public String GetMIBRollingYearlyChartsByTrack(int userID)
        {
            return _sqlManager.GetMIBRollingYearlyChartByTrack(userID);
        }

        public String GetMIBRollingOverallChartsByTrack(int userID)
        {
            return _sqlManager.GetMIBRollingOverallChartByTrack(userID);
        }
        

        public String GetMIBRecentAlbumPage(int pageID, int userID)
        {
            // Uses its own AlbumsPagingList, so sorting or clearing the full album list does not
            // affect recently added albums.
            return _sqlManager.GetMIBRecentAlbumsDocument(pageID, userID, _recentAlbumsPagingList);
        }


        public String GetMIBTopArtists(int userID)
        {
            return _sqlManager.GetMIBTopArtistsDocument(userID);
        }

        public String GetMIBMostPlayedArtists(int userID)
        {
            return _sqlManager.GetMIBMostPlayedArtistsDocument(userID);
        }

        public String GetMIBTopGenres(int userID)
        {
            return _sqlManager.GetMIBTopGenresDocument(userID);
        }

        public String GetMIBMostPlayedGenres(int userID)
        {
            return _sqlManager.GetMIBMostPlayedGenresDocument(userID);
        }

        public String GetMIBTopYears(int userID)
        {
            return _sqlManager.GetMIBTopYearsDocument(userID);
        }

        public String GetMIBTopPublishers(int userID)
        {
            return _sqlManager.GetMIBTopPublishersDocument(userID);
        }

        public String GetMIBTopCountries(int userID)
        {
            return _sqlManager.GetMIBTopCountriesDocument(userID);
        }

        public String GetMIBAlbumDetailsPage(int pageID, int userID, int releaseTypeFilter)
        {
            // Details and thumbnails views share _albumsPagingList, so a sort set through
            // AlbumListSortBy* shows in both, and clearing cache 5 resets both.
            return _sqlManager.GetMIBAlbumDetailsListDocument(pageID, userID, _albumsPagingList, releaseTypeFilter);
        }

        public String GetMIBAlbumThumbnailsPage(int pageID, int userID, int releaseTypeFilter)
        {
            return _sqlManager.GetMIBAlbumThumbsListDocument(pageID, userID, _albumsPagingList, releaseTypeFilter);
        }

        public String GetMIBArtistDetailsPage(int pageID, int userID, int artistFilter)
        {
            // Artist details and thumbnails likewise share _artistsPagingList, with artistFilter
            // passed through unchanged.
            return _sqlManager.GetMIBArtistDetailsListDocument(pageID, userID, _artistsPagingList, artistFilter);
        }

        public String GetMIBArtistThumbnailsPage(int pageID, int userID, int artistFilter)
        {
            return _sqlManager.GetMIBArtistThumbsListDocument(pageID, userID, _artistsPagingList, artistFilter);
        }

        public String GetMIBPublisherDetailsPage(int pageID, int userID, int publisherFilter)
        {
            // Publisher details and thumbnails share _publishersPagingList, which cache code 7
            // clears.
            return _sqlManager.GetMIBPublisherDetailsListDocument(pageID, userID, _publishersPagingList, publisherFilter);
        }

        public String GetMIBPublisherThumbnailsPage(int pageID, int userID, int publisherFilter)
        {
            return _sqlManager.GetMIBPublisherThumbsListDocument(pageID, userID, _publishersPagingList, publisherFilter);
        }

        public String GetMIBMostPlayedTracksPage(int userID)
        {
            return _sqlManager.GetMIBMostPlayedTracksDocument(userID);
        }

        public String GetMIBLastPlayedTracksPage(int userID)
        {
            return _sqlManager.GetMIBLastPlayedTracksDocument(userID);
        }

        public String GetMIBAlbumChartsByDate(int userID, int date)
        {
            // The date integer is passed through unchanged, and its meaning is decided by Manager.
            // The ByDate variant calls a ByDate document, while Week, Month and Year call the
            // matching For* documents.
            return _sqlManager.GetMIBAlbumChartsByDateDocument(userID, date);
        }
        public String GetMIBAlbumChartsByWeek(int userID, int date)
        {
            return _sqlManager.GetMIBAlbumChartsForWeekDocument(userID, date);
        }
        public String GetMIBAlbumChartsByMonth(int userID, int date)
        {
            return _sqlManager.GetMIBAlbumChartsForMonthDocument(userID, date);
        }
        public String GetMIBAlbumChartsByYear(int userID, int date)
        {
            return _sqlManager.GetMIBAlbumChartsForYearDocument(userID, date);
        }

        public String GetMIBArtistChartsByDate(int userID, int date)
        {
            // Artist charts follow the same date, week, month and year split as the album charts
            // above.
            return _sqlManager.GetMIBArtistChartsByDateDocument(userID, date);
        }
        public String GetMIBArtistChartsByWeek(int userID, int date)
        {
            return _sqlManager.GetMIBArtistChartsForWeekDocument(userID, date);
        }
        public String GetMIBArtistChartsByMonth(int userID, int date)
        {
            return _sqlManager.GetMIBArtistChartsForMonthDocument(userID, date);
        }
        public String GetMIBArtistChartsByYear(int userID, int date)
        {
            return _sqlManager.GetMIBArtistChartsForYearDocument(userID, date);
        }

        public String GetMIBTrackChartsByDate(int userID, int date)
        {
            // Track charts follow the same split again.
            return _sqlManager.GetMIBTrackChartsByDateDocument(userID, date);
        }
        public String GetMIBTrackChartsByWeek(int userID, int date)
        {
            return _sqlManager.GetMIBTrackChartsForWeekDocument(userID, date);
        }
        public String GetMIBTrackChartsByMonth(int userID, int date)
        {
            return _sqlManager.GetMIBTrackChartsForMonthDocument(userID, date);
        }
        public String GetMIBTrackChartsByYear(int userID, int date)
        {
            return _sqlManager.GetMIBTrackChartsForYearDocument(userID, date);
        }
                
        public String GetMIBSearch(int userID, string searchArg, int searchType)
        {
            // All five search lists go to Manager together. The per-type paging methods below then
            // read the same lists, so they page through the results of the latest search.
            return _sqlManager.GetMIBSearchDocument(userID, searchArg, searchType, _searchArtistsPagingList, 
                                                    _searchAlbumsPagingList, _searchPublishersPagingList, 
                                                    _searchGenresPagingList, _searchTracksPagingList);
        }

        public String GetMIBSearchArtistPaging(int userID,  int pageID)
        {
            // Reads _searchArtistsPagingList, which GetMIBSearch last received, so paging reflects
            // the most recent search.
            return _sqlManager.GetMIBSearchArtistPagingDocument(userID, pageID, _searchArtistsPagingList);
        }

        public String GetMIBSearchAlbumPaging(int userID, int pageID)
        {
            return _sqlManager.GetMIBSearchAlbumPagingDocument(userID, pageID, _searchAlbumsPagingList);
        }

        public String GetMIBSearchPublisherPaging(int userID, int pageID)
        {
            return _sqlManager.GetMIBSearchPublisherPagingDocument(userID, pageID, _searchPublishersPagingList);
        }

        public String GetMIBSearchGenrePaging(int userID, int pageID)
        {
            return _sqlManager.GetMIBSearchGenrePagingDocument(userID, pageID, _searchGenresPagingList);
        }

        public String GetMIBSearchTrackPaging(int userID, int pageID)
        {
            return _sqlManager.GetMIBSearchTrackPagingDocument(userID, pageID, _searchTracksPagingList);
        }

        public String GetNowPlayingPage(int userID, int detailID, int useLastFM)
        {
            // Only exactly 1 turns on the last.fm option; 0, 2 or -1 all pass false.
            return _sqlManager.GetNowPlayingDocument(userID, detailID, useLastFM == 1 ? true : false);
        }

        public String GetMIBTrackPage(int userID, int detailID)
        {
            // Returns the track document for detailID from the connected Manager.
            return _sqlManager.GetMIBTrackDocument(userID, detailID);
        }

        public void ClearMIBCahe(int cacheType)
        {
            // Codes 1 to 12 each clear one list, 0 clears all twelve, and any other value does
            // nothing. Every case uses the lists that ConnectDatabase creates, so this too needs a
            // prior connection.
            switch (cacheType)
            {
                case 0: //ALL caches
                    // Clears the seven browsing lists first, then the five search lists.
                    _favArtistsPagingList.Clear();
                    _favAlbumsPagingList.Clear();
                    _favTracksPagingList.Clear();
                    _recentAlbumsPagingList.Clear();
                    _albumsPagingList.Clear();
                    _artistsPagingList.Clear();
                    _publishersPagingList.Clear();

                    _searchArtistsPagingList.Clear();
                    _searchAlbumsPagingList.Clear();
                    _searchPublishersPagingList.Clear();
                    _searchGenresPagingList.Clear();
                    _searchTracksPagingList.Clear();
                    break;

                case 1: //Fav Artist cache
                    _favArtistsPagingList.Clear();
                    break;

                case 2: //Fav Album cache
                    _favAlbumsPagingList.Clear();
                    break;

                case 3: //Fav Track cache
                    _favTracksPagingList.Clear();
                    break;

                case 4: //Recently Added Album cache
                    _recentAlbumsPagingList.Clear();
                    break;

                case 5: //All Albums cache
                    _albumsPagingList.Clear();
                    break;

                case 6: //All Artists cache
                    _artistsPagingList.Clear();
                    break;

                case 7: //All Publishers cache
                    _publishersPagingList.Clear();
                    break;

                case 8: //Search Artist cache
                    _searchArtistsPagingList.Clear();
                    break;

                case 9: //Search Album cache
                    _searchAlbumsPagingList.Clear();
                    break;

                case 10: //Search Publisher cache
                    _searchPublishersPagingList.Clear();
                    break;

                case 11: //Search Genre cache
                    _searchGenresPagingList.Clear();
                    break;

                case 12: //Search Track cache
                    _searchTracksPagingList.Clear();
                    break;
            }
        }

        public string GetNowPlayingNoFileDocument()
        {
            // Returns a fixed Manager document for the case where there is no file to show for now
            // playing.
            return _sqlManager.GetNowPlayingNoFileDocument();
        }

        public string GetNowPlayingNotInDBDocument()
        {
            // Returns the Manager document for a now-playing track that is missing from the
            // database.
            return _sqlManager.GetNowPlayingNotInDBDocument();
        }

        public string GetSummaryForAlbum(int albumID, int userID)
        {
            // The summary getters take an ID and user. The Empty and NotInDB variants take no
            // arguments and return the Manager's fixed fallback summaries.
            return _sqlManager.GetSummaryForAlbum(albumID, userID);
        }

        public string GetSummaryForArtist(int artistID, int userID)
        {
            return _sqlManager.GetSummaryForArtist(artistID, userID);
        }

        public string GetSummaryForAlbumEmpty()
        {
            return _sqlManager.GetSummaryForAlbumEmpty();
        }

        public string GetSummaryForArtistEmpty()
        {
            return _sqlManager.GetSummaryForArtistEmpty();
        }

        public string GetSummaryForTrack(int detailID, int userID)
        {
            return _sqlManager.GetSummaryForTrack(detailID, userID);
        }

        public string GetSummaryForTrackEmpty()
        {
            return _sqlManager.GetSummaryForTrackEmpty();
        }

        public string GetSummaryForTrackNotInDB()
        {
            return _sqlManager.GetSummaryForTrackNotInDB();
        }

        public string GetSummaryForPodcast(int podcastID, int userID)
        {
            return _sqlManager.GetSummaryForPodcast(podcastID, userID);
        }

        public String GetSummaryForMultipleFiles( string data)
        {
            // The data string is handed to Manager unparsed, so its format is whatever
            // GetSummaryMulti expects.
            return _sqlManager.GetSummaryMulti(data);
        }

        public string GetGadgetFavourites(int detailID, int userID)
        {
            // The gadget getters pass the track, album or artist ID and user straight to Manager.
            return _sqlManager.GetGadgetFavourites(detailID, userID);
        }

        public string GetGadgetLyrics(int detailID, int userID)
        {
            return _sqlManager.GetGadgetLyrics(detailID, userID);
        }

        public string GetGadgetSuggested(int detailID, int userID)
        {
            return _sqlManager.GetGadgetSuggested(detailID, userID);
        }

        public string GetGadgetAlbum(int albumID, int userID)
        {
            return _sqlManager.GetGadgetAlbum(albumID, userID);
        }

        public string GetGadgetArtist(int detailID, int userID)
        {
            return _sqlManager.GetGadgetArtist(detailID, userID);
        }

        public string InitGeneralHelper(string templatePath)
        {
            // A static call on GeneralHelper that does not touch _sqlManager, so it can run before
            // ConnectDatabase.
            return GeneralHelper.InitGeneralHelper(templatePath);
        }

        public string GetMIBCountriesList(int userID)
        {
            // Returns Manager's countries list document for the user.
            return _sqlManager.GetMIBCountriesListDocument(userID);
        }

        public string GetCharts(int userID)
        {
            // Returns Manager's charts document for the user.
            return _sqlManager.GetMIBChartsDocument(userID);
        }

        //
        // Artist paging list sorting
        //
        public void ArtistListSortByName(int ascending)
        {
            // Every sort method maps ascending the same way: 1 gives ascending and any other value
            // descending, so 0 or -1 both sort descending. The new order applies to the next pages
            // read from that list.
            _artistsPagingList.SortByName(ascending == 1 ? true : false);
        }

        public void ArtistListSortByCountry(int ascending)
        {
            _artistsPagingList.SortByCountry(ascending == 1 ? true : false);
        }

        public void ArtistListSortByCount(int ascending)
        {
            _artistsPagingList.SortByCount(ascending == 1 ? true : false);
        }

        public void ArtistListSortByFormed(int ascending)
        {
            _artistsPagingList.SortByFormed(ascending == 1 ? true : false);
        }

        public void ArtistListSortByDisbanded(int ascending)
        {
            _artistsPagingList.SortByDisbanded(ascending == 1 ? true : false);
        }

        public void AlbumListSortByName(int ascending)
        {
            // Album sorts act on _albumsPagingList, which the album details and thumbnails pages
            // share.
            _albumsPagingList.SortByName(ascending == 1 ? true : false);
        }

        public void AlbumListSortByArtist(int ascending)
        {
            _albumsPagingList.SortByArtist(ascending == 1 ? true : false);
        }

        public void AlbumListSortByCount(int ascending)
        {
            // Sort by count maps to the list's SortByItems.
            _albumsPagingList.SortByItems(ascending == 1 ? true : false);
        }

        public void AlbumListSortByLength(int ascending)
        {
            _albumsPagingList.SortByLength(ascending == 1 ? true : false);
        }

        public void AlbumListSortByYear(int ascending)
        {
            _albumsPagingList.SortByYear(ascending == 1 ? true : false);
        }

        public void AlbumListSortByReleaseType(int ascending)
        {
            _albumsPagingList.SortByReleaseType(ascending == 1 ? true : false);
        }

        public void AlbumListSortByRating(int ascending)
        {
            _albumsPagingList.SortByRating(ascending == 1 ? true : false);
        }

        public void SearchArtistListSortByName(int ascending)
        {
            // Search artist sorts act only on the search list, leaving the browse artist list's
            // order alone.
            _searchArtistsPagingList.SortByName(ascending == 1 ? true : false);
        }

        public void SearchArtistListSortByCountry(int ascending)
        {
            _searchArtistsPagingList.SortByCountry(ascending == 1 ? true : false);
        }

        public void SearchArtistListSortByCount(int ascending)
        {
            _searchArtistsPagingList.SortByCount(ascending == 1 ? true : false);
        }

        public void SearchArtistListSortByFormed(int ascending)
        {
            _searchArtistsPagingList.SortByFormed(ascending == 1 ? true : false);
        }

        public void SearchArtistListSortByDisbanded(int ascending)
        {
            _searchArtistsPagingList.SortByDisbanded(ascending == 1 ? true : false);
        }

        public void SearchAlbumListSortByName(int ascending)
        {
            // Search album sorts act on _searchAlbumsPagingList, separate from the browse album
            // list.
            _searchAlbumsPagingList.SortByName(ascending == 1 ? true : false);
        }

        public void SearchAlbumListSortByArtist(int ascending)
        {
            _searchAlbumsPagingList.SortByArtist(ascending == 1 ? true : false);
        }

        public void SearchAlbumListSortByCount(int ascending)
        {
            // As with the browse list, count maps to SortByItems.
            _searchAlbumsPagingList.SortByItems(ascending == 1 ? true : false);
        }

        public void SearchAlbumListSortByLength(int ascending)
        {
            _searchAlbumsPagingList.SortByLength(ascending == 1 ? true : false);
        }

        public void SearchAlbumListSortByYear(int ascending)
        {
            _searchAlbumsPagingList.SortByYear(ascending == 1 ? true : false);
        }

        public void SearchAlbumListSortByReleaseType(int ascending)
        {
            _searchAlbumsPagingList.SortByReleaseType(ascending == 1 ? true : false);
        }

        public void SearchAlbumListSortByRating(int ascending)
        {
            _searchAlbumsPagingList.SortByRating(ascending == 1 ? true : false);
        }

        public string VisibleAlbumsList()
        {
            // Returns the Manager's ActiveAlbumIDs string.
            return _sqlManager.ActiveAlbumIDs;
        }

        public string VisibleArtistsList()
        {
            // Returns the Manager's ActiveArtistIDs string.
            return _sqlManager.ActiveArtistIDs;
        }

        public string GetDiscoverArtistsPage(string artist, int userID)
        {
            // The Discover artist getters pass the artist name and user to Manager. The Similar
            // variant also passes caller-supplied XML through unchanged.
            return _sqlManager.GetMIBDiscoverArtists(artist, userID);
        }

        public String GetDiscoverArtistsPageSimilar(string artist, int userID, string xmlData)
        {
            return _sqlManager.GetMIBDiscoverArtistsPageSimilar(artist, userID, xmlData);
        }

        public String GetDiscoverArtistsPageMain(string artist, int userID)
        {
            return _sqlManager.GetMIBDiscoverArtistsPageMain(artist, userID);
        }

        public String GetDiscoverArtistsTrackList(string artist, int userID)
        {
            return _sqlManager.GetMIBDiscoverArtistsTracklist(artist, userID);
        }

        public String GetMIBAjaxVideos(int artistID, int userID)
        {
            // Takes a numeric artist ID where the Discover artist getters take a name.
            return _sqlManager.GetMIBAjaxVideos(artistID, userID);
        }

        public string GetDiscoverTracksPage(int detailID, int userID)
        {
            // The Discover track getters key on detailID instead of an artist name.
            return _sqlManager.GetMIBDiscoverTracks(detailID, userID);
        }


        public string GetDiscoverTracksPageAjax(int detailID, int userID, string xmlData)
        {
            // Manager takes xmlData before userID, the reverse of this method's parameters, so the
            // call reorders them and that order must be kept.
            return _sqlManager.GetMIBDiscoverTracksPageAjax(detailID, xmlData, userID);
        }

        public string GetDiscoverTracksPageMain(int detailID, int userID)
        {
            return _sqlManager.GetMIBDiscoverTracksPageMain(detailID, userID);
        }

        public String WSGetLastPlayedTracks(int userID)
        {
            // Returns Manager's last-played-tracks document in its WS form for the user.
            return _sqlManager.GetLastPlayedTracksDocumentWS(userID);
        }

        public void SearchTrackListSortByTitle(int ascending)
        {
            // Track sorts act on the search track list only, with the same rule that only 1 means
            // ascending.
            _searchTracksPagingList.SortByTitle(ascending == 1 ? true : false);
        }

        public void SearchTrackListSortByArtist(int ascending)
        {
            _searchTracksPagingList.SortByArtist(ascending == 1 ? true : false);
        }

        public void SearchTrackListSortByAlbum(int ascending)
        {
            _searchTracksPagingList.SortByAlbum(ascending == 1 ? true : false);
        }

        public void SearchTrackListSortByYear(int ascending)
        {
            _searchTracksPagingList.SortByYear(ascending == 1 ? true : false);
        }

        public void SearchTrackListSortByLength(int ascending)
        {
            _searchTracksPagingList.SortByLength(ascending == 1 ? true : false);
        }

        public void SearchTrackListSortByRating(int ascending)
        {
            _searchTracksPagingList.SortByRating(ascending == 1 ? true : false);
        }

        public string GetDiscoverArtistsAsXML(string artist, int userId)
        {
            // Passes straight through to Manager, like the Discover page getters.
            return _sqlManager.GetDiscoverArtistsAsXML(artist, userId);
        }

        //
        // IHMMImportNotification implementation
        //
        public void ImportNotification(int NotifyCode, String StringValue)
        {
            // Unlike NotifyClient, this forwards without a try/catch, so an exception from the
            // client callback propagates back into the importer framework.
            if (internalNotificationObject != null)
            {
                internalNotificationObject.NotifyClient(NotifyCode, StringValue);
            }
        }
    }
}
