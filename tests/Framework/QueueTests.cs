/*
 * Runs four tasks through a TaskQueue built with 1 and checks three things: tasks finish in the
 * order they were added, the exception from task 1 reaches only its own error callback, and the
 * later tasks still run until OnFinishedLastTask fires.
 */
using System;
using System.Collections.Generic;
using RenraVo.SimpleUi.Util;
using Xunit;

public class QueueTests : AppTest
{
    [Fact]
    public void TaskQueueRunsTasksInOrderAndReportsFailures()
    {
        RenraVo.SimpleUi.Util.MainThread.getInstance();
        var order = new List<int>();
        var failures = new List<string>();
        bool done = false;
        var queue = new TaskQueue<bool>(1);
        for (int i = 0; i < 4; i++)
        {
            // n copies i, so each lambda keeps its own index instead of the loop variable's final
            // value.
            int n = i;
            // order is locked because the queue may run tasks off the test thread.
            queue.addTask(() => { if (n == 1) throw new InvalidOperationException("task 1"); lock (order) order.Add(n); return true; },
                e => failures.Add(e.Message));
        }
        queue.OnFinishedLastTask = () => done = true;
        Assert.True(RunUntil(() => done && failures.Count == 1));
        Assert.Equal(new[] { 0, 2, 3 }, order);
        Assert.Equal(new[] { "task 1" }, failures);
    }
}
