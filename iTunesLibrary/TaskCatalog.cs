/*
 * Builds a music catalog from the whole track library: it groups every track into albums, can
 * fetch artist and album metadata and covers, writes the result as an XML file, then has
 * GenerateCatalog turn it into HTML. Go runs these stages in a fixed order: collate and sort
 * albums, an optional metadata pass that fills the reference database through AlbumDataManager,
 * then an XML pass that reads back what that pass stored. The option flags are set once in the
 * constructor and only read afterwards. Progress and the final result go to TaskProgress
 * subscribers, and a text log built in a StringBuilder travels with the final result. The abort
 * flag, checked under the base class lock, is polled per track or album so a run can stop between
 * items.
 */
using System;
using System.Text;
using System.IO;
using System.Xml;
using System.Drawing;
using System.Windows.Forms;
using System.Diagnostics;
using System.Threading;
using System.Runtime.CompilerServices;
using CustomControlLibrary;
using ITCParser;
using CatGen;

namespace iTunesLibrary
{
    /// <summary>
    /// A Task in the Catalog category whose single entry point is Go; each option is captured at
    /// construction, so changing the catalog's contents means building a new instance.
    /// </summary>
    public class TaskCatalog : Task
    {
        #region variables/properties
        /// <summary>
        /// Option flags, each copied from the matching constructor argument; Go and the XML writer
        /// test them to decide which lookups run and which elements are written.
        /// </summary>
        bool IncludeTracks;
        bool LookUpInfo;
        bool LookUpLocal;
        bool LookUpWeb;
        bool IncludeAlbumInfo;
        bool IncludeCovers;
        bool AutoOpen;
        bool IncludeArtistInfo;
        bool IncludeArtistImage;
        bool jsIndex;
        bool IncludeRatings;
        bool IncludeTrackNumbers;
        bool OneTrackPerLine;
        bool ShorterInfo;
        bool OptimiseForWeb;
        bool AjaxSearches;
        string title;
        string theme;
        #endregion
        
