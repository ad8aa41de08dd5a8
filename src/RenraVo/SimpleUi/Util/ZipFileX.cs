/*
 * Presents a zip archive as a read-only folder tree through the FileX interface. Every instance
 * points at the archive file and one entry name, and each property opens the archive anew to
 * answer from the current list of entry names. Folders are told from files by a trailing slash or
 * by other names under the entry, so archives without explicit folder entries still browse as
 * trees. Reading an entry extracts it into memory, which lets FileX.copyTo, hashing and the photo
 * scanners work on entries unchanged.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Ionic.Zip;

namespace RenraVo.SimpleUi.Util {
    // A zip archive seen as a read-only folder: its children are the archive's entries.
    public class ZipFileX : FileX {
        private readonly FileX zip;
        private readonly string entry; // "" for the archive root, else "dir/" or "dir/file"

        public ZipFileX(FileX zipFile) : this(zipFile, "") { }

        /// <summary>
        /// The path joins the archive path and the entry without its trailing slash, so archive
        /// "/d/a.zip" and entry "img/" give "/d/a.zip/img".
        /// </summary>
        private ZipFileX(FileX zipFile, string entry) : base(zipFile.path + (entry == "" ? "" : "/" + entry.TrimEnd('/'))) {
            zip = zipFile;
            this.entry = entry;
        }

        // The archive as a folder when f is a readable zip, else f itself.
        public static FileX getAsZipFileIfPossible(FileX f) {
            // Non-files, missing files and existing ZipFileX pass through unchanged, as does any
            // file whose zip check throws.
            if (f == null || f is ZipFileX || !f.isFile()) return f;
            try {
                return ZipFile.IsZipFile(f.path) ? new ZipFileX(f) : f;
            } catch (Exception) {
                return f;
            }
        }

        private bool isRoot { get { return entry == ""; } }
        private bool isFolderEntry { get { return isRoot || entry.EndsWith("/"); } }

        private T withZip<T>(Func<ZipFile, T> f) {
            // The archive is opened and disposed on every call, so no file handle outlives one
            // query.
            using (var z = ZipFile.Read(zip.path)) return f(z);
        }

        /// <summary>
        /// Backslashes are replaced so entry names from any archiver compare with forward slashes.
        /// </summary>
        private List<string> allNames() { return withZip(z => z.Entries.Select(e => e.FileName.Replace('\\', '/')).ToList()); }

        public override bool exists {
            get {
                if (isRoot) return zip.exists;
                var names = allNames();
                // A folder counts as present even without its own entry, as long as some name lies
                // under it.
                return names.Contains(entry) || names.Any(n => n.StartsWith(entry.TrimEnd('/') + "/"));
            }
        }

        public override FileX parentDir {
            get {
                if (isRoot) return zip.parentDir;
                var e = entry.TrimEnd('/');
                var i = e.LastIndexOf('/');
                // A top-level entry's parent is the archive root, while "img/sub/b.png" gives
                // "img/sub/".
                return i < 0 ? new ZipFileX(zip) : new ZipFileX(zip, e.Substring(0, i + 1));
            }
        }

        public override long sizeInBytes {
            // Folders and names missing from the archive report 0.
            get { return isFolderEntry ? 0 : withZip(z => z[entry] == null ? 0 : z[entry].UncompressedSize); }
        }

        public override bool isDirectory() {
            if (isFolderEntry) return true;
            var prefix = entry + "/";
            // An entry name without a slash is still a folder when other names start with it plus
            // "/".
            return allNames().Any(n => n.StartsWith(prefix));
        }

        public override FileX getChild(string relPath, bool initMissingParentFolders = false, bool isDir = false) {
            var rel = relPath.Replace('\\', '/').TrimStart('/');
            var baseName = isRoot ? "" : entry.TrimEnd('/') + "/";
            var full = baseName + rel;
            // The slash is added only when the archive has an explicit folder entry; otherwise
            // isDirectory detects the folder by prefix.
            if (!full.EndsWith("/") && allNames().Contains(full + "/")) full += "/";
            return new ZipFileX(zip, full);
        }

        public override List<FileX> getChildren() {
            var prefix = isRoot ? "" : entry.TrimEnd('/') + "/";
            // Each name under the prefix is cut to its next level, so with prefix "img/" the names
            // "img/a.png" and "img/sub/b.png" give "img/a.png" and "img/sub/", and Distinct merges
            // siblings.
            return allNames().Where(n => n.StartsWith(prefix) && n.Length > prefix.Length)
                .Select(n => { var rest = n.Substring(prefix.Length); var i = rest.IndexOf('/'); return prefix + (i < 0 ? rest : rest.Substring(0, i + 1)); })
                .Distinct().OrderBy(n => n, StringComparer.Ordinal)
                .Select(n => (FileX)new ZipFileX(zip, n)).ToList();
        }

        public override byte[] readAllBytes() {
            if (isRoot) return zip.readAllBytes();
            return withZip(z => {
                var e = z[entry];
                // A name with no entry, such as an implied folder, throws here.
                if (e == null) throw new FileNotFoundException("Not in " + zip.path + ": " + entry);
                using (var ms = new MemoryStream()) {
                    e.Extract(ms);
                    return ms.ToArray();
                }
            });
        }

        /// <summary>
        /// The entry is extracted fully into memory and served from there.
        /// </summary>
        public override Stream getFileStream() { return new MemoryStream(readAllBytes()); }
    }
}
