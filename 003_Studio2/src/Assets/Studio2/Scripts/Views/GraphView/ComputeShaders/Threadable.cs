/*
 * Lets other threads queue actions that then run on Unity's main thread. AddTaskToMainThread
 * appends to the list under a lock. Update runs and then clears the whole list under the same
 * lock, logging any task's exception so the remaining tasks still run.
 */
using System;
using System.Collections.Generic;
using Assets.Studio2.Scripts.Managers;
using Entities.Abstractions.Helper;
using Serilog;
using UnityEngine;

namespace Studio2.Scripts.Views.GraphView.ComputeShaders
{
    public class Threadable : MonoBehaviour {
        private List<Action> tasks = new List<Action>();
        private object thisLock = new object();
        private Serilog.ILogger _logger;

        protected virtual void Awake()
        {
            _logger = Entities.Abstractions.Helper.Logger.GetLogger<Threadable>().WithUnityContext(this);
        }

        protected void Update()
        {
            // This unlocked count check is only a quick exit; the list is read again under the
            // lock.
            if (tasks.Count <= 0)
                return;
            lock (thisLock)
            {
                foreach (Action task in tasks)
                {
                    try
                    {
                        task.Invoke();
                    }
                    catch (Exception ex)
                    {
                        _logger.Error(ex, "Failed to execute task");
                    }
                }

                // The list is cleared once after the loop, so a task that threw is dropped as
                // well.
                tasks.Clear();
            }
        }

        protected void AddTaskToMainThread(Action task)
        {
            lock (thisLock)
                tasks.Add(task);
        }

        protected void OnDestroy()
        {
            tasks.Clear();
        }
    }
}
