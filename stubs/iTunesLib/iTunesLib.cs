// Stand-in for the music player's COM interface (iTunesLib). The player is a host program that
// these machines lack, so this plain replacement serves the tracks of the library XML file the
// player keeps, finds a track by its persistent ID, reads and writes its fields in that file, and
// deletes it from the file. It never raises the COM-calls events: this player never goes busy.
using System;
using System.IO;
using System.Xml;

namespace iTunesLib
{
    public delegate void COMCallsDisabledHandler(int reason);
    public delegate void COMCallsEnabledHandler();

    public interface IITTrack
    {
        string Name { get; }
        string Artist { get; }
        string Album { get; }
        string Composer { get; }
        string Genre { get; }
        string Grouping { get; }
        int Rating { get; set; }
        int PlayedCount { get; set; }
        DateTime PlayedDate { get; set; }
        bool Enabled { get; set; }
        int TrackNumber { get; }
        int TrackCount { get; set; }
        int DiscNumber { get; }
        int Year { get; }
        DateTime DateAdded { get; }
        DateTime ModificationDate { get; }
        void Delete();
    }

    public interface IITFileOrCDTrack : IITTrack
    {
        string SortName { get; }
        string SortArtist { get; }
        string AlbumArtist { get; }
        string SortAlbumArtist { get; }
        string SortComposer { get; }
        string SortAlbum { get; }
        bool Compilation { get; }
        int SkippedCount { get; set; }
        DateTime SkippedDate { get; set; }
        bool Unplayed { get; set; }
    }

    public interface IITTrackCollection
    {
        IITTrack get_ItemByPersistentID(int highID, int lowID);
    }

    public interface IITLibraryPlaylist
    {
        IITTrackCollection Tracks { get; }
    }

    public class iTunesAppClass : IITLibraryPlaylist, IITTrackCollection
    {
        public event COMCallsDisabledHandler OnCOMCallsDisabledEvent;
        public event COMCallsEnabledHandler OnCOMCallsEnabledEvent;

        /// <summary>
        /// The player's library file, in its usual place under My Music.
        /// </summary>
        public string LibraryXMLPath { get; set; }

