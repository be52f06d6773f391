/*
 * Writes image bytes to a file under a Screenshot folder in the current directory. The file
 * extension is chosen by decoding the bytes and reading their format, and the full path is
 * returned.
 */
using System;
using System.IO;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Drawing.Imaging;


namespace WELLAVIO.EAP.Utlity
{
    public class ImageHelper
    {

        /// <summary>
        /// Resolved once, when the type is first used, so a later change of the working directory
        /// does not move the folder.
        /// </summary>
        public static string path = Path.Combine(Directory.GetCurrentDirectory(), "Screenshot");
        public static string SaveImage(string name, string suffix, byte[] buffer)
        {
            if (!Directory.Exists(path))
            {
                Directory.CreateDirectory(path);
            }
            string fileName = "";
            if (suffix != null)
            {
                // The suffix goes in front of the name. For example, suffix "A" and name "x"
                // become "A_x" before the extension is added.
                fileName = Path.Combine(path, string.Format("{0}_{1}", suffix, name));
            }

            else
            {
                fileName = Path.Combine(path, name);
            }

            return CreateImageFromBytes(fileName, buffer);
        }
        /// <summary>
        /// Convert Byte[] to Image
        /// </summary>
        private static Image BytesToImage(byte[] buffer)
        {
            MemoryStream ms = new MemoryStream(buffer);
            Image image = System.Drawing.Image.FromStream(ms);
            return image;
        }

        private static string CreateImageFromBytes(string fileName, byte[] buffer)
        {

            string name = fileName;
            // Decoding serves only to detect the format. Bytes that are not an image make
            // Image.FromStream throw, and the exception reaches the caller.
            Image image = BytesToImage(buffer);
            ImageFormat imageformat = image.RawFormat;
            if (imageformat.Equals(ImageFormat.Jpeg))
            {
                name += ".jpeg";
            }
            else if (imageformat.Equals(ImageFormat.Png))
            {
                name += ".png";
            }
            else if (imageformat.Equals(ImageFormat.Bmp))
            {
                name += ".bmp";
            }
            else if (imageformat.Equals(ImageFormat.Gif))
            {
                name += ".gif";
            }
            else if (imageformat.Equals(ImageFormat.Icon))
            {
                // A format not listed here gets no extension, and the bytes are still written
                // under the bare name.
                name += ".icon";
            }
            FileInfo file = new FileInfo(name);
            // Creates any folder that the name itself contains, such as a subpath passed in as
            // name.
            Directory.CreateDirectory(file.Directory.FullName);

            // Writes the original bytes unchanged rather than re-encoding the decoded image, and
            // overwrites any existing file with the same name.
            File.WriteAllBytes(name, buffer);
            return name;

        }

    }
}
