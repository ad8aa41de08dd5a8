using System;
using System.Collections.Generic;
using System.Threading;

namespace RenraVo.SimpleUi.Util {
    // A fixed number of worker threads working off a task queue; Dispose waits until the queue is done.
    public class SimpleThreadPool : IDisposable {
        private readonly Queue<Action> tasks = new Queue<Action>();
        private readonly List<Thread> threads = new List<Thread>();
        private int busy;
        private bool disposing;

        public SimpleThreadPool(int nrOfThreads) {
            for (int i = 0; i < Math.Max(1, nrOfThreads); i++) {
                var t = new Thread(work) { IsBackground = true, Name = "SimpleThreadPool" };
                threads.Add(t);
                t.Start();
            }
        }

        // Runs the tasks on a pool in the background and calls onDone on the main thread afterwards.
        public static void runTasks(List<Action> todos, int maxParallelTasks, Action onDone) {
            new Thread(() => {
                using (var pool = new SimpleThreadPool(maxParallelTasks)) {
                    foreach (var a in todos) pool.QueueTask(a);
                }
                if (onDone != null) MainThread.InvokeAsync(onDone);
            }) { IsBackground = true }.Start();
        }

        public void QueueTask(Action task) {
            lock (tasks) {
                tasks.Enqueue(task);
                Monitor.PulseAll(tasks);
            }
        }

        // Queued plus running tasks.
        public int getOpenTasksCount() {
            lock (tasks) return tasks.Count + busy;
        }

        // Drops the queued tasks; running ones finish.
        public void AbortAndCancelAllTasks() {
            lock (tasks) tasks.Clear();
        }

        public void Dispose() {
            lock (tasks) {
                disposing = true;
                Monitor.PulseAll(tasks);
            }
            foreach (var t in threads) t.Join();
        }

        private void work() {
            while (true) {
                Action a;
                lock (tasks) {
                    while (tasks.Count == 0 && !disposing) Monitor.Wait(tasks);
                    if (tasks.Count == 0) return;
                    a = tasks.Dequeue();
                    busy++;
                }
                try {
                    if (a != null) a();
                } catch (Exception e) {
                    Log.e("Pool task failed", e);
                } finally {
                    lock (tasks) busy--;
                }
            }
        }
    }
}
