using System.Drawing;
using System.IO;
using System.Net;

namespace CustomControlLibrary
{
    public static class Imaging
    {
        /// <summary>
        /// Loads the image from a copy of the file's bytes, so the file is not kept locked.
        /// </summary>
        public static Image FromFile(string path)
        {
            return Image.FromStream(new MemoryStream(File.ReadAllBytes(path)));
        }

        public static Image GetImageFromURL(string url)
        {
            using (WebClient wc = new WebClient())
            {
                return Image.FromStream(new MemoryStream(wc.DownloadData(url)));
            }
        }
    }
}
