/*
 * On Start, hands this test's local slides JSON to a MainUploadTest on this GameObject.
 */
using RenraVo.SimpleUi;
using RenraVo.SimpleUi.Util;
using UnityEngine;
using UnityEngine.Assertions;

public class UploadTestRunner1676 : MonoBehaviour
{
    void Start()
    {
        var mut = gameObject.aEx_GetOrAddComponent<MainUploadTest>();
        mut.startUploadOfLocalSlidesJson("/ARMOB-1676/slides.json");
    }
}
