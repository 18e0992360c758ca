/*
 * Keeps the shortcut manager's context in step with the UI context. It subscribes to the UI
 * context's change event in Awake and unsubscribes in OnDestroy. On each change it maps the new UI
 * context to a shortcut context and passes that on.
 */
using Studio2.Scripts.Managers;
using Studio2.Scripts.Managers.ShortcutsManager.DataStructures;
using UnityEngine;

public class UiShortcutsContextManager : MonoBehaviour
{
    void Awake()
    {
        // StudioUIManager.uiContextManager must already be set when this Awake runs.
        StudioUIManager.uiContextManager.uiContext.onValueChanged += UiContext_onValueChanged;
    }

    void OnDestroy()
    {
        StudioUIManager.uiContextManager.uiContext.onValueChanged -= UiContext_onValueChanged;
    }

    private void UiContext_onValueChanged(object sender, UiContextManager.UiContext newContext)
    {
        var shortcutContextType = GetShortcutContextType(newContext);
        StudioRuntimeUnity.shortcutsManager.SetShortcutContext(shortcutContextType);
    }

    private ShortcutContextType GetShortcutContextType(UiContextManager.UiContext newContext)
    {
        // The three dashboard asset lists share one shortcut context, and any unmapped UI context
        // falls back to Undefined.
        return newContext switch
        {
            UiContextManager.UiContext.DashboardProjectsContext or UiContextManager.UiContext.DashboardScenesContext or UiContextManager.UiContext.MotionLibraryContext => 
                ShortcutContextType.DashboardAssetsViewContext,
            UiContextManager.UiContext.DashboardContext => ShortcutContextType.DashboardContext,
            UiContextManager.UiContext.SceneContext => ShortcutContextType.SceneContext,
            UiContextManager.UiContext.LiveViewContext => ShortcutContextType.LiveViewContext,
            UiContextManager.UiContext.ClipViewContext => ShortcutContextType.ClipViewContext,
            UiContextManager.UiContext.LibraryAssetPreviewContext => ShortcutContextType.DashboardAssetViewContext,
            _ => ShortcutContextType.Undefined
        };
    }
}
