/*
 * Decides whether a file is an image by its leading bytes rather than its extension: it reads up
 * to 12 bytes and tries fixed byte patterns against the start of that buffer.
 */
using System.IO;
using System.Linq;

namespace ICloudRecovery.Module.Helper
{
    public static class ImageHelperEx
    {
        /// <summary>
        /// True when the file starts like a JPEG, PNG, GIF, BMP, TIFF or HEIC image.
        /// </summary>
        public static bool IsRealImage(string path)
        {
            if (string.IsNullOrEmpty(path) || !File.Exists(path))
            {
                return false;
            }
            var head = new byte[12];
            int read;
            using (var stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                read = stream.Read(head, 0, head.Length);
            }
            // Files shorter than 4 bytes are rejected before any pattern is tried.
            if (read < 4)
            {
                return false;
            }
            // The last test needs all 12 bytes: bytes 4 to 7 must read ftyp, and bytes 8 to 11
            // must be one of the listed brands.
            return StartsWith(head, 0xFF, 0xD8, 0xFF)
                || StartsWith(head, 0x89, 0x50, 0x4E, 0x47)
                || StartsWith(head, 0x47, 0x49, 0x46, 0x38)
                || StartsWith(head, 0x42, 0x4D)
                || StartsWith(head, 0x49, 0x49, 0x2A, 0x00)
                || StartsWith(head, 0x4D, 0x4D, 0x00, 0x2A)
                || (read >= 12 && head[4] == 'f' && head[5] == 't' && head[6] == 'y' && head[7] == 'p'
                    && new[] { "heic", "heix", "mif1", "msf1", "hevc" }.Contains(System.Text.Encoding.ASCII.GetString(head, 8, 4)));
        }

        private static bool StartsWith(byte[] data, params byte[] prefix)
        {
            return data.Take(prefix.Length).SequenceEqual(prefix);
        }
    }
}
