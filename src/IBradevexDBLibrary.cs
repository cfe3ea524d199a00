/*
 * Declares the COM face of the library: the contract the library class offers, the callback
 * interface a client implements to hear notices, and the importer description returned by
 * GetImporter. The fixed Guid attributes give each interface the same COM identity on every build,
 * so bound clients keep working while those GUIDs stay unchanged. The example client calls
 * InitGeneralHelper with its templates folder, then creates and connects a database with the same
 * seven connection arguments, then asks for pages by user ID.
 */
using System;
using System.Runtime.InteropServices;

namespace RenbeZo.Helium.DB.COM
{
    // The COM contract of BradevexDBLibrary: every public member of the class.
    [ComVisible(true)]
    [Guid("3C1F7A52-8E4B-4D6A-9F21-6B0D5E7C2A94")]
    public interface IBradevexDBLibrary
    {
        /// <summary>
        /// Returns false on failure, and the example then prints ErrorMessage for the reason. The
        /// seven connection parameters match those of the Manager constructor in name and order.
        /// </summary>
        bool CreateNewDatabase(DatabaseType databaseType, string filename, string databaseName, string serverName, string userName, string password, int port);
        /// <summary>
        /// Read after a failed call; the example appends it to whatever message InitGeneralHelper
        /// returned.
        /// </summary>
        string ErrorMessage { get; }
        /// <summary>
        /// Takes the same arguments as CreateNewDatabase. The example calls it after creating the
        /// database and does not use the returned string.
        /// </summary>
        string ConnectDatabase(DatabaseType databaseType, string filename, string databaseName, string serverName, string userName, string password, int port);
        string ServerDatabaseList();
        void UpgradeDatabase();
        void DeleteDatabase();
        bool TestConnect();
        bool VerifyDatabase();
        bool NeedsUpgrade();
        String CurrentDBVersion();
        /// <summary>
        /// The client passes an object implementing IBradevexDBNotificationObject, declared below
        /// in this file.
        /// </summary>
        void SetNotificationObject(IBradevexDBNotificationObject notificationObject);
        void NotifyClient(Int32 NotifyCode, string StringValue);
        int ImportersCount();
        /// <summary>
        /// Returns the COM importer description, not the HMMImporter plug-in itself; both carry an
        /// ImporterName and a Filename.
        /// </summary>
        IBradevexDBImporter GetImporter(int index);
        void ReadImporters(string importerPath);
        bool ImportUsingImporter(int index);
        bool ImportUsingImporterByFilename(string filename);
        bool TestConnectMSSQL();
        bool TestConnectMYSQL();
        void TestNotify();
        string XMLToJSON(string xml);
        Int32 MySQLCaseOK(DatabaseType databaseType, string filename, string databaseName, string serverName, string userName, string password, int port);
        /// <summary>
        /// Takes the user ID first, then the seven connection arguments, whereas
        /// Manager.createDefaultSMPs takes only the user ID.
        /// </summary>
        void createDefaultSMPs(Int32 aUserID, DatabaseType databaseType, string filename, string databaseName, string serverName, string userName, string password, int port);
        void shrinkSQLCompactDatabase(string databaseName);
        Int32 GetDatabaseUserCount(DatabaseType databaseType, string filename, string databaseName, string serverName, string userName, string password, int port);
        /// <summary>
        /// The new password comes last, after the seven connection arguments.
        /// </summary>
        void UpdateDefaultUserPassword(DatabaseType databaseType, string filename, string databaseName, string serverName, string userName, string password, int port, string newPassword);
        String GetMIBYearPage(int year, int userID);
        String GetMIBGenrePage(string genre, int userID);
        String GetMIBPublisherPage(string publisher, int userID);
        String GetMIBAlbumPage(int albumID, int userID);
        String GetMIBStartPage(int userID);
        String GetMIBGenreOverviewPage(int userID);
        String GetMIBStatisticsPage(int userID);
        String GetMIBGenreCategoryPage(int categoryID, int userID);
        String GetMIBGenreStylePage(int styleID, int userID);
        String GetMIBFavArtistPage(int pageID, int userID);
        String GetMIBFavAlbumPage(int pageID, int userID);
        String GetMIBAjaxDiscographyPage(string artist, int userID);
        String GetMIBAjaxApperancesPage(string artist, int userID);
        String GetMIBAjaxRemixesPage(string artist, int userID);
        String GetMIBAjaxRelationsPage(string artist, int userID);
        String GetMIBCountryPage(string country, int userID);
        String GetMIBArtistPage(string artist, int userID);
        String GetMIBFavTracksPage(int pageID, int userID);
        String GetMIBRolling3MonthChartsByArtist(int userID);
        String GetMIBRolling6MonthChartsByArtist(int userID);
        String GetMIBRollingYearlyChartsByArtist(int userID);
        String GetMIBRollingOverallChartsByArtist(int userID);
        String GetMIBRolling3MonthChartsByAlbum(int userID);
        String GetMIBRolling6MonthChartsByAlbum(int userID);
        String GetMIBRollingYearlyChartsByAlbum(int userID);
        String GetMIBRollingOverallChartsByAlbum(int userID);
        String GetMIBRolling3MonthChartsByTrack(int userID);
        String GetMIBRolling6MonthChartsByTrack(int userID);
        String GetMIBRollingYearlyChartsByTrack(int userID);
        String GetMIBRollingOverallChartsByTrack(int userID);
        String GetMIBRecentAlbumPage(int pageID, int userID);
        String GetMIBTopArtists(int userID);
        String GetMIBMostPlayedArtists(int userID);
        String GetMIBTopGenres(int userID);
        String GetMIBMostPlayedGenres(int userID);
        String GetMIBTopYears(int userID);
        String GetMIBTopPublishers(int userID);
        String GetMIBTopCountries(int userID);
        /// <summary>
        /// The trailing filter argument matches the filter parameter that Manager's album, artist
        /// and publisher list builders take. In those builders, 0 means no filter.
        /// </summary>
        String GetMIBAlbumDetailsPage(int pageID, int userID, int releaseTypeFilter);
        String GetMIBAlbumThumbnailsPage(int pageID, int userID, int releaseTypeFilter);
        String GetMIBArtistDetailsPage(int pageID, int userID, int artistFilter);
        String GetMIBArtistThumbnailsPage(int pageID, int userID, int artistFilter);
        String GetMIBPublisherDetailsPage(int pageID, int userID, int publisherFilter);
        String GetMIBPublisherThumbnailsPage(int pageID, int userID, int publisherFilter);
        String GetMIBMostPlayedTracksPage(int userID);
        String GetMIBLastPlayedTracksPage(int userID);
        String GetMIBAlbumChartsByDate(int userID, int date);
        String GetMIBAlbumChartsByWeek(int userID, int date);
        String GetMIBAlbumChartsByMonth(int userID, int date);
        String GetMIBAlbumChartsByYear(int userID, int date);
        String GetMIBArtistChartsByDate(int userID, int date);
        String GetMIBArtistChartsByWeek(int userID, int date);
        String GetMIBArtistChartsByMonth(int userID, int date);
        String GetMIBArtistChartsByYear(int userID, int date);
        String GetMIBTrackChartsByDate(int userID, int date);
        String GetMIBTrackChartsByWeek(int userID, int date);
        String GetMIBTrackChartsByMonth(int userID, int date);
        String GetMIBTrackChartsByYear(int userID, int date);
        /// <summary>
        /// searchType is an int, as in Manager.GetMIBSearchDocument, where 0 shows every section
        /// and 1 to 5 pick one.
        /// </summary>
        String GetMIBSearch(int userID, string searchArg, int searchType);
        String GetMIBSearchArtistPaging(int userID, int pageID);
        String GetMIBSearchAlbumPaging(int userID, int pageID);
        String GetMIBSearchPublisherPaging(int userID, int pageID);
        String GetMIBSearchGenrePaging(int userID, int pageID);
        String GetMIBSearchTrackPaging(int userID, int pageID);
        /// <summary>
        /// useLastFM is an Int32 here, whereas Manager.GetNowPlayingDocument takes a bool.
        /// </summary>
        String GetNowPlayingPage(int userID, int detailID, int useLastFM);
        String GetMIBTrackPage(int userID, int detailID);
        void ClearMIBCahe(int cacheType);
        string GetNowPlayingNoFileDocument();
        string GetNowPlayingNotInDBDocument();
        string GetSummaryForAlbum(int albumID, int userID);
        string GetSummaryForArtist(int artistID, int userID);
        string GetSummaryForAlbumEmpty();
        string GetSummaryForArtistEmpty();
        string GetSummaryForTrack(int detailID, int userID);
        string GetSummaryForTrackEmpty();
        string GetSummaryForTrackNotInDB();
        string GetSummaryForPodcast(int podcastID, int userID);
        /// <summary>
        /// Manager.GetSummaryMulti takes a string parameter of the same name and parses it as
        /// comma-separated integers.
        /// </summary>
        String GetSummaryForMultipleFiles( string data);
        string GetGadgetFavourites(int detailID, int userID);
        string GetGadgetLyrics(int detailID, int userID);
        string GetGadgetSuggested(int detailID, int userID);
        string GetGadgetAlbum(int albumID, int userID);
        string GetGadgetArtist(int detailID, int userID);
        /// <summary>
        /// The example passes the templates folder under the application base and treats any
        /// non-empty result as an error message. GeneralHelper.InitGeneralHelper has the same
        /// signature and reads page.htm from that folder.
        /// </summary>
        string InitGeneralHelper(string templatePath);
        string GetMIBCountriesList(int userID);
        string GetCharts(int userID);
        /// <summary>
        /// The sort settings here and below take an int rather than a bool for the direction.
        /// </summary>
        void ArtistListSortByName(int ascending);
        void ArtistListSortByCountry(int ascending);
        void ArtistListSortByCount(int ascending);
        void ArtistListSortByFormed(int ascending);
        void ArtistListSortByDisbanded(int ascending);
        void AlbumListSortByName(int ascending);
        void AlbumListSortByArtist(int ascending);
        void AlbumListSortByCount(int ascending);
        void AlbumListSortByLength(int ascending);
        void AlbumListSortByYear(int ascending);
        void AlbumListSortByReleaseType(int ascending);
        void AlbumListSortByRating(int ascending);
        void SearchArtistListSortByName(int ascending);
        void SearchArtistListSortByCountry(int ascending);
        void SearchArtistListSortByCount(int ascending);
        void SearchArtistListSortByFormed(int ascending);
        void SearchArtistListSortByDisbanded(int ascending);
        void SearchAlbumListSortByName(int ascending);
        void SearchAlbumListSortByArtist(int ascending);
        void SearchAlbumListSortByCount(int ascending);
        void SearchAlbumListSortByLength(int ascending);
        void SearchAlbumListSortByYear(int ascending);
        void SearchAlbumListSortByReleaseType(int ascending);
        void SearchAlbumListSortByRating(int ascending);
        string VisibleAlbumsList();
        string VisibleArtistsList();
        string GetDiscoverArtistsPage(string artist, int userID);
        /// <summary>
        /// xmlData is the last parameter here, as it is in
        /// Manager.GetMIBDiscoverArtistsPageSimilar.
        /// </summary>
        String GetDiscoverArtistsPageSimilar(string artist, int userID, string xmlData);
        String GetDiscoverArtistsPageMain(string artist, int userID);
        String GetDiscoverArtistsTrackList(string artist, int userID);
        String GetMIBAjaxVideos(int artistID, int userID);
        string GetDiscoverTracksPage(int detailID, int userID);
        /// <summary>
        /// Here xmlData comes after userID, while Manager.GetMIBDiscoverTracksPageAjax takes
        /// xmlData before userID.
        /// </summary>
        string GetDiscoverTracksPageAjax(int detailID, int userID, string xmlData);
        string GetDiscoverTracksPageMain(int detailID, int userID);
        String WSGetLastPlayedTracks(int userID);
        void SearchTrackListSortByTitle(int ascending);
        void SearchTrackListSortByArtist(int ascending);
        void SearchTrackListSortByAlbum(int ascending);
        void SearchTrackListSortByYear(int ascending);
        void SearchTrackListSortByLength(int ascending);
        void SearchTrackListSortByRating(int ascending);
        /// <summary>
        /// Manager.GetDiscoverArtistsAsXML, with the same parameters, returns XML with root
        /// Discography and one Album element per album.
        /// </summary>
        string GetDiscoverArtistsAsXML(string artist, int userId);
        /// <summary>
        /// Same signature as IHMMImportNotification.ImportNotification, the callback that importers
        /// receive.
        /// </summary>
        void ImportNotification(int NotifyCode, String StringValue);
    }

    // Implemented by the COM client, which hears notifications through it.
    [ComVisible(true)]
    [Guid("A6E2C4D8-1B3F-4E57-8C9A-2D4F6B8E0C13")]
    public interface IBradevexDBNotificationObject
    {
        /// <summary>
        /// Same signature as Manager's INotificationObject.NotifyClient, so a notice is a code plus
        /// a string.
        /// </summary>
        void NotifyClient(Int32 NotifyCode, string StringValue);
    }

    /// <summary>
    /// Describes one importer to COM clients by its name and DLL file name.
    /// </summary>
    [ComVisible(true)]
    [Guid("D4B8F0A2-6C1E-4A39-B5D7-9E3C1F5A7B26")]
    public interface IBradevexDBImporter
    {
        string ImporterName { get; set; }
        string Filename { get; set; }
    }

    /// <summary>
    /// ClassInterfaceType.None gives the class no generated class interface. COM clients therefore
    /// reach its two properties only through IBradevexDBImporter.
    /// </summary>
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.None)]
    public class BradevexDBImporter : IBradevexDBImporter
    {
        public string ImporterName { get; set; }
        public string Filename { get; set; }
    }
}
