/*
 * Loads the shipped JSON assets, shortcut presets and onboarding sections, into fresh
 * ScriptableObject instances and checks their content. Asset finds the source tree by walking up
 * from the test output folder. Preset wraps Asset and initializes the result, and ShortcutsTests
 * also builds its manager from it.
 */
using System;
using System.IO;
using System.Linq;
using Studio2.Scripts.InfoContent;
using Studio2.Scripts.Managers.ShortcutsManager.DataStructures;
using UnityEngine;
using Xunit;

namespace Studio.Tests.Managers
{
    public class ShippedAssetTests
    {
        /// <summary>A shipped asset, read as Unity reads the assets a scene references.</summary>
        internal static T Asset<T>(string path) where T : ScriptableObject
        {
            var dir = new DirectoryInfo(AppContext.BaseDirectory);
            while (!Directory.Exists(Path.Combine(dir.FullName, "003_Studio2"))) dir = dir.Parent;
            var asset = ScriptableObject.CreateInstance<T>();
            // FromJsonOverwrite fills the new instance's serialized fields in place; the path is
            // resolved under 003_Studio2/src.
            JsonUtility.FromJsonOverwrite(File.ReadAllText(Path.Combine(dir.FullName, "003_Studio2/src", path)), asset);
            return asset;
        }

        internal static ShortcutsPresetScriptableObject Preset(string os)
        {
            var preset = Asset<ShortcutsPresetScriptableObject>($"Assets/Studio2/Scripts/Managers/ShortcutsManager/Presets/{os}ShortcutsPreset.json");
            // Initialize runs before the preset is returned, so callers can look shortcuts and
            // contexts up straight away.
            preset.Initialize();
            return preset;
        }

        /// <summary>
        /// Each row runs once: Windows expects LeftCtrl+Z for undo, and MacOs expects LeftMeta+Z.
        /// </summary>
        [Theory]
        [InlineData("Windows", KeysAndMouseActions.LeftCtrl)]
        [InlineData("MacOs", KeysAndMouseActions.LeftMeta)]
        public void PresetsBindUndoAndListTheClipViewUnderTheScene(string os, KeysAndMouseActions modifier)
        {
            var preset = Preset(os);

            Assert.Equal(new[] { modifier, KeysAndMouseActions.Z }, preset.GetShortcutByActionName("undo").GetInputCombinationList());
            Assert.Equal(ShortcutContextType.SceneContext, preset.GetContext(ShortcutContextType.ClipViewContext).GetParentContextType());
            var sceneGroups = preset.GetNamedShortcutGroups(ShortcutContextType.SceneContext).Select(g => g.groupName);
            // Assert.Equal on sequences checks order, so the scene groups must appear as Scene,
            // Camera controls, Timeline.
            Assert.Equal(new[] { "Scene", "Camera controls", "Timeline" }, sceneGroups);
        }

        [Fact]
        public void OnboardingHintsShipForTheDetailsSectionsOnly()
        {
            var sections = Asset<OnboardingSections>("Studio2/Assets/Studio2/Scripts/InfoContent/Data/OnboardingSections.json");

            Assert.StartsWith("Move, rotate and scale", sections.GetSectionContent(OnboardingSection.DETAILS_TRANSFORM).Text);
            Assert.False(sections.GetSectionContent(OnboardingSection.DETAILS_COIL_PRO_OPTIONS).HasURL);
            // The NONE section has no content at all, so the lookup yields null.
            Assert.Null(sections.GetSectionContent(OnboardingSection.NONE));
        }
    }
}
