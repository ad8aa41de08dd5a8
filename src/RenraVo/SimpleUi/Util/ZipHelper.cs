/*
 * Unzips and zips folders with DotNetZip, with files in an archive overwriting existing ones
 * silently. The synchronous calls log failures and return false. unzipAsync runs the same
 * extraction as a Future task and hands the finished future to onDone on success or on error.
 */
using System;
using Ionic.Zip;

namespace RenraVo.SimpleUi.Util {
    // Zip archives through DotNetZip.
    public static class ZipHelper {
        public static bool unzip(FileX zipFile, FileX targetDir) {
            try {
                extract(zipFile, targetDir);
                return true;
            } catch (Exception e) {
                Log.e("Could not unzip " + zipFile + " to " + targetDir, e);
                return false;
            }
        }

        // Unzips in the background; onDone gets the future (result: the target folder, or its error) on the main thread.
        public static void unzipAsync(FileX zipFile, FileX targetDir, Action<IFuture<FileX>> onDone) {
            var future = new Future<FileX>();
            // The task returns targetDir, so a successful future carries the folder the files went
            // to.
            future.setTask(() => { extract(zipFile, targetDir); return targetDir; })
                .OnSuccess(dir => { if (onDone != null) onDone(future); })
                .OnError(f => {
                    Log.e("Could not unzip " + zipFile + " to " + targetDir, f.error);
                    if (onDone != null) onDone(f);
                })
                .startTask();
        }

        public static bool zipFolder(FileX folder, FileX targetZip) {
            try {
                targetZip.parentDir.createDirIfNeeded();
                using (var z = new ZipFile()) {
                    z.AddDirectory(folder.path);
                    z.Save(targetZip.path);
                }
                return true;
            } catch (Exception e) {
                Log.e("Could not zip " + folder + " to " + targetZip, e);
                return false;
            }
        }

        private static void extract(FileX zipFile, FileX targetDir) {
            targetDir.createDirIfNeeded();
            using (var z = ZipFile.Read(zipFile.path)) {
                // Files already in the target folder are overwritten without asking.
                z.ExtractAll(targetDir.path, ExtractExistingFileAction.OverwriteSilently);
            }
        }
    }
}
