/*
 * On Start, runs a MainUploadTest on slides JSON fetched from a URL rather than from a local file.
 */
using UnityEngine;

namespace GalroLia.TestScripts.UploadTestRunnerScripts {
    class ARMOB_1867 : MonoBehaviour
    {
        void Start()
        {
            var mut = gameObject.aEx_GetOrAddComponent<MainUploadTest>();
            mut.startTestWithJsonUrl("https://files.example/holofiles/slides-1867.json");
        }
    }
}
