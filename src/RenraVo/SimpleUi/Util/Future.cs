/*
 * Future<T> runs one Func<T>, either on a new background thread or on the calling thread, stores
 * the result or exception under a lock, and posts the matching callback to MainThread's queue. A
 * callback registered after the task is done is posted at once, so it does not matter whether
 * registration or completion comes first. FutureQueue<T> keeps a list of pending entries and,
 * while started, spawns workers up to maxParallelTasks. Each worker takes entries from the front
 * until the list is empty, and the last worker to leave calls finishRun, which resets the queue
 * and posts OnFinishedLastTask. The success, error, cancel and finish callbacks only run once a
 * MainThread instance's Update works off its queue.
 */
using System;
using System.Collections.Generic;
using System.Threading;

namespace RenraVo.SimpleUi.Util {
    public interface IFuture<T> {
        T result { get; }
        Exception error { get; }
    }

    // A task run on a background thread; its callbacks run on the main thread.
    public class Future<T> : IFuture<T> {
        /// <summary>
        /// Guards done, result, error and both callback fields. A callback set before completion is
        /// posted by run, and one set after completion is posted by OnSuccess or OnError.
        /// </summary>
        private readonly object lockObj = new object();
        private Func<T> task;
        private Action<T> onSuccess;
        private Action<Future<T>> onError;
        private bool done;

        public T result { get; private set; }
        public Exception error { get; private set; }

        public Future<T> setTask(Func<T> task) {
            this.task = task;
            return this;
        }

        /// <summary>
        /// Only one success callback is kept, so a later call replaces the earlier one. If the task
        /// has already succeeded, the new callback is posted right away.
        /// </summary>
        public Future<T> OnSuccess(Action<T> callback) {
            lock (lockObj) {
                onSuccess = callback;
                if (done && error == null) MainThread.InvokeAsync(() => callback(result));
            }
            return this;
        }

        public Future<T> OnError(Action<Future<T>> callback) {
            lock (lockObj) {
                onError = callback;
                if (done && error != null) MainThread.InvokeAsync(() => callback(this));
            }
            return this;
        }

        // Sets the task and starts it.
        public Future<T> Process(Func<T> task) {
            return setTask(task).startTask();
        }

        // Runs the task after delayInMs (when positive), on a background thread or else on this one.
        public Future<T> startTask(int delayInMs = -1, bool runInBackground = true) {
            if (task == null) throw new InvalidOperationException("Future started without a task");
            if (runInBackground) {
                // With runInBackground false, the caller blocks through the delay and the task,
                // and the callbacks are still posted rather than called inline.
                new Thread(() => run(delayInMs)) { IsBackground = true, Name = "Future" }.Start();
            } else {
                run(delayInMs);
            }
            return this;
        }

        private void run(int delayInMs) {
            if (delayInMs > 0) Thread.Sleep(delayInMs);
            // When the task throws, default(T) is stored as the result, so check error to tell a
            // failure.
            T r = default(T);
            Exception ex = null;
            try {
                r = task();
            } catch (Exception e) {
                ex = e;
            }
            lock (lockObj) {
                result = r;
                error = ex;
                done = true;
                if (ex == null) {
                    var cb = onSuccess;
                    // The callback is copied so that a later OnSuccess replacing the field cannot
                    // change the callback posted here.
                    if (cb != null) MainThread.InvokeAsync(() => cb(r));
                } else if (onError != null) {
                    var cb = onError;
                    MainThread.InvokeAsync(() => cb(this));
                } else {
                    // An OnError registered afterwards is still posted, because done and error are
                    // already set.
                    Log.e("Future task failed", ex);
                }
            }
        }
    }

    // A queue of tasks run on up to maxParallelTasks background threads; callbacks run on the main thread.
    // As its callers use it, a queue made with throwExceptions true runs its tasks as they are added (they never start it);
    // one made with false collects tasks until start(), and waits again once they are done or aborted.
    public class FutureQueue<T> {
        private class Entry {
            public Func<T> task;
            public Action<T> onSuccess;
            public Action<Exception> onException;
            public Action onCancel;
            public int delayInMs;
        }

        private readonly object lockObj = new object();
        private readonly List<Entry> pending = new List<Entry>();
        private readonly int maxParallelTasks;
        private readonly bool throwExceptions, alertAllTaskFailedMode, logFailedTasks;
        private int waitMillisecondsBetweenRuns;
        private bool started;
        private int running, workers, doneInRun, failedInRun;

        // Called on the worker thread before each task starts.
        public Action onStartingNextTask;
        // Called on the main thread when the started queue has run out of tasks.
        public Action OnFinishedLastTask;

        public FutureQueue(int maxParallelTasks = 1, bool throwExceptions = false, int waitMillisecondsBetweenRuns = -1,
            bool alertAllTaskFailedMode = false, bool logFailedTasks = true) {
            this.maxParallelTasks = Math.Max(1, maxParallelTasks);
            this.throwExceptions = throwExceptions;
            this.waitMillisecondsBetweenRuns = waitMillisecondsBetweenRuns;
            this.alertAllTaskFailedMode = alertAllTaskFailedMode;
            this.logFailedTasks = logFailedTasks;
            // With throwExceptions true, started is set at once, so addTask spawns workers
            // immediately.
            started = throwExceptions;
        }

