using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;
using UnityEngine;

/// <summary>Runs actions on the main thread: queued from any thread, run by <see cref="AsyncThreadDispatcher"/>
/// in the player loop's Update.</summary>
public static class AsyncThread
{
    private static readonly ConcurrentQueue<Action> s_actions = new ConcurrentQueue<Action>();
    private static readonly Dictionary<string, Action> s_uniqueActions = new Dictionary<string, Action>();
    private static int s_mainThreadId = -1;

    /// <summary>Runs every action at once on the calling thread.</summary>
    public static bool ForceRunOnSameThreadForDebugging { get; set; }

    private static bool RunsHere => ForceRunOnSameThreadForDebugging || s_mainThreadId == -1 ||
                                    Thread.CurrentThread.ManagedThreadId == s_mainThreadId;

    public static void Initialize()
    {
        s_mainThreadId = Thread.CurrentThread.ManagedThreadId;
        if (UnityEngine.Object.FindObjectOfType<AsyncThreadDispatcher>() != null) return;
        var dispatcher = new GameObject(nameof(AsyncThreadDispatcher));
        dispatcher.AddComponent<AsyncThreadDispatcher>();
    }

    public static void RunOnMainThread(Action action)
    {
        if (RunsHere) action();
        else s_actions.Enqueue(action);
    }

    /// <summary>Like RunOnMainThread, but of the actions queued under one key only the latest runs.</summary>
    public static void RunUniqueActionOnMainThread(string key, Action action)
    {
        if (RunsHere)
        {
            action();
            return;
        }
        lock (s_uniqueActions) s_uniqueActions[key] = action;
    }

    internal static void RunQueued()
    {
        while (s_actions.TryDequeue(out var action)) action();
        List<Action> unique;
        lock (s_uniqueActions)
        {
            unique = new List<Action>(s_uniqueActions.Values);
            s_uniqueActions.Clear();
        }
        foreach (var action in unique) action();
    }
}
