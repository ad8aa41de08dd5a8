/*
 * Builds nrOfTodos actions that each sleep for a random minMs to maxMs - 1 ms. Runs them through
 * SimpleThreadPool.runTasks, at most maxParallelTasks at a time, and logs once all are done.
 */
using System;
using System.Collections.Generic;
using RenraVo.SimpleUi.Util;
using UnityEngine;


namespace Tests.Threading
{
	public class ThreadPoolTest1 : MonoBehaviour
	{
		public void OnEnable()
		{
			List<Action> todos = new List<Action>();
			
			System.Random random = new System.Random ();

			for (var i = 0; i < nrOfTodos; i++)
			{
				int index = i;
				todos.Add(() =>
				{
					var duration = random.Next(minMs, maxMs);
					System.Threading.Thread.Sleep(duration);
				});
			}

			SimpleThreadPool.runTasks(todos, maxParallelTasks, () =>
			{
				Debug.LogError("All tasks done");
			});
		}

		public int minMs = 20;
		public int maxMs = 400;
		public int nrOfTodos = 100;
		public int maxParallelTasks = 5;
	}
}
