/*
 * Parameterless void delegate, and an interface exposing a GameObject and Alive().
 */
using UnityEngine;

namespace Studio2.Scripts.Views.GraphView.ComputeShaders
{
    public delegate void ThreadedAction();
    
    public interface IThreadOwner
    {
        public GameObject gameObject { get; }

        public bool Alive();
    }
}
