/*
 * Keeps a list of Album objects alongside a Hashtable keyed by AlbumKey, so an album can be found
 * by key in one step and a key is never added twice. Add, Remove and the indexer setter update
 * both stores together. Sort reorders only the underlying list, using a comparer chosen by
 * SortField. Enumeration yields albums in the list's current order.
 */
using System;
using System.Collections.Generic;
using System.Collections;

namespace iTunesLibrary {
    public class AlbumCollection : CollectionBase, IEnumerable<Album> {

        public enum SortField {
            SortbyArtist,
        }
        /// <summary>
        /// Static, so the flag is shared by every collection and read each time ArtistComparer
        /// compares two different artist keys.
        /// </summary>
        public static bool ReverseOrder = false;

        /// <summary>
        /// Orders albums by ArtistKey, putting null or empty keys after all others; albums with the
        /// same key are ordered by AlbumTitle, with empty titles last. ReverseOrder flips only the
        /// artist step, not the title order or where empty keys go.
        /// </summary>
        private class ArtistComparer : IComparer {

            public int Compare(object x, object y) {
                Album album1 = (Album)x;
                Album album2 = (Album)y;
                string key1 = album1.ArtistKey;
                string key2 = album2.ArtistKey;
                if (String.IsNullOrEmpty(key1)) {
                    return String.IsNullOrEmpty(key2) ? 0 : 1;
                }
                if (String.IsNullOrEmpty(key2)) {
                    return -1;
                }
                if (key1 == key2) {
                    if (album1.AlbumTitle == "") {
                        return album2.AlbumTitle == "" ? 0 : 1;
                    }
                    if (album2.AlbumTitle == "") {
                        return -1;
                    }
                    return album1.AlbumTitle.CompareTo(album2.AlbumTitle); 
                }
                return key1.CompareTo(key2) * (ReverseOrder ? -1 : 1);
            }
        }

        /// <summary>
        /// Must hold exactly the albums in List, keyed by AlbumKey; Add silently drops an album
        /// whose key is already present.
        /// </summary>
        private Hashtable byID = new Hashtable();

        public void Add(Album a) {
            if (!byID.Contains(a.AlbumKey)) {
                List.Add(a);
                byID.Add(a.AlbumKey, a);
            }
        }

        public void Remove(Album a) {
            if (List.Contains(a)) {
                List.Remove(a);
                byID.Remove(a.AlbumKey);
            }
        }

        public Album FindByID(string albumID) {
            if (byID.ContainsKey(albumID)) {
                return (Album)byID[albumID];
            } else {
                return null;
            }
        }

        public Album this[int index] {
            get {
                return (Album)List[index];
            }
            set {
                // The old album's key is removed first; the indexer assignment on byID then
                // overwrites rather than throws if value's key is already mapped.
                byID.Remove(((Album)List[index]).AlbumKey);
                List[index] = value;
                byID[value.AlbumKey] = value;
            }
        }

        public void Sort(SortField sortField) {
            IComparer c = null;
            switch (sortField) {
                case SortField.SortbyArtist: {
                        c = new ArtistComparer();
                        break;
                    }
            }
            // InnerList is sorted in place; byID maps keys rather than positions, so it needs no
            // update.
            this.InnerList.Sort(c);
        }
        #region IEnumerable Members

        /// <summary>
        /// new hides CollectionBase's non-generic enumerator, so foreach over an AlbumCollection
        /// yields typed Album values.
        /// </summary>
        public new IEnumerator<Album> GetEnumerator() {
            foreach (Album a in List) {
                yield return a;
            }
        }

        #endregion
    }
}
