/*
 * Checks the Library's paged lists, top lists and charts against a seeded database for each
 * database type, using the Shows and Rows helpers imported from PageTests. The first test also
 * checks that list rows stay cached until cleared and that sorting reorders them; the last places
 * plays just inside and just outside each chart window.
 */
using System;
using RenbeZo.Helium.DB;
using Xunit;
using static Tests.PageTests;

namespace Tests
{
    public class ListTests
    {
        [Theory]
        [InlineData(DatabaseType.DB_SQLSERVER_COMPACTSP3)]
        [InlineData(DatabaseType.DB_MYSQL)]
        public void PagedListsFilterSortAndKeepTheirRowsUntilCleared(DatabaseType type)
        {
            using var db = new TestDb(type).Seed();
            var l = db.Library;
            Shows(l.GetMIBFavArtistPage(1, 1), "Beta", "Alpha");
            Shows(l.GetMIBFavAlbumPage(1, 1), "Dawn", "Echoes");
            Shows(l.GetMIBFavTracksPage(1, 1), "Tide", "Noon");
            Assert.Matches("Echoes.*Fjord.*Dawn", l.GetMIBRecentAlbumPage(1, 1));
            Shows(l.GetMIBAlbumDetailsPage(1, 1, 2), "Echoes", "Fjord");
            Shows(l.GetMIBArtistThumbnailsPage(1, 1, 2), "beta.jpg", "alpha.jpg");
            Assert.Equal("2", l.VisibleArtistsList());
            Shows(l.GetMIBPublisherDetailsPage(1, 1, 19), "South", "North");
            Shows(l.GetMIBPublisherThumbnailsPage(1, 1, 0), "dawn.jpg", "Page 2");

            // With 22 added albums plus at least the three seeded ones, the list spans two pages
            // of 20: for 25 rows, (25+19)/20 = 2, so page 3 comes back empty.
            for (int i = 10; i < 32; i++)
                db.Sql("INSERT INTO Albums (ArtistID, Title, Year) VALUES (1, @p0, 2000)", "Z" + i);
            Assert.Equal(20, Rows(l.GetMIBAlbumDetailsPage(1, 1, 0)));
            Shows(l.GetMIBAlbumThumbnailsPage(2, 1, 0), "Page 2 of 2", "Dawn");
            Assert.Equal(0, Rows(l.GetMIBAlbumDetailsPage(3, 1, 0)));
            // Sorting works on the cached rows, so the same page number now holds different
            // albums.
            l.AlbumListSortByName(0);
            Shows(l.GetMIBAlbumDetailsPage(2, 1, 0), "Dawn", "Z31");
            l.AlbumListSortByYear(1);
            l.GetMIBAlbumDetailsPage(1, 1, 0);
            Assert.StartsWith("1,", l.VisibleAlbumsList());

            // The test expects the inserted artist to stay hidden after ClearMIBCahe(5) and to be
            // counted only after ClearMIBCahe(6) forces a new read.
            Shows(l.GetMIBArtistDetailsPage(1, 1, 0), "Gamma", "Delta");
            db.Sql("INSERT INTO Artists (Name) VALUES ('Delta')");
            l.ClearMIBCahe(5);
            Shows(l.GetMIBArtistDetailsPage(1, 1, 0), "Gamma", "Delta");
            l.ClearMIBCahe(6);
            l.ArtistListSortByCount(0);
            Assert.Contains("Delta", l.GetMIBArtistDetailsPage(1, 1, 0));
            Assert.StartsWith("1,", l.VisibleArtistsList());
        }

