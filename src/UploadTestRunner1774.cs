/*
 * Runs a batch of upload tests from Start by passing a series of slides JSON URLs, numbered by a
 * two-digit suffix, to a single MainUploadTest component on this GameObject.
 */
using RenraVo.SimpleUi;
using RenraVo.SimpleUi.Util;
using UnityEngine;
using UnityEngine.Assertions;

public class UploadTestRunner1774 : MonoBehaviour
{
    void Start()
    {
        // All sixteen calls go to this one instance, issued back to back in source order within
        // the same Start call, with no waiting between them.
        var mut = gameObject.aEx_GetOrAddComponent<MainUploadTest>();
        mut.startTestWithJsonUrl("https://files.example/holofiles/slides-1774-01.json");
        mut.startTestWithJsonUrl("https://files.example/holofiles/slides-1774-01.json");
        // Each URL differs from the others only in its suffix, so adding a case means adding one
        // more call here.
        mut.startTestWithJsonUrl("https://files.example/holofiles/slides-1774-02.json");
        mut.startTestWithJsonUrl("https://files.example/holofiles/slides-1774-03.json");
        mut.startTestWithJsonUrl("https://files.example/holofiles/slides-1774-04.json");
        mut.startTestWithJsonUrl("https://files.example/holofiles/slides-1774-05.json");
        mut.startTestWithJsonUrl("https://files.example/holofiles/slides-1774-06.json");
        mut.startTestWithJsonUrl("https://files.example/holofiles/slides-1774-07.json");
        mut.startTestWithJsonUrl("https://files.example/holofiles/slides-1774-08.json");
        mut.startTestWithJsonUrl("https://files.example/holofiles/slides-1774-09.json");
        mut.startTestWithJsonUrl("https://files.example/holofiles/slides-1774-10.json");
        mut.startTestWithJsonUrl("https://files.example/holofiles/slides-1774-11.json");
        mut.startTestWithJsonUrl("https://files.example/holofiles/slides-1774-12.json");
        mut.startTestWithJsonUrl("https://files.example/holofiles/slides-1774-13.json");
        mut.startTestWithJsonUrl("https://files.example/holofiles/slides-1774-14.json");
        mut.startTestWithJsonUrl("https://files.example/holofiles/slides-1774-15.json");
    }
}
