/*
 * Holds a preset type chosen in the inspector. OpenPresetsList points the shared presets list
 * floating panel at that type, then calls GrabControl on the hook. TooltipText builds its wording
 * from the type's description.
 */
using Jalvorix.Smartsuit.Studio;
using Entities.Extensions;
using StudioRuntimes.Presets;
using Studio.Scripts.Jalvorix.UI.Panels.FloatingPanels;
using UnityEngine;

namespace Assets.Studio2.Scripts.UI.PresetsList
{
    public class OpenPresetsListButton : SerializedPropertyBase
    {
        [SerializeField] private StudioPresetType _studioPresetType;
        [SerializeField] private FloatingPanelHookOnRequest _hook; 

        public string TooltipText => $"Add or apply {_studioPresetType.GetDescription()} presets";

        public void OpenPresetsList()
        {
            FloatingPanel.Get<PresetsListPanel>(FloatingPanelIdentity.PRESETS_LIST_PANEL).SetType(_studioPresetType);
            _hook.GrabControl();
        }
    }
}