        [Theory]
        [InlineData(DatabaseType.DB_SQLSERVER_COMPACTSP3)]
        [InlineData(DatabaseType.DB_MYSQL)]
        public void TopListsAndChartsRankByTheLibraryAndTheUsersPlays(DatabaseType type)
        {
            using var db = new TestDb(type).Seed();
            var l = db.Library;
            // Each top list is matched as a regular expression, so only the relative order of the
            // named entries is checked.
            Assert.Matches("Alpha.*Beta", l.GetMIBTopArtists(1));
            Assert.Matches("2005.*1999", l.GetMIBTopYears(1));
            Assert.Matches("South.*North", l.GetMIBTopPublishers(1));
            Assert.Matches("UK.*Sweden", l.GetMIBTopCountries(1));
            Assert.Matches("Pop.*Rock.*Jazz", l.GetMIBTopGenres(1));
            Assert.Matches("Tide.*Sunrise.*Ice", l.GetMIBMostPlayedTracksPage(1));
            Assert.Matches("Pop.*Rock.*Jazz", l.GetMIBMostPlayedGenres(1));
            Assert.Matches("Beta.*Alpha.*Gamma", l.GetMIBMostPlayedArtists(1));
            Assert.Matches("Echoes.*Dawn.*Fjord", l.GetMIBRollingOverallChartsByAlbum(1));
            Assert.Contains("\"Title\":\"Tide\"", l.XMLToJSON(l.WSGetLastPlayedTracks(1)));
        }

        [Theory]
        [InlineData(DatabaseType.DB_SQLSERVER_COMPACTSP3)]
        [InlineData(DatabaseType.DB_MYSQL)]
        public void ChartWindowsHoldAPlayJustInsideAndNotOneJustOutside(DatabaseType type)
        {
            using var db = new TestDb(type).Seed();
            var l = db.Library;
            DateTime now = DateTime.Now;
            // Clears all plays and inserts three rows, two at the inside time and one at the
            // outside time, then checks the page for Sunrise and Noon.
            void Window(Func<string> page, DateTime inside, DateTime outside)
            {
                db.Sql("DELETE FROM Plays");
                db.Sql("INSERT INTO Plays VALUES (1,1,@p0),(1,2,@p1),(2,2,@p0)", inside, outside);
                Shows(page(), "Sunrise", "Noon");
            }
            // The rolling windows count back from now: one day later than the boundary is inside,
            // and one day earlier is outside.
            Window(() => l.GetMIBRolling3MonthChartsByTrack(1), now.AddMonths(-3).AddDays(1), now.AddMonths(-3).AddDays(-1));
            Window(() => l.GetMIBRolling6MonthChartsByTrack(1), now.AddMonths(-6).AddDays(1), now.AddMonths(-6).AddDays(-1));
            Window(() => l.GetMIBRollingYearlyChartsByTrack(1), now.AddYears(-1).AddDays(1), now.AddYears(-1).AddDays(-1));
            // The day chart takes its date as an integer of year, month and day digits; the last
            // minute of that day counts, but midnight of the next does not.
            Window(() => l.GetMIBTrackChartsByDate(1, 20261209), new DateTime(2026, 12, 9, 23, 59, 0), new DateTime(2026, 12, 10));
            // The given day is a Sunday; the Monday six days earlier is inside and the following
            // Monday is outside, so the week runs Monday to Sunday.
            Window(() => l.GetMIBTrackChartsByWeek(1, 20261213), new DateTime(2026, 12, 7), new DateTime(2026, 12, 14));
            // A mid-month date selects the whole month: its first day is inside, and the last
            // minute of the month before is outside.
            Window(() => l.GetMIBTrackChartsByMonth(1, 20261215), new DateTime(2026, 12, 1), new DateTime(2026, 11, 30, 23, 59, 0));
            Window(() => l.GetMIBTrackChartsByYear(1, 20260601), new DateTime(2026, 1, 1), new DateTime(2025, 12, 31, 23, 59, 0));
            // GetCharts lists year-month labels, newer first, built from the plays left by the
            // last window.
            Assert.Matches("2026-01.*2025-12", l.GetCharts(1));
            Assert.Matches("Sunrise.*Noon", l.GetMIBLastPlayedTracksPage(1));
        }
    }
}
