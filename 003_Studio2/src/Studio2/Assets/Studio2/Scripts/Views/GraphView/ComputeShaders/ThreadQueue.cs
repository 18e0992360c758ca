/*
 * Runs an owner's queued tasks off the main thread in batches. AssignTask adds tasks to a pending
 * list. Each LateUpdate, if no batch is running and the served list is empty, the pending tasks
 * move into that list. The batch then runs as one thread-pool work item, with each task's before
 * and after callbacks handed to AddTaskToMainThread. A flag keeps a new batch from starting until
 * the current one ends.
 */
#nullable enable
#region

using System.Collections.Generic;
using System.Threading;
using Assets.Studio2.Scripts.Managers;
using Entities.Abstractions.Helper;
using Serilog;
using UnityEngine;

#endregion

namespace Studio2.Scripts.Views.GraphView.ComputeShaders
{
    public class ThreadQueue : Threadable
    {
        public IThreadOwner owner;
        public GameObject ownerComp;
        /// <summary>
        /// Set on the main thread before a batch goes to the pool and cleared by the worker when
        /// the batch ends; while it is true, LateUpdate leaves servedTasks untouched.
        /// </summary>
        bool currentlyProcessing;

        /// <summary>
        /// Tasks waiting for the next batch; they move into servedTasks only when that list is
        /// empty.
        /// </summary>
        List<ThreadedTask> queueTasks = new List<ThreadedTask>();
        List<ThreadedTask> servedTasks = new List<ThreadedTask>();

        Serilog.ILogger _logger;
        /// <summary>
        ///     Creates a thread queue for the owner
        /// </summary>
        public static ThreadQueue Create(IThreadOwner owner)
        {
            // Each queue lives on its own new GameObject, so Dispose destroys that object and not
            // the owner's.
            var comp = new GameObject("ThreadPool");
            var queue = comp.AddComponent<ThreadQueue>();
            queue.owner = owner;
            queue.ownerComp = owner.gameObject;
            return queue;
        }

        protected override void Awake()
        {
            base.Awake();
            _logger = Entities.Abstractions.Helper.Logger.GetLogger<ThreadQueue>().WithUnityContext(this);
        }

        /// <summary>
        ///     Used to destroy by sharp
        /// </summary>
        public void Dispose()
        {
            Destroy(gameObject);
        }

        /// <summary>
        ///     Assigns a task ready to go
        /// </summary>
        public void AssignTask(ThreadedTask task)
        {
            queueTasks.Add(task);
        }

        /// <summary>
        ///     Drop unassigned tasks
        /// </summary>
        public void ClearUnserved()
        {
            queueTasks.Clear();
        }

        private void LateUpdate()
        {
            if (currentlyProcessing) return;

            //If our serve queue is empty, stock it
            if (servedTasks.Count == 0)
            {
                // The whole pending list moves at once, so three tasks queued in one frame form
                // one batch run in order, and tasks added later wait for the next batch.
                servedTasks.AddRange(queueTasks);
                queueTasks.Clear();
            }

            //If we have tasks in the server, process it
            if (servedTasks.Count > 0)
            {
                currentlyProcessing = true;
                ThreadPool.QueueUserWorkItem(stateInfo =>
                {
                    {
                        try
                        {
                            for (var i = 0; i < servedTasks.Count; i++)
                            {
                                // Checked before every task; once the owner is gone the rest of
                                // the batch is skipped, and the finally block still clears it.
                                if (!owner.Alive()) return;
                                //Execute on the main thread
                                if (servedTasks[i].beforeAction != null)
                                    AddTaskToMainThread(servedTasks[i].beforeAction);

                                //Execute on pool
                                if (servedTasks[i].action != null) servedTasks[i].action();

                                //Execute on the main thread
                                if (servedTasks[i].callback != null) AddTaskToMainThread(servedTasks[i].callback);
                            }
                        }
                        catch (System.Exception e)
                        {
                            // An exception ends the batch, and the finally block drops the
                            // remaining tasks instead of retrying them.
                            _logger.Error(e, "Failed to execute threaded action");
                        }
                        finally
                        {
                            servedTasks.Clear();
                            // Written with Volatile so that the main thread's next LateUpdate sees
                            // the flag cleared.
                            Volatile.Write(ref currentlyProcessing, false);
                        }
                    }
                });
            }
        }
    }
}
