// Stand-in for ParallelExtensionsExtras' task schedulers: queued execution with bounded concurrency on an underlying scheduler.
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace System.Threading.Tasks.Schedulers
{
    // Runs queued tasks in order, at most maxConcurrencyLevel at a time, each on the target scheduler.
    public class QueuedTaskScheduler : TaskScheduler
    {
        readonly TaskScheduler target;
        readonly int max;
        readonly LinkedList<Task> queue = new LinkedList<Task>();
        int running;
        [ThreadStatic] static bool t_draining;

        public QueuedTaskScheduler(TaskScheduler targetScheduler, int maxConcurrencyLevel)
        {
            if (targetScheduler == null) throw new ArgumentNullException(nameof(targetScheduler));
            target = targetScheduler;
            // Here a negative level falls back to ProcessorCount, and the target's
            // MaximumConcurrencyLevel caps nothing. ParallelExtensionsExtras throws
            // ArgumentOutOfRangeException for a negative level and lowers the level to the
            // target's maximum.
            max = maxConcurrencyLevel > 0 ? maxConcurrencyLevel : Environment.ProcessorCount;
        }

        public override int MaximumConcurrencyLevel { get { return max; } }

        protected override void QueueTask(Task task)
        {
            lock (queue)
            {
                queue.AddLast(task);
                if (running >= max) return;
                running++;
            }
            Task.Factory.StartNew(Drain, CancellationToken.None, TaskCreationOptions.None, target);
        }

        void Drain()
        {
            t_draining = true;
            try { DrainLoop(); } finally { t_draining = false; }
        }

        void DrainLoop()
        {
            while (true)
            {
                Task next;
                lock (queue)
                {
                    if (queue.Count == 0) { running--; return; }
                    next = queue.First.Value;
                    queue.RemoveFirst();
                }
                TryExecuteTask(next);
            }
        }

        protected override bool TryExecuteTaskInline(Task task, bool taskWasPreviouslyQueued)
        {
            if (!t_draining) return false;
            if (taskWasPreviouslyQueued) { lock (queue) if (!queue.Remove(task)) return false; }
            return TryExecuteTask(task);
        }

        protected override bool TryDequeue(Task task) { lock (queue) return queue.Remove(task); }

        protected override IEnumerable<Task> GetScheduledTasks() { lock (queue) return queue.ToArray(); }
    }

    // Runs tasks on the thread pool, at most maxDegreeOfParallelism at a time.
    public class LimitedConcurrencyLevelTaskScheduler : QueuedTaskScheduler
    {
        /// <summary>
        /// Values below 1 become 1 here; ParallelExtensionsExtras throws
        /// ArgumentOutOfRangeException for them.
        /// </summary>
        public LimitedConcurrencyLevelTaskScheduler(int maxDegreeOfParallelism) : base(TaskScheduler.Default, Math.Max(1, maxDegreeOfParallelism)) { }
    }
}
