/*
 * Builds the motion and team library tabs the way their scene holds them, and drives them through
 * tab selection, clicks, hovers, drags and key presses. The build covers the error panel, the
 * visualizer, two preview renderers, the home rows, the search results and the full-screen view.
 * The data is an index of three motions, one publisher and files put on the server's file store.
 * Catalogue and StoreFile run before Boot, Library keeps the views under test in fields, and
 * OpenLibrary waits for the home to fill before the checks.
 */
using System.Linq;
using System.Threading.Tasks;
using Algolia.Search.Clients;
using Entities.Animation;
using Entities.Animation.Actions;
using Entities.Animation.Layers;
using Entities.Components.Animation;
using Entities.Persistence;
using EntityTypes;
using Newtonsoft.Json.Linq;
using Studio2.Scripts.FilteredEventLists;
using Studio2.Scripts.Models;
using Studio2.Scripts.Views.DashboardView.UI.NewDashboard;
using Studio2.Scripts.Views.LibraryView;
using Studio2.Scripts.Views.LibraryView.AssetVisualisation;
using Studio2.Scripts.Views.LibraryView.DashboardView;
using Studio2.Scripts.Views.LibraryView.FullScreenView;
using Studio2.Scripts.Views.LibraryView.LibraryAssetEntry;
using Studio2.Scripts.Views.LibraryView.Search;
using Studio2.Scripts.Views.LibraryView.TileManagement;
using StudioRuntimes;
using Studio2.Scripts.Views.DashboardView.UI;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Studio.Tests.Dashboard
{
    public class LibraryViewTests : DashboardTestBase
    {
        /// <summary>
        /// These four fields are set by Library and read by the tests; they stay null until it
        /// runs.
        /// </summary>
        Studio2.Scripts.UI.MessageBox.ErrorPopupPanel errors;
        MotionLibraryDashboardUIManager home;
        LibraryUISearchResultsManager results;
        MotionLibraryUiFullscreenViewController fullscreen;

        /// <summary>The library's index (two dance motions and a walk of one publisher) and its publisher on the stand-ins.</summary>
        void Catalogue()
        {
            // Each record spans frames 0 to 60 at 30 fps and costs 2, with the category and price
            // tier it is given.
            JObject Motion(string id, string title, string category, string tier) => JObject.FromObject(new
                { objectID = id, title, categories = new[] { category }, publisher = "org1", price_tier = tier, price_usd = 2f, fps = 30, start_frame = 0, end_frame = 60 });
            // Two Dance motions and one locomotion walk, all from publisher org1.
            AlgoliaIndices.Save(LibraryIndex, new[] { Motion("m1", "Salsa", "Dance", "Free"), Motion("m2", "Tango", "Dance", "Paid"), Motion("m3", "Walk", "locomotion", "Paid") }, null, false);
            // The organization record supplies the name that the publisher tile is expected to
            // show.
            Server.Organizations.Add(JObject.FromObject(new { id = "org1", name = "Mocap House", website = "mocap.example" }));
            // Only m1 and m2 get asset records, m1 in FREE and m2 in P1; the walk gets none.
            foreach (var id in new[] { "m1", "m2" })
                Server.MotionAssets.Add(JObject.Parse($"{{\"id\":\"{id}\",\"title\":\"{id}\",\"price_category\":{{\"id\":\"{(id == "m1" ? "FREE" : "P1")}\",\"price_usd\":2}}}}"));
        }

        /// <summary>A file on the stand-in's file store (the CDN).</summary>
        async Task StoreFile(string key, byte[] bytes = null)
        {
            // Each upload uses a short-lived client, and EnsureSuccessStatusCode throws when the
            // server refuses, so the setup fails rather than a later check.
            using var http = new System.Net.Http.HttpClient();
            (await http.PutAsync($"{Server.BaseUrl}/files/{key}", new System.Net.Http.ByteArrayContent(bytes ?? new byte[] { 7, 7 }))).EnsureSuccessStatusCode();
        }

        /// <summary>A preview world: the Newton character and a clip moving its hips.</summary>
        static byte[] PreviewWorld()
        {
            var world = Entities.Pipeline.EntityFactory.LoadNewtonWorld(false);
            // The first root entity is taken as the character, and its first animatable child is
            // the part the clip moves.
            var hips = world.RootEntities[0].GetComponentInChildren<AnimatableComponent>();
            var action = new TimeAction();
            action.SetAnimatableTarget(BaseLayer.MAIN_TARGET, hips);
            // One key sets localPosition.x to 1 at two seconds, which gives the clip both a length
            // and a visible motion.
            action.fCurves.GetOrAdd(TimeAction.CurvePath(hips.entity.guid, "localPosition.x")).AddKey(new TimeLong(2.0), 1f);
            var clip = new CharacterClip("Spin Kick", world.RootEntities[0].guid);
            // The action becomes a layer named Body that starts at time zero.
            clip.AddLayer(new TimeActionInstanceLayer(action, TimeLong.zero, null, "Body"));
            world.AddClipPlayer(clip);
            // These serialized bytes are what StoreFile uploads as a motion's preview world.
            return Entities.Persistence.Serializer.WorldSerializer.SerializeToBytes(world);
        }

        /// <summary>A row of tiles as the library's scene holds it: the instancer filtered by its rule, room for three 100 wide tiles.</summary>
        T Row<T>(RuleType rule, Component tile) where T : ObjectGenericInstancer => View.Create<T>(m =>
        {
            // The rule sets how the instancer limits its entries: the home rows use limit or max
            // rules, while the results and full-screen rows use none.
            m.filterRuleType = rule;
            Scene.Set(m, "prefabSource", tile.gameObject);
            // Tiles are instanced under the row itself, and the horizontal layout at a size of 300
            // by 100 fits three of the 100-wide tiles side by side.
            Scene.Set(m, "container", m.transform);
            m.gameObject.AddComponent<HorizontalLayoutGroup>();
            ((RectTransform)m.transform).sizeDelta = new Vector2(300, 100);
        });

        /// <summary>
        /// A prefab of the given tile type with a minimum width of 100, so three tiles fill a row.
        /// </summary>
        T Tile<T>() where T : Component => View.Prefab<T>(t => t.gameObject.AddComponent<LayoutElement>().minWidth = 100);

        LibraryTileEntry AssetTile()
        {
            // The tile prefab is built around its preview view, with hover events allowed so that
            // OnPointerEnter can start a preview.
            var preview = View.Prefab<LibraryTilePreviewView>(p => Scene.Set(p, "allowHoverEvents", true));
            preview.gameObject.AddComponent<LayoutElement>().minWidth = 100;
            preview.gameObject.AddComponent<Studio2.Scripts.Views.ContextMenuView.RightClickContextMenu>();
            // The entry goes on the preview's own object, so every instance carries the preview,
            // the context menu and the entry together.
            return preview.gameObject.AddComponent<LibraryTileEntry>();
        }

        /// <summary>Sets a serialized reference to a part built as its own scene object holds it, under the object (the part the helper made for it goes).</summary>
        static void Put(Component target, string field, Component part)
        {
            // If the helper has already made a part for this field, that object is destroyed so
            // only the given part remains.
            if (Scene.Get<object>(target, field) is Component made) Object.DestroyImmediate(made.gameObject);
            Scene.Set(target, field, part);
            // Parenting without keeping the world position puts the part under the target the way
            // it would sit in the scene.
            part.transform.SetParent(target.transform, false);
        }

        /// <summary>A library tab (motion or team library) as its scene holds it: the motion library's home (search bar, newest row, categories,
        /// publishers), search results, the full-screen view and the two preview renderers, each with its playback and render-texture camera.</summary>
        T Library<T>() where T : LibraryUiManager
        {
            // The error panel is kept so the tests can check that no error was shown.
            errors = View.Create<Studio2.Scripts.UI.MessageBox.ErrorPopupPanel>();
            View.Create<Assets.Studio2.Scripts.Views.UserRatingView.UserRatingPanel>();
            // The visualizer gets an outline layer name for each of its four body-part modes.
            View.Create<Assets.Studio2.Scripts.Views.Entities3DView.EntityVisualizer>(v => Scene.Set(v, "outlineLayers", new SerializedDictionary<string, string>
                { ["FULLBODY"] = "OutlineFull", ["HANDS"] = "OutlineHandsOnly", ["FACE"] = "OutlineFace", ["HANDSFACE"] = "OutlineHandsFace" }));
            // Each renderer gets a composite whose playback starts stopped, with a camera whose
            // mouse sensitivity is 1 and camera sensitivity is 0.5; the drag test's rotation check
            // depends on the 0.5.
            R Renderer<R, C>() where R : PreviewRendererBase where C : RenderTextureCameraBase => View.Create<R>(r => Put(r, "rendererComposite", View.Create<AnimationPreviewRendererComposite>(c =>
            {
                Scene.Set(Scene.Get<EntitiesPlayback>(c, "playback"), "isAnimationPlaying", new EventVariable<bool>(false));
                Put(c, "renderTextureCamera", View.Create<C>(k => { Scene.Set(k, "mouseSensitivity", 1f); Scene.Set(k, "cameraSensitivity", 0.5f); }));
            })));
            Renderer<LibraryTilesPreviewRenderer, RenderTextureCameraWithInitializingRenderTexture>();
            Renderer<LibraryFullscreenPreviewRenderer, RenderTextureCameraWithInjectedRenderTexture>();
            // The home holds the search bar and three rows, for the newest assets, featured
            // categories and publishers, each row with its own rule.
            home = View.Create<MotionLibraryDashboardUIManager>(h =>
            {
                Put(h, "dashboardSearchBar", View.Create<MotionLibrarySearchBarUiController>());
                Put(h, "recentlyAddedAssetsManager", Row<MotionLibraryTilesManager>(RuleType.LimitInstancedLibraryAssetElements, AssetTile()));
                Put(h, "featuredCategoriesManager", Row<LibraryFeaturedCategoriesManager>(RuleType.MaxInstancedLibrarySearchParameterElements, Tile<LibraryFeaturedCategoryEntry>()));
                Put(h, "publisherTilesManager", Row<LibraryPublishersManager>(RuleType.MaxInstancedLibraryPublisherElements, Tile<PublisherTileEntry>()));
            });
            results = View.Create<LibraryUISearchResultsManager>(s =>
            {
                Put(s, "searchResultsTileManager", Row<MotionLibraryTilesManager>(RuleType.None, AssetTile()));
                Put(s, "searchBarController", View.Create<MotionLibrarySearchBarUiController>());
                Put(s, "facetedFiltersManager", Row<Studio2.Scripts.Views.MotionLibrary.FacetedChecklistsFilter.FacetedFiltersManager>(RuleType.None,
                    View.Prefab<Studio2.Scripts.Views.MotionLibrary.FacetedChecklistsFilter.FacetedFilterCategoryViewEntry>()));
                // The results' scroll view scrolls the results object itself.
                Scene.Get<ScrollRect>(s, "resultsScrollRect").content = (RectTransform)s.transform;
                Put(s, "paginationController", View.Create<Studio2.Scripts.Views.MotionLibrary.Pagination.PaginationController>());
                // The sorting controller gets its own dropdown field, placed under it like the
                // other parts.
                Put(s, "_sortingController", View.Create<SortingController>(c => Put(c, "_sortingTypeDropdown", View.Create<Assets.Studio2.Scripts.UI.Dropdowns.GenericDropdown.GenericDropdownField>())));
            });
            fullscreen = View.Create<MotionLibraryUiFullscreenViewController>(f =>
            {
                // The full-screen view instances its tags as generic tag entries, which the
                // full-screen test reads for the category.
                Put(f, "instancer", Row<ObjectGenericInstancer>(RuleType.None, View.Prefab<Studio2.Scripts.UI.Tags.GenericTagEntry>()));
                Scene.Get<Slider>(f, "playbackSlider").gameObject.AddComponent<Studio2.Scripts.UI.MouseBehaviours.MouseClickDragBehaviour>();
                // The full-screen render texture controller is sized 160 by 90.
                Put(f, "fullScreenPreviewRenderTextureController", View.Create<Studio2.Scripts.UI.UiElementRenderTextureController>(c => ((RectTransform)c.transform).sizeDelta = new Vector2(160, 90)));
            });
            return View.Create<T>(m =>
            {
                // Only the motion library tab has a home; the team library tab gets only the
                // results and the full-screen view.
                if (m is MotionLibraryUIManager) Put(m, "dashboardUIManager", home);
                Put(m, "searchResultsManager", results);
                Put(m, "fullscreenViewController", fullscreen);
            });
        }

        /// <summary>The library tab opened with the user's click on it, once its home shows.</summary>
        async Task<MotionLibraryUIManager> OpenLibrary()
        {
            var library = Library<MotionLibraryUIManager>();
            // Selecting the panel on a panel manager is how the test opens the tab, as a click on
            // it would.
            View.Create<DashboardPanelManager>().SetSelectedPanel(DashboardPanelsEnum.MotionLibrary);
            await Until(() => Runtime.teamAPI.progressors.Count == 0 && home.GetComponentsInChildren<PublisherTileEntry>().Any()); // its "Loading library data" task done
            return library;
        }

        /// <summary>
        /// Single fails the test when no home tile has the title, or when more than one does.
        /// </summary>
        LibraryTileEntry HomeTile(string title) => home.GetComponentsInChildren<LibraryTileEntry>().Single(t => t.Title == title);

        [Fact]
        public async Task Library_home_shows_the_newest_motions_the_featured_categories_and_the_publishers_and_a_category_tile_searches_it()
        {
            Catalogue();
            await Boot(motionLibrary: true);
            var library = await OpenLibrary();

            // A null error title means no error popup was raised while the library loaded.
            Assert.Null(errors.ErrorTitle);
            // The titles are sorted first, so the row's own order is not part of the check.
            Assert.Equal(new[] { "Salsa", "Tango", "Walk" }, home.GetComponentsInChildren<LibraryTileEntry>().Select(t => t.Title).OrderBy(t => t));
            var dance = home.GetComponentsInChildren<LibraryFeaturedCategoryEntry>().Single(); // "locomotion" is not a featured category
            // Dance holds Salsa and Tango, hence 2 assets.
            Assert.Equal(("Dance", "2 assets"), (dance.CategoryName, dance.CategoryCount));
            Assert.Equal("Mocap House", home.GetComponentsInChildren<PublisherTileEntry>().Single().PublisherName);

            // Selecting the category runs a search for it, which is expected to find the two dance
            // motions.
            dance.OnSelected();
            await Until(() => results.SearchResultsCount == 2);
            Assert.Equal(LibraryUiManager.LibraryViews.SearchResults, StudioUIManager.uiContextManager.selectedMotionLibraryScreen.Value);
            // GoBack from the results returns to the library home.
            library.GoBack();
            Assert.Equal(LibraryUiManager.LibraryViews.MotionLibraryDashboard, StudioUIManager.uiContextManager.selectedMotionLibraryScreen.Value);
        }
    
        [Fact]
        public async Task A_tile_click_opens_the_full_screen_view_whose_space_key_plays_and_stops_and_which_downloads_the_free_motion_but_not_a_paid_one()
        {
            Catalogue();
            // Only the free motion's file is stored, so only its download can succeed.
            await StoreFile("motion/m1");
            await Boot(motionLibrary: true);
            await OpenLibrary();

            Scene.Click(HomeTile("Salsa"));
            Assert.Equal(LibraryUiManager.LibraryViews.FullScreenPreview, StudioUIManager.uiContextManager.selectedMotionLibraryScreen.Value);
            // The record's frames 0 to 60 at 30 fps match the expected duration of 2.00s.
            Assert.Equal(("Salsa", "2.00s", "30", "Free", "Dance"), (fullscreen.Title, fullscreen.Duration, fullscreen.FPS, fullscreen.AssetCost,
                fullscreen.GetComponentInChildren<Studio2.Scripts.UI.Tags.GenericTagEntry>().value));
            // The view loads after the click, so playback and the download wait until loading is
            // done.
            await Until(() => !fullscreen.IsLoading);
            // The download count is a private field of the rating options, read by serializing the
            // options to JSON.
            int Downloads() => JObject.FromObject(StudioRuntimeUnity.playerPrefs.studioRatingOptions).Value<int>("_trackedActionsPerformed");
            int before = Downloads();
            Press(UnityEngine.InputSystem.Key.Space); // play / stop
            Assert.True(fullscreen.IsAnimationPlaying);
            Press(UnityEngine.InputSystem.Key.Space);
            Assert.False(fullscreen.IsAnimationPlaying);
            // The free motion's file is on the store, so this download is expected to finish.
            fullscreen.DownloadAssetFbx();
            await Until(() => fullscreen.IsFileDownloaded);

            // Going back to the home lets the Tango tile be clicked there next.
            fullscreen.GoBack();
            Scene.Click(HomeTile("Tango"));
            fullscreen.DownloadAssetFbx(); // not owned: the store gives no file
            await Until(() => Downloads() == before + 2); // each download counts towards the rating survey, done or not
            // The paid Tango shows its price of $2.00 instead of Free, and no file arrives.
            Assert.Equal(("$2.00", false), (fullscreen.AssetCost, fullscreen.IsFileDownloaded));
        }
    
        [Fact]
        public async Task Hovering_a_tile_asks_for_its_preview_shows_the_failure_when_none_can_be_had_and_dragging_turns_the_preview_camera_kept_for_the_tile()
        {
            Catalogue();
            // Both motions get thumbnails, but only m2, Tango, gets a preview world.
            await StoreFile("motion/thumbnail/m1");
            await StoreFile("motion/thumbnail/m2");
            await StoreFile("motion/preview/m2", PreviewWorld());
            await Boot(motionLibrary: true);
            await OpenLibrary();
            var tile = HomeTile("Salsa");
            // The thumbnail loads in the background, and hovering waits until it is set.
            await Until(() => tile.IsThumbnailSet);
            Assert.False(tile.PreviewDownloadFailed);

            var preview = tile.GetComponent<LibraryTilePreviewView>();
            // One pointer event serves every call: a 40-pixel horizontal drag that also counts as
            // a full exit.
            var pointer = new UnityEngine.EventSystems.PointerEventData(UnityEngine.EventSystems.EventSystem.current) { delta = new Vector2(40, 0), fullyExited = true };
            preview.OnPointerEnter(pointer);
            Assert.True(tile.IsHovering);
            await Until(() => tile.PreviewDownloadFailed); // the stand-in's CDN holds no preview clip of it
            // The drag goes through the preview's own drag behaviour, as a mouse drag would.
            var drag = Scene.Get<Studio2.Scripts.UI.MouseBehaviours.MouseClickDragBehaviour>(preview, "dragBehaviour");
            drag.OnBeginDrag(pointer);
            drag.OnDrag(pointer);
            drag.OnEndDrag(pointer);
            preview.OnPointerExit(pointer);

            Assert.False(tile.IsHovering);
            // The tiles manager keeps each tile's preview settings after the pointer leaves, and
            // the camera rotation is read from those settings.
            var kept = home.GetComponentInChildren<MotionLibraryTilesManager>().tilePreviewAttributes[tile];
            Assert.Equal(20, kept.cameraPivotOuterObjectRotation.y, 3); // 40 px at a sensitivity of 0.5

            var tango = HomeTile("Tango"); // its preview world is on the CDN: it plays, hovered again too
            // The tile renderer is reached through its static instance, so the test can watch its
            // composite.
            var composite = Scene.Get<AnimationPreviewRendererComposite>(LibraryTilesPreviewRenderer.Instance, "rendererComposite");
            await Until(() => tango.IsThumbnailSet);
            // The second pass checks that Tango's preview plays again after the first exit.
            for (int i = 0; i < 2; i++)
            {
                tango.GetComponent<LibraryTilePreviewView>().OnPointerEnter(pointer);
                // Waiting on either outcome means a failed download ends the wait at once, and the
                // next assertion then reports it.
                await Until(() => composite.IsRenderEnabled() || tango.PreviewDownloadFailed);
                Assert.True(!tango.PreviewDownloadFailed && composite.isAnimationPlaying.Value);
                tango.GetComponent<LibraryTilePreviewView>().OnPointerExit(pointer);
            }
        }
    
        [Fact]
        public async Task The_team_library_tab_opens_on_a_search_of_the_teams_purchases_and_says_it_has_none_yet()
        {
            Catalogue();
            await Boot(motionLibrary: true);
            // The team tab is built without a home, so the test waits on the results instead.
            Library<TeamLibraryUIManager>();
            View.Create<DashboardPanelManager>().SetSelectedPanel(DashboardPanelsEnum.TeamLibrary);
            // Waits until the team's loading tasks are done and the tab's opening search has
            // finished.
            await Until(() => Runtime.teamAPI.progressors.Count == 0 && !results.IsSearchOngoing);

            // The team tab opens straight on search results, which are tracked in its own screen
            // value.
            Assert.Equal(LibraryUiManager.LibraryViews.SearchResults, StudioUIManager.uiContextManager.selectedTeamLibraryScreen.Value);
            Assert.True(results.IsTeamLibrarySearch && results.IsZeroResultsSearch);
            // With no purchases, the results show the team library's empty-state title and
            // description.
            Assert.Equal(("Your team doesn't have any assets yet", "Purchase assets in Motion Library to get started"), (results.NoResultsTitle, results.NoResultsDescription));
        }
    }
}
