/*
 * Checks the Actor section's add button and double-clicking an actor row. BeforeSceneOpens builds
 * the actor profile panel with its measurement, name and colour sub-managers, plus the presets
 * list panel. It also points the section's add hook at the presets list. The first test shows the
 * add button opening a new profile at first, and the presets list once a team actor preset is
 * created and the presets manager reloaded; that list's entry adds a selected actor named after
 * the preset. The second test shows a double-click opening the profile for editing, but in clip
 * view asking the camera to follow instead.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Assets.Studio2.Scripts.UI.PresetsList;
using Assets.Studio2.Scripts.Views.SceneView;
using Assets.Studio2.Scripts.Views.SceneView.Entries;
using Assets.Studio2.Scripts.Views.SceneView.UI.ActorProfile;
using Entities.Components;
using GarmeDor;
using GarmeDor.models;
using GarmeDor.models.auth;
using GarmeDor.models.inputs;
using Jalvorix.Smartsuit.Studio;
using Newtonsoft.Json;
using Studio.Scripts.Jalvorix.UI.Panels.FloatingPanels;
using StudioRuntimes.Utilities;
using Studio2.Scripts.Models.DataClasses;
using GarmeDor.models.assets;
using Xunit;

namespace Studio.Tests.SceneView
{
    public class OutlinerAddActorTests : Devices.DevicesTestBase
    {
        ActorProfileFloatingPanel profile;
        PresetsListPanel presets;

        protected override void BeforeSceneOpens()
        {
            base.BeforeSceneOpens();
            // This local factory builds a fresh measurements instancer on each call, with a filled
            // measurement input as its row prefab, so the required and optional lists get separate
            // instancers.
            ActorProfileMeasurementsInstancer Rows() => View.Create<ActorProfileMeasurementsInstancer>(i => Scene.Set(i, "prefabSource",
                Prefab<ActorProfileMeasurementInput>(e => Fill(Fill(e).GetComponentInChildren<Assets.Studio2.Scripts.UIComponents.Elements.MeasurementInputField>(true))).gameObject));
            View.Create<ActorNameTooltipFloatingPanel>();
            profile = View.Create<ActorProfileFloatingPanel>(p =>
            {
                Scene.Set(p, "_measurementsManager", View.Create<ActorProfileMeasurementsManager>(m => { Scene.Set(m, "_requiredMeasurementsInstancer", Rows()); Scene.Set(m, "_optionalMeasurementsInstancer", Rows()); }));
                Scene.Set(p, "_actorNameManager", View.Create<ActorNameManager>());
                Scene.Set(p, "_colorStageManager", View.Create<ActorProfileColorStageManager>(c => Scene.Set(c, "colorOptionPrefab", Prefab<ActorProfileColorOption>(o => Fill(o)).gameObject)));
            });
            presets = View.Create<PresetsListPanel>(p => Scene.Set(p.GetComponentInChildren<PresetsInstancer>(true), "prefabSource", View.Prefab<PresetsListEntry>().gameObject));
            Scene.Get<FloatingPanelHookOnRequest>(Sections[SceneElementType.Actor], "sectionButtonHook").identity = FloatingPanelIdentity.PRESETS_LIST_PANEL; // the "+" hook, as the scene sets it
        }

        [Fact]
        public async Task The_actors_plus_opens_a_new_actor_profile_and_once_the_team_has_actor_presets_their_list_whose_preset_adds_the_actor()
        {
            await OpenScene();
            Sections[SceneElementType.Actor].RaiseOnAddButtonPressed();
            Assert.True(profile.IsVisible);
            // Before any actor preset exists, the add button opens a blank profile titled for a
            // new actor and leaves the presets list closed.
            Assert.Equal("Add new Actor", profile.PanelTitle);
            Assert.False(presets.IsVisible);
            profile.CloseFloatingPanel();

            // The preset is created through a separate TeamApi client on the local auth
            // environment, using the runtime's current session token and selected team.
            var team = new TeamApi(Logger, AuthEnvironment.LocalHost) { AuthToken = () => Runtime.loginAPI.userSession.idToken };
            await team.CreatePreset(new RmpPresetInput { preset_id = Guid.NewGuid().ToString(), team_id = Runtime.teamAPI.selectedTeamId, name = "Tall",
                PresetType = RmpPresetType.ACTOR, preset_data = JsonConvert.SerializeObject(new ActorProfileData()) }, true);
            // The presets manager is reloaded so the new preset is known before the add button is
            // pressed again.
            await ((StudioRuntimes.Managers.PresetsManager)Runtime.PresetsManager).Load();
            Sections[SceneElementType.Actor].RaiseOnAddButtonPressed();
            Assert.True(presets.IsVisible);
            var entry = presets.GetComponentsInChildren<PresetsListEntry>().Single();
            Assert.Equal("Tall", entry.PresetName);

            entry.RequestApplyPreset();
            await Until(() => Rows<SceneOutlinerActorEntry>(SceneElementType.Actor).SingleOrDefault()?.isSelected == true); // added (uploaded), then selected
            // The added actor takes the preset's name, and the presets list has closed once the
            // preset is applied.
            Assert.Equal("Tall", Rows<SceneOutlinerActorEntry>(SceneElementType.Actor).Single().displayName);
            Assert.True(Rows<SceneOutlinerActorEntry>(SceneElementType.Actor).Single().isSelected);
            Assert.False(presets.IsVisible);
        }

        /// <summary>
        /// This makes two clicks on the row's DoubleClickUIBehaviour and then runs the player loop
        /// for a batch of frames, so callers can assert right after it.
        /// </summary>
        static void DoubleClick(SceneOutlinerEntry row)
        {
            Click(row.GetComponentInChildren<Studio2.Scripts.UI.MouseBehaviours.DoubleClickUIBehaviour>());
            Click(row.GetComponentInChildren<Studio2.Scripts.UI.MouseBehaviours.DoubleClickUIBehaviour>());
            UnityEngine.PlayerLoop.RunFrames(60);
        }

        [Fact]
        public async Task Double_clicking_an_actor_row_opens_its_profile_for_editing_but_in_clip_view_follows_the_actor_with_the_camera()
        {
            await OpenScene();
            var actor = await ActiveScene.CreateDefaultAsset(RmpAssetType.Person);
            await RecordTake(actor);
            var row = Rows<SceneOutlinerActorEntry>(SceneElementType.Actor).Single();
            RequestCameraFollowArgs asked = null;
            Presenter.onRequestCameraFollow += (_, args) => asked = args;

            DoubleClick(row);
            Assert.True(profile.IsVisible);
            Assert.Equal("Edit Actor profile", profile.PanelTitle);
            // Outside clip view the double-click must not raise any camera follow request.
            Assert.Null(asked);
            profile.CloseFloatingPanel();

            // Entering clip view through the take's menu switches the same double-click from
            // opening the profile to camera follow.
            Choose(Rows<SceneOutlinerClipEntry>(SceneElementType.Clip).Single(), "View/edit clip");
            DoubleClick(row);
            Assert.Same(actor, asked.EntityToFollow);
            Assert.False(profile.IsVisible);
        }
    }
}
