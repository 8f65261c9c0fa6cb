/*
 * Finds and caches album cover art and last.fm text, backed by a ReferenceDB dataset kept as XML
 * in a shared folder. InitAlbumDataManager must run first: it sets the folders and loads the
 * dataset that every lookup reads through the static ReferenceDatabase. GetCover checks the local
 * cover file and any saved web path, then can search the iTunes artwork cache, the album's folder
 * and last.fm, caching a found image and recording the search. The public GetLastFM*Data methods
 * serve fresh enough rows from the dataset or call the private web helpers and write results back;
 * SaveReferenceDB persists pending edits.
 */
using System;
using System.IO;
using System.Drawing;
using System.Web;
using System.Xml;
using ITCParser;

using CustomControlLibrary;

namespace iTunesLibrary {
    public class AlbumDataManager {

        public static ReferenceDB ReferenceDatabase = null;
        /// <summary>
        /// Set by LoadReferenceDB; every save writes to this path.
        /// </summary>
        public static string cacheLocation = "";
        public static string sharedRootFolder = "";
        public static string coverFolder = "";

        /// <summary>
        /// sharedRootFolder is computed only while still empty, so a caller may preset it; the
        /// dataset is likewise loaded only once.
        /// </summary>
        public static void InitAlbumDataManager() {
            if (sharedRootFolder == "") {
                sharedRootFolder = SharedRootFolder("iTLT");
            }
            // The trailing separator keeps coverFolder a folder path, so later combines append
            // file names inside it; Image.Save gets this path as it is, so no backslash on Mono.
            coverFolder = Path.Combine(sharedRootFolder, "CoverCache" + Path.DirectorySeparatorChar);
            if (ReferenceDatabase == null) {
                LoadReferenceDB();
            }
            if (!Directory.Exists(coverFolder)) {
                Directory.CreateDirectory(coverFolder);
            }
        }

        /// <summary>
        /// On first run the Reference folder is created and an empty dataset is written at once, so
        /// the XML file exists. Otherwise a missing file leaves an empty dataset, and an unreadable
        /// file is replaced by a fresh empty one, so startup does not fail on a bad cache. The
        /// closing AcceptChanges marks all loaded rows unchanged, so an unforced save writes
        /// nothing until a row is added or edited.
        /// </summary>
        public static void LoadReferenceDB() {
            // read ReferenceDatabase from Cache file
            string refFolder = Path.Combine(sharedRootFolder, "Reference");
            cacheLocation = Path.Combine(refFolder, "Reference.xml");
            if (!Directory.Exists(refFolder)) {
                Directory.CreateDirectory(refFolder);
                ReferenceDatabase = new ReferenceDB();
                ReferenceDatabase.WriteXml(cacheLocation);
            } else {
                try {
                    ReferenceDatabase = new ReferenceDB();
                    if (File.Exists(cacheLocation)) {
                        ReferenceDatabase.ReadXml(cacheLocation);
                    }
                } catch {
                    ReferenceDatabase = new ReferenceDB();
                }
            }
            ReferenceDatabase.AcceptChanges();
        }

        public static void SaveReferenceDB() {
            SaveReferenceDB(false);
        }

        /// <summary>
        /// Writes only when forced or when GetChanges reports pending edits, then calls
        /// AcceptChanges so the next unforced call is skipped until new edits arrive. A failed
        /// write is swallowed before AcceptChanges runs, so the changes stay pending for the next
        /// attempt.
        /// </summary>
        public static void SaveReferenceDB(bool force) {
            // save ReferenceDatabase
            try {
                if (force || ReferenceDatabase.GetChanges() != null) {
                    ReferenceDatabase.WriteXml(cacheLocation);
                    ReferenceDatabase.AcceptChanges();
                }
            } catch (Exception) {
            }
        }
        

