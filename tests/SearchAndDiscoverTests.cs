/*
 * Exercises search, the now-playing and summary pages, the gadgets and the discover pages on a
 * seeded database of each type, reading results as HTML or XML text. Search calls store their
 * matches in lists that the paging calls read later, so the order of calls within a test matters.
 * The similar-artist and similar-track methods take the XML text as an argument and mark which of
 * its entries exist in the library.
 */
using System.Linq;
using RenbeZo.Helium.DB;
using Xunit;
using static Tests.PageTests;

namespace Tests
{
    public class SearchAndDiscoverTests
    {
        [Theory]
        [InlineData(DatabaseType.DB_SQLSERVER_COMPACTSP3)]
        [InlineData(DatabaseType.DB_MYSQL)]
        public void SearchFillsItsListsAfreshAndPagesThem(DatabaseType type)
        {
            using var db = new TestDb(type).Seed();
            var l = db.Library;
            // With 0 every section is listed: no artist name holds an o, while Echoes and Fjord,
            // North and South, and Rock and Pop do, and among the tracks only Noon.
            Assert.Matches(@"Artists \(0\).*Albums \(2\).*Fjord.*Publishers \(2\).*Genres \(2\).*Tracks \(1\).*Noon", l.GetMIBSearch(1, "o", 0));
            Shows(l.GetMIBSearch(1, "ta", 1), "Artists (1)", "Albums");
            Shows(l.GetMIBSearch(1, "pha", 1), "Alpha", "Beta");
            // Alpha and not Beta, so the artist list holds the latest search, pha, rather than ta.
            Shows(l.GetMIBSearchArtistPaging(1, 1), "Alpha", "Beta");
            // The searches since the one with 0 did not replace the album list, which still holds
            // the o matches.
            Shows(l.GetMIBSearchAlbumPaging(1, 1), "Fjord", "Dawn");
            Shows(l.GetMIBSearch(1, "Nor", 3) + l.GetMIBSearchPublisherPaging(1, 1), "North", "South");
            Shows(l.GetMIBSearch(1, "Ja", 4) + l.GetMIBSearchGenrePaging(1, 1), "Jazz", "Rock");

            for (int i = 10; i < 32; i++)
                db.Sql("INSERT INTO Tracks (AlbumID, ArtistID, Title) VALUES (1, 1, @p0)", "Song " + i);
            Assert.Contains("Tracks (22)", l.GetMIBSearch(1, "Song", 5));
            l.SearchTrackListSortByTitle(0);
            // The page shown holds Song 10 but not Song 31, so one page carries fewer than all 22
            // rows.
            Shows(l.GetMIBSearchTrackPaging(1, 2), "<td>Song 10</td>", "Song 31");
            l.ClearMIBCahe(12);
            // Once the cache is cleared, the stored track list gives no rows.
            Assert.Equal(0, Rows(l.GetMIBSearchTrackPaging(1, 1)));
        }

        [Theory]
        [InlineData(DatabaseType.DB_SQLSERVER_COMPACTSP3)]
        [InlineData(DatabaseType.DB_MYSQL)]
        public void NowPlayingSummariesGadgetsAndDiscover(DatabaseType type)
        {
            using var db = new TestDb(type).Seed();
            var l = db.Library;
            Shows(l.GetNowPlayingPage(1, 1, 1), "<div id=\"lastfm\" data-artist=\"Alpha\">", "Tide");
            Shows(l.GetNowPlayingPage(1, 1, 2), "Noon", "lastfm");
            Assert.NotEqual(l.GetNowPlayingNoFileDocument(), l.GetNowPlayingNotInDBDocument());
            Assert.Equal(4, new[] { l.GetSummaryForAlbumEmpty(), l.GetSummaryForArtistEmpty(), l.GetSummaryForTrackEmpty(), l.GetSummaryForTrackNotInDB() }.Distinct().Count());
            // 380 is the sum of Sunrise and Noon, 200 plus 180, the two tracks of Dawn.
            Assert.Contains("<td>Dawn</td><td>Alpha</td><td>2</td><td>380</td>", l.GetSummaryForAlbum(1, 1));
            Shows(l.GetSummaryForArtist(2, 1), "Sweden", "UK");
            Shows(l.GetSummaryForTrack(3, 1), "<td>240</td><td>3</td><td>3</td>", "Noon");
            Shows(l.GetSummaryForPodcast(1, 1), "About music", "Tide");
            // Three files, and 620 is 200 plus 180 plus 240.
            Assert.Contains("<td>3</td><td>620</td><td>2</td><td>2</td>", l.GetSummaryForMultipleFiles("1,2,3"));
            Assert.Contains("<td>3</td><td>2</td><td>2</td><td>1</td><td>0</td><td>1</td>", l.GetGadgetFavourites(3, 1));
            Shows(l.GetGadgetLyrics(1, 1), "la la", "Tide");
            Shows(l.GetGadgetSuggested(1, 1), "Noon", "Sunrise");
            Shows(l.GetGadgetAlbum(2, 1), "Guest", "Noon");
            Shows(l.GetGadgetArtist(4, 1), "UK", "Sweden");
            Shows(l.GetDiscoverArtistsPage("Beta", 1), "Sweden", "UK");
            Shows(l.GetDiscoverArtistsPageMain("Alpha", 1), "Dawn", "Echoes");
            Assert.Matches("Sunrise.*Noon", l.GetDiscoverArtistsTrackList("Alpha", 1));
            Shows(l.GetDiscoverArtistsAsXML("Alpha", 1), "<Name>Dawn</Name>", "Echoes");
            Shows(l.GetDiscoverTracksPage(3, 1), "Tide", "Noon");
            Shows(l.GetDiscoverTracksPageMain(1, 1), "Noon", "Tide");
        }

        [Theory]
        [InlineData(DatabaseType.DB_SQLSERVER_COMPACTSP3)]
        [InlineData(DatabaseType.DB_MYSQL)]
        public void SimilarXmlIsMatchedWithTheLibrary(DatabaseType type)
        {
            using var db = new TestDb(type).Seed();
            // Beta is in the library and gets its counts, while Omega is not and gets zeros.
            Assert.Contains("<td>Beta</td><td>1</td><td>1</td></tr><tr><td>Omega</td><td>0</td><td>0</td>", db.Library.GetDiscoverArtistsPageSimilar("Alpha", 1,
                "<lfm status=\"ok\"><similarartists artist=\"Alpha\"><artist><name>Beta</name></artist><artist><name>Omega</name></artist></similarartists></lfm>"));
            // Tide by Beta matches track 3, while Tide by Omega has no match and leaves that cell
            // empty.
            Assert.Contains("<td>Tide</td><td>Beta</td><td>3</td></tr><tr><td>Tide</td><td>Omega</td><td></td>", db.Library.GetDiscoverTracksPageAjax(1, 1,
                "<lfm status=\"ok\"><similartracks><track><name>Tide</name><artist><name>Beta</name></artist></track>" +
                "<track><name>Tide</name><artist><name>Omega</name></artist></track></similartracks></lfm>"));
        }
    }
}
