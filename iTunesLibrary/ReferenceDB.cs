/*
 * Builds an in-memory data set of two keyed tables, Album and Artist, whose columns are read at
 * run time from a schema embedded as a resource, and gives them typed rows and lookups. The
 * constructor loads the schema into a scratch DataSet and copies each table's columns and primary
 * key into the matching typed table. The typed tables override row creation so that NewRow and
 * Rows.Find hand back AlbumRow or ArtistRow objects. The row properties read and write columns by
 * name, so each name has to exist in the schema.
 */
using System;
using System.Data;
using System.IO;

namespace iTunesLibrary
{
    /// <summary>
    /// Typed access to Reference.xml: cover paths and last.fm text cached per album and artist.
    /// The tables and columns come from ReferenceDB.xsd, embedded in this assembly.
    /// </summary>
    public class ReferenceDB : DataSet
    {
        /// <summary>
        /// Set once in the constructor; callers reach the Album table through this property rather
        /// than through Tables["Album"].
        /// </summary>
        public AlbumDataTable Album { get; private set; }
        public ArtistDataTable Artist { get; private set; }

        public ReferenceDB()
        {
            DataSetName = "ReferenceDB";
            Album = new AlbumDataTable();
            Artist = new ArtistDataTable();
            // A scratch DataSet holds only the parsed schema; its tables are read for column
            // definitions and are never added to this data set.
            DataSet schema = new DataSet();
            // The resource name must match the embedded file's manifest name exactly, including
            // its namespace prefix.
            using (Stream xsd = typeof(ReferenceDB).Assembly.GetManifestResourceStream("iTunesLibrary.ReferenceDB.xsd"))
            {
                schema.ReadXmlSchema(xsd);
            }
            // Each typed table's TableName ("Album", "Artist") is used to find its definition in
            // the schema, so these names and the schema's table names must agree.
            foreach (DataTable table in new DataTable[] { Album, Artist })
            {
                DataTable source = schema.Tables[table.TableName];
                foreach (DataColumn column in source.Columns)
                {
                    // Only each column's name and type are copied, not other column settings; for
                    // example a schema column AlbumKey of type string becomes a string column
                    // AlbumKey here.
                    table.Columns.Add(column.ColumnName, column.DataType);
                }
                // The schema's key columns belong to another table and cannot be used here, so
                // each one is mapped by name to the same-named column in this table; a primary key
                // also makes those columns non-null and unique, so adding a second row with the
                // same key throws.
                table.PrimaryKey = Array.ConvertAll(source.PrimaryKey, key => table.Columns[key.ColumnName]);
                // Columns and key are set before the table joins the data set.
                Tables.Add(table);
            }
        }

        public class AlbumDataTable : DataTable
        {
            public AlbumDataTable() : base("Album") { }

            protected override Type GetRowType() { return typeof(AlbumRow); }

            /// <summary>
            /// Called by NewRow and by row loading, so every row in this table is an AlbumRow and
            /// the casts in NewAlbumRow and FindByAlbumKey hold.
            /// </summary>
            protected override DataRow NewRowFromBuilder(DataRowBuilder builder) { return new AlbumRow(builder); }

            public AlbumRow NewAlbumRow() { return (AlbumRow)NewRow(); }

            public void AddAlbumRow(AlbumRow row) { Rows.Add(row); }

            /// <summary>
            /// Rows.Find looks the value up in the primary-key column set in the constructor and
            /// returns null when no row has that key.
            /// </summary>
            public AlbumRow FindByAlbumKey(string albumKey) { return (AlbumRow)Rows.Find(albumKey); }
        }

        public class ArtistDataTable : DataTable
        {
            public ArtistDataTable() : base("Artist") { }

            protected override Type GetRowType() { return typeof(ArtistRow); }

            protected override DataRow NewRowFromBuilder(DataRowBuilder builder) { return new ArtistRow(builder); }

            public ArtistRow NewArtistRow() { return (ArtistRow)NewRow(); }

