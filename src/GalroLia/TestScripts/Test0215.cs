/*
 * On Start, gets or adds a MainUploadTest on this GameObject and starts it on the local
 * /0215/slides4.json file.
 */
using RenraVo.SimpleUi;
using RenraVo.SimpleUi.Util;
using UnityEngine;
using UnityEngine.Assertions;
namespace GalroLia.TestScripts
{
    class Test0215 : MonoBehaviour
    {
        public void Start()
        {
            var mut = gameObject.aEx_GetOrAddComponent<MainUploadTest>();
            mut.startUploadOfLocalSlidesJson("/0215/slides4.json");
        }
    }
}
