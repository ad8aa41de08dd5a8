/*
 * Measures upload times on a simple UI screen. One frame after the UI is built, it queues one
 * upload of a large JPEG and smallTasksCount uploads of a small one, and shows the large file's
 * duration and the running total for the small files. Each queued task blocks until its upload
 * reports back, then posts its duration to the main thread. If either file is missing, the test
 * folder is opened instead.
 */
using System;
using System.Threading;
using CaldaDor;
using GalroLia.TestScripts.Util;
using RenraVo.SimpleUi;
using RenraVo.SimpleUi.Util;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
namespace GalroLia.TestScripts.UploadTestRunnerScripts {

    [RequireComponent(typeof(SimpleUiScreen))]
    class ARMOB_1455 : MonoBehaviour, UiScreen
    {
        public string nameOfLargeFile = "4x2.jpg";

        public string nameOfSmallFile = "1x1.jpg";

        /// <summary>
        /// Number of small-file uploads queued after the large one; with 0, only the large file is
        /// sent.
        /// </summary>
        public int smallTasksCount = 10;

        void OnEnable()
        {
            MainThread.getInstance();
        }

        public void createUi(SimpleUiScreen ui, SimpleUiFactory f, GameObject target)
        {
            var box = f.newDefaultVerticalContainer(target, -1);

            var largeFileText = box.aEx_addChild(f.newText("totalDurationForOneLargeFile=..."));
            var smallFileText = box.aEx_addChild(f.newText("totalDurForAllSmallFiles=..."));

            var folder = UploadTestsHelper.getFolderContainingAllTestAssets();
            var largeFile = new FileX(folder, nameOfLargeFile, true);
            var smallFile = new FileX(folder, nameOfSmallFile, true);

            MonoCommandFactory.execOnNextFrame(this, () =>
            {
                if (largeFile.isNotNullAndExists() && smallFile.isNotNullAndExists())
                {
                    FutureQueue<bool> tasks = new FutureQueue<bool>();
                    tasks.addTask(uploadFile(largeFile, (double totalDurationForOneLargeFile) => {
                        largeFileText.GetComponentInChildren<Text>().text = "totalDurationForOneLargeFile=" + totalDurationForOneLargeFile;
                    }));
                    // Shared by every small-file callback, each adding its own duration, so after
                    // ten uploads of about 2 each the text shows about 20.
                    double totalDurForAllSmallFiles = 0;
                    for (var i = 0; i<smallTasksCount; i++)
                        tasks.addTask(uploadFile(smallFile, (double duration) =>
                        {
                            totalDurForAllSmallFiles += duration;
                            smallFileText.GetComponentInChildren<Text>().text = "totalDurForAllSmallFiles=" + totalDurForAllSmallFiles;
                        }));

                    tasks.start();
                }
                else
                {
                    ShareHelper.openFile(folder);
                }
            });
        }

        Func<bool> uploadFile(FileX f, Action<double> finishedUpload)
        {
            return () =>
            {
                var start = DateTime.Now.toUnixTimestamp();
                Debug.Log("start=" + start);
                bool uploadDone = false;
                HoloRestHelper.uploadFileV2(f, "image/jpeg", (string uploadUrl, string md5hash) =>
                {
                    uploadDone = true;
                }, (string err) =>
                {
                    Debug.LogError("HoloRestHelper.uploadFile error: "+ err);
                    uploadDone = true;
                });
                // Both callbacks set uploadDone, so the loop ends on success or error; because the
                // end time is read only after the 100 ms polling, a duration can run up to that
                // much past the actual upload.
                while (!uploadDone)
                {
                    Thread.Sleep(100);
                }
                MainThread.Invoke(() => finishedUpload((DateTime.Now.toUnixTimestamp() - start)));
                return true;
            };
        }
    }
}
