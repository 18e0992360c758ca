/*
 * Holds the parts of one queued job: a before action, the main action and a completion callback.
 */
using System;

namespace Studio2.Scripts.Views.GraphView.ComputeShaders
{
    public class ThreadedTask
    {
        public Action beforeAction;
        public ThreadedAction action;
        public Action callback;
    }
}
