using System.IO;
using System.Text;

namespace CustomControlLibrary
{
    public static class CopyUtility
    {
        /// <summary>
        /// Copies every file and subfolder of source into target, creating target as needed.
        /// </summary>
        public static void CopyAllFiles(DirectoryInfo source, DirectoryInfo target, bool overwrite)
        {
            Directory.CreateDirectory(target.FullName);
            foreach (FileInfo fi in source.GetFiles())
            {
                string dest = Path.Combine(target.FullName, fi.Name);
                if (overwrite || !File.Exists(dest))
                    fi.CopyTo(dest, overwrite);
            }
            foreach (DirectoryInfo di in source.GetDirectories())
            {
                CopyAllFiles(di, new DirectoryInfo(Path.Combine(target.FullName, di.Name)), overwrite);
            }
        }

        public static void CopyAllFiles(string source, string target, bool overwrite)
        {
            CopyAllFiles(new DirectoryInfo(source), new DirectoryInfo(target), overwrite);
        }

        /// <summary>
        /// Writes text to folder\fileName; an existing file is kept unless overwrite is set.
        /// </summary>
        public static void CopyStringToFolder(string folder, string text, string fileName, bool overwrite, Encoding encoding)
        {
            string path = Path.Combine(folder, fileName);
            if (overwrite || !File.Exists(path))
                File.WriteAllText(path, text, encoding);
        }
    }
}
