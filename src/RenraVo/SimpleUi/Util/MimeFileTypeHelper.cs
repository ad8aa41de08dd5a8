/*
 * Identifies image files by matching their first bytes against a table of known image signatures.
 * Up to 8 bytes are read, the longest signature, and a file matches when it starts with any
 * signature of the table.
 */
using System.IO;
using System.Linq;

namespace RenraVo.SimpleUi.Util {
    // Tells file types from their first bytes.
    public static class MimeFileTypeHelper {
        private static readonly byte[][] imageSignatures = {
            new byte[] { 0xFF, 0xD8, 0xFF },                        // JPEG
            new byte[] { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A }, // PNG
            new byte[] { 0x47, 0x49, 0x46, 0x38 },                  // GIF
            new byte[] { 0x42, 0x4D },                              // BMP
            new byte[] { 0x49, 0x49, 0x2A, 0x00 },                  // TIFF (little endian)
            new byte[] { 0x4D, 0x4D, 0x00, 0x2A },                  // TIFF (big endian)
        };

        public static bool IsImage(Stream stream) {
            var head = new byte[8];
            int n = 0, r;
            while (n < head.Length && (r = stream.Read(head, n, head.Length - n)) > 0) n += r;
            // A signature longer than the bytes read can never match, so a 3-byte file can only
            // pass as JPEG or BMP.
            return imageSignatures.Any(sig => n >= sig.Length && sig.SequenceEqual(head.Take(sig.Length)));
        }
    }
}
