/*
 * Exercises FutureQueue from Start, running each test whose run_ flag is set. One test adds all
 * tasks before calling start(). Another chains queues, where each queue's OnFinishedLastTask
 * builds the next one. A third uses tasks that fail either in the task delegate or in the delegate
 * that receives its result. The last counts how often OnFinishedLastTask fires when tasks are
 * added after start(), logging each firing with Debug.LogError.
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
	public class FutureQueueTest2 : MonoBehaviour
	{
		public bool run_testInsertTaskMethod = true;

		public bool run_testChainedFutureQueues = true;
		public int	iterations_run_testChainedFutureQueues = 100;

		public bool run_testOnFinishedLastTaskEvent = true;
		public int	queueCount_testOnFinishedLastTaskEvent = 13;
		public int	parallelCount_testOnFinishedLastTaskEvent = 4;

		public bool run_testOnFinishedLastTaskEvent2 = false;

		public bool run_testExceptionFailLogic = true;
		public int	taskCount_testExceptionFailLogic = 40;

		void Start()
		{
			if (run_testInsertTaskMethod)
			{
				testInsertTaskMethod();
			}

			if (run_testChainedFutureQueues)
			{
				testChainedFutureQueues(iterations_run_testChainedFutureQueues, () => {});
			}

			if (run_testExceptionFailLogic)
			{
				testExceptionFailLogic(taskCount_testExceptionFailLogic);
			}

			if (run_testOnFinishedLastTaskEvent2)
			{
				testOnFinishedLastTaskEvent2();
			}
		}

		private void testInsertTaskMethod()
		{
			// Runs one task at a time, and nothing runs until the explicit start() after all ten
			// tasks are added.
			var q = new FutureQueue<bool>(1, false);

			for (var i = 0; i < 10; i++)
			{
				var nr = i + 1;
				q.addTask(() =>
				{
					System.Threading.Thread.Sleep(10);
					return true;
				}, null, null, -1, 0);
			}
			q.start();
		}

		private void testChainedFutureQueues(int nrOfIterations, Action fullyComplete, int counterOnFinishedLastTask = 0, int counterTestChainedFutureQueuesCalled = 0)
		{
			// The counters are passed by value into each recursive call, so each queue's callback
			// sees the count from when that queue was created.
			counterTestChainedFutureQueuesCalled++;
			var r2 = new System.Random((int)System.DateTime.Now.Ticks);
			var q = new FutureQueue<bool>(4, r2.NextBool());
		
			q.OnFinishedLastTask = () =>
			{
				counterOnFinishedLastTask++;
				// With nrOfIterations set to 100, new queues are built up to the 100th
				// OnFinishedLastTask, which calls fullyComplete instead.
				if (counterOnFinishedLastTask < nrOfIterations)
				{
					testChainedFutureQueues(nrOfIterations, fullyComplete, counterOnFinishedLastTask, counterTestChainedFutureQueuesCalled);
				}
				else
				{
					fullyComplete();
				}
			};

			// A count of 0 starts an empty queue, so the chain only goes on if OnFinishedLastTask
			// also fires for a queue with no tasks.
			var taskCount = r2.Next(10); // 0 - 9
			for (var i = 0; i < taskCount; i++)
			{
				var nr = i;
				q.addTask(() =>
				{
					System.Threading.Thread.Sleep(10);
					return true;
				});
			}
			q.start();
		}

		private static void testOnFinishedLastTaskEvent2()
		{
			var OnFinishedLastTaskCounter = 0;
			var q = new FutureQueue<bool>(4, true);
			q.OnFinishedLastTask = () =>
			{
				OnFinishedLastTaskCounter++;
				UnityEngine.Debug.LogError("OnFinishedLastTask OnFinishedLastTaskCounter=" + OnFinishedLastTaskCounter);
			};
			q.start();
			q.addTask(() =>
			{
				return true;
			});
			q.addTask(() =>
			{
				return true;
			});
			q.addTask(() =>
			{
				return true;
			});
		}

		private void testExceptionFailLogic(int taskCount)
		{
			var q = new FutureQueue<bool>(4, true);

			// Tasks are added in pairs named from the loop index, so taskCount 40 gives T0 to T39.
			// An odd count such as 41 adds one more pair, T40 and T41.
			for (var i = 0; i < taskCount; i+=2)
			{
				addTaskThatFailsInBgThread(q, "T" + i);
				addTaskThatFailsInMainThread(q, "T" + (i+1));
			}
		
		}

		private static void addTaskThatFailsInMainThread(FutureQueue<bool> q, string n)
		{
			var testException = new Exception(n);
			q.addTask(() =>
			{
				System.Threading.Thread.Sleep(50);
				return true;
			}, (a) =>
			{
				// The task itself succeeds, and the exception comes from the delegate that
				// receives its result.
				throw testException;
			}, (Exception ee) => {
			});
		}

		private void addTaskThatFailsInBgThread(FutureQueue<bool> q, string n)
		{
			var testException = new Exception(n);
			q.addTask(() =>
			{
				System.Threading.Thread.Sleep(50);
				throw testException;
			}, (a) =>
			{
				// Runs only if the result delegate is still called after the task threw, and then
				// logs the name with "done successfully".
				fail(n + " done successfully");
			}, (Exception ee) => {
			});
		}

		void fail(string n)
		{
			Debug.LogError((n));
		}
	}
}
