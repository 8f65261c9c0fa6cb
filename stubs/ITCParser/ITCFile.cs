// Small replacement for the outside reader of the player's artwork-cache (.itc) files.
// The layout it reads: a header block (4-byte big-endian block length, then "itch"), followed by
// an item block (4-byte big-endian block length, "item", then the 4-byte big-endian offset of the
// image data from the start of the item); the image data (JPEG or PNG) runs to the item's end.
using System;
using System.Drawing;
using System.IO;

namespace ITCParser
{
    public class ITCFile
    {
        /// <summary>
        /// The image in the file's item block; throws when the file holds no image.
        /// </summary>
        public static Image GetImage(string fileName)
        {
            byte[] data = File.ReadAllBytes(fileName);
            int header = ReadInt(data, 0);
            if (Signature(data, 4) != "itch" || Signature(data, header + 4) != "item")
                throw new InvalidDataException("Not an artwork cache file: " + fileName);
            int itemLength = ReadInt(data, header);
            int imageStart = header + ReadInt(data, header + 8);
            int imageLength = header + itemLength - imageStart;
            return Image.FromStream(new MemoryStream(data, imageStart, imageLength));
        }

        private static int ReadInt(byte[] data, int at)
        {
            if (at < 0 || at + 4 > data.Length)
                throw new InvalidDataException("Artwork cache file is cut short");
            return (data[at] << 24) | (data[at + 1] << 16) | (data[at + 2] << 8) | data[at + 3];
        }

        private static string Signature(byte[] data, int at)
        {
            return at < 0 || at + 4 > data.Length ? "" : System.Text.Encoding.ASCII.GetString(data, at, 4);
        }
    }
}
