/*
 * Models an iTunes library as albums and tracks, and provides a job that removes tracks whose
 * files no longer exist. Track holds a snapshot of one track's metadata. It finds the live iTunes
 * COM track from its persistent ID only when first needed, and Update refreshes the snapshot from
 * it. Album groups Track objects added by the caller and derives its year, folder and play order
 * from them. TaskDead.Go scans MusicLibrary.AllTracks and records which files are missing,
 * remembering whether each drive root is reachable. It then deletes those tracks through COM,
 * first copying play statistics to a matching entry in TaskAdd.JustAdded when one exists, and
 * reports progress through TaskProgress. Abort may be called from another thread; it sets a flag
 * under a lock that both loops check on every iteration.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using System.Collections;
using System.Threading;

using iTunesLib;


using CustomControlLibrary;

namespace iTunesLibrary
{
    /// <summary>
    /// Grouping of tracks under one album key; the public fields are set by the constructor and
    /// Tracks is filled by the caller, so every derived member reflects whatever Tracks holds at
    /// the time of the call.
    /// </summary>
    public class Album
    {
        public string AlbumKey = "";
        public string ArtistKey = "";
        public string AlbumTitle = "";
        public string Artist = "";
        public string ArtistSort = "";
        public List<Track> Tracks = new List<Track>();
        /// <summary>
        /// "X" marks the root folder as not yet computed; RootFolder replaces it on first use and
        /// then returns the cached value.
        /// </summary>
        string rootFolder = "X";

        /// <summary>
        /// Every argument is trimmed, so a null argument throws NullReferenceException here.
        /// </summary>
        public Album(string albumKey, string artistKey, string artistSortName, string albumArtistName, string albumTitle)
        {

            AlbumKey = albumKey.Trim();
            ArtistKey = artistKey.Trim();
            ArtistSort = artistSortName.Trim();
            AlbumTitle = albumTitle.Trim();
            Artist = albumArtistName.Trim();
        }
        public string NewCoverFileName()
        {
            string filename = AlbumDataManager.tofilename(AlbumKey);
            // The folder is joined by plain concatenation, so coverFolder must already end with a
            // path separator for the result to be a file inside it.
            return string.Format("{0}{1}.jpg", AlbumDataManager.coverFolder, filename);
        }
        public string RootFolder()
        {
            // Computed once from the first track's directory; tracks added later never change it,
            // and calling this while Tracks is empty throws ArgumentOutOfRangeException.
            if (rootFolder == "X")
            {
                Track t = Tracks[0];
                rootFolder = Path.GetDirectoryName(t.Location);
            }
            return rootFolder;
        }
        public int Year
        {
            get
            {
                // Untitled albums report 0. Otherwise the result is the largest track year, e.g.
                // tracks from 1999, 2003 and 0 give 2003, and it is 0 when no track has a positive
                // year.
                if (AlbumTitle == "")
                    return 0;

                int year = 0;

                foreach (Track track in Tracks)
                {
                    if (track.Year > year)
                        year = track.Year;
                }

                return year;
            }
        }
        public Track[] SortedTracks
        {
            get
            {
                // The array is rebuilt on every read; the SortedList orders its string keys with
                // the default comparer, which sets the final track order.
                System.Collections.SortedList list = new SortedList();

                int position = 0;
                foreach (Track t in Tracks)
                {
                    position++;
                    try
                    {
                        int tn = t.TrackNumber;
                        int dn = t.DiscNumber;
                        if (tn == 0)
                            tn = 999;
                        if (dn == 0)
                            dn = 999;

                        // Key orders by disc then track with unnumbered ones (0 mapped to 999)
                        // last; position is appended so two tracks with equal disc, number and name still
                        // get distinct keys. Example: disc 1 track 7 "Intro" fourth in Tracks
                        // gives "001007Intro4".
                        list.Add(string.Format("{0:d3}{1:d3}{2}{3}", dn, tn, t.Name, position), t);
                    }
                    catch (Exception)
                    {
                        // Fallback key sorts after digit-led keys because 'z' follows digits in
                        // ordinal and culture order; position keeps it unique.
                        list.Add(string.Format("z_{0}", position), t);
                    }
                }


                // position counts every track, so the array always matches list size; a duplicate key
                // would throw out of Add and abort the getter, not shrink the array.
                Track[] tarray = new Track[position];
                // CopyTo writes the values in key order, so the array comes out sorted by disc,
                // then track number, then name.
                list.Values.CopyTo(tarray, 0);

                return tarray;
            }
        }
    }

    /// <summary>
    /// Snapshot of one track's metadata, captured at construction or by Update; setters change only
    /// the cached copy, except TrackCount, which also writes back to iTunes.
    /// </summary>
    public class Track
    {
        string _PID;
        string _name;
        string _nameSort;
        string _artist;
        string _artistSort;
        string _albumArtist;
        string _albumArtistSort;
        string _composer;
        string _composerSort;
        string _location;
        int _rating;
        string _genre;
        string _album;
        string _albumSort;
        string _grouping;
        int _totaltime;
        DateTime _dateadded;
        DateTime _datemodified;
        int _tracknumber;
        int _discnumber;
        int _year;
        int _trackcount;
        bool _compilation;
        int _playcount;

        /// <summary>
        /// COM handles for the same track, resolved on first access and cached afterwards.
        /// </summary>
        IITTrack _itrack;
        IITFileOrCDTrack _ftrack;

        public Track(string pid, string name, string nameSort,
            string artist, string artistSort,
            string albumArtist, string albumArtistSort,
            string composer, string composerSort,
            string location, int rating, string genre, string album, string albumSort, string grouping, int totaltime,
            DateTime dateadded, DateTime datemodified,
            int tracknumber, int trackcount, int discnumber, int year, bool compilation,
            int playcount)
        {
            _PID = pid;
            _name = name;
            _nameSort = nameSort;
            _artist = artist;
            _artistSort = artistSort;
            _albumArtist = albumArtist;
            _albumArtistSort = albumArtistSort;
            _composer = composer;
            _composerSort = composerSort;
            _location = location;
            _rating = rating;
            _genre = genre;
            _album = album;
            _albumSort = albumSort;
            _grouping = grouping;
            _totaltime = totaltime;
            _dateadded = dateadded;
            _datemodified = datemodified;
            _tracknumber = tracknumber;
            _trackcount = trackcount;
            _discnumber = discnumber;
            _year = year;
            _compilation = compilation;
            _playcount = playcount;

            // Null strings become "" so the sort properties below can fall back with a plain != ""
            // test.
            if (_name == null)
                _name = "";
            if (_nameSort == null)
                _nameSort = "";
            if (_artist == null)
                _artist = "";
            if (_artistSort == null)
                _artistSort = "";
            if (_albumArtist == null)
                _albumArtist = "";
            if (_albumArtistSort == null)
                _albumArtistSort = "";
            if (_composer == null)
                _composer = "";
            if (_composerSort == null)
                _composerSort = "";
            if (_location == null)
                _location = "";
            if (_genre == null)
                _genre = "";
            if (_album == null)
                _album = "";
            if (_albumSort == null)
                _albumSort = "";
            if (_grouping == null)
                _grouping = "";
        }

        public string PersistentID
        {
            get { return _PID; }
        }
        public string Artist
        {
            get { return _artist; }
        }
        public string ArtistSort
        {
            // Uses the sort artist when one is set, otherwise the display artist; the other *Sort
            // properties follow the same pattern.
            get { return _artistSort != "" ? _artistSort : _artist; }
        }
        public int Rating
        {
            get { return _rating; }
            set { _rating = value; }
        }
        public string Genre
        {
            get { return _genre; }
        }
        public string Album
        {
            get { return _album; }
        }
        public string AlbumSort
        {
            get { return _albumSort != "" ? _albumSort : _album; }
        }

        /// <summary>
        /// Builds the grouping key that Album uses. Examples: both values empty gives "NULL"; album
        /// empty gives MakeKey(artist)+"_SINGLES"; a compilation gives "VA_"+MakeKey(album), so
        /// compilations with the same title share a key whatever the artist; otherwise the result
        /// is MakeKey(artist)+"_"+MakeKey(album).
        /// </summary>
        public static string MakeAlbumKey(string artist, string album, bool compilation)
        {
            if (string.IsNullOrEmpty(album) && string.IsNullOrEmpty(artist))
            {

                return "NULL";
            }
            if (string.IsNullOrEmpty(album))
            {
                // singles
                return MusicLibrary.MakeKey(artist) + "_SINGLES";
            }
            if (compilation)
            {
                return "VA_" + MusicLibrary.MakeKey(album);
            }
            else
            {
                return MusicLibrary.MakeKey(artist) + "_" + MusicLibrary.MakeKey(album);
            }
        }
        public string AlbumKey
        {
            // Passes AlbumArtist, which falls back to Artist, so tracks without an album artist
            // still group under their track artist.
            get { return Track.MakeAlbumKey(AlbumArtist, this.Album, this.Compilation); }
        }

        public int TotalTime
        {
            get { return _totaltime; }
        }

        public bool Compilation
        {
            get { return _compilation; }
            set { _compilation = value; }
        }


        public string Name
        {
            get { return _name; }
        }
        public string NameSort
        {
            get { return _nameSort != "" ? _nameSort : _name; }
        }
        public string Composer
        {
            get { return _composer; }
        }
        public string ComposerSort
        {
            get { return _composerSort != "" ? _composerSort : _composer; }
        }

        public string Grouping
        {
            get { return _grouping; }
        }
        public string AlbumArtist
        {
            get { return (!string.IsNullOrEmpty(_albumArtist)) ? _albumArtist : _artist; }
        }
        public string AlbumArtistSort
        {
            // Falls back to the raw album artist, not to Artist, so this is "" when only the track
            // artist is set.
            get { return _albumArtistSort != "" ? _albumArtistSort : _albumArtist; }
        }
        public string Location
        {
            get { return _location; }
            set { _location = value; }
        }

        public DateTime DateAdded
        {
            get { return _dateadded; }
        }
        public DateTime DateModified
        {
            get { return _datemodified; }
            set { _datemodified = value; }
        }
        public int TrackNumber
        {
            get { return _tracknumber; }
        }
        public int TrackCount
        {
            get { return _trackcount; }
            // The cached value changes first, and any failure while writing to iTunes is
            // swallowed, so the snapshot and iTunes can then disagree.
            set
            {
                _trackcount = value;
                try
                {
                    ItunesTrack.TrackCount = value;
                }
                catch { }
            }
        }
        public int PlayCount
        {
            get { return _playcount; }
        }

        public int DiscNumber
        {
            get { return _discnumber; }
        }
        public int Year
        {
            get { return _year; }
        }
        public IITFileOrCDTrack ItunesFileTrack
        {
            get
            {
                // Stays null when the live track is not a file or CD track, and in that case the
                // cast is attempted again on every access.
                if (_ftrack == null)
                {
                    if (ItunesTrack != null)
                    {
                        if (ItunesTrack is IITFileOrCDTrack)
                        {
                            _ftrack = (IITFileOrCDTrack)ItunesTrack;
                        }
                    }
                }
                return _ftrack;
            }
        }
        public IITTrack ItunesTrack
        {
            get
            {
                // The persistent ID is split into the high and low 32-bit halves that the iTunes
                // lookup takes; the result is cached, and the setter can supply it directly.
                if (_itrack == null)
                {
                    int iHigh;
                    int iLow;

                    SDKInterface.SplitHex(this.PersistentID, out iHigh, out iLow);

                    _itrack = SDKInterface.ITUNESTRACKS.get_ItemByPersistentID(iHigh, iLow);
                }
                return _itrack;
            }
            set { _itrack = value; }
        }


        /// <summary>
        /// Copies every cached field from the live file track except persistent ID, location and
        /// total time; throws NullReferenceException when ItunesFileTrack is null. Values are
        /// assigned as returned, without the null-to-"" step the constructor performs.
        /// </summary>
        public void Update()
        {
            _name = ItunesFileTrack.Name;
            _nameSort = ItunesFileTrack.SortName;
            _artist = ItunesFileTrack.Artist;
            _artistSort = ItunesFileTrack.SortArtist;
            _albumArtist = ItunesFileTrack.AlbumArtist;
            _albumArtistSort = ItunesFileTrack.SortAlbumArtist;
            _composer = ItunesFileTrack.Composer;
            _composerSort = ItunesFileTrack.SortComposer;
            _rating = ItunesFileTrack.Rating;
            _genre = ItunesFileTrack.Genre;
            _album = ItunesFileTrack.Album;
            _albumSort = ItunesFileTrack.SortAlbum;
            _grouping = ItunesFileTrack.Grouping;
            _dateadded = ItunesFileTrack.DateAdded;
            _datemodified = ItunesFileTrack.ModificationDate;
            _tracknumber = ItunesFileTrack.TrackNumber;
            _trackcount = ItunesFileTrack.TrackCount;
            _discnumber = ItunesFileTrack.DiscNumber;
            _year = ItunesFileTrack.Year;
            _compilation = ItunesFileTrack.Compilation;
            _playcount = ItunesFileTrack.PlayedCount;
        }
    }

    /// <summary>
    /// Base for jobs that run synchronously in Go, report through TaskProgress and can be stopped
    /// from another thread with Abort.
    /// </summary>
    public abstract class Task
    {
        public SDKTaskCategory TaskCategory;
        /// <summary>
        /// abort is read and written under locker; isFinished is set once, at the end of Go.
        /// </summary>
        protected bool abort = false;
        protected bool isFinished = false;
        protected bool IsBackground = false;

        public abstract event TaskProgressHandler TaskProgress;

        protected readonly object locker = new object();

        protected Task(SDKTaskCategory _taskCategory, bool _background)
        {
            TaskCategory = _taskCategory;
            IsBackground = _background;

        }

        public abstract ProgressEventArgs Go();

        /// <summary>
        /// The flag is only checked at the top of each loop iteration in Go, so the current step
        /// completes before the stop takes effect.
        /// </summary>
        public void Abort()
        {
            lock (locker)
            {
                abort = true;
            }
        }

        public bool IsFinished
        {
            get { return isFinished; }
        }
    }

    public class TaskDead : Task
    {
        public override event TaskProgressHandler TaskProgress;
        /// <summary>
        /// Tracks found missing during the scan phase; the list is rebuilt on every call to Go.
        /// </summary>
        List<Track> deadTracks = null;

        public TaskDead(bool _background)
            : base(SDKTaskCategory.Delete, _background)
        {
        }





        public override ProgressEventArgs Go()
        {
            // Only background runs clear an earlier Abort; a foreground run that starts with abort
            // already set exits both loops at once and returns an Aborted result.
            if (IsBackground)
                lock (locker)
                {
                    abort = false;
                }

            LogDebug.WriteLine("DeadTracks");



            deadTracks = new List<Track>();

            // Maps each drive root to whether it answered, so each root is probed only once per
            // run, with a timeout of 200 passed to the probe.
            Hashtable health = new Hashtable();

            StringBuilder log = new StringBuilder();

            log.AppendLine("Log -- Dead Tracks\n");

            if (TaskProgress != null) // notify that the process just started
                TaskProgress.Invoke(this, new ProgressEventArgs(TaskProgressStatus.Building, 0, "Initiating"));




            int percent, prevpercent;
            percent = 0;
            prevpercent = 0;
            int counted = 0;
            foreach (Track t in MusicLibrary.AllTracks.Values)
            {
                #region Check deadlinks

                lock (locker)
                {
                    if (abort)
                        break;
                }

                counted++;

                FileInfo fi = new FileInfo(t.Location);
                string root = Path.GetPathRoot(t.Location);

                bool rootExists = false;

                if (health.Contains(root))
                    rootExists = (bool)health[root];

                else
                {
                    rootExists = GenericFunctions.DirectoryExistsTimeout(root, 200);
                    health[root] = rootExists;
                }

                // Tracks on an unreachable root are logged and never counted as dead, so a
                // disconnected drive does not cause mass deletion.
                if (!rootExists)
                {
                    log.AppendFormat("{0}\n. skipped since whole root folder {1} inaccessible (possibly temporarily).\n", t.Location, root);
                }
                else if (!File.Exists(t.Location))
                {
                    deadTracks.Add(t);
                }

                // Integer percent, e.g. 3 of 400 gives 0 and 4 of 400 gives 1; an event is raised
                // only when the value changes, which bounds the scan to about 101 events.
                percent = (counted * 100) / MusicLibrary.AllTracks.Count;
                if (percent != prevpercent)
                {
                    if (TaskProgress != null)
                        TaskProgress.Invoke(this, new ProgressEventArgs(TaskProgressStatus.Building, percent, "Scanning"));

                    prevpercent = percent;
                }
                // Yields the rest of the time slice to other threads between tracks.
                Thread.Sleep(0);
                #endregion
            }

            log.AppendFormat("{0} tracks scanned, {1} are dead links\n", counted, deadTracks.Count);

            if (TaskProgress != null && !abort)
                TaskProgress.Invoke(this, new ProgressEventArgs(TaskProgressStatus.Executing, 0, "Deleting dead links..."));


            counted = 0;
            percent = 0;
            int deletecount = 0;
            int movecount = 0;
            int errorcount = 0;

            foreach (Track t in deadTracks)
            {
                #region Remove Track
                lock (locker)
                {
                    if (abort)
                        break;
                }

                counted++;
                try
                {
                    // Waits while COM is disabled, reporting "Paused" every 500 ms; the abort flag
                    // is not checked here, so an Abort during the wait takes effect only once COM
                    // is enabled again.
                    while (!SDKInterface.IsCOMEnabled)
                    {
                        if (TaskProgress != null && !abort)
                            TaskProgress.Invoke(this, new ProgressEventArgs(TaskProgressStatus.Executing, percent, "Paused (COM Disabled)"));

                        Thread.Sleep(500);
                    }

                    IITFileOrCDTrack itrack = t.ItunesFileTrack;

                    // Key of artist (or composer when the artist is empty), album and name, used
                    // to find a re-added copy of this track in TaskAdd.JustAdded.
                    string key = MusicLibrary.MakeKey(itrack.Artist != "" ? itrack.Artist : itrack.Composer) + "_" + MusicLibrary.MakeKey(itrack.Album) + "_" + MusicLibrary.MakeKey(itrack.Name);

                    bool didMigrateDynamicData = false;
                    // Before the dead entry is deleted, its rating, play and skip counts and
                    // dates, unplayed state and enabled flag are copied to the new copy. A failure
                    // here is only logged, and the track is still deleted and logged as DEL.
                    if (TaskAdd.JustAdded.ContainsKey(key))
                    {
                        try
                        {
                            IITFileOrCDTrack newone = (IITFileOrCDTrack)TaskAdd.JustAdded[key];
                            newone.Rating = itrack.Rating;
                            newone.PlayedCount = itrack.PlayedCount;
                            newone.SkippedCount = itrack.SkippedCount;
                            newone.SkippedDate = itrack.SkippedDate;
                            newone.Unplayed = itrack.Unplayed;
                            newone.PlayedDate = itrack.PlayedDate;
                            newone.Enabled = itrack.Enabled;
                            didMigrateDynamicData = true;
                            movecount++;
                        }
                        catch (Exception ex)
                        {
                            LogDebug.WriteLine("Error migrating dynamic settings: {0}", ex.Message);
                        }
                    }

                    // Once iTunes deletes the track, its AllTracks entry, keyed by PathHashCode of
                    // the location, is removed too. An exception at any point in this block counts
                    // as an error and leaves the AllTracks entry in place.
                    t.ItunesFileTrack.Delete();

                    string pathKey = MusicLibrary.PathHashCode(t.Location);

                    if (MusicLibrary.AllTracks.ContainsKey(pathKey))
                        MusicLibrary.AllTracks.Remove(pathKey);

                    if (didMigrateDynamicData)
                        log.AppendFormat("MOVED: {0}\n", t.Location);

                    else
                        log.AppendFormat("DEL: {0}\n", t.Location);

                    deletecount++;
                }
                catch (Exception ex)
                {
                    errorcount++;
                    log.AppendFormat("ERROR: {0}\n", t.Location);
                    log.AppendFormat(". {0}\n", ex.Message);
                }

                // deadTracks.Count is at least 1 inside this loop, so the division cannot be by
                // zero.
                percent = (counted * 100) / deadTracks.Count;
                if (percent != prevpercent)
                {
                    if (TaskProgress != null)
                        TaskProgress.Invoke(this, new ProgressEventArgs(TaskProgressStatus.Executing, percent, string.Format("Deleted {0} of {1} dead links", counted, deadTracks.Count)));

                    prevpercent = percent;
                }
                Thread.Sleep(0);
                #endregion
            }

            // Outcome precedence: Aborted first, then errors, then nothing deleted, then
            // migrations, then a plain removal. The fourth argument works out to deletecount > 0
            // in every branch.
            string txt;
            ProgressEventArgs retVal;
            if (abort)
            {
                txt = string.Format("Aborted, removed {0} dead links.", deletecount);
                log.AppendLine("\n" + txt);
                // An aborted run reports the last progress percent rather than 100.
                retVal = new ProgressEventArgs(TaskProgressStatus.Aborted, percent, txt, deletecount > 0, log.ToString());

                if (TaskProgress != null)
                    TaskProgress.Invoke(this, retVal);
            }
            else if (errorcount > 0)
            {
                txt = string.Format("Removed {0} dead links, {1} errors", deletecount, errorcount);
                log.AppendLine("\n" + txt);
                retVal = new ProgressEventArgs(TaskProgressStatus.Complete, 100, txt, deletecount > 0, log.ToString());

                if (TaskProgress != null)
                    TaskProgress.Invoke(this, retVal);
            }
            else if (deletecount == 0)
            {
                txt = "No dead links detected.";
                log.AppendLine("\n" + txt);

                retVal = new ProgressEventArgs(TaskProgressStatus.Complete, 100, txt, false, log.ToString());
                if (TaskProgress != null)
                    TaskProgress.Invoke(this, retVal);
            }
            else if (movecount > 0)
            {
                txt = string.Format("Removed {0} dead links (moved dynamic data to {1} new tracks).", deletecount, movecount);
                log.AppendLine("\n" + txt);

                retVal = new ProgressEventArgs(TaskProgressStatus.Complete, 100, txt, true, log.ToString());
                if (TaskProgress != null)
                    TaskProgress.Invoke(this, retVal);
            }
            else
            {
                txt = string.Format("Removed {0} dead links.", deletecount);
                log.AppendLine("\n" + txt);

                retVal = new ProgressEventArgs(TaskProgressStatus.Complete, 100, txt, true, log.ToString());
                if (TaskProgress != null)
                    TaskProgress.Invoke(this, retVal);
            }


            LogDebug.WriteLine("DeadTracks Done");
            LogDebug.ShowTimings = false;

            // Set only after the final event is raised and never cleared, so it stays true for any
            // later run.
            isFinished = true;
            return retVal;
        }
    }
}
