/*
 * Drives the library's page builders against a freshly seeded database of each supported type and
 * checks each result by plain substring search. Shows asserts that one string is present and
 * another absent, and Rows counts table rows. Calls within a test share one library instance.
 * Calls that set its state, such as the templates folder, therefore come before the calls that
 * read it.
 */
using System.Linq;
using System.Text.RegularExpressions;
using RenbeZo.Helium.DB;
using Xunit;

namespace Tests
{
    public class PageTests
    {
        // What the inserted data should put on the page is there, and what it should not is not.
        public static void Shows(string html, string shown, string notShown)
        {
            Assert.Contains(shown, html);
            Assert.DoesNotContain(notShown, html);
        }

        /// <summary>
        /// Matches the exact text only, so rows opened with th cells or with attributes on tr are
        /// not counted.
        /// </summary>
        public static int Rows(string html) => Regex.Matches(html, "<tr><td>").Count;

        [Theory]
        [InlineData(DatabaseType.DB_SQLSERVER_COMPACTSP3)]
        [InlineData(DatabaseType.DB_MYSQL)]
        public void Pages(DatabaseType type)
        {
            using var db = new TestDb(type).Seed();
            var l = db.Library;
            // An empty return means the templates folder was accepted, and a missing folder gives
            // a non-empty message.
            Assert.NotEqual("", l.InitGeneralHelper("/nonexistent"));
            Assert.Equal("", l.InitGeneralHelper(System.AppContext.BaseDirectory + "templates"));
            Shows(l.GetMIBYearPage(2005, 1), "Fjord", "Dawn");
            // Albums 2 and 3, Echoes and Fjord, are the 2005 ones, and their artists are 2 and 3,
            // so both lists follow the year page just built.
            Assert.Equal("2,3", l.VisibleAlbumsList());
            Assert.Equal("2,3", l.VisibleArtistsList());
            Shows(l.GetMIBGenrePage("Pop", 1), "Echoes", "Fjord");
            Shows(l.GetMIBPublisherPage("North", 1), "Dawn", "Echoes");
            Shows(l.GetMIBAlbumPage(1, 1), "Noon", "Tide");
            Shows(l.GetMIBArtistPage("Alpha", 1), "Dawn", "Fjord");
            Shows(l.GetMIBCountryPage("UK", 1), "Gamma", "Beta");
            Assert.Equal(1, Rows(l.GetMIBTrackPage(1, 5)) - 1);
            Shows(l.GetMIBStartPage(1), "<td>Default</td>", "Nobody");
            Assert.Contains("<td>3</td><td>3</td><td>5</td><td>1130</td><td>6</td><td>3</td><td>2</td>", l.GetMIBStatisticsPage(1));
            // Mainstream counts 3: the Pop tracks Tide and Guest plus the Jazz track Ice, as Pop
            // and Jazz both sit under style 2.
            Shows(l.GetMIBGenreOverviewPage(1), "<td>Mainstream</td><td>3</td>", "Jazz");
            // Guitar counts 2 for Rock, the tracks Sunrise and Noon.
            Shows(l.GetMIBGenreCategoryPage(1, 1), "<td>Guitar</td><td>Rock</td><td>2</td>", "Echoes");
            Shows(l.GetMIBGenreStylePage(1, 1), "Dawn", "Echoes");
            // Alpha and Gamma are the two UK artists, so UK must count 2.
            Shows(l.GetMIBCountriesList(1), "<td>UK</td><td>2</td>", "<td>UK</td><td>1</td>");
            // By the end of the run the visible album list is empty again.
            Assert.Equal("", l.VisibleAlbumsList());
        }

        [Theory]
        [InlineData(DatabaseType.DB_SQLSERVER_COMPACTSP3)]
        [InlineData(DatabaseType.DB_MYSQL)]
        public void ArtistSections(DatabaseType type)
        {
            using var db = new TestDb(type).Seed();
            var l = db.Library;
            Shows(l.GetMIBAjaxDiscographyPage("Alpha", 1), "Dawn", "Echoes");
            Shows(l.GetMIBAjaxApperancesPage("Alpha", 1), "Guest", "Sunrise");
            Shows(l.GetMIBAjaxRemixesPage("Beta", 1), "Noon", "Tide");
            Shows(l.GetMIBAjaxRelationsPage("Alpha", 1), "<td>Beta</td><td>Influenced by</td>", "Gamma");
            Shows(l.GetMIBAjaxVideos(1, 1), "http://v/1", "<html>");
            Assert.Equal(0, Rows(l.GetMIBAjaxVideos(2, 1)));
        }
    }
}
