/*
 * Loads a music library exported as an Apple property-list XML file into static in-memory tables:
 * a track table keyed by lower-cased file path, and two tables that map backslash-joined playlist
 * and playlist-folder paths to persistent IDs. SetMusicLibrary must run first, since it picks the
 * XML file and creates the culture used for date parsing. ParseXMLLibrary then reads the whole
 * document, hands each track dict to parseTrack and each playlist dict to parsePlaylist, and
 * finally calls BuildPlaylists to turn the collected playlist nodes into full paths. MakeKey and
 * RemoveAccents normalise names into comparison keys and do not touch the shared tables.
 */
using System;
using System.IO;
using System.Xml;
using System.Xml.XPath;
using System.Collections;
using CustomControlLibrary;
using System.Web;
using System.Globalization;


namespace iTunesLibrary
{
    /// <summary>
    /// All state is static and shared by every caller; the tables are filled by ParseXMLLibrary and
    /// nothing here clears them, so a second parse adds to what is already loaded.
    /// </summary>
    public static class MusicLibrary
    {
        /// <summary>
        /// Holds a parsed playlist or folder entry until BuildPlaylists resolves its full path;
        /// being a value type, each lookup from playlistNodes yields an unboxed copy.
        /// </summary>
        private struct playlistNode
        {
            public string PersistentID;
            public string Name;
            public bool IsFolder;
            /// <summary>
            /// Empty when the entry sits at the top level, which is where BuildPlaylists stops its
            /// walk up the parents.
            /// </summary>
            public string ParentPersistentID;

            public playlistNode(string pid, string name, bool isFolder, string parentPid)
            {
                this.PersistentID = pid;
                this.Name = name;
                this.IsFolder = isFolder;
                this.ParentPersistentID = parentPid;
            }
        }


        /// <summary>
        /// Created on demand by SetMusicLibrary under the all-users application data folder.
        /// </summary>
        public static readonly string appFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "iTunesUtilities");
        public static Hashtable AllTracks = new Hashtable();   // PathHashCode ->Track
        public static Hashtable PlaylistFolders = new Hashtable(); // PlayListName ->persistent id
        public static Hashtable Playlists = new Hashtable();  // PlayListName ->persistent id
        
        /// <summary>
        /// Filled by parsePlaylist with folders and plain playlists only, and read by
        /// BuildPlaylists to follow parent links.
        /// </summary>
        static Hashtable playlistNodes = new Hashtable(); // persistent id -> node

        private static FileInfo xmlFile;
        /// <summary>
        /// Set in SetMusicLibrary together with xmlFile, so that call has to come before
        /// ParseXMLLibrary.
        /// </summary>
        private static CultureInfo ukCulture;
        /// <summary>
        /// An empty string means the ID has not been found yet; the search loop in ParseXMLLibrary
        /// stops as soon as it is non-empty.
        /// </summary>
        static string libraryPersistentID = "";



