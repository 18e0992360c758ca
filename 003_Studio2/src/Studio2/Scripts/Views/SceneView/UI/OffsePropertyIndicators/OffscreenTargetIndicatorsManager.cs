/*
 * Shows a target indicator for whatever is selected in the scene view. Each selection change
 * clears the indicator. When the new item is an actor with an entity, it initialises the single
 * serialized TargetIndicator for it. Update then moves every listed indicator once per frame.
 */
using System.Collections.Generic;
using Assets.Studio2.Scripts.Managers;
using StudioRuntimes.Utilities;
using UnityEngine;

namespace Assets.Studio2.Scripts.Views.SceneView.UI.OffsetTargetIndicators
{
    public class OffscreenTargetIndicatorsManager : MonoBehaviour
    {
        [SerializeField] private RectTransform mainCanvasRect;
        [SerializeField] private RectTransform ViewArea3dContainer;
        [SerializeField] private TargetIndicator targetIndicator;
        [SerializeField] private Camera mainCamera;

        [SerializeField] private List<TargetIndicator> targetIndicators = new();

        [SerializeField] private float outOfSightOffset = 20f;

        private void Awake()
        {
            // ScenePresenter.instance has to exist by the time Awake runs; the handler is removed
            // again in OnDestroy.
            ScenePresenter.instance.onSelectedSceneItemChanged += ScenePresenter_onSelectedSceneItemChanged;
        }

        private void OnDestroy()
        {
            ScenePresenter.instance.onSelectedSceneItemChanged -= ScenePresenter_onSelectedSceneItemChanged;
        }

        private void ScenePresenter_onSelectedSceneItemChanged(object sender, SelectedSceneItemChangedEventArgs e)
        {
            ClearTargetIndicators();
            // Because the list is cleared first, this path leaves at most one entry in
            // targetIndicators.
            if (e.NewSelectedItem?.ItemType == SceneElementType.Actor && e.NewSelectedEntity != null)
            {
                AddTargetIndicator(e.NewSelectedEntity);
            }
        }

        private void Update()
        {
            if (targetIndicators.Count > 0)
            {
                foreach (TargetIndicator t in targetIndicators)
                {
                    t.UpdateTargetIndicator();
                }
            }
        }

        private void AddTargetIndicator(Entities.Entity entity)
        {
            // Visibility is set to true before initialising because InitialiseTargetIndicator
            // turns it off when the actor has no NewtonComponent. The check afterwards keeps such
            // an indicator out of the per-frame list.
            targetIndicator.UpdateVisibility(true);
            targetIndicator.InitialiseTargetIndicator(entity, mainCamera, mainCanvasRect, ViewArea3dContainer,
                outOfSightOffset);
            if (targetIndicator.IsTargetIndicatorVisible) targetIndicators.Add(targetIndicator);
        }

        private void ClearTargetIndicators()
        {
            targetIndicator.UpdateVisibility(false);
            targetIndicators.Clear();
        }
    }
}
