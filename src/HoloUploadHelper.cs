/*
 * Keeps shared work queues for upload-related jobs on a single component reached through
 * Singleton.instance. There is one queue each for processing, upload and conversion, a scheduler
 * for downloads, and one download task queue per project. Registering a new download queue for a
 * project replaces and aborts that project's previous queue, while cancelling aborts it and
 * removes the entry. On destroy, the per-project download queues and the processing and upload
 * queues are aborted.
 */
using static HoloUpload;
using System.Collections.Generic;
using CaldaDor;
using CaldaDor.DataModel;
using UnityEngine;
using System.Threading.Tasks.Schedulers;
using SIO = System.IO;
using System;
using RenraVo.SimpleUi.Util;

public class HoloUploadHelper: MonoBehaviour
{
	private string taskName;

	/// <summary>
	/// All three queues are built with the same options, so failed tasks are logged rather than
	/// thrown.
	/// </summary>
	private FutureQueue<bool> processingQueue = new FutureQueue<bool> (1, throwExceptions: false, waitMillisecondsBetweenRuns:-1, alertAllTaskFailedMode:true, logFailedTasks:true);
	private FutureQueue<bool> uploadQueue = new FutureQueue<bool> (1, throwExceptions: false, waitMillisecondsBetweenRuns:-1, alertAllTaskFailedMode:true, logFailedTasks:true);
	private FutureQueue<bool> conversionQueue = new FutureQueue<bool> (1, throwExceptions: false, waitMillisecondsBetweenRuns:-1, alertAllTaskFailedMode:true, logFailedTasks:true);
	/// <summary>
	/// A HashSet, so adding an asset that is already present, by ServerAsset equality, leaves the
	/// set unchanged.
	/// </summary>
	private ICollection<ServerAsset> serverAssets = new HashSet<ServerAsset>();
	private Dictionary<Project, TaskQueue<bool>> downloadQueuePool = new Dictionary<Project, TaskQueue<bool>>();
	private QueuedTaskScheduler downloadScheduler = TaskQueue<bool>.newDefaultScheduler(5);

	public static HoloUploadHelper instance(bool createIfNull = true)
	{
		return Singleton.instance<HoloUploadHelper>(createIfNull);
	}

	public FutureQueue<bool> getConversionQueue()
	{
		return conversionQueue;
	}

	public FutureQueue<bool> getProcessingQueue()
	{
		return processingQueue;
	}

	public FutureQueue<bool> getUploadQueue()
	{
		return uploadQueue;
	}


	/// <summary>
	/// Recreates the scheduler with the same argument of 5 when the field is null, so callers never
	/// receive null.
	/// </summary>
	public QueuedTaskScheduler getDownloadScheduler () {
		if (downloadScheduler == null) {
			downloadScheduler = TaskQueue<bool>.newDefaultScheduler(5);
		}

		return downloadScheduler;
	}

	public void addToDownloadQueuePool (Project proj, TaskQueue<bool> downloadQueue) {
		if (downloadQueuePool == null) {
			downloadQueuePool = new Dictionary<Project, TaskQueue<bool>> ();
		}

		// The new queue is stored before the old one is aborted, so if AbortAndCancelAllTasks
		// throws, the error is logged and the new queue stays registered.
		if (downloadQueuePool.ContainsKey (proj)) {
			var old_queue = downloadQueuePool [proj];
			downloadQueuePool [proj] = downloadQueue;
			try {
				old_queue.AbortAndCancelAllTasks ();
			} catch (Exception e) {
				Log.e ("cancel download queue failed! " + e, null);
			}
		} else {
			downloadQueuePool.Add (proj, downloadQueue);
		}
	}

	/// <summary>
	/// cancel download queue of spcific project
	/// </summary>
	/// <param name="proj">the project which content need to be canceled</param>
	/// <param name="resetOnFinishedLastTask">if true, the queue's finished callback is cleared before its tasks are cancelled</param>
	public void cancelDownloadQueue (Project proj, bool resetOnFinishedLastTask = false) {
		if (downloadQueuePool == null) {
			return;
		}
		// An unknown project does nothing. For a known one, the entry is removed after the try
		// block even when aborting throws.
		if (downloadQueuePool.ContainsKey (proj)) {
			var old_queue = downloadQueuePool [proj];
			try {
				
				if (resetOnFinishedLastTask) {
					old_queue.OnFinishedLastTask = null;
				}
				old_queue.AbortAndCancelAllTasks ();
			} catch (Exception e) {
				Log.e ("cancel download queue failed! " + e, null);
			}
			downloadQueuePool.Remove (proj);
		}
	}

	internal void resetAssets ()
	{
		// Replaces the set rather than clearing it, so collections returned earlier by
		// getServerAssets keep their old contents.
		serverAssets = new HashSet<ServerAsset>();
	}




	public string getTaskName()
	{
		return taskName;
	}

	public void OnDestroy() {
		foreach (KeyValuePair<Project, TaskQueue<bool>> kvp in downloadQueuePool) {
			kvp.Value.AbortAndCancelAllTasks ();
		}
		processingQueue.AbortAndCancelAllTasks();
		uploadQueue.AbortAndCancelAllTasks();
	}

	internal ICollection<ServerAsset> getServerAssets()
	{
		return serverAssets;
	}

	internal void setTaskName(string taskName) 
	{
		this.taskName = taskName;
	}
}
