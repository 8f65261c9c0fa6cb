/*
 * Each library is written as a plist string into a new temporary folder and loaded through the
 * static MusicLibrary. Tracks are given as flat key/value arrays, and Write turns them into dict
 * entries. NewPid supplies unique persistent IDs, so tests that share static state do not collide.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Security;
using System.Text;
using iTunesLibrary;

namespace iTunesUtilities.Tests
{
    /// <summary>
    /// Writes small library XML files in the player's layout and loads them as the program does.
    /// </summary>
    internal static class TestLibrary
    {
        public static string NewFolder()
        {
            return Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "itlt-" + Guid.NewGuid().ToString("N"))).FullName;
        }

        public static string NewPid()
        {
            // Sixteen upper-case hex digits taken from a new GUID, the shape of a persistent ID.
            return Guid.NewGuid().ToString("N").Substring(0, 16).ToUpper();
        }

        /// <summary>
        /// A track dict: key/value pairs, where a string value becomes string, an int integer and
        /// a bool true/false.
        /// </summary>
        public static object[] Track(string pid, string name, string artist, string album, string location, params object[] more)
        {
            // Every track carries Track ID 1, while Write numbers the dict keys themselves from
            // 100. Extra pairs in more are appended after the fixed ones.
            var pairs = new List<object> { "Track ID", 1, "Persistent ID", pid, "Name", name, "Artist", artist, "Album", album, "Location", location };
            pairs.AddRange(more);
            return pairs.ToArray();
        }

        /// <summary>
        /// The player's file URL for a local path.
        /// </summary>
        public static string Url(string path)
        {
            // Characters not allowed in a URI, such as spaces, are percent-escaped.
            return "file://localhost/" + Uri.EscapeUriString(path);
        }

        public static string Write(string folder, string libraryPid, IEnumerable<object[]> tracks, string playlists)
        {
            var sb = new StringBuilder();
            sb.AppendLine("<?xml version=\"1.0\" encoding=\"UTF-8\"?>");
            sb.AppendLine("<!DOCTYPE plist PUBLIC \"-//Apple Computer//DTD PLIST 1.0//EN\" \"http://www.apple.com/DTDs/PropertyList-1.0.dtd\">");
            sb.AppendLine("<plist version=\"1.0\"><dict>");
            sb.AppendFormat("<key>Library Persistent ID</key><string>{0}</string>\n<key>Tracks</key><dict>\n", libraryPid);
            // Dict keys count up from 100 in the order the tracks are given.
            int id = 100;
            foreach (object[] track in tracks)
            {
                sb.AppendFormat("<key>{0}</key><dict>", id++);
                for (int i = 0; i < track.Length; i += 2)
                {
                    object v = track[i + 1];
                    // A bool becomes <true/> or <false/>, an int becomes <integer>, and anything
                    // else is cast to string and XML-escaped, so any other value type throws here.
                    string value = v is bool ? ((bool)v ? "<true/>" : "<false/>")
                        : v is int ? "<integer>" + v + "</integer>" : "<string>" + SecurityElement.Escape((string)v) + "</string>";
                    sb.AppendFormat("<key>{0}</key>{1}", track[i], value);
                }
                sb.AppendLine("</dict>");
            }
            // The playlists text goes into the array unchanged, so callers pass ready-made dict
            // elements.
            sb.AppendFormat("</dict>\n<key>Playlists</key><array>{0}</array>\n</dict></plist>\n", playlists);
            // The file name is fixed, so a second Write to the same folder replaces the first
            // library.
            string file = Path.Combine(folder, "iTunes Music Library.xml");
            File.WriteAllText(file, sb.ToString());
            return file;
        }

        /// <summary>
        /// Points the player at the file and loads the library from the path it reports.
        /// </summary>
        public static void Load(string file)
        {
            // Tracks are cleared first so that the load replaces the library rather than adding to
            // it. The path is set on the player and then read back from it, as the program gets
            // it.
            MusicLibrary.AllTracks.Clear();
            SDKInterface.ITUNESAPPCLASS.LibraryXMLPath = file;
            MusicLibrary.SetMusicLibrary(SDKInterface.ITUNESAPPCLASS.LibraryXMLPath);
            MusicLibrary.ParseXMLLibrary();
        }

        public static Track NewTrack(string name, int trackNumber, int discNumber)
        {
            // Only the name, the location ("/music/" plus the name), the track number and the disc
            // number vary. The fixed strings "Artist" and "Album" are used, and the rest is null,
            // zero, false or DateTime.MinValue.
            return new Track(NewPid(), name, null, "Artist", null, null, null, null, null, "/music/" + name, 0, null, "Album", null, null, 0,
                DateTime.MinValue, DateTime.MinValue, trackNumber, 0, discNumber, 0, false, 0);
        }
    }
}
