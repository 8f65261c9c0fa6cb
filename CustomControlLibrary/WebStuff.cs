using System;
using System.IO;
using System.Net;
using System.Text;

namespace CustomControlLibrary
{
    public static class WebStuff
    {
        /// <summary>
        /// The response body as text, or "" when the request fails.
        /// </summary>
        public static string GetWebContent(string url)
        {
            string file;
            return GetWebContent(url, out file);
        }

        /// <summary>
        /// As GetWebContent(url); file gets the name of the fetched file, the URL's last segment.
        /// </summary>
        public static string GetWebContent(string url, out string file)
        {
            file = "";
            try
            {
                file = Path.GetFileName(new Uri(url).AbsolutePath);
                using (WebClient wc = new WebClient())
                {
                    wc.Encoding = Encoding.UTF8;
                    return wc.DownloadString(url);
                }
            }
            catch (Exception)
            {
                return "";
            }
        }
    }
}
