/*
 * Queues progress jobs on a FutureQueue that runs one job at a time and shows their progress
 * through the EventBus. The loop steps by 2, so a downloadTasksCount of 6000 gives 3000 tasks.
 * Each task computes an integer percentage, logs it and posts a broadcast to the main thread.
 * createUi adds a text label that listens for that event and shows the string.
 */
using Tests.ThreadingTests;
using UnityEngine;
using RenraVo.SimpleUi;
using RenraVo.SimpleUi.Controls;
using RenraVo.SimpleUi.UI;
using RenraVo.SimpleUi.Util;

namespace Tests.ThreadingTests
{
	public class AndroidThreadingOverflowTest : MonoBehaviour, UiScreen
	{
		public int downloadTasksCount = 6000;

		void OnEnable()
		{
			MainThread.getInstance();
			startQueue();
		}

		void startQueueWithBlocking()
		{
			var q = new FutureQueue<bool>(1, false); // 2 works on android but not 3 : 

			for (var i = 0; i < downloadTasksCount; i+=2)
			{
				int currentTaskNr = i;
				Pair<int, int> oldProgress = new Pair<int, int>(0, 0);

				q.addTask(() =>
				{
					// Integer percentage: task 4500 of 6000 gives 75.
					var progress = (100 * currentTaskNr) / downloadTasksCount;
					// Each task gets its own Pair starting at (0, 0), so only a progress of 0 is
					// skipped here.
					if (progress > oldProgress.second)
					{
						oldProgress.setSecond(progress);
						Debug.LogError("progress: " + progress);
						MainThread.InvokeAsync(() =>
						{
							EventBus.Broadcast(EVENT_UPDATE_STATUS, "Downloading.. " + progress + "%");
						});
					}
					else
					{
						Debug.LogError("skipping progress: " + progress);
					}
					return true;
				});
						
			}
			q.start();
		}

		void startQueue()
		{
			var q = new FutureQueue<bool>(1, false); // 2 works on android but not 3 : 

			for (var i = 0; i < downloadTasksCount; i += 2)
			{
				int currentTaskNr = i;
				Pair<int, int> oldProgress = new Pair<int, int>(0, 0);

				q.addTask(() =>
				{
					var progress = (100 * currentTaskNr) / downloadTasksCount;
					Debug.LogError("progress: " + progress);
					// The broadcast is posted to the main thread because its listener changes a
					// UnityEngine.UI.Text.
					MainThread.InvokeAsync(() =>
					{
						EventBus.Broadcast(EVENT_UPDATE_STATUS, "Downloading.. " + progress + "%");
					});
				
					return true;
				});
						
			}
			q.start();
		}

		private const string EVENT_UPDATE_STATUS = "EVENT_UPDATE_STATUS";

		public void createUi(SimpleUiScreen ui, SimpleUiFactory f, GameObject target)
		{
			GameObject		progressFeedback = target.aEx_addChild(f.newText("progress..."));
			// The listener is registered against target and replaces the label text with each
			// broadcast string.
			EventBus.AddEventListener<string>(target, EVENT_UPDATE_STATUS, (progress) => {
				progressFeedback.GetComponent<UnityEngine.UI.Text>().text = progress;
			});
		}
	}
}
