/*
 * Registers eight fixed camera-control bindings with a ShortcutsManager. Each binding uses one
 * key, sits in SceneContext and belongs to the group named "Camera controls". They go through
 * SubscribeDummyShortcut rather than a normal subscription, so these entries describe keys without
 * attaching any callback here.
 */
using System.Collections.Generic;

namespace Studio2.Scripts.Managers.ShortcutsManager.DataStructures
{
    public static class DummyShortcutsSubscriber
    {
        /// <summary>
        /// WARNING: Do not use normal ShortcutsSubscription for these, they will do nothing.
        /// </summary>

        public static void AddSubscribeShortcuts(ShortcutsManager shortcutsManager)
        {
            // The movement keys follow the WASD layout, with E for up and Q for down.
            shortcutsManager.SubscribeDummyShortcut("Move forward",
                new List<KeysAndMouseActions>()
                    {KeysAndMouseActions.W}, ShortcutContextType.SceneContext, "Camera controls");
            shortcutsManager.SubscribeDummyShortcut("Move backwards",
                new List<KeysAndMouseActions>()
                    {KeysAndMouseActions.S}, ShortcutContextType.SceneContext, "Camera controls");
            shortcutsManager.SubscribeDummyShortcut("Move left",
                new List<KeysAndMouseActions>()
                    {KeysAndMouseActions.A}, ShortcutContextType.SceneContext, "Camera controls");
            shortcutsManager.SubscribeDummyShortcut("Move right",
                new List<KeysAndMouseActions>()
                    {KeysAndMouseActions.D}, ShortcutContextType.SceneContext, "Camera controls");
            shortcutsManager.SubscribeDummyShortcut("Move up",
                new List<KeysAndMouseActions>()
                    {KeysAndMouseActions.E}, ShortcutContextType.SceneContext, "Camera controls");
            shortcutsManager.SubscribeDummyShortcut("Move down",
                new List<KeysAndMouseActions>()
                    {KeysAndMouseActions.Q}, ShortcutContextType.SceneContext, "Camera controls");
            // These last two pass an extra false argument, which the six movement bindings above
            // leave to the call's default.
            shortcutsManager.SubscribeDummyShortcut("Lock Z axis during keyboard movement",
                new List<KeysAndMouseActions>()
                    {KeysAndMouseActions.Space}, ShortcutContextType.SceneContext, "Camera controls", false);
            shortcutsManager.SubscribeDummyShortcut("Increase camera movement speed",
                new List<KeysAndMouseActions>()
                    {KeysAndMouseActions.LeftShift}, ShortcutContextType.SceneContext, "Camera controls", false);

        }
    }
}
