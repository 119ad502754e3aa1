using System.Drawing;
using System.Drawing.Imaging;
using System.IO;

namespace Cal.CalDB
{
    /// <summary>
    /// Turns logos into the PNG bytes stored in the Image columns, and back.
    /// </summary>
    public static class ImageByteConverter
    {
        /// <summary>
        /// PNG bytes of the image, or an empty array for null.
        /// </summary>
        public static byte[] GetBytes(Image image)
        {
            if (image == null)
            {
                return new byte[0];
            }
            using (MemoryStream stream = new MemoryStream())
            {
                image.Save(stream, ImageFormat.Png);
                return stream.ToArray();
            }
        }

        /// <summary>
        /// The image held in the bytes, or null for an empty array.
        /// </summary>
        public static Image GetImageEX(byte[] bytes)
        {
            if (bytes == null || bytes.Length == 0)
            {
                return null;
            }
            // GDI+ reads from the stream for the image's whole life, so it is not disposed here.
            return Image.FromStream(new MemoryStream(bytes));
        }

        /// <summary>
        /// The image in the file at path, or null when the path is empty or names no file.
        /// </summary>
        public static Image GetImageEX(string path)
        {
            if (string.IsNullOrEmpty(path) || !File.Exists(path))
            {
                return null;
            }
            return GetImageEX(File.ReadAllBytes(path));
        }
    }
}
