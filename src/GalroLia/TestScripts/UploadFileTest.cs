/*
 * Schedules three independent uploads through MainThread.InvokeAsync, each a fresh clone of the
 * big placeholder photo sent as image/jpeg through uploadFileV2, and logs success or the error for
 * each. No upload waits for another before the next is scheduled.
 */
using CaldaDor;
using RenraVo.SimpleUi.Util;
using UnityEngine;
using GalroLia.TestScripts.Util;
using UnityEngine.Events;

namespace GalroLia.TestScripts
{
    public class UploadFileTest : MonoBehaviour {
        public void Start () {
            for (int i = 0; i < 3; i++) {
                MainThread.InvokeAsync (() => {
                    FileX bigFile = ReplaceHelper.newClone (ReplaceHelper.getPlaceholderPhotoBigFile().path, null, true);

                    HoloRestHelper.uploadFileV2 (bigFile, "image/jpeg", (uploadUrl, md5hash) => {
                        Debug.Log ("floorplanUploadTask finished successfully");
                    }, err => {
                        Debug.LogError ("HoloRestHelper.uploadFile(floorplanImage, error: " + err + ")");
                    });
                });
            }
        }
    }
}
