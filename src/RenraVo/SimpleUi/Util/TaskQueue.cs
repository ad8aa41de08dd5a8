/*
 * Runs work items on background threads with limited parallelism and fires a callback once the
 * work added so far is finished. TaskQueue starts each added function at once on its scheduler and
 * keeps every Task in a list. Each add re-registers the stored completion callback as a
 * continuation over the whole list and cancels the previous continuation. ThreadQueue collects
 * actions until startTasks, then feeds them to a SimpleThreadPool from a background Future. Errors
 * in either class go to the caller's handler, or to the log, on the main thread.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Threading.Tasks.Schedulers;
using UnityEngine;

namespace RenraVo.SimpleUi.Util {
#pragma warning disable 618
    public class TaskQueue<T> {
        /// <summary>
        /// Wraps the default scheduler so that at most maxParallelTasks queued tasks run at once;
        /// pass the result to the scheduler constructor.
        /// </summary>
        public static QueuedTaskScheduler newDefaultScheduler(int maxParallelTasks) {
            return new QueuedTaskScheduler(System.Threading.Tasks.TaskScheduler.Default, maxParallelTasks);
        }

        [Obsolete("Use the other constructor in combination with TaskQueue.newDefaultScheduler()", false)]
        public TaskQueue(int maxParallelTasks) : this(newDefaultScheduler(maxParallelTasks)) {
        }

        /// <summary>
        /// Tasks are never removed, so counts and percentages cover every task added during the
        /// queue's lifetime.
        /// </summary>
        private List<Task> tasks = new List<Task>();

        public TaskQueue(System.Threading.Tasks.TaskScheduler scheduler) {
            cancellationTokenSource = new CancellationTokenSource();
            taskQueue = scheduler;
        }

        /// <summary>
        /// Write-only; setting it replaces any earlier callback, and once it has run it is cleared,
        /// so later adds do not fire it again.
        /// </summary>
        public Action OnFinishedLastTask {
            set { setCallbackWhenCurrentTasksAreDone(value); }
        }


        /// <summary>
        /// With no tasks yet, no continuation is created; the holder keeps the callback and the
        /// next addTask schedules it. The previous holder is then nulled and cancelled, so its
        /// continuation either never starts or invokes nothing.
        /// </summary>
        private void setCallbackWhenCurrentTasksAreDone(Action callback) {
            TaskWhenTaskListIsDone newTaskWhenTaskListIsDone = new TaskWhenTaskListIsDone(callback);
            if (tasks.isNullOrEmpty() == false) {
                newTaskWhenTaskListIsDone.task = Task.Factory.ContinueWhenAll(tasks.ToArray(),
                    (finishedTasks) => {
                        // Besides the tasks themselves, this waits for fallbackRemainingCounter,
                        // which runTask lowers in its finally block; it polls every 100 ms and
                        // after 5000 ms forces the counter to zero and runs the callback anyway.
                        DateTime t1 = DateTime.UtcNow;
                        while (fallbackRemainingCounter > 0) {
                            Log.e("remaining tasks: " + fallbackRemainingCounter);
                            Thread.Sleep(100);
                            if (DateTime.UtcNow.Subtract(t1).TotalMilliseconds > 5000) {
                                Log.e("time out setCallbackWhenCurrentTasksAreDone!");
                                fallbackRemainingCounter = 0;
                            }
                        }
                        newTaskWhenTaskListIsDone.execute();
                    }, newTaskWhenTaskListIsDone.cancellationTokenSource.Token);
            }

            // remove old callback and cancel all references:
            if (taskWhenTaskListIsDone != null) {
                taskWhenTaskListIsDone.callback = null;
                if (taskWhenTaskListIsDone.cancellationTokenSource != null) {
                    taskWhenTaskListIsDone.cancellationTokenSource.Cancel();
                }
            }

            taskWhenTaskListIsDone = newTaskWhenTaskListIsDone;
        }

        public int getTasksCount() {
            lock (lockObj) {
                // Faulted and cancelled tasks also report IsCompleted, so they are not counted as
                // open.
                return tasks.Filter(t => t.IsCompleted == false).Count();
            }
        }

        public int getPercentageOfTaskDone() {
            // Running tasks count as done; e.g. 4 tasks with 1 completed and 1 running give
            // 100*2/4 = 50, and an empty list gives 100. Integer division rounds down.
            int doneTasksCount = tasks.Filter((t) => { return t.IsCompleted || t.Status.Equals(TaskStatus.Running); }).Count();
            return tasks.Count == 0 ? 100 : (100 * doneTasksCount / tasks.Count);
        }

        public Task addTask(Func<T> task, Action<Exception> OnError = null) {
            lock (lockObj) {
                // The task is queued immediately, and the queue's token cancels it only if it has
                // not started yet; the counter is raised under the same lock runTask uses to lower
                // it.
                Task newTask = Task.Factory.StartNew(() => runTask(task, OnError), cancellationTokenSource.Token, TaskCreationOptions.None, taskQueue);
                fallbackRemainingCounter++;
                tasks.Add(newTask);
                // Rebuilding the continuation with the stored callback makes the callback wait for
                // this new task as well.
                if (taskWhenTaskListIsDone != null) // add previous callback
                {
                    setCallbackWhenCurrentTasksAreDone(taskWhenTaskListIsDone.callback);
                }
                return newTask;
            }
        }

        /// <summary>
        /// Static, so one lock is shared by every TaskQueue of the same T.
        /// </summary>
        private static System.Object lockObj = new System.Object();
        private System.Threading.Tasks.TaskScheduler taskQueue;
        private TaskWhenTaskListIsDone taskWhenTaskListIsDone;
        private CancellationTokenSource cancellationTokenSource;

        /// <summary>
        /// One registered completion callback with its own cancellation source, independent of the
        /// queue's source.
        /// </summary>
        private class TaskWhenTaskListIsDone {
            public Task task;
            public Action callback;
            public CancellationTokenSource cancellationTokenSource = new CancellationTokenSource();

            public TaskWhenTaskListIsDone(Action callback) {
                this.callback = callback;
            }

            internal void execute() {
                callback.InvokeIfNotNull();
                callback = null;
            }
        }

        /// <summary>
        /// Exceptions never fault the task: they are posted to OnError, or the log, on the main
        /// thread, and the task completes with default(T).
        /// </summary>
        private T runTask(Func<T> task, Action<Exception> OnError) {
            if (newTaskStarted != null) {
                newTaskStarted();
            }

            try {
                return task.Invoke();
            } catch (Exception e) {
                MainThread.InvokeAsync(() => {
                    if (OnError != null) {
                        OnError(e);
                    } else {
                        Log.e(e);
                    }
                });
            } finally {
                lock (lockObj) {
                    fallbackRemainingCounter--;
                }
            }
            return default(T);
        }

        /// <summary>
        /// Running bodies are not passed the token, so only tasks still waiting in the scheduler
        /// are cancelled.
        /// </summary>
        public void AbortAndCancelAllTasks() {
            cancellationTokenSource.Cancel();
        }


        public Action newTaskStarted;
        /// <summary>
        /// Number of added tasks whose runTask has not yet reached its finally block.
        /// </summary>
        private int fallbackRemainingCounter;
 
    }

#pragma warning restore 618


    [Obsolete("use TaskQueue instead")]
    public class ThreadQueue {
        private int nrOfParallelTasks;
        private List<Action> collectedTasks = new List<Action>();
        public Action OnFinishedLastTask;
        public Action newTaskStarted;

        public ThreadQueue(int nrOfParallelTasks) {
            this.nrOfParallelTasks = nrOfParallelTasks;
        }

        /// <summary>
        /// Mainthread Exceptions: Exceptions that are thrown within a Mainthread.InvokeXXX are not captured an not passed to
        /// the onError callback (of addTask). Only Threaded exceptions are passed to onError.
        /// </summary>
        public void addTask(Action task, Action<Exception> OnError = null) {
            // The lock on collectedTasks orders adding against the background run queueing the
            // list and clearing it.
            lock (collectedTasks) {
                Action action = () => {
                    try {
                        if (newTaskStarted != null) {
                            newTaskStarted();
                        };
                        if (task != null) {
                            task();
                        };
                    } catch (Exception e) {
                        MainThread.InvokeAsync(() => {
                            if (!OnError.InvokeIfNotNull(e)) {
                                Log.e(e);
                            }
                        });
                        }
                    };
                // While a run is active, new actions go straight into the pool; they are still
                // recorded so the percentage counts them.
                if (pool != null) {
                    pool.QueueTask(action);
                }
                collectedTasks.Add(action);
            }
        }

        private SimpleThreadPool pool;

        private bool queueStarted = false;

        /// <summary>
        /// Returns false while a run is in progress; otherwise it starts the run in the background
        /// and returns true without waiting for it.
        /// </summary>
        public bool startTasks() {
            if (queueStarted) {
                return false;
            }
            queueStarted = true;
            MainThread.getInstance(); //initialize
            new Future<bool>().setTask(() => {
                pool = new SimpleThreadPool(nrOfParallelTasks);
                using (pool) {
                    lock (collectedTasks) {
                        foreach (Action action in collectedTasks) {
                            pool.QueueTask(action);
                        }
                    }
                    // tasks are executed here
                    //using the threadpool dispose method will let the thread wait until all jobs are done

                }
                // Resetting pool and queueStarted lets startTasks be called again for actions
                // added later; the finish callback is posted to the main thread.
                lock (collectedTasks) {
                    collectedTasks.Clear();
                    pool = null;
                    queueStarted = false;
                    if (OnFinishedLastTask != null) {
                        MainThread.InvokeAsync(OnFinishedLastTask);
                    }
                    return true;
                }
            }).startTask(-1, true);
            return true;
        }

        public int getPercentageOfTaskDone() {
            lock (collectedTasks) {
                if (collectedTasks.Count <= 0) {
                    return 100;
                }
                // Example: 10 collected actions with 3 open give 100 - 100*3/10 = 70.
                return 100 - (100 * getOpenTasksCount() / collectedTasks.Count);
            }
        }

        /// <summary>
        /// During a run the pool's own count is used; otherwise every collected action counts as
        /// open.
        /// </summary>
        public int getOpenTasksCount() {
            lock (collectedTasks) {
                if (pool != null) {
                    return pool.getOpenTasksCount();
                }
                return collectedTasks.Count;
            }
        }

        /// <summary>
        /// Has an effect only during a run; actions collected before startTasks stay queued.
        /// </summary>
        public void AbortAndCancelAllTasks() {
            lock (collectedTasks) {
                if (pool != null) {
                    pool.AbortAndCancelAllTasks();
                }
            }
        }
    }
}