        /// <summary>
        /// Backing delegate for TaskProgress; Go checks it for null before each raise, so a run
        /// with no subscribers still completes normally.
        /// </summary>
        private TaskProgressHandler taskProgress;
        public override event TaskProgressHandler TaskProgress
        {
            // Synchronized accessors lock the instance, so subscribing and unsubscribing from
            // another thread cannot lose a handler while a run is in progress.
            [MethodImpl(MethodImplOptions.Synchronized)]
            add { taskProgress += value; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove { taskProgress -= value; }
        }

        /// <summary>
        /// Passes the Catalog category and the background flag to the base Task and stores every
        /// other argument in its field unchanged.
        /// </summary>
        public TaskCatalog(bool _background, bool _LookUpInfo, bool _LookUpLocal, bool _LookUpWeb, bool _IncludeAlbumInfo, bool _IncludeCovers, bool _AutoOpen,
                           bool _IncludeArtistInfo, bool _IncludeArtistImage, bool _jsIndex, bool _IncludeTracks, bool _IncludeRatings, bool _IncludeTrackNumbers,
                           bool _OneTrackPerLine, bool _ShorterInfo, bool _OptimiseForWeb, bool _AjaxSearches, string _title, string _theme)
            : base(SDKTaskCategory.Catalog, _background)
        {
            IncludeTracks = _IncludeTracks; LookUpInfo = _LookUpInfo; LookUpLocal = _LookUpLocal; LookUpWeb = _LookUpWeb; IncludeAlbumInfo = _IncludeAlbumInfo; IncludeCovers = _IncludeCovers; AutoOpen = _AutoOpen;
            IncludeArtistInfo = _IncludeArtistInfo; IncludeArtistImage = _IncludeArtistImage; jsIndex = _jsIndex; IncludeRatings = _IncludeRatings; IncludeTrackNumbers = _IncludeTrackNumbers;
            // isFinished starts false and is set true only at the very end of a successful pass
            // through Go.
            OneTrackPerLine = _OneTrackPerLine; ShorterInfo = _ShorterInfo; OptimiseForWeb = _OptimiseForWeb; AjaxSearches = _AjaxSearches; title = _title; theme = _theme; isFinished = false;
        }

        /// <summary>
        /// Runs the whole build synchronously and returns the final ProgressEventArgs, which
        /// carries a status, a message and the full text log; the same object is also raised as the
        /// last TaskProgress event.
        /// </summary>
        public override ProgressEventArgs Go()
        {
            // Only the abort reset depends on IsBackground; the statements after it on the same
            // line always run.
            if (IsBackground) lock (locker) abort = false; isFinished = false; int n = 0; int errors = 0; LogDebug.WriteLine("CATALOG");
            // last_artist starts as the sentinel "x", meaning no artist has been handled yet; both
            // album loops compare against it to notice when the artist changes. period is handed
            // to both last.fm lookups in the metadata pass.
            string last_artist = "x"; int period = LookUpInfo ? 30 : 999; StringBuilder sb = new StringBuilder(); sb.AppendLine("Log -- Build Catalog\n");
            if (taskProgress != null)
                taskProgress(this, new ProgressEventArgs(TaskProgressStatus.Building, "Collating Albums"));
            // The data manager is initialised before any cover, artist or album lookup, since both
            // later passes query it.
            AlbumDataManager.InitAlbumDataManager(); LogDebug.WriteLine("Initialised Data Manager");
            sb.AppendFormat(now() + "Collate albums\n");

            // The hierarchy used in this catalog is as follows:
            // Use the album artist, or when that is not available the artist
            // Within the artist, group albums by album title; tracks with no album title are tracks that are not part of an album (i.e. the "Singles" group).
            // Albums have tracks, tracks have names.            
            AlbumCollection ac = new AlbumCollection(); int pct = 0; int lastpct = 0; int count = 0;
            // Artist choice per track: a compilation always files under "Various Artists";
            // otherwise AlbumArtist is used, falling back to Artist, and if both are empty the
            // track files under "Null Artist". The sort name follows the same rule using the sort
            // fields.
            string variousArtists = "Various Artists"; string nullArtist = "Null Artist";
            string key_artist = ""; string key_album = ""; string key_artistsort = ""; string key_artistkey = "";
            foreach (Track t in MusicLibrary.AllTracks.Values)
            {
                // Checked before each track, so an abort leaves a partial collection that the
                // later passes still work through up to their own abort checks.
                lock (locker) { if (abort) break; }
                key_artist = ((t.Compilation) ? variousArtists : (string.IsNullOrEmpty(t.AlbumArtist)) ? t.Artist : t.AlbumArtist);
                if (string.IsNullOrEmpty(key_artist)) key_artist = nullArtist;
                key_artistsort = ((t.Compilation) ? variousArtists : (string.IsNullOrEmpty(t.AlbumArtistSort)) ? t.ArtistSort : t.AlbumArtistSort);
                if (string.IsNullOrEmpty(key_artistsort)) key_artistsort = nullArtist;
                key_artistkey = MusicLibrary.MakeKey(key_artistsort);
                key_album = t.AlbumKey;
                count++;
                // Albums are identified only by the track's AlbumKey; the first track seen for a
                // key supplies the album's artist, sort name and title, and later tracks with that
                // key are just appended.
                Album album = ac.FindByID(key_album);
                if (album == null)
                {
                    LogDebug.WriteLine("* REGISTER ALBUM [{0}]{1}", key_artistkey, key_album);
                    album = new Album(key_album, key_artistkey, key_artistsort, key_artist, t.Album);
                    ac.Add(album);
                }
                album.Tracks.Add(t);
                // Integer percentage; with 1000 tracks, track 250 gives 25. An event is raised
                // only when the value changes, so at most about 100 collation events are raised
                // however many tracks there are.
                pct = (count * 100) / MusicLibrary.AllTracks.Count;
                if (pct != lastpct) { if (taskProgress != null) taskProgress(this, new ProgressEventArgs(TaskProgressStatus.Building, pct, "Collating Albums")); lastpct = pct; }
                Thread.Sleep(0);
            }
            LogDebug.WriteLine("SORT ALBUM DATA");
            // The XML pass opens a new Artist element whenever ArtistKey differs from the previous
            // album's, so albums of one artist must be adjacent after this sort to share a single
            // element.
            ac.Sort(AlbumCollection.SortField.SortbyArtist);
            LogDebug.WriteLine("Collated&Sorted albums");
            sb.AppendFormat(now() + ". {0} albums collated\n", ac.Count);

            GenerateCatalog gen = new GenerateCatalog("iTLT", true, false, OptimiseForWeb);

            LogDebug.WriteLine("Initiated catalog");

            // >> RETRIEVE INFORMATION FROM LAST.FM
            if (LookUpInfo && !abort)
            {
                sb.AppendFormat(now() + "Metadata search (covers, biographies)\n");
                if (taskProgress != null && !abort) taskProgress(this, new ProgressEventArgs(TaskProgressStatus.Executing, "Phase 1: Searching for Artist/Album metadata"));
                count = 0; pct = 0; LogDebug.WriteLine("LOOP ALBUM DATA");
                // Metadata pass: each album's lookups run inside its own try, so a failure is
                // logged and counted and the loop moves on to the next album.
                foreach (Album a in ac)
                {
                    lock (locker) { if (abort) break; } count++;
                    string artistbio, artistbiofull, imagepath, imageURL;
                    try
                    {
                        // Artist data is fetched once per run of consecutive albums with the same
                        // ArtistKey, not once per album, and only when web lookups are enabled.
                        if (a.ArtistKey != last_artist && LookUpWeb)
                        {
                            if (IncludeArtistInfo || IncludeArtistImage)
                            {
                                LogDebug.WriteLine("ARTIST DATA FOR [{0}] {1}", a.ArtistKey, a.Artist);
                                if (AlbumDataManager.GetLastFMArtistData(a.Artist, out artistbio, out artistbiofull, out imagepath, out imageURL, period))
                                {
                                    sb.AppendFormat(now() + ". Got Artist data for {0} from last.fm\n", a.Artist);
                                }
                            }
                        }

                        // A cover is fetched only when CoverCached reports 0. Afterwards 2 is
                        // logged as coming from last.fm and 1 as local; any other value logs
                        // nothing.
                        if (IncludeCovers && AlbumDataManager.CoverCached(a) == 0)
                        {
                            LogDebug.WriteLine("ALBUM COVER FOR [{0}] {1}/{2}", a.AlbumKey, a.Artist, a.AlbumTitle);
                            AlbumDataManager.GetCover(a, true, false, LookUpLocal, LookUpLocal, "*cover* *front*", LookUpWeb);
                            int cached = AlbumDataManager.CoverCached(a);
                            if (cached == 2) sb.AppendFormat(now() + ". Got Album cover for {0}/{1} from last.fm\n", a.Artist, a.AlbumTitle);
                            else if (cached == 1) sb.AppendFormat(now() + ". Got Album cover for {0}/{1} from local resources\n", a.Artist, a.AlbumTitle);
                        }

                        if (IncludeAlbumInfo && LookUpWeb)
                        {
                            LogDebug.WriteLine("ALBUM INFO FOR [{0}] {1}/{2}", a.AlbumKey, a.Artist, a.AlbumTitle);
                            if (AlbumDataManager.GetLastFMAlbumData(a.Artist, a.AlbumTitle, a.AlbumKey, out artistbio, out artistbiofull, out imagepath, out imageURL, period))
                            {
                                sb.AppendFormat(now() + ". Got Album data for {0}/{1} from last.fm\n", a.Artist, a.AlbumTitle);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        errors++;
                        sb.AppendFormat("ERROR fetching artist/album metadata for: {0}\n", a.AlbumKey);
                        sb.AppendFormat(". {0}\n", ex.Message);
                    }

                    // Unlike collation, this pass raises a progress event for every album, with a
                    // count message such as "Processed 12 of 340 albums".
                    pct = (count * 100) / ac.Count;
                    if (taskProgress != null) taskProgress(this, new ProgressEventArgs(TaskProgressStatus.Executing, pct, string.Format("Processed {0} of {1} albums", count, ac.Count)));
                    lastpct = pct; last_artist = a.ArtistKey;
                    Thread.Sleep(0);
                }
                LogDebug.WriteLine("Done execute(1)");
                // Runs after the loop ends, including when it ended by abort, so lookups finished
                // before the abort are kept.
                AlbumDataManager.SaveReferenceDB();
                LogDebug.WriteLine("Saved reference database");
            }

            // >> GENERATE XML
            sb.AppendLine(now() + "Generate XML"); LogDebug.WriteLine("Generate XML");
            if (taskProgress != null && !abort) taskProgress(this, new ProgressEventArgs(TaskProgressStatus.Executing, (LookUpInfo ? "Phase 2: " : "") + "Building Catalog"));

            // Counters and the artist sentinel are reset because the XML pass walks the same
            // sorted collection from the start.
            count = 0; pct = 0; last_artist = "x";
            {
                string destPath = gen.XmlPath;
                // The writer's using block also encloses the HTML step, the auto-open and the
                // building of the result; an exception while creating the writer is outside every
                // per-album try and leaves isFinished false.
                using (XmlTextWriter w = new XmlTextWriter(destPath, Encoding.Default))
                {
                    w.Formatting = Formatting.Indented;
                    // Root element Catalog carries the title and whether a JavaScript index was
                    // requested.
                    w.WriteStartDocument(); w.WriteStartElement("Catalog"); w.WriteAttributeString("title", title); w.WriteAttributeString("indexed", jsIndex ? "Y" : "N");

                    n = 0;
                    foreach (Album a in ac)
                    {
                        // nestLevel counts the elements opened for this album, so the catch can
                        // close exactly those and keep the document balanced for the next album.
                        lock (locker) { if (abort) break; } count++; int nestLevel = 0;
                        try
                        {
                            if (a.ArtistKey != last_artist)
                            {
                                LogDebug.WriteLine(". Write Artist {0}", a.Artist);
                                string artistFolder = a.ArtistKey;
                                // Closes the previous artist's element before opening the next
                                // one; on the first artist the sentinel skips this.
                                if (last_artist != "x") w.WriteEndElement();
                                // not counted in nestLevel: a failed album leaves its artist open for the next ones
                                w.WriteStartElement("Artist");
                                // The group letter is the first character of the accent-stripped
                                // key, upper-cased, or "_" when it is not A to Z; a key starting
                                // with a digit goes to group "_". The id is that letter, "_", then
                                // the ArtistKey.
                                string grp = MusicLibrary.RemoveAccents(a.ArtistKey);
                                if (grp.ToUpper()[0] < 'A' || grp.ToUpper()[0] > 'Z') grp = "_";
                                w.WriteAttributeString("id", grp.ToUpper().Substring(0, 1) + "_" + artistFolder);
                                w.WriteAttributeString("sortname", a.ArtistSort);
                                w.WriteAttributeString("group", grp.ToUpper().Substring(0, 1));
                                if (artistFolder == "_VA_")
                                {
                                    w.WriteElementString("Name", "(various artists)");
                                }
                                else
                                {
                                    w.WriteElementString("Name", htEncode(a.Artist));
                                    if (IncludeArtistInfo || IncludeArtistImage)
                                    {
                                        string artistbio = "", artistbiofull = "", imagepath = "", weburl = "";
                                        // Artist details are read back from the reference database
                                        // filled by the metadata pass or by earlier runs; each
                                        // null column becomes an empty string.
                                        ReferenceDB.ArtistRow artistRow = AlbumDataManager.GetArtistData(a.ArtistKey);
                                        if (artistRow != null)
                                        {
                                            artistbio = artistRow.IsArtistSummaryNull() ? "" : artistRow.ArtistSummary;
                                            artistbiofull = artistRow.IsArtistInfoNull() ? "" : artistRow.ArtistInfo;
                                            imagepath = artistRow.IsWebPathNull() ? "" : artistRow.WebPath;
                                            weburl = artistRow.IsLastFMPageNull() ? "" : artistRow.LastFMPage;
                                        }

                                        // AjaxSearch marks an artist whose data was never checked
                                        // on last.fm (no row, or no last-checked value), and is
                                        // written only when both Ajax searches and the JavaScript
                                        // index are enabled.
                                        if (AjaxSearches && (IncludeArtistInfo || IncludeArtistImage) && jsIndex && (artistRow == null || artistRow.IsLastFMLastCheckedNull()))
                                            w.WriteElementString("AjaxSearch", "1");

                                        if (IncludeArtistInfo)
                                        {
                                            // The last.fm link is added to both texts only when a
                                            // page URL and a summary both exist.
                                            // WriteElementString escapes the markup, so it is
                                            // stored as text inside the element.
                                            if (weburl != "" && artistbio != "")
                                            {
                                                artistbio = artistbio + "<a class='lastFMLink' href='" + weburl + "'>last.fm</a>";
                                                artistbiofull = artistbiofull + "<a class='lastFMLink' href='" + weburl + "'>last.fm</a>";
                                            }
                                            if (artistbio != "" && !artistbio.Contains("This is an incorrect tag")) w.WriteElementString("Bio", htEncode(MakeParas(artistbio)));
                                            // The full biography is written only when it is more
                                            // than 20 characters longer than the summary; with a
                                            // 100-character summary, a 115-character full text is
                                            // dropped and a 121-character one is kept.
                                            if (!ShorterInfo && artistbiofull != "" && !artistbiofull.Contains("This is an incorrect tag") && artistbiofull.Length > artistbio.Length + 20)
                                                w.WriteElementString("FullBio", htEncode(MakeParas(artistbiofull)));
                                        }

                                        if (IncludeArtistImage && imagepath != "")
                                        {
                                            w.WriteElementString("Image", gen.imgUrl(imagepath));
                                        }
                                    }
                                }
                            }

                            {
                                LogDebug.WriteLine(". . Write Album {0}", a.AlbumKey);
                                w.WriteStartElement("Album"); nestLevel++;
                                // Tracks without an album title form the "(singles)" album, which
                                // never gets covers, summaries or an AjaxSearch flag.
                                if (a.AlbumTitle == "")
                                {
                                    w.WriteElementString("Name", "(singles)");
                                }
                                else
                                {
                                    w.WriteElementString("Name", htEncode(a.AlbumTitle));
                                }
                                if (a.Year > 0) w.WriteElementString("Year", a.Year.ToString());
                                if (a.AlbumTitle != "")
                                {
                                    if (IncludeAlbumInfo || IncludeCovers)
                                    {
                                        string albumsum = "", albuminfo = "", imgpath = "";
                                        string weburl = "";
                                        ReferenceDB.AlbumRow albumRow = AlbumDataManager.GetAlbumData(a.AlbumKey);
                                        if (albumRow != null)
                                        {
                                            albumsum = albumRow.IsAlbumSummaryNull() ? "" : albumRow.AlbumSummary;
                                            albuminfo = albumRow.IsAlbumInfoNull() ? "" : albumRow.AlbumInfo;
                                            imgpath = albumRow.IsImagePathNull() ? "" : albumRow.ImagePath;
                                            weburl = albumRow.IsLastFMPageNull() ? "" : albumRow.LastFMPage;
                                            // When no image path is stored locally, the album
                                            // row's web path is used as the cover source.
                                            if (imgpath == "" && !albumRow.IsWebPathNull() && albumRow.WebPath != "")
                                                imgpath = albumRow.WebPath;
                                        }
                                        // An album is marked for an Ajax search when it has no
                                        // row, was never checked on last.fm, or its cover search
                                        // is unset or false.
                                        if (AjaxSearches && (IncludeAlbumInfo || IncludeCovers) && jsIndex && (albumRow == null || albumRow.IsLastFMLastCheckedNull() || albumRow.IsCoverSearchedNull() || !albumRow.CoverSearched))
                                            w.WriteElementString("AjaxSearch", "1");

                                        if (IncludeCovers && imgpath != "")
                                        {
                                            w.WriteElementString("Image", gen.imgUrl(imgpath));
                                        }
                                        if (IncludeAlbumInfo)
                                        {
                                            if (weburl != "" && albumsum != "")
                                            {
                                                albumsum = albumsum + "<a class='lastFMLink' href='" + weburl + "'>last.fm</a>";
                                                albuminfo = albuminfo + "<a class='lastFMLink' href='" + weburl + "'>last.fm</a>";
                                            }
                                            if (albumsum != "") w.WriteElementString("Summary", htEncode(MakeParas(albumsum)));
                                            if (!ShorterInfo && albuminfo != "" && albuminfo.Length > albumsum.Length + 20)
                                                w.WriteElementString("FullSummary", htEncode(MakeParas(albuminfo)));
                                        }
                                    }
                                }
                                if (IncludeTracks)
                                {
                                    w.WriteStartElement("Tracks"); nestLevel++;
                                    string lastgrouping = "x";
                                    if (a.Tracks.Count != a.SortedTracks.Length) LogDebug.WriteLine("!");
                                    if (a.AlbumTitle == "Try" && a.Artist.Contains("123")) LogDebug.WriteLine("h");
                                    foreach (Track t in a.SortedTracks)
                                    {
                                        lock (locker) { if (abort) break; }
                                        // Sorted tracks are split into Grouping elements, and a
                                        // new one starts whenever the grouping value changes;
                                        // every track therefore sits inside some Grouping,
                                        // including tracks whose grouping is empty.
                                        if (t.Grouping != lastgrouping)
                                        {
                                            if (lastgrouping != "x") { w.WriteEndElement(); nestLevel--; }
                                            w.WriteStartElement("Grouping"); nestLevel++;
                                            w.WriteAttributeString("header", htEncode(t.Grouping));
                                        }
                                        w.WriteStartElement("Track"); nestLevel++;
                                        {
                                            if (IncludeTrackNumbers)
                                            {
                                                if (t.DiscNumber > 0) w.WriteElementString("DiscNumber", t.DiscNumber.ToString());
                                                if (t.TrackNumber > 0) w.WriteElementString("TrackNumber", t.TrackNumber.ToString());
                                            }
                                            w.WriteElementString("Name", htEncode(t.Name));
                                            // Ratings count 20 per star, with a half star when the
                                            // remainder is 10: a rating of 70 gives "***" plus an
                                            // encoded "½", and 80 gives "****".
                                            if (IncludeRatings && t.Rating > 0) w.WriteElementString("Rating", new string('*', t.Rating / 20) + ((t.Rating % 20) == 10 ? htEncode("½") : ""));
                                        }
                                        w.WriteEndElement(); nestLevel--;
                                        lastgrouping = t.Grouping;
                                    }
                                    // Closes the last open Grouping, then Tracks on the next line;
                                    // the sentinel means an album with no tracks closes only
                                    // Tracks.
                                    if (lastgrouping != "x") { w.WriteEndElement(); nestLevel--; }
                                    w.WriteEndElement(); nestLevel--;
                                }
                                // Closes Album. The Artist element stays open until the artist
                                // changes or the loop ends.
                                w.WriteEndElement(); nestLevel--;
                            }
                        }
                        catch (Exception ex)
                        {
                            for (int i = 0; i < nestLevel; i++) w.WriteEndElement();
                            sb.AppendFormat("ERROR: {0}\n", a.AlbumKey);
                            sb.AppendFormat(". {0}\n", ex.Message);
                            errors++;
                        }
                        pct = (count * 100) / ac.Count;
                        if (taskProgress != null) taskProgress(this, new ProgressEventArgs(TaskProgressStatus.Executing, pct, string.Format("Processed {0} of {1} albums", count, ac.Count)));
                        lastpct = pct; last_artist = a.ArtistKey;
                        // n is incremented even for albums that failed, so the final count
                        // includes them and errors is reported separately.
                        n++; Thread.Sleep(0);
                    }
                    LogDebug.WriteLine("Finish XML");
                    // Closes the last Artist element if any was opened, then the Catalog root.
                    if (last_artist != "x") w.WriteEndElement();
                    w.WriteEndElement();
                    w.WriteEndDocument();
                    w.Close();
                    LogDebug.WriteLine("Done execute(2)");

                    // HTML is generated only from a complete run; an aborted run still leaves the
                    // partial XML file on disk.
                    if (!abort)
                    {
                        sb.AppendLine(now() + "Transform XML to HTML");
                        if (taskProgress != null) taskProgress(this, new ProgressEventArgs(TaskProgressStatus.Executing, 99, OptimiseForWeb ? "Generating/Optimising HMTL..." : "Generating HTML"));
                        LogDebug.WriteLine("Generate HTML");
                        gen.ProcessXml(false, jsIndex, IncludeArtistImage, IncludeAlbumInfo, IncludeCovers, IncludeTracks, IncludeRatings, OneTrackPerLine, ShorterInfo, title, theme, true);
                    }

                    if (AutoOpen && !abort)
                    {
                        sb.AppendLine(now() + "Open " + Path.Combine(gen.CatalogFolder, "catalog.html"));
                        // Opens the generated page and then the catalog folder with their default
                        // shell handlers.
                        System.Diagnostics.Process.Start(Path.Combine(gen.CatalogFolder, "catalog.html"));
                        System.Diagnostics.Process.Start(gen.CatalogFolder);
                    }

                    ProgressEventArgs result;
                    // Result priority: abort first, then any errors from either pass, then an
                    // empty library, then success. With 40 albums and 2 failures the message is
                    // "Processed 40 albums, 2 errors" and the status is still Complete.
                    if (abort)
                    {
                        string abortMessage = "Aborted.";
                        sb.AppendLine("\n" + now() + abortMessage);
                        result = new ProgressEventArgs(TaskProgressStatus.Aborted, pct, abortMessage, false, sb.ToString()); if (taskProgress != null) taskProgress(this, result);
                    }
                    else if (errors > 0)
                    {
                        string message = string.Format("Processed {0} albums, {1} errors", n, errors);
                        sb.AppendLine("\n" + now() + message);
                        result = new ProgressEventArgs(TaskProgressStatus.Complete, 100, message, false, sb.ToString()); if (taskProgress != null) taskProgress(this, result);
                    }
                    else if (n == 0)
                    {
                        string message = "No albums processed.";
                        sb.AppendLine("\n" + now() + message);
                        result = new ProgressEventArgs(TaskProgressStatus.Complete, 100, message, false, sb.ToString()); if (taskProgress != null) taskProgress(this, result);
                    }
                    else
                    {
                        string message = string.Format("Processed {0} albums.", n);
                        sb.AppendLine("\n" + now() + message);
                        result = new ProgressEventArgs(TaskProgressStatus.Complete, 100, message, false, sb.ToString()); if (taskProgress != null) taskProgress(this, result);
                    }
                    LogDebug.WriteLine("Catalog Done"); isFinished = true;
                    return result;
                }
            }


        }

        /// <summary>
        /// Local wall-clock time in the long time format, in brackets, used to prefix log lines.
        /// </summary>
        private string now()
        {
            return "[" + DateTime.Now.ToLongTimeString() + "] ";
        }

        /// <summary>
        /// Each "\r" and "\n" becomes "&lt;br&gt;" separately, so a Windows line break "\r\n"
        /// produces two "&lt;br&gt;" tags.
        /// </summary>
        private string MakeParas(string content)
        {
            return (content.Replace("\n", "<br>").Replace("\r", "<br>"));
        }

        private string htEncode(string src)
        {
            return HTMLEncodeSpecialChars(src);
        }

        /// <summary>
        /// Characters above 127 become decimal references such as "&amp;#233;" for "é" and ASCII
        /// passes through unchanged; each UTF-16 code unit is handled on its own, so a character
        /// outside the Basic Multilingual Plane becomes two references.
        /// </summary>
        public string HTMLEncodeSpecialChars(string text)
        {
            StringBuilder sb = new StringBuilder();

            foreach (char c in text) {
                if (c > 127) {
                    // non-ASCII characters become numeric character references
                    sb.Append(string.Format("&#{0};", (int)c));
                } else {
                    sb.Append(c);
                }
            }

            return sb.ToString();
        }
    }
}
