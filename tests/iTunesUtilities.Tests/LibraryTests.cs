/*
 * Checks the library model that is loaded from a player XML file. The tests cover removing tracks
 * whose files are gone, finding album covers, parsing tracks and playlist folders, building keys,
 * sorting, and making file names. Most tests write a library with TestLibrary into their own
 * temporary folder, load it into the static MusicLibrary, and then work through AlbumDataManager,
 * TaskDead or Album. Each test uses new persistent IDs and names, so rows and files left in the
 * shared static state by other tests cannot match.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Text;
using iTunesLibrary;
using Xunit;

namespace iTunesUtilities.Tests
{
    public class LibraryTests
    {
        [Fact]
        public void RemoveDeadTracksDeletesMissingFilesThroughThePlayer()
        {
            string folder = TestLibrary.NewFolder();
            string kept = Path.Combine(folder, "kept.mp3");
            File.WriteAllText(kept, "x");
            // Three cases: a file that exists, a missing file in an existing folder, and a path on
            // drive Q:.
            string pidKept = TestLibrary.NewPid(), pidDead = TestLibrary.NewPid(), pidOffline = TestLibrary.NewPid();
            string file = TestLibrary.Write(folder, TestLibrary.NewPid(), new[] {
                TestLibrary.Track(pidKept, "Kept", "A", "B", TestLibrary.Url(kept)),
                TestLibrary.Track(pidDead, "Dead", "A", "B", TestLibrary.Url(Path.Combine(folder, "gone.mp3"))),
                TestLibrary.Track(pidOffline, "Offline", "A", "B", "file://localhost/Q:/Music/offline.mp3") }, "");
            TestLibrary.Load(file);

            // The dead track is removed through the player, so the library XML on disk loses its
            // entry, as the file read below shows.
            ProgressEventArgs result = new TaskDead(true).Go();

            Assert.Equal("Removed 1 dead links.", result.StatusMsg);
            Assert.Contains("DEL: /" + Path.Combine(folder, "gone.mp3"), result.ResultsLog);
            // The Q: track is logged with ". skipped" and stays in the file, so only the missing
            // file in the existing folder is counted as dead.
            Assert.Contains("Q:" + Path.DirectorySeparatorChar + "Music" + Path.DirectorySeparatorChar + "offline.mp3\n. skipped", result.ResultsLog);
            string library = File.ReadAllText(file);
            Assert.DoesNotContain(pidDead, library);
            Assert.Contains(pidKept, library);
            Assert.Contains(pidOffline, library);
            // The in-memory library also drops the dead track, and reloading the rewritten file
            // gives the same two tracks, so a second pass finds nothing.
            Assert.Equal(2, MusicLibrary.AllTracks.Count);

            TestLibrary.Load(file);
            Assert.Equal(2, MusicLibrary.AllTracks.Count);
            Assert.Equal("No dead links detected.", new TaskDead(true).Go().StatusMsg);
        }

        /// <summary>
        /// Loads a one-track library whose song file is never written, and wraps that track in an
        /// Album keyed the way the library keys it. A new album name on each call keeps the key
        /// distinct from rows made by earlier runs.
        /// </summary>
        private static Album LoadAlbum(string folder, string libraryPid, string trackPid)
        {
            string album = "Cover " + Guid.NewGuid().ToString("N");
            string song = Path.Combine(folder, "song.mp3");
            TestLibrary.Load(TestLibrary.Write(folder, libraryPid, new[] { TestLibrary.Track(trackPid, "Song", "Cover Artist", album, TestLibrary.Url(song)) }, ""));
            Track t = MusicLibrary.AllTracks.Values.Cast<Track>().Single();
            Album a = new Album(t.AlbumKey, MusicLibrary.MakeKey(t.Artist), t.Artist, t.Artist, t.Album);
            a.Tracks.Add(t);
            AlbumDataManager.InitAlbumDataManager();
            return a;
        }

        private static void AssertCoverCached(Album a, Color colour)
        {
            // Searches for a cover with the patterns "*cover*" and "*front*" and caches it. The
            // cached file must sit at the album's own cover file name, count as cached (1) and be
            // recorded as the row's ImagePath.
            string cover = AlbumDataManager.GetCover(a, true, false, true, true, "*cover* *front*", false);
            Assert.Equal(a.NewCoverFileName(), cover);
            Assert.Equal(1, AlbumDataManager.CoverCached(a));
            Assert.Equal(cover, AlbumDataManager.GetAlbumData(a.AlbumKey).ImagePath);
            using (Bitmap b = new Bitmap(cover))
            {
                // A difference under 20 per channel is allowed, in case the colour shifts slightly
                // when the image is written again.
                Color c = b.GetPixel(2, 2);
                Assert.True(Math.Abs(c.R - colour.R) < 20 && Math.Abs(c.G - colour.G) < 20 && Math.Abs(c.B - colour.B) < 20, c.ToString());
            }
        }

        /// <summary>
        /// An 8×8 PNG in one colour, returned as bytes so it can be written as a file or embedded
        /// in an artwork cache file.
        /// </summary>
        private static byte[] Png(Color colour)
        {
            using (Bitmap b = new Bitmap(8, 8))
            using (Graphics g = Graphics.FromImage(b))
            using (MemoryStream ms = new MemoryStream())
            {
                g.Clear(colour);
                b.Save(ms, ImageFormat.Png);
                return ms.ToArray();
            }
        }

        [Fact]
        public void CoverIsFoundInTheSongFolder()
        {
            string folder = TestLibrary.NewFolder();
            // The name front.png matches the "*front*" pattern that AssertCoverCached passes to
            // GetCover.
            File.WriteAllBytes(Path.Combine(folder, "front.png"), Png(Color.Red));
            Album a = LoadAlbum(folder, TestLibrary.NewPid(), TestLibrary.NewPid());
            Assert.Equal(0, AlbumDataManager.CoverCached(a));

            AssertCoverCached(a, Color.Red);
        }

        [Fact]
        public void CoverIsFoundInThePlayersArtworkCache()
        {
            string folder = TestLibrary.NewFolder();
            string libraryPid = TestLibrary.NewPid();
            // At positions 13, 14 and 15 (counting from 0) this ID has the hex digits D, E and F,
            // whose values 13, 14 and 15 are the folder names used below.
            string trackPid = "0123456789ABC" + "DEF";
            Album a = LoadAlbum(folder, libraryPid, trackPid);
            // <library folder>/Album Artwork/Cache/<library id>/<15th>/<14th>/<13th hex digit>/
            string parent = Path.Combine(folder, "Album Artwork", "Cache", libraryPid, "15", "14", "13");
            Directory.CreateDirectory(parent);
            byte[] image = Png(Color.Blue);
            // Builds a small artwork cache file in memory.
            var itc = new MemoryStream();
            // Writes an int as four bytes, most significant byte first.
            Action<int> be = v => itc.Write(new[] { (byte)(v >> 24), (byte)(v >> 16), (byte)(v >> 8), (byte)v }, 0, 4);
            // The header is 16 bytes: its length, the tag "itch" and two zero words.
            be(16); itc.Write(Encoding.ASCII.GetBytes("itch"), 0, 4); be(0); be(0);
            // The item's length counts its 24-byte header plus the image. The third word, 24,
            // equals that header length, and the PNG follows straight after it.
            be(24 + image.Length); itc.Write(Encoding.ASCII.GetBytes("item"), 0, 4); be(24); be(0); be(0); be(0);
            itc.Write(image, 0, image.Length);
            // The file is named after the library ID and the track ID, joined by a hyphen.
            File.WriteAllBytes(Path.Combine(parent, libraryPid + "-" + trackPid + ".itc"), itc.ToArray());

            AssertCoverCached(a, Color.Blue);
        }

        [Fact]
        public void CoverCachedTellsEachState()
        {
            AlbumDataManager.InitAlbumDataManager();
            Album a = new Album("CC_" + Guid.NewGuid().ToString("N"), "CC", "CC", "CC", "Title");
            // With no row for the key the result is 0.
            Assert.Equal(0, AlbumDataManager.CoverCached(a));
            ReferenceDB.AlbumRow row = AlbumDataManager.ReferenceDatabase.Album.NewAlbumRow();
            row.AlbumKey = a.AlbumKey;
            row.CoverSearched = true;
            AlbumDataManager.ReferenceDatabase.Album.AddAlbumRow(row);
            // A row marked as searched but with no web path gives -1.
            Assert.Equal(-1, AlbumDataManager.CoverCached(a));
            row.WebPath = "http://example.invalid/cover.png";
            // A web path without a local file gives 2.
            Assert.Equal(2, AlbumDataManager.CoverCached(a));
            // The file only holds "x", so its mere presence at the cover file name is what yields
            // 1.
            File.WriteAllText(a.NewCoverFileName(), "x");
            Assert.Equal(1, AlbumDataManager.CoverCached(a));
        }

        [Fact]
        public void ParsingKeepsPlayableFileTracksAndBuildsPlaylistFolderPaths()
        {
            string folder = TestLibrary.NewFolder();
            string rock = TestLibrary.NewPid(), eighties = TestLibrary.NewPid(), hits = TestLibrary.NewPid();
            // Hits sits inside 80s, which sits inside Rock. They are listed child first, so
            // parents must be linked by Parent Persistent ID whatever the order. The fourth entry
            // carries Smart Info. The persistent IDs in the names keep the keys unique in the
            // static collections.
            string playlists =
                "<dict><key>Name</key><string>Hits " + hits + "</string><key>Playlist ID</key><integer>3</integer><key>Playlist Persistent ID</key><string>" + hits + "</string><key>Parent Persistent ID</key><string>" + eighties + "</string></dict>" +
                "<dict><key>Name</key><string>80s</string><key>Playlist ID</key><integer>2</integer><key>Playlist Persistent ID</key><string>" + eighties + "</string><key>Parent Persistent ID</key><string>" + rock + "</string><key>Folder</key><true/></dict>" +
                "<dict><key>Name</key><string>Rock " + rock + "</string><key>Playlist ID</key><integer>1</integer><key>Playlist Persistent ID</key><string>" + rock + "</string><key>Folder</key><true/></dict>" +
                "<dict><key>Name</key><string>Smart " + rock + "</string><key>Playlist ID</key><integer>4</integer><key>Playlist Persistent ID</key><string>" + TestLibrary.NewPid() + "</string><key>Smart Info</key><data>AA==</data></dict>";
            // Of the three tracks only the first should load: the second is Disabled and the third
            // is a web stream, not a file URL.
            string file = TestLibrary.Write(folder, TestLibrary.NewPid(), new[] {
                TestLibrary.Track(TestLibrary.NewPid(), "Kept", "A", "B", "file://localhost//music/My%20Band/C+D%2B.mp3", "Track Number", 3, "Compilation", true),
                TestLibrary.Track(TestLibrary.NewPid(), "Disabled", "A", "B", "file://localhost//music/disabled.mp3", "Disabled", true),
                TestLibrary.Track(TestLibrary.NewPid(), "Stream", "A", "B", "http://radio.invalid/stream") }, playlists);

            TestLibrary.Load(file);

            Track t = MusicLibrary.AllTracks.Values.Cast<Track>().Single();
            char s = Path.DirectorySeparatorChar;
            // The location is decoded: %20 becomes a space and %2B becomes "+", the literal "+" is
            // kept, and slashes become the platform separator. The doubled slash after localhost
            // leaves two leading separators.
            Assert.Equal(s + "" + s + "music" + s + "My Band" + s + "C+D+.mp3", t.Location);
            Assert.Equal(3, t.TrackNumber);
            Assert.True(t.Compilation);
            // Folders and playlists are keyed by their chain of names joined with backslashes, and
            // each maps to its persistent ID.
            Assert.Equal(eighties, MusicLibrary.PlaylistFolders["Rock " + rock + "\\80s"]);
            Assert.Equal(hits, MusicLibrary.Playlists["Rock " + rock + "\\80s\\Hits " + hits]);
            // The playlist with Smart Info is not added to Playlists.
            Assert.False(MusicLibrary.Playlists.ContainsKey("Smart " + rock));
        }

        [Fact]
        public void KeysGroupNamesLoosely()
        {
            // The keys are upper case with no leading "The " (unless that is the whole name), "&"
            // spelled AND, and punctuation, spaces and accents removed.
            Assert.Equal("BEATLES", MusicLibrary.MakeKey("The Beatles"));
            Assert.Equal("THE", MusicLibrary.MakeKey("The The"));
            Assert.Equal("SIMONANDGARFUNKEL", MusicLibrary.MakeKey("Simon & Garfunkel"));
            Assert.Equal("ACDC", MusicLibrary.MakeKey("AC/DC"));
            Assert.Equal("BEYONCE", MusicLibrary.MakeKey("Beyoncé"));
            Assert.Equal("1999", MusicLibrary.MakeKey("1999"));
            // An empty name becomes _VA_, and a name made only of "!" gives an underscore and
            // PLING for each mark.
            Assert.Equal("_VA_", MusicLibrary.MakeKey(""));
            Assert.Equal("_PLINGPLINGPLING", MusicLibrary.MakeKey("!!!"));

            // With no artist and no title the key is NULL. With a title but no artist the key is
            // artist key, "_SINGLES". Otherwise the key is artist key, "_", title key.
            Assert.Equal("NULL", Track.MakeAlbumKey("", "", false));
            Assert.Equal("BEATLES_SINGLES", Track.MakeAlbumKey("The Beatles", "", false));
            // With the compilation flag the prefix is VA rather than the artist's key.
            Assert.Equal("VA_NOW1", Track.MakeAlbumKey("Various", "Now 1", true));
            Assert.Equal("BEATLES_HELP", Track.MakeAlbumKey("The Beatles", "Help!", false));
        }

        [Fact]
        public void AlbumTracksSortByDiscThenTrackWithUnnumberedLast()
        {
            Album a = new Album("K", "A", "A", "A", "Album");
            a.Tracks.Add(TestLibrary.NewTrack("Unnumbered", 0, 0));
            a.Tracks.Add(TestLibrary.NewTrack("Disc2", 1, 2));
            a.Tracks.Add(TestLibrary.NewTrack("Second", 2, 1));
            a.Tracks.Add(TestLibrary.NewTrack("First", 1, 1));

            // Tracks sort by disc number, then track number, and the track with disc 0 and track 0
            // goes last.
            Assert.Equal(new[] { "First", "Second", "Disc2", "Unnumbered" }, a.SortedTracks.Select(t => t.Name).ToArray());
        }

        [Fact]
        public void AlbumsSortByArtistWithSinglesAndEmptyArtistsLast()
        {
            AlbumCollection ac = new AlbumCollection();
            ac.Add(new Album("1", "", "", "", "Nobody"));
            ac.Add(new Album("2", "B", "B", "B", ""));
            ac.Add(new Album("3", "B", "B", "B", "Zed"));
            ac.Add(new Album("4", "B", "B", "B", "Alpha"));
            ac.Add(new Album("5", "A", "A", "A", "Mid"));
            // An album whose key is already present is not added, so five albums remain.
            ac.Add(new Album("5", "C", "C", "C", "Same key is ignored"));

            ac.Sort(AlbumCollection.SortField.SortbyArtist);

            // Artists sort A before B, and the album with an empty artist goes last. Within B the
            // titles sort Alpha then Zed, with the empty title after them.
            Assert.Equal(new[] { "5", "4", "3", "2", "1" }, ac.Select(x => x.AlbumKey).ToArray());
        }

        [Fact]
        public void ReplacingAnAlbumByIndexMovesItsKeyLookup()
        {
            AlbumCollection ac = new AlbumCollection();
            ac.Add(new Album("1", "A", "A", "A", "Old"));
            Album replacement = new Album("2", "B", "B", "B", "New");

            // Setting by index also replaces the key lookup: "1" is removed and "2" is added.
            ac[0] = replacement;

            Assert.Null(ac.FindByID("1"));
            Assert.Same(replacement, ac.FindByID("2"));
            // Key "1" is free again, so the add succeeds and the count becomes 2.
            ac.Add(new Album("1", "A", "A", "A", "Old again"));
            Assert.Equal(2, ac.Count);
        }

        [Fact]
        public void FileNamesLoseCharactersThatWindowsRejects()
        {
            // Slash, colon, question mark, hash and apostrophe each become an underscore, while
            // spaces stay.
            Assert.Equal("AC_DC_ Live_ _1_", AlbumDataManager.tofilename("AC/DC: Live? #1'"));
            Assert.Equal("a_b_c_d_e_f", AlbumDataManager.tofilename("a\\b*c\"d<e>f"));
        }
    }
}
