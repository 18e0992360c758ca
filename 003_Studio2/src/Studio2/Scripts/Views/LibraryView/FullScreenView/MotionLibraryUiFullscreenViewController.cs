/*
 * Drives the full-screen preview of one motion library asset, handling its detail fields, playback
 * slider, camera drag, loop and follow toggles, cart state and keyboard shortcuts. Awake wires the
 * widgets and the motion library manager, and Initialize must then supply the preview renderer
 * that most handlers call. UpdateDetailsFromAssetData has to set the asset before the library
 * screen switches to FullScreenPreview. When it does, OnLibraryScreenChanged renders the preview
 * and subscribes the shortcuts, and leaving that screen unsubscribes them. The bound properties
 * are refreshed through RaiseOnValueChanged after each state change.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Assets.Studio2.Scripts.Managers;
using Entities.Abstractions.Generics;
using Entities.Abstractions.Helper.IO;
using Jalvorix.Smartsuit.Studio;
using Entities.Helper;
using JalvorixSession;
using JalvorixSession.Interfaces;
using JalvorixSession.models;
using Serilog;
using Studio2.Scripts.DependencyInjection;
using Studio2.Scripts.Managers;
using Studio2.Scripts.Models;
using Studio2.Scripts.Utilities;
using Studio2.Scripts.Views.LibraryView.AssetVisualisation;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using EntityTypes.MotionLibrary;
using Studio2.Scripts.Managers.ShortcutsManager.DataStructures;
using Studio2.Scripts.UI;
using Studio2.Scripts.UI.MouseBehaviours;

namespace Studio2.Scripts.Views.LibraryView.FullScreenView
{
	public class MotionLibraryUiFullscreenViewController : SerializedPropertyBase
	{
		#region Inspector

		[SerializeField]
		private ObjectGenericInstancer instancer;
		[SerializeField]
		private Slider playbackSlider;

		[SerializeField]
		private MouseClickDragBehaviour fullscreenPreviewImageDragBehaviour;
		[SerializeField]
		private UiElementRenderTextureController fullScreenPreviewRenderTextureController;

		#endregion

		#region Logic

		public event EventHandler onGoBack;
		public event EventHandler<MotionLibraryAssetViewData> onToggleAddRemoveToCart;
		public event EventHandler<MotionLibraryAssetViewData> onDownloadAssetFbxPress;

		/// <summary>
		/// Bound to the instancer in Awake and refilled for each asset, so the category tiles
		/// follow the current asset.
		/// </summary>
		private readonly EventList<string> _categories = new EventList<string>();

		private MotionLibraryAssetViewData _asset;
		private LibraryFullscreenPreviewRenderer _fullscreenPreviewRenderer;
		private MouseClickDragBehaviour _sliderMouseClickBehaviour;
		/// <summary>
		/// Set once in Initialize; screen changes for the other library type are ignored.
		/// </summary>
		private LibraryType _libraryType;
		private AssetState _assetState;

		/// <summary>
		/// Guards against subscribing the three shortcuts twice while the preview stays open.
		/// </summary>
		private bool _shortcutsSubscribed;
		private readonly List<ShortcutSubscriptionToken> _shortcutsSubscriptionTokens = new List<ShortcutSubscriptionToken>();

		[StudioInject(StudioInjectionKey.IMotionLibraryManager)]
		private readonly IMotionLibraryManager _motionLibraryManager;
		private Serilog.ILogger _logger;

		protected override void Awake()
		{
			base.Awake();

			_logger = Assets.Studio2.Scripts.Managers.LoggerUnityContextExtensions.WithUnityContext(Entities.Abstractions.Helper.Logger.GetLogger<MotionLibraryUiFullscreenViewController>(), this);
			playbackSlider.onValueChanged.AddListener(OnPlaybackSliderValueChanged);
			_sliderMouseClickBehaviour = playbackSlider.GetComponent<MouseClickDragBehaviour>();
			_sliderMouseClickBehaviour.onPointerDown += SliderMouseClickBehaviour_onPointerDown;
			_sliderMouseClickBehaviour.onPointerUp += SliderMouseClickBehaviour_onPointerUp;
			fullscreenPreviewImageDragBehaviour.onDrag += FullscreenPreviewImageDragBehaviour_OnDrag;
			fullScreenPreviewRenderTextureController.onNewRenderTextureInstanced += FullScreenPreviewRenderTextureController_OnNewRenderTextureInstanced;
			_motionLibraryManager.onTeamPurchaseCompleted += MotionLibraryManager_onTeamPurchaseCompleted;
			_motionLibraryManager.onCartUpdated += MotionLibraryManager_onCartUpdated;

			// The instancer observes this list, so later Clear and AddRange calls update the
			// category tiles.
			instancer.SetDataSource(_categories);
		}

		private void OnDestroy()
		{
			playbackSlider.onValueChanged.RemoveListener(OnPlaybackSliderValueChanged);
			_sliderMouseClickBehaviour.onPointerDown -= SliderMouseClickBehaviour_onPointerDown;
			_sliderMouseClickBehaviour.onPointerUp -= SliderMouseClickBehaviour_onPointerUp;
			fullscreenPreviewImageDragBehaviour.onDrag -= FullscreenPreviewImageDragBehaviour_OnDrag;
			fullScreenPreviewRenderTextureController.onNewRenderTextureInstanced -= FullScreenPreviewRenderTextureController_OnNewRenderTextureInstanced;
			_motionLibraryManager.onTeamPurchaseCompleted -= MotionLibraryManager_onTeamPurchaseCompleted;
			_motionLibraryManager.onCartUpdated -= MotionLibraryManager_onCartUpdated;

			// Renderer handlers exist only if Initialize ran.
			if (_fullscreenPreviewRenderer != null)
			{
				_fullscreenPreviewRenderer.onPlaybackNormalizedTimeUpdated -= TilesPreviewRendererOnPlaybackTimeUpdated;
				_fullscreenPreviewRenderer.isFullscreenPreviewPlaying.onValueChanged -= IsFullscreenAnimationPlaying_OnValueChanged;
				_fullscreenPreviewRenderer.onPlaybackLoopingStateChanged -= FullscreenPreviewRenderer_OnPlaybackLoopingStateChanged;
			}

			StudioUIManager.uiContextManager.selectedDashboardPanelView.onValueChanged -= SelectedDashboardPanelView_onValueChanged;
			StudioUIManager.uiContextManager.selectedMotionLibraryScreen.onValueChanged -= SelectedMotionLibraryScreen_onValueChanged;
			StudioUIManager.uiContextManager.selectedTeamLibraryScreen.onValueChanged -= SelectedTeamLibraryScreen_onValueChanged;
		}

		public void Initialize(LibraryType libraryType, LibraryFullscreenPreviewRenderer fullscreenPreviewRenderer)
		{
			// A second call returns early, so the renderer and library type from the first call
			// stay in force; a null renderer throws.
			if (_fullscreenPreviewRenderer != null)
			{
				return;
			}

			if (fullscreenPreviewRenderer == null)
			{
				throw new ArgumentNullException(nameof(fullscreenPreviewRenderer));
			}

			_fullscreenPreviewRenderer = fullscreenPreviewRenderer;
			_libraryType = libraryType;

			_fullscreenPreviewRenderer.onPlaybackNormalizedTimeUpdated += TilesPreviewRendererOnPlaybackTimeUpdated;
			_fullscreenPreviewRenderer.isFullscreenPreviewPlaying.onValueChanged += IsFullscreenAnimationPlaying_OnValueChanged;
			_fullscreenPreviewRenderer.onPlaybackLoopingStateChanged += FullscreenPreviewRenderer_OnPlaybackLoopingStateChanged;

			// These handlers call the renderer, which is why they are attached only once it is
			// known.
			StudioUIManager.uiContextManager.selectedDashboardPanelView.onValueChanged += SelectedDashboardPanelView_onValueChanged;
			StudioUIManager.uiContextManager.selectedMotionLibraryScreen.onValueChanged += SelectedMotionLibraryScreen_onValueChanged;
			StudioUIManager.uiContextManager.selectedTeamLibraryScreen.onValueChanged += SelectedTeamLibraryScreen_onValueChanged;
		}

		private async void SelectedDashboardPanelView_onValueChanged(object sender, DashboardPanelsEnum panel)
		{
			// The motion library panel is handled as the User library and the team panel as the
			// Team library, each with its current screen; any other panel pauses playback.
			switch (panel)
			{
				case DashboardPanelsEnum.MotionLibrary:
					await OnLibraryScreenChanged(LibraryType.User, StudioUIManager.uiContextManager.selectedMotionLibraryScreen.Value);
					break;
				case DashboardPanelsEnum.TeamLibrary:
					await OnLibraryScreenChanged(LibraryType.Team, StudioUIManager.uiContextManager.selectedTeamLibraryScreen.Value);
					break;
				default:
					SetAnimationPlayingState(false);
					break;
			}
		}

		private async void SelectedTeamLibraryScreen_onValueChanged(object sender, LibraryUiManager.LibraryViews screen)
		{
			await OnLibraryScreenChanged(LibraryType.Team, screen);
		}

		private async void SelectedMotionLibraryScreen_onValueChanged(object sender, LibraryUiManager.LibraryViews screen)
		{
			await OnLibraryScreenChanged(LibraryType.User, screen);
		}

		private void OnPlaybackSliderValueChanged(float normalizedValue)
		{
			// The slider value is passed straight through as normalized time.
			_fullscreenPreviewRenderer.MoveAnimationToNormalizedTime(normalizedValue);
		}

		private void FullscreenPreviewImageDragBehaviour_OnDrag(object sender, UnityEngine.EventSystems.PointerEventData pointerDragData)
		{
			_fullscreenPreviewRenderer.MovePreviewCamera(pointerDragData.delta);
		}

		private void FullScreenPreviewRenderTextureController_OnNewRenderTextureInstanced(object sender, RenderTexture newRenderTextureForFullScreen)
		{
			_fullscreenPreviewRenderer.SetFullScreenPreviewRenderTexture(newRenderTextureForFullScreen);
		}

		private void MotionLibraryManager_onTeamPurchaseCompleted(object sender, List<MotionLibraryAssetViewData> purchasedAssets)
		{
			// Only the purchased asset equal to the one shown updates state; UpdateAssetState
			// ignores the rest.
			foreach (MotionLibraryAssetViewData purchasedAsset in purchasedAssets)
			{
				UpdateAssetState(purchasedAsset);
			}
		}

		private void MotionLibraryManager_onCartUpdated(object sender, CartUpdatedEventArgs args)
		{
			UpdateAssetState(args.asset);
		}

		private void TilesPreviewRendererOnPlaybackTimeUpdated(object sender, float normalizedTime)
		{
			UpdatePlaybackSliderPosition(normalizedTime);
		}

		private void FullscreenPreviewRenderer_OnPlaybackLoopingStateChanged(object sender, bool newLoopingState)
		{
			SetAnimationLoopingState(newLoopingState);
		}

		private void IsFullscreenAnimationPlaying_OnValueChanged(object sender, bool isAnimationPlaying)
		{
			SetAnimationPlayingState(isAnimationPlaying);
		}

		private void SliderMouseClickBehaviour_onPointerDown(object sender, UnityEngine.EventSystems.PointerEventData e)
		{
			// Pressing the slider pauses playback and switches the renderer to idling updates
			// while the user scrubs; releasing it ends idling but does not resume playback.
			_fullscreenPreviewRenderer.PauseAnimation();
			_fullscreenPreviewRenderer.SetIdlingUpdateState(true);
		}

		private void SliderMouseClickBehaviour_onPointerUp(object sender, UnityEngine.EventSystems.PointerEventData e)
		{
			_fullscreenPreviewRenderer.SetIdlingUpdateState(false);
		}

		private async Task OnLibraryScreenChanged(LibraryType libraryType, LibraryUiManager.LibraryViews screen)
		{
			// Both controllers can receive the same context events, so each reacts only to its own
			// library type.
			if (libraryType != _libraryType)
			{
				return;
			}

			// Any screen other than the full-screen preview only releases the shortcuts.
			if (screen != LibraryUiManager.LibraryViews.FullScreenPreview)
			{
				UnsubscribeFromShortcuts();
				return;
			}

			// These checks throw before the try block, so they escape the logging catch and reach
			// the async void caller.
			if (_fullscreenPreviewRenderer == null)
			{
				throw new NullReferenceException(nameof(_fullscreenPreviewRenderer));
			}

			if (_asset == null)
			{
				throw new NullReferenceException(nameof(_asset));
			}

			try
			{
				// Loading stays on until the finally block, so it is cleared whether the preview
				// starts or fails.
				SetIsLoading(true);

				// A fresh render texture is requested first; the handler attached in Awake
				// forwards each new texture to the renderer.
				fullScreenPreviewRenderTextureController.GenerateNewRenderTexture();
				_fullscreenPreviewRenderer.SetFullScreenPreviewPlaying(true);
				await _fullscreenPreviewRenderer.StartFullScreenPreviewOfTile(_asset);
				SetAnimationPlayingState(true);
			}
			catch (Exception e)
			{
				// A failed preview is only logged, and playback is not marked as playing.
				_logger.Error(e,"Asset preview download failed");
			}
			finally
			{
				// Shortcuts are subscribed even after a failure, so play, follow and repeat keep
				// working on this screen.
				SubscribeToShortcuts();
				SetIsLoading(false);
			}
		}

		public void UpdateDetailsFromAssetData(MotionLibraryAssetViewData assetViewData)
		{
			_asset = assetViewData;
			MotionLibraryAssetViewData.MolibAssetMetaData assetMetaData = _asset.molibAssetMetaData;

			_categories.Clear();
			_categories.AddRange(assetMetaData.categories);
			Title = _asset.name;

			Publisher = assetMetaData.publisher;

			// The float cast on fps avoids integer division: start 0, end 45 at 30 fps gives 1.5,
			// shown as "1.50s".
			float durationSeconds = (assetMetaData.end_frame - assetMetaData.start_frame) / (float) assetMetaData.fps;
			Duration = durationSeconds.ToString("0.00") + "s";

			FPS = assetMetaData.fps.ToString();
			Gender = StringUtils.CapitalizationCase(assetMetaData.actor_gender);
			AssetLoopable = assetMetaData.is_looping ? "Yes" : "No";

			SubCategories = StringUtils.StringBuildListElements(assetMetaData.sub_categories);
			MotionData = StringUtils.StringBuildListElements(assetMetaData.basic_motions);

			// State is read once per asset and then refreshed by UpdateAssetState; a single value
			// change covers every field set above.
			_assetState = _motionLibraryManager.GetAssetState(_asset);
			RaiseOnValueChanged();
		}

		public void SubscribeToShortcuts()
		{
			if (_shortcutsSubscribed)
			{
				return;
			}

			_shortcutsSubscribed = true;
			// Each token is kept so that UnsubscribeFromShortcuts can hand the whole list back to
			// the shortcuts manager.
			_shortcutsSubscriptionTokens.Add(StudioRuntimeUnity.shortcutsManager.SubscribeToKeyboardShortcut("play-stop-clip", TogglePlayback));
			_shortcutsSubscriptionTokens.Add(StudioRuntimeUnity.shortcutsManager.SubscribeToKeyboardShortcut("follow-with-camera", ToggleFollowActor));
			_shortcutsSubscriptionTokens.Add(StudioRuntimeUnity.shortcutsManager.SubscribeToKeyboardShortcut("repeat-clip", ToggleLoopClip));
		}

		public void UnsubscribeFromShortcuts()
		{
			if (!_shortcutsSubscribed)
			{
				return;
			}

			_shortcutsSubscribed = false;
			StudioRuntimeUnity.shortcutsManager.UnsubscribeFrom(_shortcutsSubscriptionTokens);
		}

		public void UpdatePlaybackSliderPosition(float normalizedTime)
		{
			// Setting the value without notify keeps renderer time updates from feeding back into
			// MoveAnimationToNormalizedTime.
			playbackSlider.SetValueWithoutNotify(normalizedTime);
		}

		public void SetAnimationPlayingState(bool isAnimationPlaying)
		{
			IsAnimationPlaying = isAnimationPlaying;
			_fullscreenPreviewRenderer.SetAnimationPlay(IsAnimationPlaying);
			RaiseOnValueChanged();
		}

		/// <summary>
		/// Called from the renderer's looping event, so it only updates the display; ToggleLoopClip
		/// is the path that pushes looping to the renderer.
		/// </summary>
		public void SetAnimationLoopingState(bool loopingState)
		{
			IsAnimationLooping = loopingState;
			RaiseOnValueChanged();
		}

		/// <summary>
		/// Updates only the bound flag; ToggleFollowActor is the path that also tells the renderer.
		/// </summary>
		public void SetActorFollow(bool followActor)
		{
			IsActorFollowEnabled = followActor;
			RaiseOnValueChanged();
		}

		public void UpdateAssetState(MotionLibraryAssetViewData motionLibraryAssetViewData)
		{
			// Returns quietly when there is no update, no shown asset, or an update for a
			// different asset under Equals.
			if (motionLibraryAssetViewData == null)
			{
				return;
			}

			if (_asset == null)
			{
				return;
			}

			if (!motionLibraryAssetViewData.Equals(_asset))
			{
				return;
			}

			_assetState = _motionLibraryManager.GetAssetState(motionLibraryAssetViewData);
			// Ends the in-progress state that ToggleAddRemoveToCart started, which also refreshes
			// the bindings.
			SetIsActionInProgress(false);
		}

		public void SetIsActionInProgress(bool isInProgress)
		{
			IsActionInProgress = isInProgress;
			RaiseOnValueChanged();
		}

		private void SetIsLoading(bool isLoading)
		{
			IsLoading = isLoading;
			RaiseOnValueChanged();
		}

		#endregion

		#region Ui binder
		
		public bool IsMotionDataEmpty => MotionData == "";
		public bool IsAssetPurchased => _assetState == AssetState.Purchased;
		public bool IsAssetInCart => _assetState == AssetState.Cart;
		public bool IsAnimationPlaying { get; private set; }
		public bool IsAnimationLooping { get; private set; }
		public bool IsActorFollowEnabled { get; private set; }
		public bool IsActionInProgress { get; private set; }
		public bool IsLoading { get; private set; }
		/// <summary>
		/// Checks the disk each time it is read, so it reflects downloads made elsewhere.
		/// </summary>
		public bool IsFileDownloaded => _asset !=null && IOHelper.FileExists(LibraryUiManager.GetAssetPath(_asset));
		public string Title { get; private set; }
		public string SubCategories { get; private set; }
		public string Publisher { get; private set; }
		public string Duration { get; private set; }
		public string FPS { get; private set; }
		public string Gender { get; private set; }
		public string AssetLoopable { get; private set; }
		public string MotionData { get; private set; }
		public string AssetCost => GetAssetCost();
		public string TeamThatPurchased  { get; private set; }
		/// <summary>
		/// For example, while IsActionInProgress is true the button reads "Downloading...".
		/// </summary>
		public string DownloadButtonText => IsActionInProgress ? "Downloading..." : "Download .fbx";
		public string ToggleAddRemoveToCartButtonText => GetToggleAddRemoveToCartButtonText();
		
		public void TogglePlayback()
		{
			// Goes through SetAnimationPlayingState so the renderer and the bindings change
			// together.
			SetAnimationPlayingState(!IsAnimationPlaying);
		}

		public void ToggleLoopClip()
		{
			IsAnimationLooping = !IsAnimationLooping;
			// Pushes the new looping state to the renderer and refreshes the bindings.
			_fullscreenPreviewRenderer.SetPlaybackLoopingState(IsAnimationLooping);
			RaiseOnValueChanged();
		}

		public void ToggleFollowActor()
		{
			IsActorFollowEnabled = !IsActorFollowEnabled; 
			// Pushes the new follow state to the renderer and refreshes the bindings.
			_fullscreenPreviewRenderer.SetCameraActorFollowState(IsActorFollowEnabled);
			RaiseOnValueChanged();
		}

		public void GoBack()
		{
			onGoBack?.Invoke(this,EventArgs.Empty);
		}

		public void ToggleAddRemoveToCart()
		{
			// Marked in progress before the event is raised; a cart update or team purchase for
			// this asset clears it through UpdateAssetState.
			SetIsActionInProgress(true);
			onToggleAddRemoveToCart?.Invoke(this, _asset);
		}
		
		public void DownloadAssetFbx()
		{
			// Unlike the cart toggle, this does not set the in-progress flag itself.
			onDownloadAssetFbxPress?.Invoke(this, _asset);
		}

		public void OpenDownloadPath()
		{
			LibraryUiManager.OpenDownloadFolderPath();
		}

		private string GetToggleAddRemoveToCartButtonText()
		{
			// The pending label is chosen from the state before the change: an asset in the cart
			// while in progress reads "Removing from cart...".
			if (IsActionInProgress)
			{
				return IsAssetInCart ? "Removing from cart..." : "Adding to cart...";
			}

			return IsAssetInCart ? "Remove from cart" : "Add to cart";
		}

		/// <summary>
		/// With no asset, or an asset already purchased, no cost is shown; the free price tier
		/// shows "Free", and every other tier shows a dollar sign before GetPriceString.
		/// </summary>
		private string GetAssetCost()
		{
			if (_asset == null)
			{
				return "";
			}
			
			if (IsAssetPurchased)
			{
				return "";
			}

			return _asset?.molibAssetMetaData.price_tier == MotionLibraryAssetViewData.MoLibAssetPriceCategories.Free ? "Free" : $"${_asset.GetPriceString()}";
		}
		#endregion
	}
}
