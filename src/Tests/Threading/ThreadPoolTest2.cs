/*
 * Queues two batches of nrOfTasks jobs on a ThreadQueue, numbered 1 to 2 * nrOfTasks. Each job has
 * the main thread start a Future that sleeps a random time, polls every 10 ms until it is done,
 * and then raises finishedTasksCounter. OnFinishedLastTask is assigned three times after the jobs
 * are queued, and the last assignment shows a toast with the counter.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using System.Threading;
using System.Threading.Tasks.Schedulers;
using RenraVo.SimpleUi;
using RenraVo.SimpleUi.Util;
using RenraVo.SimpleUi.Controls;
using RenraVo.SimpleUi.UI;


namespace Tests.Threading
{
	public class ThreadPoolTest2 : MonoBehaviour
	{
		[ReadOnly]
		public int	finishedTasksCounter;

		public int nrOfParallelTasks = 5;

		public int nrOfTasks = 100;

		public int minMs = 200;

		public int maxMs = 2500;

		void OnEnable()
		{
			MainThread.getInstance();
			finishedTasksCounter = 0;
						
			var q = new ThreadQueue(nrOfParallelTasks);
			q.newTaskStarted = () => { };

			for (var i = 0; i < nrOfTasks; i++)
			{
				var nr = i + 1;
				q.addTask(() =>
				{
					executeTask(nr);
				});
			}
			// With nrOfTasks at 100, this batch is numbered 101 to 200.
			for (var i = nrOfTasks; i < 2 * nrOfTasks; i++)
			{
				var nr = i + 1;
				q.addTask(() =>
				{
					executeTask(nr);
				});
			}

			q.OnFinishedLastTask = () =>
			{
				Debug.LogError("This should never be called");
			};
			q.OnFinishedLastTask = () =>
			{
				Debug.LogError("This should never be called");
			};
			q.OnFinishedLastTask = () =>
			{
				SimpleUi.UI.Toast.show("OnFinishedLastTask with finishedTasksCounter=" + finishedTasksCounter);
				finishedTasksCounter++;
			};
		}

		bool executeTask(int nr)
		{
			var isFinished = false;
			MainThread.InvokeAsync(() => {
				new Future<bool>().setTask(() => {
					var duration = new System.Random((int)System.DateTime.Now.Ticks).Next(minMs, maxMs);
					System.Threading.Thread.Sleep(duration);
					isFinished = true;
					return true;
				}).startTask(-1, true);
			});

			while (!isFinished)
			{
				System.Threading.Thread.Sleep(10);
			}
			// Counts a job only after its Future has set isFinished, so the counter tracks
			// completed jobs.
			finishedTasksCounter++;
			return true;

		}

	}
}
