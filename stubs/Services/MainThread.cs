// Stand-in plumbing for the SDK stand-ins: runs their callbacks on the main thread inside the engine's frames.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Threading.Tasks;
using UnityEngine;

internal static class MainThread
{
    static readonly List<Func<bool>> jobs = new List<Func<bool>>();
    static Task worker = Task.FromResult(0);

    // A job runs once per frame (before Update) until it returns true.
    public static void Add(Func<bool> job)
    {
        lock (jobs)
        {
            jobs.Add(job);
            EngineLoop.OnBeforeUpdate -= Pump;
            EngineLoop.OnBeforeUpdate += Pump;
        }
    }

    public static void Post(Action action)
    {
        Add(() => { action(); return true; });
    }

    static void Pump()
    {
        Func<bool>[] now;
        lock (jobs)
            now = jobs.ToArray();
        foreach (var job in now)
        {
            bool done = true;
            try
            {
                done = job();
            }
            catch (Exception ex)
            {
                Debug.LogException(ex);
            }
            if (done)
                lock (jobs)
                    jobs.Remove(job);
        }
    }

    // Like the SDK's tasks: the work runs in order on a worker thread and the caller's ContinueWith runs on a
    // worker thread; the task completes at the first frame after delaySeconds (unscaled), and that frame waits
    // for the caller's continuations so they never run alongside the game's main loop.
    public static Task<T> RunTask<T>(Func<T> work, float delaySeconds)
    {
        var tcs = new TaskCompletionSource<T>();
        Task<T> done;
        lock (jobs)
        {
            done = worker.ContinueWith(_ => work());
            worker = done;
        }
        Add(() =>
        {
            if ((delaySeconds -= Time.unscaledDeltaTime) > 0)
                return false;
            Task.WaitAny(done);
            var continuations = Continuations(tcs.Task);
            if (done.IsFaulted)
                tcs.SetException(done.Exception.InnerExceptions);
            else
                tcs.SetResult(done.Result);
            Task.WaitAll(continuations, 10000);
            return true;
        });
        return tcs.Task;
    }

    static Task[] Continuations(Task task)
    {
        var list = new List<Task>();
        var field = typeof(Task).GetField("m_continuationObject", BindingFlags.NonPublic | BindingFlags.Instance);
        var value = field == null ? null : field.GetValue(task);
        foreach (var item in value as IEnumerable ?? new[] { value })
        {
            var inner = item == null ? null : item.GetType().GetField("m_task", BindingFlags.NonPublic | BindingFlags.Instance);
            if (inner != null && inner.GetValue(item) is Task t)
                list.Add(t);
        }
        return list.ToArray();
    }
}
