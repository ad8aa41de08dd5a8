/*
 * Produces one multipart/form-data part as a readable byte sequence: a generated ASCII header
 * followed by the bytes of a caller-supplied stream. Read serves the header first and then the
 * stream, tracking progress in one position counter across both.
 */
using System;
using System.IO;
using System.Text;

namespace HTTP
{
    public class FormPart
    {
        private Byte[] header;
        private Stream contents;
        private int position;

        public FormPart(string fieldName, string mimeType, string boundary, Stream contents, string fileName = null)
        {
            string fileNameSection = string.Empty;
            if (fileName != null)
                fileNameSection = string.Concat("; filename=\"", fileName, "\"");

            // The header begins with CRLF and the boundary, so parts can be read back to back.
            // ASCII encoding turns any non-ASCII character in the names into '?'.
            this.header = Encoding.ASCII.GetBytes(string.Concat("\r\n--", boundary, "\r\nContent-Type: ", mimeType, "\r\nContent-disposition: form-data; name=\"", fieldName, "\"", fileNameSection, "\r\n\r\n"));
            this.contents = contents;
        }

        /// <summary>
        /// Needs a stream that reports its Length; non-seekable streams throw
        /// NotSupportedException.
        /// </summary>
        public long Length { get { return this.header.Length + this.contents.Length; } }

        public Int32 Read(Byte[] buffer, Int32 offset, Int32 size)
        {
            int readBytes = 0, count;

            if (this.position < this.header.Length)
            {
                // With a 100-byte header and size 64, the first call copies 64 bytes and returns;
                // the next copies the remaining 36.
                count = this.header.Length - this.position > size ? size : this.header.Length - this.position;

                Array.Copy(this.header, this.position, buffer, offset, count);

                readBytes += count;
                this.position += count;
            }

            if (readBytes >= size)
                return readBytes;

            // In that second call, up to 28 bytes come from the stream after the 36 header bytes.
            count = this.contents.Read(buffer, readBytes + offset, size - readBytes);

            readBytes += count;
            this.position += count;

            return readBytes;
        }

        public void Dispose()
        {
            this.header = null;
            // After this, header is null, so Length and Read can no longer be used.
            this.contents.Close();
        }
    }
}
