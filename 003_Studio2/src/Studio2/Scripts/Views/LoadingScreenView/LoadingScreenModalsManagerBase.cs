/*
 * Drives a modal loading overlay from a list of runtime tasks. A subclass decides which task
 * additions and removals from the dashboard and team progress lists become entries, and entry
 * creation and destruction feed entriesViewGenericList. Each change to that list runs
 * EnableOnlyTheLastEntry. With no entries it hides the overlay; when the first entry arrives it
 * shows the overlay and starts a repeating hint coroutine. In every case it keeps only the newest
 * entry's object active. Views read IsLoadingOverlayVisible and LoadingHintText and refresh on
 * onValueChanged.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Entities;
using Entities.Abstractions.Generics;
using Jalvorix.Smartsuit.Studio;
using Studio.Scripts.Jalvorix.UI;
using Studio2.Scripts.DependencyInjection;
using Studio2.Scripts.Models;
using StudioRuntimes;
using StudioRuntimes.FileAPI.Dashboard;
using StudioRuntimes.FileAPI.Team;
using UnityEngine;
using ITeamAPI = StudioRuntimes.FileAPI.Team.ITeamAPI;

namespace Studio2.Scripts.Views.LoadingScreenView
{
	public abstract class LoadingScreenModalsManagerBase : EntryGenericInstancer<StudioRuntimeTask>, ISerializedProperty
	{
		/// <summary>
		/// Raised whenever overlay visibility or the hint text changes.
		/// </summary>
		public event EventHandler onValueChanged;

		public bool IsLoadingOverlayVisible { get; private set; }
		public string LoadingHintText { get; private set; }
		
		/// <summary>
		/// Selects which task ids from messagesPerScene this instance reacts to.
		/// </summary>
		[SerializeField] protected LoadingScreenGroups canvasValue;
		/// <summary>
		/// Seconds each hint stays up before the next one is drawn.
		/// </summary>
		[SerializeField] private float hintTextCycleTimeSeconds = 10f;
		[SerializeField] private StudioCanvas loadingScreenCanvas;
		/// <summary>
		/// Mirrors the live entry views in creation order; its add and remove events are what
		/// trigger EnableOnlyTheLastEntry.
		/// </summary>
		private readonly EventList<IViewGeneric> entriesViewGenericList = new EventList<IViewGeneric>();
		[StudioInject(StudioInjectionKey.TeamAPI)] public ITeamAPI teamAPI;
		[StudioInject(StudioInjectionKey.DashboardAPI)] public IDashboardAPI dashboardAPI;

		/// <summary>
		/// Task ids per canvas group: Dashboard covers library, collection, clip and cloud transfer
		/// work, and Scene only opening a scene from the team library.
		/// </summary>
		protected readonly Dictionary<LoadingScreenGroups, List<StudioRuntimeTaskId>> 
		messagesPerScene = new Dictionary<LoadingScreenGroups, List<StudioRuntimeTaskId>>()
		{
			{ LoadingScreenGroups.Dashboard , new List<StudioRuntimeTaskId>()
				{
					StudioRuntimeTaskId.LOAD_MOTION_LIBRARY_CLIP_DATA,
					StudioRuntimeTaskId.DOWNLOAD_MOTION_LIBRARY_CLIP,
					StudioRuntimeTaskId.UPDATE_CLIPS_IN_THE_LIBRARY,
					StudioRuntimeTaskId.UPLOAD_TO_CLOUDHUB_FROM_LIBRARY,
					StudioRuntimeTaskId.DOWNLOAD_FROM_CLOUDHUB_FROM_LIBRARY,
					StudioRuntimeTaskId.RENAMING_ITEM_WHEN_IMPORTING,
					StudioRuntimeTaskId.RESAVING_NEW_COLLECTION,
					StudioRuntimeTaskId.DELETING_COLLECTION_OR_CLIP,
					StudioRuntimeTaskId.DELETING_COLLECTION_OR_CLIP_FROM_TEAM_LIBRARY,
					StudioRuntimeTaskId.DOWNLOAD_CONTENT_FROM_LICENSE_SESSION
				} 
			},
			{ LoadingScreenGroups.Scene , new List<StudioRuntimeTaskId>()
				{
					StudioRuntimeTaskId.OPEN_SCENE_FROM_TEAMS_LIBRARY,
				} 
			}
		};
			
		/// <summary>
		/// Full pool of 22 hints, 16 of one type and 6 of the other; it is copied into
		/// loadingScreenHintsToShow each time that list runs empty.
		/// </summary>
		private readonly List<LoadingScreenHint> LOADING_SCREEN_HINTS_SOURCE = new List<LoadingScreenHint>()
		{
			new LoadingScreenHint(hintType: LoadingScreenHintTypes.DID_YOU_KNOW, hintText: "Use F11 to hide most of the UI in the Scene View by going into presentation mode."),
			new LoadingScreenHint(hintType: LoadingScreenHintTypes.DID_YOU_KNOW, hintText: "You can use the left and right arrow keys to move frame-by-frame in the timeline."),
			new LoadingScreenHint(hintType: LoadingScreenHintTypes.DID_YOU_KNOW, hintText: "You can customize the countdown length for both calibrating and recording in Settings."),
			new LoadingScreenHint(hintType: LoadingScreenHintTypes.DID_YOU_KNOW, hintText: "Actors that are Hidden or Ghosted are not included when Exporting or Livestreaming."),
			new LoadingScreenHint(hintType: LoadingScreenHintTypes.DID_YOU_KNOW, hintText: "The clip timeline has a combined zoom-and-scroll bar - drag on either end to zoom in or out."),
			new LoadingScreenHint(hintType: LoadingScreenHintTypes.DID_YOU_KNOW, hintText: "You can adjust the clip playback speed by adjusting the speed slider."),
			new LoadingScreenHint(hintType: LoadingScreenHintTypes.DID_YOU_KNOW, hintText: "You can use the Command API's Tracker command to experiment with drift correction."),
			new LoadingScreenHint(hintType: LoadingScreenHintTypes.DID_YOU_KNOW, hintText: "You can use the Command API to start a recording with a specific time code."),
			new LoadingScreenHint(hintType: LoadingScreenHintTypes.DID_YOU_KNOW, hintText: "You can use the 'Custom' livestreaming target to send a JSON stream without the l4z compression."),
			new LoadingScreenHint(hintType: LoadingScreenHintTypes.DID_YOU_KNOW, hintText: "When you export, you can override the reference pose for the exported skeletons."),
			new LoadingScreenHint(hintType: LoadingScreenHintTypes.DID_YOU_KNOW, hintText: "You can export with pre-rotations if you define a rest pose."),
			new LoadingScreenHint(hintType: LoadingScreenHintTypes.DID_YOU_KNOW, hintText: "The Unreal Engine and HumanIK export skeleton targets includes calculations of roll (twist) joints."),
			new LoadingScreenHint(hintType: LoadingScreenHintTypes.DID_YOU_KNOW, hintText: "You can stay in Live View after recording, by toggling off auto-enter clip view in Settings."),
			new LoadingScreenHint(hintType: LoadingScreenHintTypes.DID_YOU_KNOW, hintText: "You can mirror the camera from the Scene View toolbar."),
			new LoadingScreenHint(hintType: LoadingScreenHintTypes.DID_YOU_KNOW, hintText: "You can have the camera follow the selected Actor by clicking the 'Camera Follow' toolbar button."),
			new LoadingScreenHint(hintType: LoadingScreenHintTypes.DID_YOU_KNOW, hintText: "You can change the Exports folder by clicking the folder icon above the Export button."),
			new LoadingScreenHint(hintType: LoadingScreenHintTypes.FUN_FACT, hintText: "Did you know that the first prototype of the Smartsuit Pro was ivory white?"),
			new LoadingScreenHint(hintType: LoadingScreenHintTypes.FUN_FACT, hintText: "Before developing motion capture technology, Jalvorix produced animation content for children."),
			new LoadingScreenHint(hintType: LoadingScreenHintTypes.FUN_FACT, hintText: "In the 1950s, animator Lee Harrison III developed the first mocap suit. This included potentiometers attached to the bodysuit - used to record movements in real time."),
			new LoadingScreenHint(hintType: LoadingScreenHintTypes.FUN_FACT, hintText: "Animation is literally translated from Latin as 'soul'. So, the process of animation is actually the 'ensoulment' of characters!"),
			new LoadingScreenHint(hintType: LoadingScreenHintTypes.FUN_FACT, hintText: "The first-ever animated 3D clip appeared in 1972, and it was a scanned and animated hand of a video creator."),
			new LoadingScreenHint(hintType: LoadingScreenHintTypes.FUN_FACT, hintText: "The company Jalvorix was originally called Cinema dell'Arte."),
			
		};
		/// <summary>
		/// Hints not yet shown in the current round, drained one random pick at a time.
		/// </summary>
		private readonly List<LoadingScreenHint> loadingScreenHintsToShow = new List<LoadingScreenHint>();

		/// <summary>
		/// Both APIs' progress lists share the same two handlers, so a subclass sees tasks from
		/// either source; dashboardAPI and teamAPI must already be injected here.
		/// </summary>
		protected override void Awake()
		{
			base.Awake();
			entriesViewGenericList.onItemAdded += EntriesViewGenericList_onItemAdded;
			entriesViewGenericList.onItemRemoved += EntriesViewGenericList_onItemRemoved;
			dashboardAPI.progressors.onItemAdded += Progressors_onItemAdded;
			dashboardAPI.progressors.onItemRemoved += Progressors_onItemRemoved;
			teamAPI.progressors.onItemAdded += Progressors_onItemAdded;
			teamAPI.progressors.onItemRemoved += Progressors_onItemRemoved;
		}

		/// <summary>
		/// Unsubscribes only from APIs that are set, then clears those references;
		/// StopAllCoroutines also ends the hint timer.
		/// </summary>
		protected override void OnDestroy()
		{
			base.OnDestroy();
			entriesViewGenericList.onItemAdded -= EntriesViewGenericList_onItemAdded;
			entriesViewGenericList.onItemRemoved -= EntriesViewGenericList_onItemRemoved;
			if (dashboardAPI != null)
			{
				dashboardAPI.progressors.onItemAdded -= Progressors_onItemAdded;
				dashboardAPI.progressors.onItemRemoved -= Progressors_onItemRemoved;
				dashboardAPI = null;
			}

			if (teamAPI != null)
			{
				teamAPI.progressors.onItemAdded -= Progressors_onItemAdded;
				teamAPI.progressors.onItemRemoved -= Progressors_onItemRemoved;
				teamAPI = null;
			}
			StopAllCoroutines();
		}

		protected abstract void Progressors_onItemAdded(object sender, StudioRuntimeTask e);
		protected abstract void Progressors_onItemRemoved(object sender, StudioRuntimeTask e);

		#region Entries

		protected override void OnEntryToBeCreated(IViewGeneric entry)
		{
			base.OnEntryToBeCreated(entry);
			entriesViewGenericList.Add(entry);
		}

		protected override void OnEntryToBeDestroyed(IViewGeneric entry)
		{
			base.OnEntryToBeDestroyed(entry);
			entriesViewGenericList.Remove(entry);
			// The removal above has already run EnableOnlyTheLastEntry, so this stops the hint
			// timer on any removal; it restarts only when the overlay next goes from hidden to
			// shown.
			StopAllCoroutines();
		}

		private void EnableOnlyTheLastEntry()
		{
			// An empty list hides the overlay and stops hint cycling.
			if (entriesViewGenericList.Count == 0)
			{
				SetLoadingOverlayShown(false);
				StopAllCoroutines();
				return;
			}

			// Only the hidden-to-shown transition picks a first hint and sends the canvas back;
			// further entries while the overlay is visible do neither.
			if (!IsLoadingOverlayVisible)
			{
				SetLoadingOverlayShown(true);
				// Skipped when this component is inactive or disabled, since Unity cannot start a
				// coroutine then.
				if (isActiveAndEnabled)
				{
					StartCoroutine(SetAndStartLoadingHintTimer());
				}

				UICanvasOrderController.I.SendToBack(loadingScreenCanvas);
			}

			// Example: with three entries, indexes 0 and 1 are deactivated and index 2, the
			// newest, stays active.
			for (var i = 0; i < entriesViewGenericList.Count; i++)
			{
				entriesViewGenericList[i].gameObject.SetActive(i == entriesViewGenericList.Count - 1);
			}
		}

		#endregion Entries

		#region Loading Screen Hints
		
		private void SetLoadingOverlayShown(bool isShown)
		{
			IsLoadingOverlayVisible = isShown;
			RaiseOnValueChanged();
		}

		/// <summary>
		/// Draws without replacement: each pick removes the hint, and the list is refilled only
		/// when empty, so all 22 appear once before any repeats. With 22 left, Random.Range(0, 22)
		/// yields 0 to 21, because the integer overload excludes the upper bound.
		/// </summary>
		private LoadingScreenHint GetRandomLoadingScreenHint()
		{
			//refill hint list if empty
			if (loadingScreenHintsToShow.Count == 0)
			{
				loadingScreenHintsToShow.AddRange(LOADING_SCREEN_HINTS_SOURCE);
			}
			
			var chosenHintIndex = UnityEngine.Random.Range(0, loadingScreenHintsToShow.Count);
			var chosenHint = loadingScreenHintsToShow.ElementAt(chosenHintIndex);
			loadingScreenHintsToShow.RemoveAt(chosenHintIndex);
			return chosenHint;
		}

		private void SetNewLoadingHintText()
		{
			var loadingScreenHint = GetRandomLoadingScreenHint();
			// Wraps the type's description in rich-text bold tags ahead of the hint text.
			LoadingHintText = $"<b>{loadingScreenHint.GetTypeString()}</b> {loadingScreenHint.text}";
			RaiseOnValueChanged();
		}
		
		/// <summary>
		/// Shows a new hint, waits until accumulated frame time exceeds hintTextCycleTimeSeconds,
		/// then starts a fresh copy of itself instead of looping, so StopAllCoroutines ends the
		/// chain.
		/// </summary>
		private IEnumerator SetAndStartLoadingHintTimer()
		{
			SetNewLoadingHintText();

			var timePassed = 0f;
			// With 10 seconds and 60 fps frames of about 0.0167 s, the loop yields roughly 600
			// frames before the next hint.
			while (timePassed <= hintTextCycleTimeSeconds)
			{
				timePassed += Time.deltaTime;
				yield return null;
			}
			
			// If the component was disabled while waiting, no further hint is scheduled; the chain
			// resumes only through EnableOnlyTheLastEntry.
			if (isActiveAndEnabled)
			{
				StartCoroutine(SetAndStartLoadingHintTimer());
			}
		}
		
		
		#endregion End of Loading Screen Hints

		private void EntriesViewGenericList_onItemAdded(object sender, IViewGeneric e)
		{
			EnableOnlyTheLastEntry();
		}

		private void EntriesViewGenericList_onItemRemoved(object sender, IViewGeneric e)
		{
			EnableOnlyTheLastEntry();
		}


		#region On Value Changed

		private void RaiseOnValueChanged()
		{
			onValueChanged?.Invoke(this, EventArgs.Empty);
		}
		
		/// <summary>
		/// Explicit interface member returning this component's own GameObject.
		/// </summary>
		GameObject ISerializedProperty.gameObject => gameObject;
		#endregion
	}
}
