/*
 * Runs file uploads one at a time. The static add methods put a FileToUploadRequest on the
 * singleton's queue and start the startUploading coroutine when the static coroutineRunning flag
 * is clear. The coroutine takes requests in first-in, first-out order and sets isUploading before
 * each HoloRestHelper.uploadFile call. The upload's success or error delegate clears that flag,
 * which lets the coroutine start the next request. OnDisable and clearQueue reset both static
 * flags, so a later enqueue or OnEnable can start a fresh coroutine.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using UnityEngine;
using CaldaDor;
using static HoloUpload;
using @string = System.String;
using UnityEngine.Events;
using RenraVo.SimpleUi.Util;
using Ionic.Zip;



[System.Obsolete("Not used in the new upload logic anymore",true)]
public class HoloFileUploadQueue : MonoBehaviour
{
    static bool isUploading;
    static Action queueAction;
    Queue<FileToUploadRequest> queue = new Queue<FileToUploadRequest>();


    /// <summary>
    /// The index is not used for ordering; it is handed back unchanged to onFinished alongside the
    /// returned asset.
    /// </summary>
    public static void addFileToUploadQueueWithIndex(FileX file, int index, UnityAction<ServerAsset, int> onFinished, UnityAction<string> callbackErr)
    {
        MainThread.Invoke(() =>
        {

            // The enqueue and the coroutine check both happen inside the delegate given to
            // MainThread.Invoke, so the queue and flag are touched together.
            HoloFileUploadQueue.getInstance().queue.Enqueue(new FileToUploadRequest(file, onFinished, callbackErr, index));
            Debug.Log("coroutineRunning: "+coroutineRunning);
            if (!coroutineRunning)
            {
                HoloFileUploadQueue t = HoloFileUploadQueue.getInstance();
                t.StartCoroutine(t.startUploading());
            }
        });

    }

    /// <summary>
    /// Same as addFileToUploadQueueWithIndex, but the request's index is fixed at 0.
    /// </summary>
    public static void addFileToUploadQueue(FileX file, UnityAction<ServerAsset, int> onFinished, UnityAction<string> callbackErr)
    {
        MainThread.Invoke(() =>
        {

            HoloFileUploadQueue.getInstance().queue.Enqueue(new FileToUploadRequest(file, onFinished, callbackErr, 0));
            Debug.Log("coroutineRunning: "+coroutineRunning);
            if (!coroutineRunning)
            {
                HoloFileUploadQueue t = HoloFileUploadQueue.getInstance();
                t.StartCoroutine(t.startUploading());
            }
        });
    }
   

    public static HoloFileUploadQueue getInstance(Boolean createIfNull = true)
    {
        return Singleton.instance<HoloFileUploadQueue>(createIfNull);
    }

    /// <summary>
    /// This flag is static, so every caller of the static add methods sees it. It is true from the
    /// coroutine's first step until its loop ends or a reset clears it.
    /// </summary>
    static bool coroutineRunning = false;

    IEnumerator startUploading()
    {
        coroutineRunning = true;

        // Loops while uploads are pending or one is still in flight, so the coroutine only ends
        // once the last callback has cleared isUploading.
        while ((queue.Count > 0) || isUploading)
        {
            // Only one request is in flight at a time; the next is dequeued after the success or
            // error callback resets isUploading.
            if (!isUploading)
            {

                isUploading = true;
                
                FileToUploadRequest nextUpload = queue.Dequeue();
                HoloRestHelper.uploadFile(nextUpload.file, delegate (ServerAsset response)
                {
                        // Both the success and the error path clear isUploading.
                        isUploading = false;
                        // respServer is called without a null check, unlike callbackErr on the
                        // error path.
                        nextUpload.respServer(response,nextUpload.index);
                }, delegate (string err)
                {
                        isUploading = false;
                        if (nextUpload.callbackErr != null) nextUpload.callbackErr(err);
                });
                

            }
            // The loop polls every 0.01 seconds of scaled game time instead of waiting on the
            // upload directly.
            yield return new WaitForSeconds(0.01f);
        }
        coroutineRunning = false;
        yield return null;
    }

    void OnEnable()
    {
        // The coroutine is restarted only if requests are still pending and no coroutine is marked
        // as running, for example after OnDisable cleared the flags.
        if (queue.Count > 0 && !coroutineRunning)
        {
            StartCoroutine(startUploading());
        }
    }

    void OnDisable()
    {
        base.StopAllCoroutines();
        coroutineRunning = false;
        isUploading = false;
    }

    internal static void clearQueue()
    {
        MainThread.Invoke(() => {
            HoloFileUploadQueue.getInstance().queue.Clear();
            HoloFileUploadQueue.getInstance().StopCoroutine("startUploading");
            // Clearing both flags means the next enqueue sees no running coroutine and starts a
            // new one.
            coroutineRunning = false;
            isUploading = false;
        });
    }
}

/// <summary>
/// One queued upload: the file, the success and error callbacks, and the index passed back on
/// success.
/// </summary>
public class FileToUploadRequest
{
    public FileToUploadRequest(FileX file, UnityAction<ServerAsset, int> respServer, UnityAction<string> callbackErr, int index = 0)
    {
        this.index = index;
        this.file = file;
        this.respServer = respServer;
        this.callbackErr = callbackErr;
    }

    public FileX file
    {
        get;
        set;
    }

    public UnityAction<ServerAsset, int> respServer
    {
        get;
        set;
    }

    public UnityAction<string> callbackErr
    {
        get;
        set;
    }
    public int index
    {
        get;
        set;
    }
}
