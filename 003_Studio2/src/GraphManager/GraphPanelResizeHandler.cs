/*
 * When this panel's rect changes size, every key entry in the linked GraphKeysManager is refreshed
 * against the new size.
 */
using Studio2.Scripts.Views.GraphView.ComputeShaders;
using UnityEngine;

namespace Studio2.Scripts.Views.GraphView.UI
{
    [RequireComponent(typeof(GraphInterfaceEntry))]
    public class GraphPanelResizeHandler : StudioUIBehavior
    {
        [SerializeField] GraphKeysManager graphKeysManager;

        protected override void OnResizeMyTransform(Rect prevSize, Rect currSize)
        {
            graphKeysManager.RefreshAllEntries();
        }
    }
}
