/*
 * On Start, queues on the main thread a slice run of the big placeholder photo into its own folder
 * with a new OriginalImage, with no upload.
 */
using GalroLia.TestScripts.Util;
using RenraVo.SimpleUi.Util;
using UnityEngine;

public class SliceTest : MonoBehaviour
{
    void Start()
    {
        MainThread.InvokeAsync(() =>
        {
            SphereSlicingUtils.sliceImageWithoutUpload(new OriginalImage(), ReplaceHelper.getPlaceholderPhotoBigFile(), ReplaceHelper.getPlaceholderPhotoBigFile().parentDir);
        });
    }
}