        public iTunesAppClass()
        {
            // The player reports its library file's real location through a read-only
            // LibraryXMLPath; here the property can be set, and it starts at the default place
            // under My Music.
            LibraryXMLPath = Path.Combine(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyMusic), "iTunes"), "iTunes Music Library.xml");
        }

        public IITLibraryPlaylist LibraryPlaylist
        {
            // LibraryPlaylist and Tracks both hand back this same application object, unlike the
            // player, where the library playlist and its track collection are separate objects.
            get { return this; }
        }

        public IITTrackCollection Tracks
        {
            get { return this; }
        }

        /// <summary>
        /// Null when no track in the library file has that persistent ID.
        /// </summary>
        public IITTrack get_ItemByPersistentID(int highID, int lowID)
        {
            LibraryTrack t = new LibraryTrack(LibraryXMLPath, highID.ToString("X8") + lowID.ToString("X8"));
            // Every lookup parses the whole library file. The returned track keeps only the path
            // and the hex ID, so each later property access reads the file again.
            return t.Find(t.Load()) == null ? null : t;
        }
    }

    /// <summary>
    /// One track dict of the library file; every read and write goes to the file itself.
    /// </summary>
    internal class LibraryTrack : IITFileOrCDTrack
    {
        private readonly string file;
        private readonly string persistentID;

        public LibraryTrack(string file, string persistentID)
        {
            this.file = file;
            this.persistentID = persistentID;
        }

        internal XmlDocument Load()
        {
            XmlDocument doc = new XmlDocument();
            doc.XmlResolver = null;
            doc.PreserveWhitespace = true;
            doc.Load(file);
            return doc;
        }

        /// <summary>
        /// This track's dict in the Tracks dict, or null when no track has its persistent ID.
        /// </summary>
        internal XmlElement Find(XmlDocument doc)
        {
            foreach (XmlElement dict in doc.SelectNodes("/plist/dict/dict/dict"))
            {
                XmlElement id = ValueOf(dict, "Persistent ID");
                if (id != null && string.Equals(id.InnerText, persistentID, StringComparison.OrdinalIgnoreCase))
                    return dict;
            }
            return null;
        }

        private static XmlElement ValueOf(XmlElement dict, string key)
        {
            foreach (XmlElement k in dict.SelectNodes("key"))
            {
                if (k.InnerText == key)
                    return NextElement(k);
            }
            return null;
        }

        private static XmlElement NextElement(XmlNode node)
        {
            do node = node.NextSibling; while (node != null && !(node is XmlElement));
            return (XmlElement)node;
        }

        private string Get(string key)
        {
            XmlElement value = ValueOf(Find(Load()), key);
            if (value == null)
                return "";
            return value.Name == "true" || value.Name == "false" ? value.Name : value.InnerText;
        }

        private int GetInt(string key)
        {
            int i;
            return int.TryParse(Get(key), out i) ? i : 0;
        }

        private DateTime GetDate(string key)
        {
            DateTime d;
            return DateTime.TryParse(Get(key), out d) ? d : DateTime.MinValue;
        }

        /// <summary>
        /// Replaces the value of key (or adds the key) with a new element of the given kind.
        /// </summary>
        private void Set(string key, string kind, string text)
        {
            XmlDocument doc = Load();
            XmlElement dict = Find(doc);
            XmlElement value = doc.CreateElement(kind);
            if (text != null)
                value.InnerText = text;
            XmlElement old = ValueOf(dict, key);
            if (old != null)
            {
                dict.ReplaceChild(value, old);
            }
            else
            {
                XmlElement k = doc.CreateElement("key");
                k.InnerText = key;
                dict.AppendChild(k);
                dict.AppendChild(value);
            }
            doc.Save(file);
        }

        private void SetInt(string key, int value)
        {
            Set(key, "integer", value.ToString());
        }

        private void SetDate(string key, DateTime value)
        {
            Set(key, "date", value.ToUniversalTime().ToString("yyyy-MM-ddTHH:mm:ssZ"));
        }

        public string Name { get { return Get("Name"); } }
        public string Artist { get { return Get("Artist"); } }
        public string Album { get { return Get("Album"); } }
        public string Composer { get { return Get("Composer"); } }
        public string Genre { get { return Get("Genre"); } }
        public string Grouping { get { return Get("Grouping"); } }
        public string SortName { get { return Get("Sort Name"); } }
        public string SortArtist { get { return Get("Sort Artist"); } }
        public string AlbumArtist { get { return Get("Album Artist"); } }
        public string SortAlbumArtist { get { return Get("Sort Album Artist"); } }
        public string SortComposer { get { return Get("Sort Composer"); } }
        public string SortAlbum { get { return Get("Sort Album"); } }
        public bool Compilation { get { return Get("Compilation") == "true"; } }
        public int TrackNumber { get { return GetInt("Track Number"); } }
        public int DiscNumber { get { return GetInt("Disc Number"); } }
        public int Year { get { return GetInt("Year"); } }
        public DateTime DateAdded { get { return GetDate("Date Added"); } }
        public DateTime ModificationDate { get { return GetDate("Date Modified"); } }

        public int Rating { get { return GetInt("Rating"); } set { SetInt("Rating", value); } }
        public int PlayedCount { get { return GetInt("Play Count"); } set { SetInt("Play Count", value); } }
        public int SkippedCount { get { return GetInt("Skip Count"); } set { SetInt("Skip Count", value); } }
        public int TrackCount { get { return GetInt("Track Count"); } set { SetInt("Track Count", value); } }
        public DateTime PlayedDate { get { return GetDate("Play Date UTC"); } set { SetDate("Play Date UTC", value); } }
        public DateTime SkippedDate { get { return GetDate("Skip Date"); } set { SetDate("Skip Date", value); } }
        public bool Enabled { get { return Get("Disabled") != "true"; } set { Set("Disabled", value ? "false" : "true", null); } }
        public bool Unplayed { get { return PlayedCount == 0; } set { if (value) SetInt("Play Count", 0); } }

        /// <summary>
        /// Removes the track's key and dict from the library file.
        /// </summary>
        public void Delete()
        {
            XmlDocument doc = Load();
            XmlElement dict = Find(doc);
            XmlNode key = dict.PreviousSibling;
            while (!(key is XmlElement))
                key = key.PreviousSibling;
            dict.ParentNode.RemoveChild(key);
            dict.ParentNode.RemoveChild(dict);
            doc.Save(file);
        }
    }
}