        /// <summary>
        /// Reads CommonMusic from the machine's Shell Folders registry key and, when that value is
        /// empty, falls back to the current user's My Music folder; the rootName folder under it is
        /// created if missing and returned.
        /// </summary>
        public static string SharedRootFolder(string rootName) {
            Microsoft.Win32.RegistryKey myShellFolders =
            Microsoft.Win32.Registry.LocalMachine.OpenSubKey(
                @"SOFTWARE\Microsoft\Windows\CurrentVersion\Explorer\Shell Folders");
            object myShared = Microsoft.Win32.Registry.GetValue(myShellFolders.Name, "CommonMusic", "");
            myShellFolders.Close();
            
            // "c:\\Users\\Public\\Music\\" + rootName:
            string root = "";
            if (myShared.ToString() == "")   // used to be "DefaultMusic" before Win7
                root = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyMusic), rootName);
            else
                root = Path.Combine(myShared.ToString(), rootName);
            if (!Directory.Exists(root)) {
                Directory.CreateDirectory(root);
            }
            return root;
        }

        /// <summary>
        /// Sent only with the album.getinfo request; the artist request does not use it.
        /// </summary>
        const string api_key = "YOUR_LASTFM_API_KEY";

        /// <summary>
        /// Returns the status code GetCover switches on: 1 when the cover file already exists, 2
        /// when the dataset holds a non-empty WebPath, -1 when a search was recorded but no web
        /// path saved, 0 when nothing is known. The checks run in that order, so a local file wins
        /// over a saved URL.
        /// </summary>
        public static int CoverCached(Album a) {
            string newCoverFile = a.NewCoverFileName();
            if (File.Exists(newCoverFile)) {
                return 1;
            }

            ReferenceDB.AlbumRow r = ReferenceDatabase.Album.FindByAlbumKey(a.AlbumKey);

            if (r != null && !r.IsWebPathNull() && r.WebPath != "") {
                // found url for album cover cached from lastfm
                return 2;
            }

            if (r != null && !r.IsCoverSearchedNull() && r.CoverSearched) {
                return -1;
            }
            
            return 0;
        }
        

        /// <summary>
        /// Replaces characters not allowed in Windows file names, plus apostrophe and '#', with '_'
        /// and removes NUL characters; for example "AC/DC: Live?" becomes "AC_DC_ Live_".
        /// </summary>
        public static string tofilename(string fromFile) {
            return fromFile.Replace('\\', '_').Replace('/', '_').Replace(':', '_').Replace('*', '_').Replace('?', '_')
                .Replace('"', '_').Replace('<', '_').Replace('>', '_').Replace('|', '_').Replace('\'', '_').Replace('#', '_')
                .Replace("\0", "");
        }
        static ExistsClass ec = new ExistsClass();

        /// <summary>
        /// With lookupArt false no search runs, so this returns only what is already known: the
        /// cached file path, the saved web path, or null.
        /// </summary>
        public static string GetCover(Album a) {
            return GetCover(a, false, false, false, false, "", false);
        }
        
        /// <summary>
        /// get cover image file for the album of the track
        /// </summary>
        /// <param name="a"></param>
        /// <remarks>
        /// looks for cover art in the following order:
        ///  itunes art folder, song folder art, the online album art store (lastfm)
        /// </remarks>
        public static string GetCover(Album a, bool lookupArt, bool retryIfPreviouslyNotFound, 
            bool LookInItunesFirst, bool LookInSongFolder, string fileSpec, bool webSearch) {
            try {
                bool getCover = true;
                // 1 and 2 return at once; -1 searches again only when retryIfPreviouslyNotFound is
                // set; 0 leaves getCover true.
                int i = CoverCached(a);
                if (i == 1) {
                    getCover = false;  // cached
                    return a.NewCoverFileName();
                }
                if (i == -1) {
                    getCover = retryIfPreviouslyNotFound;
                } else if (i == 2) {
                    getCover = false;  // found web path of previously cached folder
                    return ReferenceDatabase.Album.FindByAlbumKey(a.AlbumKey).WebPath;
                }

                Image im = null;
                string webPath = "";
                bool found = false;
                string imagePath = "";
                string songFolderFile = "";
                if (lookupArt) {
                    if (getCover) {
                        LogDebug.WriteLine("GetCover {0}", a.AlbumKey);
                        if (!found) {
                            // find cover image in iTunes folders
                            if (LookInItunesFirst) {
                                // Artwork sits under the library folder in Album
                                // Artwork\Cache\<library persistent ID>, below three nested
                                // folders chosen from each track's persistent ID.
                                string itunesfolder = Path.GetDirectoryName(SDKInterface.ITUNESAPPCLASS.LibraryXMLPath);
                                string lpid = MusicLibrary.LPID;
                                string coverCacheRoot = Path.Combine(Path.Combine(Path.Combine(itunesfolder, @"Album Artwork"), @"Cache"), lpid);
                                if (Directory.Exists(coverCacheRoot)) {
                                    foreach (Track t in a.Tracks) {
                                        string persistentID = t.PersistentID;
                                        // The 14th, 15th and 16th hex digits pick the folders,
                                        // last digit outermost: an ID ending "A3F" gives dir1 10,
                                        // dir2 3, dir3 15 and the path 15\03\10. A shorter or
                                        // non-hex ID throws, and the outer catch turns that into a
                                        // null result.
                                        string x = persistentID.Substring(13, 1);
                                        string y = persistentID.Substring(14, 1);
                                        string z = persistentID.Substring(15, 1);
                                        int dir1 = Convert.ToInt32(x, 16);
                                        int dir2 = Convert.ToInt32(y, 16);
                                        int dir3 = Convert.ToInt32(z, 16);
                                        string parent = Path.Combine(Path.Combine(Path.Combine(coverCacheRoot, dir3.ToString("00")), dir2.ToString("00")), dir1.ToString("00"));
                                        string fileName = Path.Combine(parent, lpid + "-" + persistentID + ".itc");
                                        if (!File.Exists(fileName)) {
                                            // The .itc name is tried first and .itc2 only when it
                                            // is absent.
                                            fileName = Path.Combine(parent, lpid + "-" + persistentID + ".itc2");
                                        }
                                        if (File.Exists(fileName)) {
                                            LogDebug.WriteLine(". FOUND in iTunes coverflow {0}", fileName);
                                            // The loop stops at the first track that has an
                                            // artwork file even if decoding it fails; im then
                                            // stays null and found false, so the later sources are
                                            // still tried.
                                            try {
                                                im = ITCFile.GetImage(fileName);
                                                found = true;
                                                break;
                                            } catch (Exception) {
                                                im = null; 
                                                break;
                                            }
                                        }
                                    }
                                    // cover art was not found in the iTunes coverflow folder
                                    if (im == null) {
                                        LogDebug.WriteLine(". not found in iTunes coverflow");
                                    }
                                } else {
                                    LogDebug.WriteLine(". skip search in iTunes coverflow");
                                }
                            }
                        }

                        if (LookInSongFolder) {
                            // Needs a non-empty album title and fileSpec; fileSpec holds
                            // space-separated patterns that scanForCover tries in order against
                            // the album's root folder.
                            if (!found && a.AlbumTitle != "" && fileSpec != "") {
                                // now look in song folder
                                try {
                                    string path = a.RootFolder();
                                    DirectoryInfo di = new DirectoryInfo(path);
                                    FileInfo fi = scanForCover(di, fileSpec);
                                    if (fi != null) {
                                        im = Imaging.FromFile(fi.FullName);
                                        songFolderFile = fi.FullName;
                                        LogDebug.WriteLine(". FOUND in song folder {0}", fi.FullName);
                                        found = true;
                                    }
                                    if (im == null) {
                                        LogDebug.WriteLine(". not found in song folder {0}", path);
                                    }
                                } catch (Exception e) {
                                    LogDebug.WriteLine(". song folder search error: " + e.Message);
                                }
                            }
                        }
                        if (webSearch) {
                            // webPath is still empty here, so this runs whenever no image was
                            // loaded; an album with no title asks for the artist's image instead.
                            if (im == null && webPath == "") {
                                if (getCover) {
                                    try {
                                        string summary = "", info = "", imageUrl = "", page = "";
                                        if (a.AlbumTitle == "") {
                                            GetLastFMArtistData(a.Artist, out summary, out info, out imageUrl, out page);
                                        } else {
                                            GetLastFMAlbumData(a.Artist, a.AlbumTitle, out summary, out info, out imageUrl, out page);
                                        }
                                        if (!String.IsNullOrEmpty(imageUrl)) {
                                            webPath = imageUrl;
                                            found = true;
                                            LogDebug.WriteLine(". FOUND in last.FM: {0}", webPath);
                                        }
                                        if (!found) {
                                            LogDebug.WriteLine(". not found on last.fm");
                                        }
                                    } catch (Exception e) {
                                        LogDebug.WriteLine(". last.fm search error: {0}", e.Message);
                                    }
                                }
                            }
                        }
                        // A loaded image is saved to the cover cache and then disposed; imagePath
                        // stays "" if CacheImage cannot write it.
                        if (im != null) {
                            if (found) {
                                LogDebug.WriteLine("Cache found image");
                                imagePath = CacheImage(a, im, songFolderFile);
                            }
                            im.Dispose();
                        }

                        // post to ReferenceDatabase
                        ReferenceDB.AlbumRow r = ReferenceDatabase.Album.FindByAlbumKey(a.AlbumKey);
                        // The row is written even when nothing was found, setting CoverSearched so
                        // later calls get -1 from CoverCached and skip the search unless a retry
                        // is requested. An existing row keeps any non-empty WebPath and ImagePath
                        // it already had.
                        if (r == null) {
                            // add new datarow for Album

                            // remove threadAbortException and Null Reference Exception
                            // re: adding a row while enumerating
                            // contention getting record to insert
                            try {
                                // A failed insert, such as a key just added by another thread, is
                                // ignored, so the search result for this call is not recorded.
                                ReferenceDB.AlbumRow newRow = ReferenceDatabase.Album.NewAlbumRow();
                                newRow.AlbumKey = a.AlbumKey;
                                newRow.WebPath = webPath;
                                newRow.ImagePath = imagePath;
                                newRow.CoverSearched = true;
                                ReferenceDatabase.Album.AddAlbumRow(newRow);
                            } catch (Exception) {
                                // this most likely occurred because the main thread is trying
                                // to use the same key so ignore
                            }
                        } else {
                            if (r.IsWebPathNull() || r.WebPath == "") {
                                r.WebPath = webPath;
                            }
                            if (r.IsImagePathNull() || r.ImagePath == "") {
                                r.ImagePath = imagePath;
                            }
                            r.CoverSearched = true;
                        }
                    }
                }


                // as needed, load general album cover image from file
                if (found && im != null) {
                    // A loaded image yields the path from CacheImage, which is "" if saving
                    // failed; a last.fm hit yields its image URL; anything else gives null.
                    return imagePath;
                }

                if (found && webPath != "") {
                    return webPath;
                }
                return null;
            } catch (System.Threading.ThreadAbortException e) {
                // Thread aborts are passed on; every other exception in the search becomes a null
                // result.
                throw e;
            } catch (Exception) {
                // shouldn't happen
                return null;
            }
        }


        /// <summary>
        /// get cover information from database for the album
        /// </summary>
        public static ReferenceDB.AlbumRow GetAlbumData(string albumKey) {
            return ReferenceDatabase.Album.FindByAlbumKey(albumKey);
        }

        /// <summary>
        /// get cover information from database for the album
        /// </summary>
        public static ReferenceDB.ArtistRow GetArtistData(string artistKey) {
            // "VARIOUSARTISTS" and "" return null without querying the Artist table.
            if (artistKey == "VARIOUSARTISTS" || artistKey == "") {
                return null;
            }
            return ReferenceDatabase.Artist.FindByArtistKey(artistKey);
        }

        /// <summary>
        /// Writes the cover to the album's NewCoverFileName and returns that path, or "" when image is
        /// null or every write fails.
        /// </summary>
        public static string CacheImage(Album a, Image image, string copyFromLocalImage) {
            try {
                string path = a.NewCoverFileName();
                if (image == null) return "";

                try {
                    if (File.Exists(path)) {
                        File.Delete(path);
                    }
                    // A source ending in ".jpg" is copied byte for byte; any other source,
                    // including names ending ".jpeg" or ".JPG", is re-encoded from the decoded
                    // image as JPEG.
                    if (!String.IsNullOrEmpty(copyFromLocalImage) && copyFromLocalImage.EndsWith(".jpg")) {
                        File.Copy(copyFromLocalImage, path, true);
                    } else {
                        image.Save(path, System.Drawing.Imaging.ImageFormat.Jpeg);
                    }
                    return path;
                } catch (Exception) {
                    // for some reason, can no longer save to file using the file path
                    // (this seems to happen under heavy threading usage of gdi+)
                    // save using stream instead
                    using (FileStream fs = new FileStream(path, FileMode.OpenOrCreate)) {
                        // Any failure in this stream fallback reaches the outer catch, which
                        // returns "".
                        image.Save(fs, System.Drawing.Imaging.ImageFormat.Jpeg);
                        fs.Close();
                    }
                    return path;
                }
            } catch (Exception) {
                return "";
            }
        }

        /// <summary>
        /// save LastFM Album data to database, and also retrieve from database if found
        /// </summary>
        /// <returns>true if refreshed from NetWork</returns>
        public static bool GetLastFMAlbumData(string Artist, string Album, string AlbumKey,
            out string summary, out string info, out string imageUrl, out string page,
            int getFromCacheIfLessThanNDaysOld) {

            bool webCalled = false;
            bool fromCache = false;

            summary = "";
            info = "";
            imageUrl = "";
            page = "";
            ReferenceDB.AlbumRow a = ReferenceDatabase.Album.FindByAlbumKey(AlbumKey);
            // getFromCacheIfLessThanNDaysOld: 0 or less always calls the web; 1 to 998 uses the
            // row when LastFMLastChecked is newer than that many days; 999 or more uses any
            // checked row and never calls the web, so with no usable row every output stays "".
            // Example: 7 with a row checked 3 days ago returns cached text; checked 10 days ago
            // calls last.fm.
            if (getFromCacheIfLessThanNDaysOld > 0 && a != null && !a.IsLastFMLastCheckedNull()) {
                // try to return from cache
                if (getFromCacheIfLessThanNDaysOld >=999 || a.LastFMLastChecked > DateTime.Now.AddDays(-getFromCacheIfLessThanNDaysOld)) {
                    // return from cache
                    summary = a.IsAlbumSummaryNull() ? "" : a.AlbumSummary;
                    info = a.IsAlbumInfoNull() ? "" : a.AlbumInfo;
                    imageUrl = a.IsWebPathNull() ? "" : a.WebPath;
                    page = a.IsLastFMPageNull() ? "" : a.LastFMPage;
                    fromCache = true;
                }
            }
            // do web call and update database
            if (!fromCache && getFromCacheIfLessThanNDaysOld < 999) {
                // Even after a failed request the row's LastFMLastChecked is stamped with the
                // current time below, so the day window also spaces out retries while offline.
                try {
                    // remove threadAbortException
                    GetLastFMAlbumData(Artist, Album, out summary, out info, out imageUrl, out page);
                    webCalled = true;
                } catch (System.Threading.ThreadAbortException e) {
                    throw e;
                } catch (Exception) {
                    // stay silent on cache built since web offline is common
                }
                // save to database
                if (a != null) {
                    // update row
                    if (summary != "") a.AlbumSummary = summary;
                    // Only non-empty results overwrite existing columns, so earlier text survives
                    // an empty or failed response.
                    if (info != "") a.AlbumInfo = info;
                    if (imageUrl != "") a.WebPath = imageUrl;
                    if (page != "") a.LastFMPage = page;
                    a.LastFMLastChecked = DateTime.Now;
                } else {
                    // add new datarow for Album
                    try {
                        ReferenceDB.AlbumRow newRow = ReferenceDatabase.Album.NewAlbumRow();
                        newRow.AlbumKey = AlbumKey; 
                        newRow.AlbumSummary = summary;
                        newRow.AlbumInfo = info;
                        newRow.WebPath = imageUrl;
                        newRow.LastFMPage = page;
                        newRow.LastFMLastChecked = DateTime.Now;
                        ReferenceDatabase.Album.AddAlbumRow(newRow);
                    } catch (Exception) {
                        // this most likely occurred because the main thread is trying
                        // to use the same key so ignore
                    }
                }
            }
            // Trimming runs on cached and fresh text alike, so both reach callers in the same
            // form.
            summary = trimEnd(summary); 
            info = trimEnd(info);
            return webCalled;
        }

        /// <summary>
        /// helper to not have db referenced via executing thread
        /// </summary>
        private static void GetLastFMAlbumData(string artistName, string albumName, out string albumSummary, out string albumInfo, out string imageUrl, out string page) {
            // Artist and album names are URL-encoded into the album.getinfo query; an empty
            // response leaves all four outputs "".
            string request = string.Format("http://ws.audioscrobbler.com/2.0/?method=album.getinfo&artist={0}&album={1}&api_key={2}",
                HttpUtility.UrlEncode(artistName), HttpUtility.UrlEncode(albumName), api_key);
            string xmlcontents = WebStuff.GetWebContent(request);
            albumInfo = "";
            albumSummary = "";
            imageUrl = "";
            page = "";
            if (xmlcontents != "") {
                XmlDataDocument xd = new XmlDataDocument();
                // With no resolver, LoadXml does not fetch external DTDs or entities named in the
                // response.
                xd.XmlResolver = null;
                xd.LoadXml(xmlcontents);
                // The first summary, content and url elements anywhere in the response are taken,
                // in document order.
                XmlNodeList xnl = xd.GetElementsByTagName("summary");
                if (xnl.Count > 0) {
                    albumSummary = xnl[0].InnerText;
                }

                xnl = xd.GetElementsByTagName("content");
                if (xnl.Count > 0) {
                    albumInfo = xnl[0].InnerText;
                }

                xnl = xd.GetElementsByTagName("image");
                // The third image element is used when there is one.
                if (xnl.Count > 2) {
                    imageUrl = xnl[2].InnerText;
                }

                xnl = xd.GetElementsByTagName("url");
                if (xnl.Count > 0) {
                    page = xnl[0].InnerText;
                }
            }
            albumInfo = trimEnd(albumInfo); 
            albumSummary = trimEnd(albumSummary);
        }
        /// <summary>
        /// save LastFM Artist data to database, and also retrieve from database if found
        /// </summary>
        /// <returns>true if refreshed from NetWork</returns>
        public static bool GetLastFMArtistData(string artistName,
            out string summary, out string info, out string imageUrl, out string page,
            int getFromCacheIfLessThanNDaysOld) {

            bool webCalled = false;
            bool fromCache = false;
            string artistKey = iTunesLibrary.MusicLibrary.MakeKey(artistName);

            summary = "";
            info = "";
            imageUrl = "";
            page = "";
            // These names return false with empty outputs before any dataset or web access.
            if (artistName == "Various Artists" || artistName == "") {
                return webCalled;
            }
            ReferenceDB.ArtistRow a = ReferenceDatabase.Artist.FindByArtistKey(artistKey);
            // Same cache rules as the album variant: 999 or more reads any checked row and never
            // calls the web, 0 or less always calls it.
            if (getFromCacheIfLessThanNDaysOld > 0 && a != null && !a.IsLastFMLastCheckedNull()) {
                // try to return from cache
                if (getFromCacheIfLessThanNDaysOld >= 999 || a.LastFMLastChecked > DateTime.Now.AddDays(-getFromCacheIfLessThanNDaysOld)) {
                    // return from cache
                    summary = a.IsArtistSummaryNull() ? "" : a.ArtistSummary;
                    info = a.IsArtistInfoNull() ? "" : a.ArtistInfo;
                    imageUrl = a.IsWebPathNull() ? "" : a.WebPath;
                    page = a.IsLastFMPageNull() ? "" : a.LastFMPage;
                    fromCache = true;
                }
            }
            // do web call and update database
            if (!fromCache && getFromCacheIfLessThanNDaysOld < 999) {
                try {
                    // remove threadAbortException
                    GetLastFMArtistData(artistName, out summary, out info, out imageUrl, out page);
                    webCalled = true;
                } catch (System.Threading.ThreadAbortException e) {
                    throw e;
                } catch (Exception) {
                    // stay silent on cache built since web offline is common
                }
                // save to database
                if (a != null) {
                    // update row
                    if (summary != "") a.ArtistSummary = summary;
                    if (info != "") a.ArtistInfo = info;
                    if (imageUrl != "") a.WebPath = imageUrl;
                    if (page != "") a.LastFMPage = page;
                    // As with albums, the check time is stamped even when the request failed.
                    a.LastFMLastChecked = DateTime.Now;
                } else {
                    // add new datarow for Artist
                    try {
                        ReferenceDB.ArtistRow newRow = ReferenceDatabase.Artist.NewArtistRow();
                        // ArtistName is stored only when the row is created; an existing row keeps
                        // its name.
                        newRow.ArtistKey = artistKey; newRow.ArtistName = artistName;
                        newRow.ArtistSummary = summary;
                        newRow.ArtistInfo = info;
                        newRow.WebPath = imageUrl;
                        newRow.LastFMPage = page;
                        newRow.LastFMLastChecked = DateTime.Now;
                        ReferenceDatabase.Artist.AddArtistRow(newRow);
                    } catch (Exception) {
                        // this most likely occurred because the main thread is trying
                        // to use the same key so ignore
                    }
                }
            }
            summary = trimEnd(summary);
            info = trimEnd(info);
            return webCalled;
        }
        /// <summary>
        /// Cuts from the last "User-contributed text " onward, then strips trailing spaces and line
        /// breaks; "Great album.\n User-contributed text is available" becomes "Great album.".
        /// </summary>
        private static string trimEnd(string info) {
            string result = info;
            int i = result.LastIndexOf("User-contributed text ");
            if (i > -1) {
                result = result.Substring(0, i);
            }
            result = result.TrimEnd(' ', '\n', '\r');
            return result;
        }
        /// <summary>
        /// helper to not have db referenced in executing thread
        /// </summary>

        private static void GetLastFMArtistData(string artistName, out string artistSummary, out string artistInfo, out string imageUrl, out string page) {
            LogDebug.WriteLine(". GetLastFMArtistData {0}", artistName);
            if (artistName == "Various Artists" || artistName == "") {
                artistSummary = "";
                artistInfo = "";
                imageUrl = "";
                page = "";
                return;
            }
            // This request uses the artist/<name>/info.xml path with no API key; " & " becomes "
            // and " and any remaining '&' becomes '+', with no other encoding of the name.
            string request = string.Format("http://ws.audioscrobbler.com/2.0/artist/{0}/info.xml",
                artistName.Replace(" & ", " and ").Replace("&", "+"));
            string referredTo = "";
            string xmlcontents = WebStuff.GetWebContent(request);
            artistInfo = "";
            artistSummary = "";
            imageUrl = "";
            page = "";
            if (xmlcontents != "") {
                XmlDataDocument xd = new XmlDataDocument();
                xd.XmlResolver = null;
                xd.LoadXml(xmlcontents);
                XmlNodeList xnl = xd.GetElementsByTagName("summary");
                if (xnl.Count > 0) {
                    artistSummary = xnl[0].InnerText;
                }
                xnl = xd.GetElementsByTagName("content");
                if (xnl.Count > 0) {
                    artistInfo = xnl[0].InnerText;
                }
                xnl = xd.GetElementsByTagName("url");
                if (xnl.Count > 0) {
                    page = xnl[0].InnerText;
                }

                // link INCORRECT TAG
                if (artistSummary.ToUpper().Contains("INCORRECT TAG") && artistSummary.Contains("<a href=\"")) {
                    // go to redirect instead
                    int i = artistSummary.IndexOf("<a href=\"");
                    // A summary marked as an incorrect tag carries a link; the last '/'-separated
                    // segment of that link becomes referredTo, so a link ending
                    // ".../music/Some+Artist" yields "Some+Artist". j > 1 requires the closing
                    // quote beyond the first character.
                    int j = artistSummary.Substring(i + 10).IndexOf("\"");
                    if (j > 1) {
                        string url = artistSummary.Substring(i + 10, j);
                        string[] urls = url.Split('/');
                        referredTo = urls[urls.Length - 1];
                    }
                }
                if (!String.IsNullOrEmpty(referredTo)) {
                    // The referred artist's result replaces every output, page included, and the
                    // third image element is read only when no redirect is followed.
                    GetLastFMArtistData(referredTo, out artistSummary, out artistInfo, out imageUrl, out page);

                } else {
                    xnl = xd.GetElementsByTagName("image");
                    if (xnl.Count > 2) {
                        imageUrl = xnl[2].InnerText;
                    }
                }
            }
            artistSummary = trimEnd(artistSummary);
            artistInfo = trimEnd(artistInfo);
            LogDebug.WriteLine(". got LastFMArtistData");
        }

        /// <summary>
        /// Patterns are tried in order and the first match wins, so "folder.* cover.jpg" prefers
        /// any folder image over cover.jpg.
        /// </summary>
        private static FileInfo scanForCover(DirectoryInfo di, string fileSpec) {
            if (ec.DirectoryExists(di.FullName)) {
                foreach (string searchPattern in fileSpec.Split(' ')) {
                    if (!String.IsNullOrEmpty(searchPattern.Trim())) {
                        FileInfo fi = firstImageFile(di, searchPattern.Trim());
                        if (fi != null) return fi;
                    }
                }
            }
            return null;
        }
        private static FileInfo firstImageFile(DirectoryInfo di, string searchPattern) {
            if (!di.Exists) {
                return null;
            }
            // A pattern ending ".*" is expanded to .png, .jpg, .jpeg and .gif in that priority;
            // any other pattern goes to GetFiles unchanged. Only the top directory is searched,
            // and the first file GetFiles returns is used.
            if (searchPattern.EndsWith(".*")) {
                FileInfo[] fis = di.GetFiles(searchPattern.Replace(".*", ".png"), SearchOption.TopDirectoryOnly);
                if (fis.Length > 0) {
                    return fis[0];
                }
                fis = di.GetFiles(searchPattern.Replace(".*", ".jpg"), SearchOption.TopDirectoryOnly);
                if (fis.Length > 0) {
                    return fis[0];
                }
                fis = di.GetFiles(searchPattern.Replace(".*", ".jpeg"), SearchOption.TopDirectoryOnly);
                if (fis.Length > 0) {
                    return fis[0];
                }
                fis = di.GetFiles(searchPattern.Replace(".*", ".gif"), SearchOption.TopDirectoryOnly);
                if (fis.Length > 0) {
                    return fis[0];
                }
                return null;
            }
            FileInfo[] fis1 = di.GetFiles(searchPattern, SearchOption.TopDirectoryOnly);
            if (fis1.Length > 0) {
                return fis1[0];
            }
            return null;
        }


    }
}
