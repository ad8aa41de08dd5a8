using System;
using RenraVo.SimpleUi.Util;

namespace GalroLia {
    // Android file helpers; plain on other platforms.
    public static class AndroidUtils {
        // A ".nomedia" file keeps the Android media scanner out of the folder and its subfolders.
        public static bool disableMediaTrackingForDirectory(FileX dir) {
            if (!SystemHelper.isAndroid() || dir == null) {
                return false;
            }
            var noMedia = new FileX(dir.createDirIfNeeded(), ".nomedia");
            return noMedia.exists || IO.saveToFile(noMedia, new byte[0]);
        }
    }
}