            public void AddArtistRow(ArtistRow row) { Rows.Add(row); }

            /// <summary>
            /// Returns null when no row has this key, as FindByAlbumKey does.
            /// </summary>
            public ArtistRow FindByArtistKey(string artistKey) { return (ArtistRow)Rows.Find(artistKey); }
        }

        public class AlbumRow : DataRow
        {
            internal AlbumRow(DataRowBuilder builder) : base(builder) { }

            /// <summary>
            /// Each getter casts the stored value, so a column holding DBNull throws
            /// InvalidCastException; check the matching Is...Null method before reading a column
            /// that may be empty.
            /// </summary>
            public string AlbumKey { get { return (string)this["AlbumKey"]; } set { this["AlbumKey"] = value; } }
            public string AlbumSummary { get { return (string)this["AlbumSummary"]; } set { this["AlbumSummary"] = value; } }
            public string AlbumInfo { get { return (string)this["AlbumInfo"]; } set { this["AlbumInfo"] = value; } }
            public string ImagePath { get { return (string)this["ImagePath"]; } set { this["ImagePath"] = value; } }
            public string WebPath { get { return (string)this["WebPath"]; } set { this["WebPath"] = value; } }
            public string LastFMPage { get { return (string)this["LastFMPage"]; } set { this["LastFMPage"] = value; } }
            /// <summary>
            /// Stored as a DateTime column; read it only after IsLastFMLastCheckedNull returns
            /// false.
            /// </summary>
            public DateTime LastFMLastChecked { get { return (DateTime)this["LastFMLastChecked"]; } set { this["LastFMLastChecked"] = value; } }
            public bool CoverSearched { get { return (bool)this["CoverSearched"]; } set { this["CoverSearched"] = value; } }

            /// <summary>
            /// The Is...Null methods are the only way to test a column without the cast in its
            /// getter.
            /// </summary>
            public bool IsAlbumSummaryNull() { return IsNull("AlbumSummary"); }
            public bool IsAlbumInfoNull() { return IsNull("AlbumInfo"); }
            public bool IsImagePathNull() { return IsNull("ImagePath"); }
            public bool IsWebPathNull() { return IsNull("WebPath"); }
            public bool IsLastFMPageNull() { return IsNull("LastFMPage"); }
            public bool IsLastFMLastCheckedNull() { return IsNull("LastFMLastChecked"); }
            public bool IsCoverSearchedNull() { return IsNull("CoverSearched"); }
        }

        public class ArtistRow : DataRow
        {
            internal ArtistRow(DataRowBuilder builder) : base(builder) { }

            /// <summary>
            /// ArtistKey is the key looked up by FindByArtistKey; the other columns follow the same
            /// null-check rule as AlbumRow.
            /// </summary>
            public string ArtistKey { get { return (string)this["ArtistKey"]; } set { this["ArtistKey"] = value; } }
            public string ArtistName { get { return (string)this["ArtistName"]; } set { this["ArtistName"] = value; } }
            public string ArtistSummary { get { return (string)this["ArtistSummary"]; } set { this["ArtistSummary"] = value; } }
            public string ArtistInfo { get { return (string)this["ArtistInfo"]; } set { this["ArtistInfo"] = value; } }
            public string WebPath { get { return (string)this["WebPath"]; } set { this["WebPath"] = value; } }
            public string LastFMPage { get { return (string)this["LastFMPage"]; } set { this["LastFMPage"] = value; } }
            public DateTime LastFMLastChecked { get { return (DateTime)this["LastFMLastChecked"]; } set { this["LastFMLastChecked"] = value; } }

            public bool IsArtistSummaryNull() { return IsNull("ArtistSummary"); }
            public bool IsArtistInfoNull() { return IsNull("ArtistInfo"); }
            public bool IsWebPathNull() { return IsNull("WebPath"); }
            public bool IsLastFMPageNull() { return IsNull("LastFMPage"); }
            public bool IsLastFMLastCheckedNull() { return IsNull("LastFMLastChecked"); }
        }
    }
}
