/*
 * Wraps one normalized path and routes the app's file work through it. Reads go through the
 * virtual readAllBytes and getFileStream, so ZipFileX can stand in as a folder and serve archive
 * entries to the same text, JSON, hashing, copying and header-scanning code. Writes and folder
 * creation go straight to System.IO, and failures are logged and turned into false or default
 * results instead of exceptions. Equality and hashing use only the normalized path string. The
 * photo helpers scan the first bytes of a file for EXIF time and XMP pose values without a full
 * parser.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using UnityEngine;

namespace RenraVo.SimpleUi.Util {
    // A file or folder path with the file operations the app needs; equal when the full paths are.
    public class FileX {
        /// <summary>
        /// Always a full path with forward slashes and no trailing slash, except a one-character
        /// root such as "/"; for example "/data/x/" is stored as "/data/x".
        /// </summary>
        public string path;
        // Set by isDir / isDirectoryhint: the path names a folder, even before it exists.
        private bool isDirectoryHint;

        private FileX() { }  // for the JSON reader

        public FileX(string path, bool initMissingParentFolders = false, bool isDir = false, bool isDirectoryhint = false) {
            if (path == null) throw new ArgumentNullException("path");
            isDirectoryHint = isDir || isDirectoryhint;
            if (path.StartsWith("file://")) path = Uri.UnescapeDataString(path.Substring(7));
            this.path = Path.GetFullPath(path).Replace('\\', '/');
            if (this.path.Length > 1) this.path = this.path.TrimEnd('/');
            // Only the parent folder is created, never the path itself, so a file can then be
            // written there directly.
            if (initMissingParentFolders) {
                var p = Path.GetDirectoryName(this.path);
                if (!p.isNullOrEmpty()) Directory.CreateDirectory(p);
            }
        }

        /// <summary>
        /// Leading slashes of relPath are trimmed so the child stays under parent instead of
        /// becoming a rooted path. A null relPath gives the parent's own path once the trailing
        /// slash is trimmed.
        /// </summary>
        public FileX(FileX parent, string relPath, bool initMissingParentFolders = false, bool isDir = false)
            : this(parent.path + "/" + (relPath ?? "").TrimStart('/', '\\'), initMissingParentFolders, isDir) { }

        public string name { get { return Path.GetFileName(path); } }
        public string extension { get { return Path.GetExtension(path).TrimStart('.'); } }
        public virtual bool exists { get { return File.Exists(path) || Directory.Exists(path); } }
        public virtual FileX parentDir {
            get { var p = Path.GetDirectoryName(path); return p == null ? null : new FileX(p); }
        }
        /// <summary>
        /// Folders and missing paths both report 0.
        /// </summary>
        public virtual long sizeInBytes { get { return File.Exists(path) ? new FileInfo(path).Length : 0; } }
        public DateTime lastModifiedUtc { get { return getLastEditedTimeUtc(); } }

        /// <summary>
        /// True for an existing folder, or for a hinted path while no file sits there, so a folder
        /// that isn't created yet can still be treated as one.
        /// </summary>
        public virtual bool isDirectory() { return Directory.Exists(path) || (isDirectoryHint && !File.Exists(path)); }
        public bool isFile() { return File.Exists(path); }
        public string getFullPath() { return path; }
        public string getFileName() { return name; }
        public string GetFileNameWithoutExtension() { return Path.GetFileNameWithoutExtension(path); }
        /// <summary>
        /// Compares without the dot and ignoring case, so "JPG", ".jpg" and "jpg" all match a file
        /// ending in ".jpg".
        /// </summary>
        public bool hasFileExtension(string ext) { return string.Equals(extension, ext.TrimStart('.'), StringComparison.OrdinalIgnoreCase); }
        public DateTime getLastEditedTimeUtc() {
            // Folders and files need different System.IO calls for their write time, so
            // isDirectory picks the call.
            return isDirectory() ? Directory.GetLastWriteTimeUtc(path) : File.GetLastWriteTimeUtc(path);
        }

        public virtual FileX getChild(string relPath, bool initMissingParentFolders = false, bool isDir = false) {
            return new FileX(this, relPath, initMissingParentFolders, isDir);
        }

        // Direct children, folders first, each group sorted by name; empty when this is no folder.
        public virtual List<FileX> getChildren() {
            if (!exists || !isDirectory()) return new List<FileX>();
            // Ordinal order sorts by character code, so "B.txt" comes before "a.txt".
            return Directory.GetDirectories(path).OrderBy(x => x, StringComparer.Ordinal)
                .Concat(Directory.GetFiles(path).OrderBy(x => x, StringComparer.Ordinal))
                .Select(x => new FileX(x)).ToList();
        }

        public FileX findFirstChildOfType(string ext) {
            // Folders are skipped even when their names end in the extension.
            return getChildren().FirstOrDefault(c => !c.isDirectory() && c.hasFileExtension(ext));
        }

        public bool createDir() {
            // Also true when the folder already exists.
            try { Directory.CreateDirectory(path); return true; } catch (Exception e) { Log.e(e); return false; }
        }

        public FileX createDirIfNeeded() {
            // Returns this so a call can be chained, as in new FileX(p).createDirIfNeeded().
            if (!exists || !isDirectory()) createDir();
            return this;
        }

        /// <summary>
        /// False when nothing is at the path. A non-empty folder without recursive makes
        /// Directory.Delete throw, and that is logged as a warning and also gives false.
        /// </summary>
        public bool delete(bool recursive = false) {
            try {
                if (Directory.Exists(path)) Directory.Delete(path, recursive);
                else if (File.Exists(path)) File.Delete(path);
                else return false;
                return true;
            } catch (Exception e) {
                Log.w("Could not delete " + path + ": " + e.Message);
                return false;
            }
        }

        /// <summary>
        /// Folders are copied child by child through copyTo itself, so a ZipFileX source extracts
        /// its entries to disk through its own readAllBytes. A child that fails is logged, but the
        /// parent still returns true.
        /// </summary>
        public bool copyTo(FileX target, bool overwrite = true) {
            try {
                if (target.exists && !overwrite) return false;
                target.parentDir.createDirIfNeeded();
                if (isDirectory()) {
                    target.createDirIfNeeded();
                    foreach (var c in getChildren()) c.copyTo(target.getChild(c.name), overwrite);
                } else {
                    // Each file is read fully into memory before it is written, so the source may
                    // be a zip entry instead of a real file.
                    File.WriteAllBytes(target.path, readAllBytes());
                }
                return true;
            } catch (Exception e) {
                Log.e("Could not copy " + path + " to " + target, e);
                return false;
            }
        }

        /// <summary>
        /// When overwrite is set, an existing target is deleted recursively first, because
        /// File.Move and Directory.Move fail on an occupied target.
        /// </summary>
        public bool moveTo(FileX target, bool overwrite) {
            try {
                if (target.exists) {
                    if (!overwrite) return false;
                    target.delete(true);
                }
                target.parentDir.createDirIfNeeded();
                if (isDirectory()) Directory.Move(path, target.path); else File.Move(path, target.path);
                return true;
            } catch (Exception e) {
                Log.e("Could not move " + path + " to " + target, e);
                return false;
            }
        }

        public bool renameFile(string newName, bool overwrite) {
            // The new name is resolved against the parent folder, so the item stays in the same
            // folder.
            return moveTo(new FileX(parentDir, newName), overwrite);
        }

        /// <summary>
        /// Virtual so that ZipFileX can return an entry's bytes; all the readers below go through
        /// these two methods.
        /// </summary>
        public virtual Stream getFileStream() { return File.OpenRead(path); }
        public virtual byte[] readAllBytes() { return File.ReadAllBytes(path); }
        // Writes the bytes to the file at path (creating its folder); false when that fails.
        public static bool WriteAllBytes(string path, byte[] bytes) { return IO.saveToFile(new FileX(path), bytes); }
        public string readAllText() { return Encoding.UTF8.GetString(readAllBytes()); }

        /// <summary>
        /// A read or parse error is logged and gives default(T), which is null for reference types.
        /// </summary>
        public T loadJsonFile<T>() {
            try {
                return IO.newDefaultJsonReader().Read<T>(readAllText());
            } catch (Exception e) {
                Log.e("Could not load json file " + path, e);
                return default(T);
            }
        }

        // Base64 of the MD5, the form storage servers report (x-goog-hash: md5=...).
        public string getMd5HashString() {
            // The whole stream is hashed, and the 16-byte digest becomes a 24-character Base64
            // string.
            using (var md5 = MD5.Create()) using (var s = getFileStream()) return Convert.ToBase64String(md5.ComputeHash(s));
        }

        /// <summary>
        /// Tries an exclusive open; an IOException means another handle holds the file. A missing
        /// file counts as unlocked.
        /// </summary>
        public bool IsFileLocked() {
            if (!File.Exists(path)) return false;
            try {
                using (File.Open(path, FileMode.Open, FileAccess.Read, FileShare.None)) { }
                return false;
            } catch (IOException) {
                return true;
            }
        }

        // Runs the action on the main thread once the file can be read (false after 10 s of waiting).
        public void executeWhenReadable(Action<bool> action) {
            // When the file is already free, the action runs at once on the calling thread, not
            // through MainThread.
            if (!IsFileLocked()) {
                action(true);
                return;
            }
            new Thread(() => {
                // A background thread polls every 100 ms for at most 10 s, and a last check
                // decides the flag passed to the action.
                var until = DateTime.UtcNow.AddSeconds(10);
                while (IsFileLocked() && DateTime.UtcNow < until) Thread.Sleep(100);
                var readable = !IsFileLocked();
                MainThread.InvokeAsync(() => action(readable));
            }) { IsBackground = true }.Start();
        }

        public FileX getAsZipFileIfPossible() { return ZipFileX.getAsZipFileIfPossible(this); }

        public void unzipAsync(FileX targetDir, Action<IFuture<FileX>> onDone) { ZipHelper.unzipAsync(this, targetDir, onDone); }

        public bool openInExternalApp() { return ShareHelper.openFile(this); }
        public bool openFile() { return ShareHelper.openFile(this); }

        // EXIF DateTimeOriginal (camera local time) as UTC, else the file's last write time.
        public DateTime getPhotoTakenTimeUtc() {
            try {
                // Scans the first 64 KiB as ASCII for the first NUL-terminated "yyyy:MM:dd
                // HH:mm:ss" value.
                var m = Regex.Match(Encoding.ASCII.GetString(readHead(65536)), @"(\d{4}):(\d\d):(\d\d) (\d\d):(\d\d):(\d\d)\0");
                DateTime t;
                // AssumeLocal treats the value as device-local time, so ToUniversalTime shifts it
                // by the device's zone offset. A non-match or an invalid date falls through to the
                // write time.
                if (m.Success && DateTime.TryParseExact(m.Value.TrimEnd('\0'), "yyyy:MM:dd HH:mm:ss", CultureInfo.InvariantCulture, DateTimeStyles.AssumeLocal, out t)) {
                    return t.ToUniversalTime();
                }
            } catch (Exception e) {
                Log.w("Could not read EXIF of " + path + ": " + e.Message);
            }
            return getLastEditedTimeUtc();
        }

        // GPano pose from the photo's XMP as (heading, pitch, roll) in degrees; zero when missing.
        public Vector3 getHeadPitchRollFromXMP(bool logIfMissing) {
            try {
                // XMP may sit past the EXIF block, so a larger 256 KiB head is read, as UTF-8
                // text.
                var xmp = Encoding.UTF8.GetString(readHead(262144));
                float h, p, r;
                // The non-short-circuit | runs all three lookups so every out value is set; one
                // key found is enough, and the others stay 0. For example, only heading 90 gives
                // (90, 0, 0).
                if (xmpValue(xmp, "PoseHeadingDegrees", out h) | xmpValue(xmp, "PosePitchDegrees", out p) | xmpValue(xmp, "PoseRollDegrees", out r)) {
                    return new Vector3(h, p, r);
                }
            } catch (Exception e) {
                if (logIfMissing) Log.w("Could not read XMP of " + path + ": " + e.Message);
                return Vector3.zero;
            }
            if (logIfMissing) Log.w("No GPano pose in XMP of " + path);
            return Vector3.zero;
        }

        private static bool xmpValue(string xmp, string key, out float value) {
            // Matches both the attribute form GPano:Key="12.5" and the element form
            // <GPano:Key>12.5, and captures the number with an optional minus.
            var m = Regex.Match(xmp, "GPano:" + key + "(?:=\"|>)\\s*(-?[0-9.]+)");
            value = 0;
            return m.Success && float.TryParse(m.Groups[1].Value, NumberStyles.Float, CultureInfo.InvariantCulture, out value);
        }

        /// <summary>
        /// Read may return fewer bytes than asked, so it loops until max bytes or the end of the
        /// stream. The buffer is then cut to the bytes actually read, so a short file returns its
        /// whole content.
        /// </summary>
        private byte[] readHead(int max) {
            using (var s = getFileStream()) {
                var buf = new byte[max];
                int n = 0, r;
                while (n < max && (r = s.Read(buf, n, max - n)) > 0) n += r;
                Array.Resize(ref buf, n);
                return buf;
            }
        }

        public override string ToString() { return path; }
        /// <summary>
        /// Compares the path strings exactly and case-sensitively, and a ZipFileX entry equals a
        /// plain FileX with the same path.
        /// </summary>
        public override bool Equals(object obj) { var f = obj as FileX; return f != null && f.path == path; }
        public override int GetHashCode() { return path.GetHashCode(); }
    }

    public static class FileXExtensions {
        /// <summary>
        /// These extensions accept a null receiver and then return false instead of throwing.
        /// </summary>
        public static bool isNotNullAndExists(this FileX self) { return self != null && self.exists; }

        public static bool aEx_delete(this FileX self, bool recursive) { return self != null && self.delete(recursive); }
    }
}