        // The task waits delayInMs (when positive) before it runs; insertAt (0 = first) puts it before the queued tasks, else it goes last.
        public FutureQueue<T> addTask(Func<T> task, Action<T> onSuccess = null, Action<Exception> onException = null, int delayInMs = -1, int insertAt = -1,
            Action onCancel = null) {
            lock (lockObj) {
                // Example with 3 pending tasks: insertAt 0 puts the task first, while insertAt -1,
                // 3 or 7 appends it.
                pending.Insert(insertAt >= 0 && insertAt < pending.Count ? insertAt : pending.Count,
                    new Entry { task = task, onSuccess = onSuccess, onException = onException, onCancel = onCancel, delayInMs = delayInMs });
                if (started) spawnWorkers();
            }
            return this;
        }

        public void start() {
            lock (lockObj) {
                started = true;
                // Starting an empty, idle queue finishes the run at once, posting
                // OnFinishedLastTask.
                if (pending.Count == 0 && running == 0) finishRun();
                else spawnWorkers();
            }
        }

        public void start(int waitMillisecondsBetweenRuns) {
            if (waitMillisecondsBetweenRuns >= 0) this.waitMillisecondsBetweenRuns = waitMillisecondsBetweenRuns;
            start();
        }

        public int getTasksCount() {
            // This also counts tasks a worker has taken but not yet finished, so the count is not
            // 0 while the last task runs.
            lock (lockObj) return pending.Count + running;
        }

        public bool hasPendingTasks() { return getTasksCount() > 0; }

        // Drops the tasks not yet started (calling their onCancel); running tasks finish.
        public void AbortAndCancelAllTasks() {
            List<Entry> dropped;
            lock (lockObj) {
                // With throwExceptions false, workers see started as false at their next check and
                // exit; tasks already running still finish.
                started = throwExceptions;
                dropped = new List<Entry>(pending);
                pending.Clear();
            }
            // The cancel callbacks are posted outside the lock.
            foreach (var e in dropped) {
                if (e.onCancel != null) MainThread.InvokeAsync(e.onCancel);
            }
        }

        private void spawnWorkers() {
            // Example: with maxParallelTasks 2, 5 pending tasks and no workers, two threads start,
            // and later calls add none while both live. The number of workers never exceeds the
            // remaining work.
            while (workers < maxParallelTasks && workers < pending.Count + running) {
                workers++;
                new Thread(work) { IsBackground = true, Name = "FutureQueue" }.Start();
            }
        }

        private void work() {
            while (true) {
                Entry e;
                lock (lockObj) {
                    if (!started || pending.Count == 0) {
                        workers--;
                        // Only a started queue reports a finished run, so workers leaving after an
                        // abort stay silent.
                        if (started && running == 0 && workers == 0) finishRun();
                        return;
                    }
                    e = pending[0];
                    pending.RemoveAt(0);
                    running++;
                }
                runOne(e);
                lock (lockObj) running--;
                // The pause happens outside the lock and applies to each worker separately.
                if (waitMillisecondsBetweenRuns > 0) Thread.Sleep(waitMillisecondsBetweenRuns);
            }
        }

        private void runOne(Entry e) {
            bool failed = false;
            try {
                // The delay and onStartingNextTask are inside the try, so a throwing
                // onStartingNextTask counts as a failed task.
                if (e.delayInMs > 0) Thread.Sleep(e.delayInMs);
                if (onStartingNextTask != null) onStartingNextTask();
                var r = e.task();
                if (e.onSuccess != null) MainThread.InvokeAsync(() => e.onSuccess(r));
            } catch (Exception ex) {
                failed = true;
                if (e.onException != null) {
                    MainThread.InvokeAsync(() => e.onException(ex));
                } else if (throwExceptions) {
                    // The exception is rethrown on the main thread, where MainThread.Update
                    // catches it and logs it.
                    MainThread.InvokeAsync(() => { throw new Exception("FutureQueue task failed", ex); });
                } else if (logFailedTasks) {
                    Log.e("FutureQueue task failed", ex);
                }
            }
            lock (lockObj) {
                doneInRun++;
                if (failed) failedInRun++;
            }
        }

        // Called with the lock held.
        private void finishRun() {
            // Example: with 3 tasks done and 3 failed, it logs "All 3 tasks…"; with 3 done and 2
            // failed, nothing is logged.
            if (alertAllTaskFailedMode && doneInRun > 0 && failedInRun == doneInRun) {
                Log.e("All " + doneInRun + " tasks of the queue failed");
            }
            doneInRun = failedInRun = 0;
            // Resetting started makes a queue that was made with throwExceptions false wait for
            // start() again.
            started = throwExceptions;
            var cb = OnFinishedLastTask;
            if (cb != null) MainThread.InvokeAsync(cb);
        }
    }
}
