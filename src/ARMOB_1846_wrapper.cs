/*
 * On Start, adds or reuses an ARMOB_1846 on the same object, points it at the 4x2 example file and
 * runs the test with the "4x2" placeholder.
 */
using GalroLia.TestScripts.Util;
using RenraVo.SimpleUi;
using RenraVo.SimpleUi.Util;
using UnityEngine;

public class ARMOB_1846_wrapper : MonoBehaviour
{
    public void OnEnable()
    {
        MainThread.getInstance();
    }

    // Use this for initialization
    void Start()
    {
        ARMOB_1846 testAct = gameObject.aEx_GetOrAddComponent<ARMOB_1846>();
        testAct.setEnabled(true);

        // This must be set before startTest, because startTest reads testMarkerV3Examples when it
        // loads the list.
        testAct.testMarkerV3Examples = "ARMOB-1846/processingTestMarkerV3Examples_4x2.txt";
        testAct.startTest("4x2");
    }
}
