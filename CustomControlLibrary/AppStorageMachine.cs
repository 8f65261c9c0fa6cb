/*
 * Saves and loads Hashtables by name, each as a binary-serialized file in a shared folder under
 * CommonApplicationData. StorePath maps a name to its file for both methods. GetHashtable returns
 * an empty table until SetHashtable has written one, and each save replaces the whole file.
 */
using System;
using System.Collections;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;

namespace CustomControlLibrary
{
    /// <summary>
    /// Machine-wide store of named Hashtables, one file per name under CommonApplicationData.
    /// </summary>
    public static class AppStorageMachine
    {
        private static string StorePath(string name)
        {
            string folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "CustomControlLibrary");
            // The name becomes the file name as given, so "settings" maps to
            // CustomControlLibrary\settings.dat.
            return Path.Combine(folder, name + ".dat");
        }

        /// <summary>
        /// An empty table when nothing was stored under that name.
        /// </summary>
        public static Hashtable GetHashtable(string name)
        {
            string path = StorePath(name);
            if (!File.Exists(path))
                return new Hashtable();
            using (FileStream fs = File.OpenRead(path))
            {
                // The cast throws if the file holds some other serialized type.
                return (Hashtable)new BinaryFormatter().Deserialize(fs);
            }
        }

        public static void SetHashtable(string name, Hashtable table)
        {
            string path = StorePath(name);
            // On the first save the folder may not exist yet, and File.Create would fail without
            // it.
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            using (FileStream fs = File.Create(path))
            {
                new BinaryFormatter().Serialize(fs, table);
            }
        }
    }
}
