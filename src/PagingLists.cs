/*
 * PagingList keeps the result of one query in memory and serves it in fixed-size pages, with
 * in-memory sorting by column name. Load runs the query through Manager.Read only when the SQL and
 * arguments differ from the last call, then reapplies the last chosen sort. Sort stores the column
 * and direction before it checks them, so a sort chosen before any rows exist still takes effect
 * on the next Load. The subclasses only bind sort methods to fixed column names.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;

namespace RenbeZo.Helium.DB.Data
{
    // Holds the rows of one query until Clear(), and hands them out 20 to a page.
    public class PagingList
    {
        /// <summary>
        /// Page and PageCount both use this size, so changing it changes both the slicing and the
        /// page total.
        /// </summary>
        public const int PageSize = 20;
        private readonly DbConnection connection;
        /// <summary>
        /// query holds the cache key built in Load, not the bare SQL; it is null at first and after
        /// Clear, so the next Load always reads.
        /// </summary>
        private string query, sortColumn;
        private bool sortAscending;

        /// <summary>
        /// Empty defaults let PageCount, Page and Sort run before any Load: IndexOf on an empty
        /// array gives -1.
        /// </summary>
        public string[] Columns { get; private set; } = new string[0];
        public List<object[]> Rows { get; private set; } = new List<object[]>();

        public PagingList(DbConnection connection)
        {
            this.connection = connection;
        }

        public void Clear()
        {
            // Columns and the stored sort are kept, so the next Load reapplies the same ordering
            // to fresh rows.
            query = null;
            Rows = new List<object[]>();
        }

        // Runs the query unless the rows of this same query are held already.
        public void Load(string sql, params object[] args)
        {
            // The arguments are joined as text, so Load("SELECT … @p0", 5) gives the key "SELECT …
            // @p0|5", and a call with no arguments gives the SQL followed by "|".
            string key = sql + "|" + string.Join("|", args);
            if (key == query)
                return;
            query = key;
            (Columns, Rows) = Manager.Read(connection, sql, args);
            // Reapplying here keeps a reload in the order the user chose; a stored name not found
            // in Columns leaves the query's own order.
            Sort(sortColumn, sortAscending);
        }

        /// <summary>
        /// Integer ceiling with a floor of one page: 0 rows gives 1, 20 gives 1, 21 gives
        /// (21+19)/20 = 2, and 32 gives 2.
        /// </summary>
        public int PageCount => Math.Max(1, (Rows.Count + PageSize - 1) / PageSize);

        /// <summary>
        /// Pages are 1-based: page 3 of 32 rows skips 40 and returns an empty list, while page 0
        /// gives a negative Skip, which LINQ treats as zero, returning page one.
        /// </summary>
        public List<object[]> Page(int pageID) => Rows.Skip((pageID - 1) * PageSize).Take(PageSize).ToList();

        protected void Sort(string column, bool ascending)
        {
            // Stored even when the column is unknown, because Load calls Sort again once Columns
            // is filled.
            sortColumn = column;
            sortAscending = ascending;
            int i = Array.IndexOf(Columns, column);
            if (i < 0)
                return;
            // DBNull is turned into null because Comparer<object>.Default ranks null below every
            // value, whereas comparing DBNull with a value would fail; nulls therefore sort first
            // ascending and last descending.
            Func<object[], object> key = r => r[i] is DBNull ? null : r[i];
            Rows = (ascending ? Rows.OrderBy(key, Comparer<object>.Default) : Rows.OrderByDescending(key, Comparer<object>.Default)).ToList();
        }
    }

    /// <summary>
    /// The names passed to Sort must equal the query's column names exactly, since Array.IndexOf
    /// uses ordinal string equality.
    /// </summary>
    public class ArtistsPagingList : PagingList
    {
        public ArtistsPagingList(DbConnection connection) : base(connection) { }
        public void SortByName(bool ascending) => Sort("Name", ascending);
        public void SortByCountry(bool ascending) => Sort("Country", ascending);
        public void SortByCount(bool ascending) => Sort("Count", ascending);
        public void SortByFormed(bool ascending) => Sort("Formed", ascending);
        public void SortByDisbanded(bool ascending) => Sort("Disbanded", ascending);
    }

    public class AlbumsPagingList : PagingList
    {
        public AlbumsPagingList(DbConnection connection) : base(connection) { }
        public void SortByName(bool ascending) => Sort("Name", ascending);
        public void SortByArtist(bool ascending) => Sort("Artist", ascending);
        public void SortByItems(bool ascending) => Sort("Items", ascending);
        public void SortByLength(bool ascending) => Sort("Length", ascending);
        public void SortByYear(bool ascending) => Sort("Year", ascending);
        public void SortByReleaseType(bool ascending) => Sort("ReleaseType", ascending);
        public void SortByRating(bool ascending) => Sort("Rating", ascending);
    }

    public class TracksPagingList : PagingList
    {
        public TracksPagingList(DbConnection connection) : base(connection) { }
        public void SortByTitle(bool ascending) => Sort("Title", ascending);
        public void SortByArtist(bool ascending) => Sort("Artist", ascending);
        public void SortByAlbum(bool ascending) => Sort("Album", ascending);
        public void SortByYear(bool ascending) => Sort("Year", ascending);
        public void SortByLength(bool ascending) => Sort("Length", ascending);
        public void SortByRating(bool ascending) => Sort("Rating", ascending);
    }

    public class FavArtistsPagingList : ArtistsPagingList
    {
        public FavArtistsPagingList(DbConnection connection) : base(connection) { }
    }

    public class FavAlbumsPagingList : AlbumsPagingList
    {
        public FavAlbumsPagingList(DbConnection connection) : base(connection) { }
    }

    /// <summary>
    /// Publishers and Genres expose no sort methods, and Sort is protected, so their rows keep the
    /// query's order.
    /// </summary>
    public class PublishersPagingList : PagingList
    {
        public PublishersPagingList(DbConnection connection) : base(connection) { }
    }

    public class GenresPagingList : PagingList
    {
        public GenresPagingList(DbConnection connection) : base(connection) { }
    }
}
