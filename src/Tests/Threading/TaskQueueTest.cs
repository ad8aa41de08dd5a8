/*
 * Runs TaskQueue jobs through a LimitedConcurrencyLevelTaskScheduler capped at nrOfParallelTasks.
 * complexTest adds one batch, assigns OnFinishedLastTask three times and then adds a second batch.
 * Only the last handler should take effect, since the two earlier ones log "This should never be
 * called". Every counter update goes through the static lockObj.
 */
using System;
using RenraVo.SimpleUi.UI;
using UnityEngine;
using UnityEngine.UI;
using System.Threading;
using System.Threading.Tasks;
using System.Threading.Tasks.Schedulers;
using RenraVo.SimpleUi.Util;


namespace Tests.Threading
{
	public class TaskQueueTest : MonoBehaviour
	{
		[ReadOnly]
		public int	finishedTasksCounter;

		public int nrOfParallelTasks = 5;

		public int nrOfTasks = 10;

		public int minMs = 200;

		public int maxMs = 2500;

		void OnEnable()
		{
			// Touches the MainThread instance before any job calls MainThread.InvokeAsync.
			MainThread.getInstance();

			complexTest();
		}

		void simpleTest()
		{
			var q = new TaskQueue<bool>(new LimitedConcurrencyLevelTaskScheduler(nrOfParallelTasks));
			q.OnFinishedLastTask = () => {};

			finishedTasksCounter = 0;
			for (var i = 0; i < nrOfTasks; i++)
			{
				var nr = i + 1;
				q.addTask(() =>
				{
					System.Threading.Thread.Sleep(calcRndDuration());

					lock (lockObj)
					{
						finishedTasksCounter++;
					}

					return true;
				});
			}
		}

		void complexTest()
		{
			var q = new TaskQueue<bool>(new LimitedConcurrencyLevelTaskScheduler(nrOfParallelTasks));
			q.newTaskStarted = () => {};

			finishedTasksCounter = 0;
			for (var i = 0; i < nrOfTasks; i++)
			{
				var nr = i + 1;
				q.addTask(() =>
				{
					return executeTask(nr);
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
			// Plain assignment replaces the earlier handlers instead of adding to them.
			q.OnFinishedLastTask = () =>
			{
				lock (lockObj)
				{
					finishedTasksCounter++;
				}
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
				var connI = Task.Factory.StartNew(() =>
				{
					var duration = calcRndDuration();
					lock (lockObj)
					{
						// Here the counter rises when the inner Task starts, before its sleep. In
						// simpleTest it rises after the sleep.
						finishedTasksCounter++;
					}
					System.Threading.Thread.Sleep(duration);

					isFinished = true;
				});
			});

			while (!isFinished)
			{
				System.Threading.Thread.Sleep(10);
			}
			return true;
		}

		private int calcRndDuration()
		{
			// Next's upper bound is exclusive, so the default values give a duration of 200 to
			// 2499 ms.
			return new System.Random((int)System.DateTime.Now.Ticks).Next(minMs, maxMs);
		}
		static object lockObj = new object();
	}
}
