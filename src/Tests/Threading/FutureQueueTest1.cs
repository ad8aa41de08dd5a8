/*
 * On enable, queues nrOfTasks jobs on a FutureQueue limited to nrOfParallelTasks. Each job asks
 * the main thread to start a Task that sleeps a random time, then blocks its own worker until that
 * Task sets a flag. A finished run should leave finishedTasksCounter at nrOfTasks, plus one for
 * OnFinishedLastTask.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using System.Threading;
using System.Threading.Tasks;
using System.Threading.Tasks.Schedulers;
using RenraVo.SimpleUi;
using RenraVo.SimpleUi.Util;
using RenraVo.SimpleUi.Controls;
using RenraVo.SimpleUi.UI;


namespace Tests.Threading
{
	public class FutureQueueTest1 : MonoBehaviour
	{
		[ReadOnly]
		public int	finishedTasksCounter;

		public int nrOfParallelTasks = 5;

		public int nrOfTasks = 10;

		public int minMs = 200;

		public int maxMs = 2500;

		void OnEnable()
		{
			var q = new FutureQueue<bool>(nrOfParallelTasks, true);

			finishedTasksCounter = 0;
			q.OnFinishedLastTask = () =>
			{
				finishedTasksCounter++;
			};

			for (var i = 0; i < nrOfTasks; i++)
			{
				var nr = i + 1;
				q.addTask(() =>
				{
					return executeTask(nr);
				});
			}
		}

		bool executeTask(int nr)
		{
			var isFinished = false;
			MainThread.InvokeAsync(() => {
				Task.Factory.StartNew(() => {
					// The seed comes from the clock ticks, so tasks started in the same tick sleep
					// for the same time.
					var duration = new System.Random((int)System.DateTime.Now.Ticks).Next(minMs, maxMs);
					System.Threading.Thread.Sleep(duration);

					finishedTasksCounter++;

					isFinished = true;
				});
			});

			// Polls every 10 ms. The queue slot stays busy until the main thread has dispatched
			// the inner Task and that Task has finished.
			while (!isFinished)
			{
				System.Threading.Thread.Sleep(10);
			}
			return true;

		}

	}
}