        /// <summary>
        /// Chooses the library file: a non-empty path to an existing file is used as given, while
        /// an empty, null or missing path falls back to iTunes\iTunes Music Library.xml under the
        /// user's Music folder, whose existence is not checked here.
        /// </summary>
        public static void SetMusicLibrary(string xmlLocation)
        {
            if (!Directory.Exists(appFolder))
            {
                Directory.CreateDirectory(appFolder);
            }
            
            var xmlFileString = (xmlLocation != "" && File.Exists(xmlLocation)) ? xmlLocation :
                Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyMusic), "iTunes\\iTunes Music Library.xml");

            xmlFile = new FileInfo(xmlFileString);
            // en-GB formats are used for every date parsed in parseTrack.
            ukCulture = new CultureInfo("en-GB");
        }

        /// <summary>
        /// Returns the library's persistent ID read by ParseXMLLibrary, or an empty string before a
        /// parse or when the file has none.
        /// </summary>
        public static string LPID
        {
            get
            {
                return libraryPersistentID;
            }
        }

        /// <summary>
        /// Reads the library in three passes over one in-memory XPath document: the library ID from
        /// the root dict, tracks from the dicts nested two levels below it, and playlists from the
        /// dicts inside the root's array. A plist dict stores its entries as alternating key and
        /// value sibling elements, which is why the helpers step the child iterator once to read a
        /// key and again to reach its value.
        /// </summary>
        public static void ParseXMLLibrary()
        {
            LogDebug.WriteLine("ParseLibrary");
            XPathDocument xpDoc;
            // The whole file is loaded into the XPathDocument before the using block closes the
            // reader, so all navigation below works on memory only.
            using (XmlTextReader xr = new XmlTextReader(xmlFile.FullName))
            {
                // With no resolver, external resources such as a referenced DTD are not fetched
                // while loading.
                xr.XmlResolver = null;          // disable xml resolution

                LogDebug.WriteLine("pl1");
                xpDoc = new XPathDocument(xr);
            }
            LogDebug.WriteLine("pl2");
            XPathNavigator nav = xpDoc.CreateNavigator();
            LogDebug.WriteLine("pl3");
            XPathNodeIterator nodeIterator;
            XPathNodeIterator dictIterator;

            dictIterator = nav.Select("/plist/dict");
            while (dictIterator.MoveNext())
            {
                nodeIterator = dictIterator.Current.SelectChildren(XPathNodeType.All);
                while (nodeIterator.MoveNext())
                {
                    string name = nodeIterator.Current.Value;
                    // A key element is followed by its value element, so MoveNext lands on the ID
                    // itself; the break stops scanning the rest of the root dict.
                    if (name.Equals("Library Persistent ID") && nodeIterator.MoveNext())
                    {
                        libraryPersistentID = nodeIterator.Current.Value;
                        break;
                    }
                }
                // Only the first root dict that carries the ID is used.
                if (libraryPersistentID != "")
                {
                    break;
                }

            }

            // These are the per-track dicts inside the root's track dict; parseTrack catches its
            // own errors, so a bad track is logged and skipped, and the count below still includes
            // it.
            dictIterator = nav.Select("/plist/dict/dict/dict");
            LogDebug.WriteLine("pl4");
            int tracks = 0;
            while (dictIterator.MoveNext())
            {
                nodeIterator = dictIterator.Current.SelectChildren(XPathNodeType.All);
                parseTrack(nodeIterator);

                tracks++;
            }

            LogDebug.WriteLine(". {0} tracks", tracks);



            LogDebug.WriteLine("Parse playlists");
            // Playlist dicts sit in the array directly under the root dict.
            dictIterator = nav.Select("/plist/dict/array/dict");
            int playlists = 0;
            while (dictIterator.MoveNext())
            {
                nodeIterator = dictIterator.Current.SelectChildren(XPathNodeType.All);
                parsePlaylist(nodeIterator);

                playlists++;
            }

            // Runs only after every playlist dict is read, because resolving a path needs all
            // ancestor nodes to be in playlistNodes already.
            BuildPlaylists();
            
            LogDebug.WriteLine(". {0} playlists", playlists);

            LogDebug.WriteLine("End ParseLibrary");
        }

        /// <summary>
        /// Collects one track's fields from its key/value children and, if the track is usable,
        /// adds it to AllTracks. Fields absent from the dict keep their defaults: empty strings,
        /// zero numbers and DateTime.MinValue. Any exception other than a date parse error, such as
        /// a number too large for Int16 or a duplicate path, abandons this track only and is
        /// logged.
        /// </summary>
        private static void parseTrack(XPathNodeIterator nodeIterator)
        {
            try
            {

                String persistentID = "";
                // name and location start as null, unlike the other strings, so the final check
                // can tell a missing key apart from a present one.
                String name = null;
                String artist = "", albumArtist = "", sortAlbumArtist = "";
                string composer = "";
                string composerSortOrder = "";
                string sortName = "";
                string sortArtist = "";
                string location = null;
                short rating = 0;
                string genre = "";
                string album = "";
                string sortAlbum = "";
                string grouping = "";
                int length = 0;
                DateTime dateAdded = DateTime.MinValue;
                DateTime dateModified = DateTime.MinValue;
                short trackNumber = 0, trackCount = 0, discNumber = 0, year = 0;
                Boolean compilation = false;
                Boolean disabled = false;
                short playCount = 0;
                


                while (nodeIterator.MoveNext())
                {

                    string key = nodeIterator.Current.Value;
                    if ( key.Equals ("Track ID" ))
                    {
                        if ( nodeIterator.MoveNext ())
                        {
                            int.Parse(nodeIterator.Current.Value);
                        }
                    }
                    else if (key.Equals("Persistent ID"))
                    {

                        if (nodeIterator.MoveNext() )
                        {
                            persistentID=nodeIterator.Current.Value;
                        }
                    }
                    else if (key.Equals("Name"))
                    {

                        if (nodeIterator.MoveNext())
                        {
                            name = (nodeIterator.Current.Value);
                        }
                    }
                    else if (key.Equals("Sort Name"))
                    {

                        if (nodeIterator.MoveNext())
                        {
                            sortName = (nodeIterator.Current.Value);
                        }
                    }
                    else if (key.Equals("Album Artist"))
                    {

                        if (nodeIterator.MoveNext())
                        {
                            string s = nodeIterator.Current.Value;
                            if (s != "")
                            {
                                albumArtist = (s);
                            }
                        }
                    }
                    else if (key.Equals("Sort Album Artist"))
                    {
                        if (nodeIterator.MoveNext())
                        {
                            string s = nodeIterator.Current.Value;
                            if (s != "")
                            {
                                sortAlbumArtist = (s);
                            }
                        }
                    }
                    else if (key.Equals("Artist"))
                    {

                        if (nodeIterator.MoveNext())
                        {
                            artist = nodeIterator.Current.Value;
                        }
                    }
                    else if (key.Equals("Sort Artist"))
                    {

                        if (nodeIterator.MoveNext())
                        {
                            sortArtist = nodeIterator.Current.Value;
                        }
                    }
                    else if (key.Equals("Location"))
                    {
                        if (nodeIterator.MoveNext())
                        {
                            location = nodeIterator.Current.Value;

                            location = location.Replace("file://localhost//", "//");
                            location = location.Replace("file://localhost/", String.Empty);

                            // UrlDecode turns '+' into a space, so literal plus signs are hidden
                            // behind a marker and restored at the end; for example
                            // 'C:/My%20Music/A+B.mp3' decodes to 'C:/My Music/A+B.mp3'.
                            location = location.Replace("+", "<PLUS>");

                            location = HttpUtility.UrlDecode(location);

                            
                            // remove trailing slash...
                            if (location.Length > 0 && location[location.Length - 1] == '/')
                            {
                                location = location.Substring(0, location.Length - 1);
                            }

                            // With a backslash separator, 'C:/My Music/A+B.mp3' ends as 'C:\My
                            // Music\A+B.mp3' and '//srv/m/a.mp3' becomes the UNC path
                            // '\\srv\m\a.mp3'.
                            location = location.Replace('/', Path.DirectorySeparatorChar);
                            
                            location = location.Replace("<PLUS>", "+");
                        }
                    }
                    else if (key.Equals("Rating"))
                    {

                        if (nodeIterator.MoveNext())
                        {
                            // Int16.Parse throws on a non-numeric or out-of-range value, which
                            // ends parsing of this whole track through the outer catch; the other
                            // Int16 fields behave the same way.
                            rating = Int16.Parse(nodeIterator.Current.Value);
                        }
                    }
                    else if (key.Equals("Total Time"))
                    {
                        if (nodeIterator.MoveNext())
                        {
                            // Integer division drops the remainder: 215999 ms gives 215 seconds.
                            length = Int32.Parse(nodeIterator.Current.Value) / 1000; // convert into seconds from ms
                        }
                    }
                    else if (key.Equals("Genre"))
                    {
                        if (nodeIterator.MoveNext())
                        {
                            genre = nodeIterator.Current.Value;
                        }
                    }
                    else if (key.Equals("Grouping"))
                    {
                        if (nodeIterator.MoveNext())
                        {
                            grouping = nodeIterator.Current.Value;
                        }
                    }
                    else if (key.Equals("Comments"))
                    {
                        if (nodeIterator.MoveNext())
                        {
                            string comment = nodeIterator.Current.Value;
                        }
                    }
                    else if (key.Equals("Album"))
                    {
                        if (nodeIterator.MoveNext())
                        {                            
                            album = nodeIterator.Current.Value;
                        }
                    }
                    else if (key.Equals("Sort Album"))
                    {
                        if (nodeIterator.MoveNext())
                        {
                            sortAlbum = nodeIterator.Current.Value;
                            
                        }
                    }
                    else if (key.Equals("Composer"))
                    {
                        if (nodeIterator.MoveNext())
                        {
                            composer = nodeIterator.Current.Value;
                        }
                    }
                    else if (key.Equals("Sort Composer"))
                    {
                        if (nodeIterator.MoveNext())
                        {
                            composerSortOrder = nodeIterator.Current.Value;
                        }
                    }
                    else if (key.Equals("Track Number"))
                    {
                        if (nodeIterator.MoveNext())
                        {
                            trackNumber = Int16.Parse(nodeIterator.Current.Value);
                        }
                    }
                    else if (key.Equals("Track Count"))
                    {
                        if (nodeIterator.MoveNext())
                        {
                            trackCount = Int16.Parse(nodeIterator.Current.Value);
                        }
                    }
                    else if (key.Equals("Disc Number"))
                    {
                        if (nodeIterator.MoveNext())
                        {
                            discNumber = Int16.Parse(nodeIterator.Current.Value);
                        }
                    }
                    else if (key.Equals("Disc Count"))
                    {
                        if (nodeIterator.MoveNext())
                        {
                            Int16.Parse(nodeIterator.Current.Value);
                        }
                    }
                    else if (key.Equals("Year"))
                    {
                        if (nodeIterator.MoveNext())
                        {
                            year = Int16.Parse(nodeIterator.Current.Value);
                        }
                    }
                    else if (key.Equals("Date Added"))
                    {
                        if (nodeIterator.MoveNext())
                        {
                            try
                            {
                                // A date that fails to parse is logged and the field stays
                                // DateTime.MinValue, while the rest of the track is still read.
                                dateAdded = DateTime.Parse(nodeIterator.Current.Value, ukCulture.DateTimeFormat);
                            }
                            catch (Exception ex)
                            {
                                LogDebug.WriteLine("ERROR on decoding date added: " + ex.Message);
                            }

                        }
                    }
                    else if (key.Equals("Date Modified"))
                    {
                        if (nodeIterator.MoveNext())
                        {
                            try
                            {
                                dateModified = DateTime.Parse(nodeIterator.Current.Value, ukCulture.DateTimeFormat);
                            }
                            catch (Exception ex)
                            {
                                LogDebug.WriteLine("ERROR on decoding date modified: " + ex.Message);
                            }

                        }
                    } else if (key.Equals ("Compilation"))
                    {
                        if (nodeIterator.MoveNext())
                        {
                            try
                            {
                                // In a plist a boolean is an empty element named true or false, so
                                // the element's name rather than its text is parsed; any other
                                // name leaves the flag false.
                                compilation = Boolean.Parse(nodeIterator.Current.Name);
                            } catch
                            {
                                compilation = false;
                            }
                        }
                    }
                    else if (key.Equals("Disabled"))
                    {
                        if (nodeIterator.MoveNext())
                        {
                            try
                            {
                                disabled = Boolean.Parse(nodeIterator.Current.Name);
                            }
                            catch
                            {
                                disabled = false;
                            }
                        }
                    } else if (key.Equals("Play Count"))
                    {
                        if (nodeIterator.MoveNext())
                        {
                            playCount = Int16.Parse(nodeIterator.Current.Value);
                        }
                    } else if (key.Equals ("Play Date UTC"))
                    {
                        if (nodeIterator.MoveNext())
                        {
                            try
                            {
                                DateTime.Parse(nodeIterator.Current.Value, ukCulture.DateTimeFormat);                                
                            }
                            catch (Exception ex)
                            {
                                LogDebug.WriteLine("ERROR on decoding date added: " + ex.Message);
                            }

                        }
                    }

                }

                // A track is kept only with a name and a non-empty location and when not disabled;
                // locations starting with http: are left out, so every key in AllTracks comes from
                // a file path.
                if (name != null && location != null && !disabled  && location != "" && !location.StartsWith("http:"))
                {
                    var t = new Track(persistentID, name, sortName, artist, sortArtist, albumArtist, sortAlbumArtist, composer, composerSortOrder, location, rating, genre, album, sortAlbum, grouping, length, dateAdded, dateModified, trackNumber, trackCount, discNumber, year, compilation, playCount);

                    // Hashtable.Add throws on a key already present, so a second track with the
                    // same lower-cased path goes to the catch below and is dropped, leaving the
                    // first in place.
                    AllTracks.Add(PathHashCode(location), t);
                }
            }
            catch (Exception ex)
            {
                // Logging has its own try so a failure while logging cannot escape into the track
                // loop.
                try
                {
                    LogDebug.WriteLine("ERROR on track: " + ex.Message);
                    LogDebug.WriteLine(". TRACE:" + ex.StackTrace);
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// Reads one playlist dict and records it in playlistNodes when it is a folder or a plain
        /// playlist; a dict with a non-zero Distinguished Kind or any key starting with 'Smart ' is
        /// only logged.
        /// </summary>
        private static void parsePlaylist(XPathNodeIterator nodeIterator)
        {
           

            int playlistID = -1;
            int distinguishedKind = 0;
            string playlistName = "";
            string playlistPersistentID = "";
            string playlistParent = "";
            bool isPlaylistFolder = false;
            bool smartPlaylist = false;

            

            while (nodeIterator.MoveNext())
            {
                
                string element = nodeIterator.Current.Name;
                // Only key elements are examined, so value elements reached by the outer loop are
                // passed over instead of being taken for keys; this is also why a Smart key's
                // value needs no explicit skip.
                if (element.Equals("key"))
                {
                    // parse the key tag
                    string key = nodeIterator.Current.Value;
                    if (key.Equals("Name"))
                    {
                        if (nodeIterator.MoveNext())
                        {
                            playlistName = nodeIterator.Current.Value;
                        }
                    }
                    else if (key.Equals("Playlist ID"))
                    {
                        if (nodeIterator.MoveNext())
                        {
                            playlistID = Int32.Parse(nodeIterator.Current.Value);
                        }
                    }
                    else if (key.Equals("Distinguished Kind"))
                    {
                        if (nodeIterator.MoveNext())
                        {
                            distinguishedKind = Int32.Parse(nodeIterator.Current.Value);
                        }
                    }
                    else if (key.Equals("Playlist Persistent ID"))
                    {
                        if (nodeIterator.MoveNext())
                        {
                            playlistPersistentID = nodeIterator.Current.Value;
                        }
                    }
                    else if (key.Equals("Parent Persistent ID"))
                    {
                        if (nodeIterator.MoveNext())
                        {
                            playlistParent = nodeIterator.Current.Value;
                        }
                    }
                    else if (key.Equals("Folder"))
                    {
                        if (nodeIterator.MoveNext())
                        {
                            // As with the track flags, the value is a true or false element, so
                            // its name is what gets parsed.
                            isPlaylistFolder = Boolean.Parse(nodeIterator.Current.Name);
                        }
                    } else if (key.StartsWith("Smart "))
                    {
                        // smart playlist;
                        smartPlaylist = true;
                    }
                }

            }

            // A dict without a Playlist ID is ignored entirely. Folders are kept whatever their
            // kind or smart keys, so the parent chains of the playlists inside them stay complete.
            if (playlistID != -1 && playlistName != null)
            {
                if (isPlaylistFolder)
                {
                    LogDebug.WriteLine(". playlist folder#{0} name={1} pid={2} par={3}", PlaylistFolders.Count, playlistName, playlistPersistentID, playlistParent);
                    // Hashtable.Add throws if this persistent ID is already present; nothing in
                    // this method catches it, so the exception leaves ParseXMLLibrary.
                    playlistNodes.Add(playlistPersistentID, new playlistNode(playlistPersistentID, playlistName, isPlaylistFolder, playlistParent));
                }
                else if (distinguishedKind == 0 && !smartPlaylist)
                {
                    LogDebug.WriteLine(". playlist#{0} name={1} pid={2} par={3}", Playlists.Count, playlistName, playlistPersistentID, playlistParent);
                    playlistNodes.Add(playlistPersistentID, new playlistNode(playlistPersistentID, playlistName,isPlaylistFolder,playlistParent));
                }
                else
                {
                    LogDebug.WriteLine(". skipped playlist id={0} name={1} pid={2} par={3} folder={4} smart={5} kind={6}", playlistID, playlistName, playlistPersistentID, playlistParent, isPlaylistFolder, smartPlaylist, distinguishedKind);
                }
            }

        }

        /// <summary>
        /// Turns each stored node into its full path by walking ParentPersistentID links up to a
        /// top-level node, prefixing each ancestor's name and a backslash: a playlist 'Rock' in
        /// folder 'Genres' inside folder 'Music' becomes 'Music\Genres\Rock'. Folders go to
        /// PlaylistFolders and playlists to Playlists, each mapping the path to the node's own
        /// persistent ID.
        /// </summary>
        private static void BuildPlaylists()
        {
            // go through all nodes - getting the full name of each
            foreach (DictionaryEntry n in playlistNodes)
            {
                string pid = n.Key.ToString();

                var currentNode = (playlistNode)n.Value;
                // isFolder, name and pid are taken before the walk because currentNode is replaced
                // by each ancestor in turn.
                var isFolder = currentNode.IsFolder;
                var name = currentNode.Name;
                while (!string.IsNullOrEmpty(currentNode.ParentPersistentID))
                {
                    currentNode = (playlistNode)playlistNodes[currentNode.ParentPersistentID];
                    name = currentNode.Name + "\\" + name;
                }

                if (isFolder)
                {
                    // When two entries resolve to the same path only the first one met is
                    // registered, and Hashtable enumeration order decides which that is.
                    if (!PlaylistFolders.ContainsKey(name))
                    {
                        PlaylistFolders.Add(name, pid);
                        LogDebug.WriteLine("REGISTER PLAYLIST FOLDER {0} -> {1}", name, pid);
                    }
                }
                else
                {
                    if (!Playlists.ContainsKey(name))
                    {
                        Playlists.Add(name, pid);
                        LogDebug.WriteLine("REGISTER PLAYLIST {0} -> {1}", name, pid);
                    }
                }
            }
            

        }

        /// <summary>
        /// Key used for AllTracks: the path lower-cased with the current culture, so paths
        /// differing only in letter case share one entry, e.g. 'C:\Music\A.mp3' and
        /// 'c:\music\a.MP3'.
        /// </summary>
        public static string PathHashCode ( string path)
        {
            return path.ToLower();
        }

        /// <summary>
        /// Builds a comparison key by upper-casing, dropping double and single quotes and a leading
        /// 'THE ', spelling ' &amp; ' as ' AND ', stripping accents and then keeping only
        /// characters with codes 48 to 57 and 64 to 90, that is digits, '@' and A to Z. Example:
        /// 'The Beatles &amp; Co' becomes 'BEATLESANDCO'.
        /// </summary>
        public static string MakeKey(string name)
        {
            string s = "";
            if (name == "")
            {
                // An empty name maps to the fixed key _VA_.
                s = "_VA_";
            }
            else
            {
                string s1 = name.ToUpper().Replace("\"","").Replace("'","").Trim(' ').TrimEnd (' ');
                if (s1.Contains(" & "))
                {
                    s1 = s1.Replace(" & ", " AND ");
                }
                // Length over 6 means at least three characters follow 'THE ', so a short name
                // such as 'The XX' keeps its article and becomes 'THEXX'.
                if (s1.ToUpper().StartsWith("THE ") && s1.Length > 6)
                {
                    s1 = s1.Substring(4);
                }
                // Accents are removed after upper-casing, so 'BJÖRK' becomes 'BJORK' and all of it
                // passes the filter.
                s1 = RemoveAccents(s1);
                foreach (char c in s1)
                {
                    var code = (int)c;
                    if ((code >= 64 && code <= 90) || (code >= 48 && code <= 57))
                    {
                        s += c;
                    }
                }
            }
            // When no character survives the filter, as with '!!!' or a name in a non-Latin
            // script, the key falls back to '_' plus the upper-cased name with '!' and '?' spelled
            // out: '!!!' gives '_PLINGPLINGPLING'.
            if (s == "")
            {
                s = "_" + name.ToUpper().Replace("!", "PLING").Replace("?", "QRY");
            }
            return s;
        }


        /// <summary>
        /// Compatibility decomposition splits a letter such as 'é' into 'e' plus a combining
        /// accent; encoding to ASCII with an empty replacement fallback then drops every non-ASCII
        /// character, so 'café' becomes 'cafe' and characters with no ASCII base vanish entirely.
        /// </summary>
        public static string RemoveAccents(string input)
        {
            var normalizedString = input.Normalize(System.Text.NormalizationForm.FormKD);
            System.Text.Encoding removal = System.Text.Encoding.GetEncoding(System.Text.Encoding.ASCII.CodePage,
                                             new System.Text.EncoderReplacementFallback(""),
                                             new System.Text.DecoderReplacementFallback(""));
            byte[] bytes = removal.GetBytes(normalizedString);
            return System.Text.Encoding.ASCII.GetString(bytes);
        }
    }

}
