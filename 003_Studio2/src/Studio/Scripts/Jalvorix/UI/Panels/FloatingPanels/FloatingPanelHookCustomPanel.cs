/*
 * Drives a panel handed over at run time. GrabControl stores the panel, shows it and raises
 * onPanelOpened. From then on, each LateUpdate sets the stored pivot if updatePivot is on, moves
 * the panel onto this hook's world position, keeps it inside the screen and raises
 * onPanelUpdatedPosition. Before the first GrabControl nothing is moved.
 */
using System;
using Jalvorix.Smartsuit.Studio;
using UnityEngine;

namespace Studio.Scripts.Jalvorix.UI.Panels.FloatingPanels
{
    public class FloatingPanelHookCustomPanel : global::Jalvorix.Smartsuit.Studio.FloatingPanelHook
    {
        public event EventHandler<FloatingPanel> onPanelOpened;
        public event EventHandler<FloatingPanel> onPanelUpdatedPosition;
        [SerializeField]
        private bool updatePivot;
        [SerializeField]
        private Vector2 newPivot;

        private FloatingPanel customPanel;

        public void GrabControl(FloatingPanel cPanel)
        {
            customPanel = cPanel;
            customPanel.SetPanelVisibility(true);
            onPanelOpened?.Invoke(this, customPanel);
        }

        protected override void UpdatePanelPosition()
        {
            if (customPanel != null)
            {
                if (updatePivot)
                {
                    customPanel.PanelTransform.pivot = newPivot;
                }
                customPanel.transform.position = transform.position;
                customPanel.ConstrainInScreen();
                onPanelUpdatedPosition?.Invoke(this, customPanel);
            }
        }

        /// <summary>
        /// Left empty, so the base Update does not run here and positioning happens only from
        /// LateUpdate.
        /// </summary>
        protected override void Update()
        {
        }

        protected override void LateUpdate()
        {
            UpdatePanelPosition();
        }
    }
}
