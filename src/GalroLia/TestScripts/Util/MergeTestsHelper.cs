/*
 * Collects one slide container per subfolder of a folder, each read from the named slides JSON
 * inside it through UploadTestsHelper.
 */
using System.Collections.Generic;
using RenraVo.SimpleUi.Util;

namespace GalroLia.TestScripts.Util
{
    public static class MergeTestsHelper
    {
        public static void getAllSlidesJsonInChildren(this FileX parentFolder, List<SlideContainer> slideContainers, string slidesJsonFileName)
        {
            parentFolder.getChildren().ForEach(child =>
            {
                if (child.isDirectory())
                {
                    var sc = UploadTestsHelper.getSlideContainerNProjectInFolder(slidesJsonFileName, child);
                    // Appended to the caller's list without clearing it; plain files are skipped.
                    slideContainers.Add(sc);
                }
            });
        }
    }
}
