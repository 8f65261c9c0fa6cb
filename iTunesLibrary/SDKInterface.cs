using System;
using System.Collections;
using System.Globalization;
using iTunesLib;

namespace iTunesLibrary
{
    public enum SDKTaskCategory
    {
        Delete,
        Catalog,
        Abort
    }

    public delegate void TaskProgressHandler(object sender, ProgressEventArgs e);

    /// <summary>
    /// The one bridge to the player: its application object is created once, and IsCOMEnabled
    /// follows the player's COM-calls-disabled and -enabled events.
    /// </summary>
    public static class SDKInterface
    {
        private static iTunesAppClass itunesApp = null;
        private static volatile bool comEnabled = true;
        private static readonly object locker = new object();

        public static iTunesAppClass ITUNESAPPCLASS
        {
            get
            {
                lock (locker)
                {
                    if (itunesApp == null)
                    {
                        itunesApp = new iTunesAppClass();
                        itunesApp.OnCOMCallsDisabledEvent += delegate(int reason) { comEnabled = false; };
                        itunesApp.OnCOMCallsEnabledEvent += delegate() { comEnabled = true; };
                    }
                    return itunesApp;
                }
            }
        }

        public static IITTrackCollection ITUNESTRACKS
        {
            get { return ITUNESAPPCLASS.LibraryPlaylist.Tracks; }
        }

        public static bool IsCOMEnabled
        {
            get { return comEnabled; }
        }

        /// <summary>
        /// Splits a 16-hex-digit persistent ID into the high and low 32-bit halves that the
        /// player's ItemByPersistentID takes.
        /// </summary>
        public static void SplitHex(string persistentID, out int high, out int low)
        {
            high = int.Parse(persistentID.Substring(0, 8), NumberStyles.AllowHexSpecifier);
            low = int.Parse(persistentID.Substring(8, 8), NumberStyles.AllowHexSpecifier);
        }
    }

    public static class TaskAdd
    {
        /// <summary>
        /// Tracks just added to the player, by matching key (artist_album_name), so TaskDead can
        /// move a dead track's play data onto its new copy.
        /// </summary>
        public static Hashtable JustAdded = new Hashtable();
    }
}
