using System;
using System.IO;
using System.Linq;
using Studio2.Scripts.Managers.ShortcutsManager.DataStructures;
using UnityEngine;
using Xunit;

namespace Studio.Tests.Managers
{
    public class ShortcutPresetTests
    {
        /// <summary>The shipped preset, read as Unity reads the asset the ShortcutsManager references.</summary>
        internal static ShortcutsPresetScriptableObject Preset(string name)
        {
            var dir = new DirectoryInfo(AppContext.BaseDirectory);
            while (!Directory.Exists(Path.Combine(dir.FullName, "003_Studio2"))) dir = dir.Parent;
            var preset = ScriptableObject.CreateInstance<ShortcutsPresetScriptableObject>();
            JsonUtility.FromJsonOverwrite(File.ReadAllText(Path.Combine(dir.FullName,
                "003_Studio2/src/Assets/Studio2/Scripts/Managers/ShortcutsManager/Presets", name + "ShortcutsPreset.json")), preset);
            preset.Initialize();
            return preset;
        }

        [Theory]
        [InlineData("Windows", KeysAndMouseActions.LeftCtrl)]
        [InlineData("MacOs", KeysAndMouseActions.LeftMeta)]
        public void PresetsBindUndoAndListTheClipViewUnderTheScene(string os, KeysAndMouseActions modifier)
        {
            var preset = Preset(os);

            Assert.Equal(new[] { modifier, KeysAndMouseActions.Z }, preset.GetShortcutByActionName("undo").GetInputCombinationList());
            Assert.Equal(ShortcutContextType.SceneContext, preset.GetContext(ShortcutContextType.ClipViewContext).GetParentContextType());
            var sceneGroups = preset.GetNamedShortcutGroups(ShortcutContextType.SceneContext).Select(g => g.groupName);
            Assert.Equal(new[] { "Scene", "Camera controls", "Timeline" }, sceneGroups);
        }
    }
}
