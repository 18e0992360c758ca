/*
 * Runs actor calibration in the open scene as a staged flow: START, then VALIDATE, then COUNTDOWN,
 * then CALIBRATE, then END. Requests come from UI events or from the scene's command API calibrate
 * event, and each one becomes a CalibrationRequestArgs that DoCalibrationFlow drives through the
 * stages. The fields _activeScene, _cancellationTokenSource, _coilProComponent and
 * _calibrationState are shared by the stage methods, and they last only for the current flow or
 * scene. For Coil Pro requests, the flow places actors around the Coil Pro and waits until coil
 * calibration is allowed. It then calibrates every actor concurrently, and EndCalibrationFlow
 * always restores the UI and actor state, even when the flow fails or is cancelled.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Numerics;
using System.Threading;
using System.Threading.Tasks;
using Assets.Studio2.Scripts.Managers;
using Assets.Studio2.Scripts.Views.Entities3DView;
using Assets.Studio2.Scripts.Views.UserRatingView;
using Entities;
using Entities.Animation;
using Entities.Components;
using Entities.Components.LiveInput;
using Entities.Helper;
using Entities.Persistence.Notifications;
using Jalvorix.Configuration;
using Jalvorix.Smartsuit.Studio;
using Serilog;
using Studio2.Scripts.DependencyInjection;
using Studio2.Scripts.Exceptions;
using Studio2.Scripts.Managers;
using Studio2.Scripts.Managers.ShortcutsManager;
using Studio2.Scripts.Models.DataClasses;
using Studio2.Scripts.UI.MessageBox;
using Studio2.Scripts.Utilities;
using StudioRuntimes;
using StudioRuntimes.Managers;

namespace Assets.Studio2.Scripts.Views.SceneView.UI.Calibration
{
    public class CalibrationHandler : InjectableMonoBehaviour
    {
        /// <summary>
        /// Milliseconds passed to the panel's EndCalibration after a successful run; a failed or
        /// cancelled run passes 0.
        /// </summary>
        private const int COMPLETE_CALIBRATION_DELAY = 1500;

        /// <summary>
        /// Z offset of the primary actor from the Coil Pro position, so the actor stands 2 units
        /// along negative Z from the coil.
        /// </summary>
        private const float DISTANCE_FROM_CALIBRATION_ORIGIN_MAIN_ACTOR = -2f;
        /// <summary>
        /// Used for two things: the spacing between side-by-side actors in Setup3DSceneView, and
        /// the maximum distance given to the per-actor Coil Pro check in CalibrateNewton.
        /// </summary>
        private const float DISTANCE_BETWEEN_ACTORS_IN_COIL_CALIBRATION = 1f;
        /// <summary>
        /// Poll interval in milliseconds while waiting for Coil Pro calibration to become allowed;
        /// 16 ms is roughly one frame at 60 fps.
        /// </summary>
        private const int FRAME_DURATION_AT_60_FPS = 16;
        /// <summary>
        /// Every calibration position has its Y forced to this value, so actors always stand on the
        /// ground plane whatever the coil height.
        /// </summary>
        private const float GROUND_PLANE_POS_Y = 0f;

        /// <summary>
        /// Unity-space offset added to the primary actor's position to place the camera above,
        /// beside and in front of that actor.
        /// </summary>
        private readonly UnityEngine.Vector3 _calibrationCameraOffset = new UnityEngine.Vector3(x: -4f, y: 2.3f, z: 3.75f);
        /// <summary>
        /// Read once when the handler is created, with true when the setting is absent, and copied
        /// into each Coil Pro actor's input in CalibratePositionAndPose.
        /// </summary>
        private readonly bool _doRootAlignmentToCoilSpace = SettingsManager.Current.GetValue<bool>(
            key: "FeatureFlags.DoRootAlignmentToCoilSpace", 
            defaultValue: true);

        /// <summary>
        /// Backing cache for _calibrationPanel; use the property instead so the lookup happens when
        /// needed.
        /// </summary>
        private CalibrationOverlayPanel _mCalibrationPanel;
        private IStudioScene _activeScene;
        private CancellationTokenSource _cancellationTokenSource;
        /// <summary>
        /// Coil Pro of the first coil actor's world; set only by PrepareCoilProCalibration, and
        /// cleared in DoCalibrationFlow's finally block.
        /// </summary>
        private CoilProComponent _coilProComponent;
        /// <summary>
        /// Current stage of the running flow; DoCalibrationFlow advances it and EndCalibrationFlow
        /// forces it to END.
        /// </summary>
        private CalibrationState _calibrationState;

        [StudioInject(StudioInjectionKey.IStudioSceneManager)]
        private readonly ISceneManager _sceneManager;
        [StudioInject(StudioInjectionKey.IMixPanelTrackingManager)]
        private readonly IStudioMixPanelTrackingManager _mixPanelTrackingManager;
        
        private ILogger _logger;

        #region Public Accessors

        /// <summary>
        /// Looks the panel up through FloatingPanel on first use and caches it; it looks again
        /// whenever the cached value compares equal to null.
        /// </summary>
        private CalibrationOverlayPanel _calibrationPanel
        {
            get
            {
                if (_mCalibrationPanel == null)
                {
                    _mCalibrationPanel = FloatingPanel.Get<CalibrationOverlayPanel>(FloatingPanelIdentity.CALIBRATION_COUNTDOWN_PANEL);
                }

                return _mCalibrationPanel;
            }
        }
        #endregion

        #region Event Methods

        protected override void Awake()
        {
            base.Awake();

            _logger = Entities.Abstractions.Helper.Logger.GetLogger<CalibrationHandler>().WithUnityContext(this);

            // The calibrate command event belongs to a scene, so scene load and unload events are
            // needed to attach and detach it.
            _sceneManager.onSceneLoaded += SceneManager_onSceneLoaded;
            _sceneManager.onSceneUnloaded += SceneManager_onSceneUnloaded;

            StudioUIManager.onRequestNewtonCalibration += StudioUIManager_onRequestNewtonCalibration;
            StudioUIManager.onRequestAllNewtonsCalibration += StudioUIManager_onRequestAllNewtonsCalibration;
        }

        /// <summary>
        /// Removes the handlers added in Awake; the StudioUIManager events are static and would
        /// otherwise keep calling this destroyed handler.
        /// </summary>
        private void OnDestroy()
        {
            _sceneManager.onSceneLoaded -= SceneManager_onSceneLoaded;
            _sceneManager.onSceneUnloaded -= SceneManager_onSceneUnloaded;

            StudioUIManager.onRequestNewtonCalibration -= StudioUIManager_onRequestNewtonCalibration;
            StudioUIManager.onRequestAllNewtonsCalibration -= StudioUIManager_onRequestAllNewtonsCalibration;
        }

        private void SceneManager_onSceneLoaded(object sender, IStudioScene loadedScene)
        {
            _activeScene = loadedScene;
            _activeScene.onCalibrateCommand += ActiveScene_onCalibrateCommand;
        }
        /// <summary>
        /// Detaches the calibrate command from the scene being unloaded; with _activeScene null,
        /// any later request fails with a NullReferenceException.
        /// </summary>
        private void SceneManager_onSceneUnloaded(object sender, string e)
        {
            if (_activeScene != null)
            {
                _activeScene.onCalibrateCommand -= ActiveScene_onCalibrateCommand;
                _activeScene = null;
            }
        }
        private void ActiveScene_onCalibrateCommand(object sender, EntityTypes.CommandApiTypes.CommandAPICalibrationInput args)
        {
            // Tracking and the flow start are queued through AsyncThread.RunOnMainThread instead
            // of running on the thread that raised the event.
            AsyncThread.RunOnMainThread(() =>
            {
                _mixPanelTrackingManager.TrackCommandAPICalled("calibrate");
                CalibrateAllActors(commandApiCalibrateArgs: args);
            });
        }

        /// <summary>
        /// A Coil Pro request ignores args.ActorsToCalibrate and rebuilds the actor list from the
        /// whole scene, keeping only its CalibrationInput; other requests use args as given.
        /// </summary>
        private void StudioUIManager_onRequestNewtonCalibration(object sender, CalibrationRequestArgs args)
        {
            if (args.DoCoilProCalibration)
            {
                CalibrateAllActors(commandApiCalibrateArgs: args.CalibrationInput);
            } else {
                DoCalibrationFlow(calibrationRequestArgs: args);
            }
        }
        private void StudioUIManager_onRequestAllNewtonsCalibration(object sender, EventArgs e)
        {
            CalibrateAllActors();
        }
        /// <summary>
        /// Runs a request through the stage loop. Nothing is set up before the two early exits, so
        /// no cleanup is needed there. Once the try block is entered, the finally block always
        /// disposes the cancellation source, runs EndCalibrationFlow and resets the stage. For
        /// example, an empty scene gives zero actors: that throws InvalidOperationException, the
        /// catch shows CALIBRATION_FAILED (the count is not above 1) and rethrows, and
        /// EndCalibrationFlow skips the calibrated event because the count is 0.
        /// </summary>
        private async void DoCalibrationFlow(CalibrationRequestArgs calibrationRequestArgs)
        {
            if (_activeScene == null)
            {
                throw new NullReferenceException(nameof(_activeScene));
            }

            if (StudioUIManager.uiContextManager.IsCalibrationAllowed() == false)
            {
                NotificationSystem.Log("Calibration is not allowed in this state", NotificationType.ERROR);
                return;
            }

            bool calibrationSuccessful = false;
            bool calibrationCancelled = false;
            // Created per flow; CancelCalibrationOperation, the countdown callback and the Coil
            // Pro wait all read this instance.
            _cancellationTokenSource = new CancellationTokenSource();
            try
            {
                if (calibrationRequestArgs.ActorsToCalibrate.Count == 0)
                {
                    throw new InvalidOperationException("No Actors selected for calibration");
                }

                ThrowIfCalibrationNotAllowed(calibrationRequestArgs: calibrationRequestArgs);

                // Handle clearing calibration states in code below, so that we can remove the calibration visualizers if a countdown exists.
                calibrationRequestArgs.CalibrationInput.AutoClearCalibrationState = false;

                // Paired with MarkCalibrating(false) in the finally block.
                _calibrationState = CalibrationState.START;
                StudioRuntimeUnity.MarkCalibrating(true);
                // The token is checked only here at the top of each stage, in the Coil Pro wait
                // and in the countdown callback, so a cancel takes effect at the next of these
                // points.
                while (_calibrationState != CalibrationState.END)
                {
                    if (_cancellationTokenSource.IsCancellationRequested)
                    {
                        throw new OperationCanceledException();
                    }

                    try
                    {
                        switch (_calibrationState)
                        {
                            case CalibrationState.START:
                                {
                                    // Cancel is offered (button and shortcut) in every stage
                                    // before CALIBRATE and withdrawn once calibration itself
                                    // starts.
                                    SetCanCancelCalibration(canCancel: true);
                                    await StartCalibrationFlow(calibrationRequestArgs);
                                    _calibrationState = CalibrationState.VALIDATE;
                                    break;
                                }
                            case CalibrationState.VALIDATE:
                                {
                                    SetCanCancelCalibration(canCancel: true);
                                    await StartCalibrationValidation(calibrationRequestArgs);
                                    _calibrationState = CalibrationState.COUNTDOWN;
                                    break;
                                }
                            case CalibrationState.COUNTDOWN:
                                {
                                    SetCanCancelCalibration(canCancel: true);
                                    await StartCalibrationCountdown(calibrationRequestArgs);
                                    _calibrationState = CalibrationState.CALIBRATE;
                                    break;
                                }
                            case CalibrationState.CALIBRATE:
                                {
                                    SetCanCancelCalibration(canCancel: false);
                                    await StartCalibration(calibrationRequestArgs);
                                    _calibrationState = CalibrationState.END;
                                    break;
                                }
                        }
                    }
                    catch (ErrorCodeException e)
                    {
                        // Losing Coil Pro eligibility in any stage, such as at the end of the
                        // countdown, returns the loop to VALIDATE to wait for eligibility again
                        // instead of failing. The general per-actor error code and every other
                        // error end the flow.
                        if (e.errorCode == ErrorCode.COIL_PRO_CALIBRATION_NOT_ALLOWED_FOR_ACTOR)
                        {
                            _calibrationState = CalibrationState.VALIDATE;
                        } else {
                            throw;
                        }
                    }
                }

                // Reached only when the loop exits at END, after StartCalibration has completed
                // for all actors.
                calibrationSuccessful = true;
            }
            catch (OperationCanceledException)
            {
                _logger.Information(messageTemplate: "Calibration was cancelled by the user");
                // Cancellation is logged but not shown as an error, and the finally block skips
                // telemetry and the rating prompt for it.
                calibrationCancelled = true;
            }
            catch (Exception ex)
            {
                if (ex is ErrorCodeException errorCodeException)
                {
                    ErrorPopupPanel.ShowMessage(errorCodeException, transform);
                } else {
                    // Non-coded exceptions are shown as a multi-actor failure when more than one
                    // actor was requested, and as a single calibration failure otherwise.
                    ErrorPopupPanel.ShowMessage(
                        calibrationRequestArgs.ActorsToCalibrate.Count > 1 ? ErrorCode.MULTI_ACTOR_CALIBRATION_FAILED : ErrorCode.CALIBRATION_FAILED,
                        ex,
                        transform);
                }

                throw;
            }
            finally
            {
                // Nulled before the await below, so a cancel pressed during the end animation
                // finds no source and does nothing.
                _cancellationTokenSource.Dispose();
                _cancellationTokenSource = null;

                await EndCalibrationFlow(calibrationRequestArgs: calibrationRequestArgs, successfulCalibration: calibrationSuccessful);

                if (calibrationCancelled == false)
                {
                    _mixPanelTrackingManager.TrackCalibrationPerformed(calibrationSuccessful, calibrationRequestArgs, _coilProComponent);
                    UserRatingPanel.TrackActionAndTryShowPanel(calibrationSuccessful ? UserRatingActions.CALIBRATION_SUCCESS : UserRatingActions.CALIBRATION_FAILED);
                }

                // Reset after tracking has used it, so the next flow starts with no Coil Pro
                // unless PrepareCoilProCalibration sets one again.
                _coilProComponent = null;
                _calibrationState = CalibrationState.NONE;
                StudioRuntimeUnity.MarkCalibrating(false);
            }
        }
        #endregion

        #region Methods
        /// <summary>
        /// Enters calibration mode and shows the panel. For Coil Pro it resets and registers coil
        /// actors first, because Setup3DSceneView reads _coilProComponent to place the actors.
        /// </summary>
        private async Task StartCalibrationFlow(CalibrationRequestArgs calibrationRequestArgs)
        {
            StudioUIManager.uiContextManager.SetIsInCalibrationMode(true);
            _calibrationPanel.ShowCalibrationUI(calibrationRequestArgs);

            if (calibrationRequestArgs.DoCoilProCalibration)
            {
                await PrepareCoilProCalibration(calibrationRequestArgs);
            }

            // Must be set up last since this can throw during intial fast switch until actually calibrating
            Setup3DSceneView(calibrationRequestArgs: calibrationRequestArgs);
        }
        /// <summary>
        /// Throws when the request is not Coil Pro or has no coil actors. With
        /// ReInitializeCoilProOnCalibration enabled, it resets EMF on each coil actor one after
        /// another, awaiting each reset before the next.
        /// </summary>
        private async Task PrepareCoilProCalibration(CalibrationRequestArgs calibrationRequestArgs)
        {
            if (calibrationRequestArgs.DoCoilProCalibration == false)
            {
                throw new InvalidOperationException("Calibration args do not request a Coil Pro calibration");
            }

            if (calibrationRequestArgs.CoilActorsToCalibrate.Count == 0)
            {
                throw new InvalidOperationException("Minimum one Coil Pro connected Actor needed for a Coil Pro calibration.");
            }

            if (StudioRuntimeUnity.playerPrefs.studioSettingsOptions.ReInitializeCoilProOnCalibration.Value == true)
            {
                foreach (var newton in calibrationRequestArgs.CoilActorsToCalibrate)
                {
                    await InputDeviceUtilities.ResetEMF(newton);
                }
            }

            // Only the first coil actor's world is used; it supplies the Coil Pro that anchors the
            // placement origin and is passed to tracking.
            _coilProComponent = calibrationRequestArgs.CoilActorsToCalibrate[0]
                .entity.world.GetCoilPro();

            var calibratingActors = calibrationRequestArgs.CoilActorsToCalibrate.ConvertAll(x => new CoilCalibratingActor(x));
            _calibrationPanel.SetCoilCalibratingActors(calibratingActors);
        }
        /// <summary>
        /// Puts every requested actor into calibration state at a ground-level spot and points the
        /// camera at the first one. It relies on DoCalibrationFlow having rejected an empty actor
        /// list, since it indexes actors[0].
        /// </summary>
        private void Setup3DSceneView(CalibrationRequestArgs calibrationRequestArgs)
        {
            List<NewtonComponent> actors = calibrationRequestArgs.ActorsToCalibrate;

            EntityVisualizer.Instance.SetCalibrationVisibility(true, calibrationRequestArgs: calibrationRequestArgs);
            // With a Coil Pro at (x, y, z), the origin becomes (x, 0, z - 2). Without one, the
            // origin is the world origin.
            var calibrationOriginPosition = _coilProComponent != null 
                ? _coilProComponent.entity.transform.position + Vector3.UnitZ * DISTANCE_FROM_CALIBRATION_ORIGIN_MAIN_ACTOR
                : Vector3.Zero;
            calibrationOriginPosition.Y = GROUND_PLANE_POS_Y;
            var calibrationPoseEuler = Vector3.Zero;
            SetNewtonToCalibrationState(calibrationRequestArgs, newton: actors[index: 0], position: calibrationOriginPosition, rotationEuler: calibrationPoseEuler);

            // Position additional Actors either side of the primary actor where possible
            for (int i = 1; i < actors.Count; i++)
            {
                // Actors alternate sides: odd indexes go to negative X and even indexes to
                // positive X.
                var offsetDirection = i % 2 == 0
                    ? Vector3.UnitX
                    : -Vector3.UnitX;
                // The 0.1 shift makes index pairs share a distance: i=1 gives ceil(0.4)=1 (1
                // left), i=2 gives ceil(0.9)=1 (1 right), i=3 gives ceil(1.4)=2 (2 left), i=4
                // gives ceil(1.9)=2 (2 right).
                var distance = DISTANCE_BETWEEN_ACTORS_IN_COIL_CALIBRATION * MathF.Ceiling(i / 2f - 0.1f);
                var position = calibrationOriginPosition + offsetDirection * distance;
                SetNewtonToCalibrationState(calibrationRequestArgs, newton: actors[index: i], position: position, rotationEuler: calibrationPoseEuler);
            }

            // Position camera to focus on first Actor
            StudioUIManager.FireOnRequestCameraLookAt(new CameraLookAtArgs(calibrationOriginPosition.ConvertToUnity() + _calibrationCameraOffset, FixedCameraViews.Perspective, true));
        }
        /// <summary>
        /// Checks the actor's own eligibility and that the suit and the gloves are not both skipped
        /// before moving the actor. Either failure throws an ErrorCodeException that the stage loop
        /// rethrows, so the flow fails.
        /// </summary>
        private void SetNewtonToCalibrationState(CalibrationRequestArgs calibrationRequestArgs, NewtonComponent newton, Vector3 position, Vector3 rotationEuler)
        {
            if (_activeScene == null)
            {
                throw new NullReferenceException($"{nameof(_activeScene)}");
            }
            if (newton.IsCalibrationAllowed(reason: out string reason) == false)
            {
                throw new ErrorCodeException(ErrorCode.CALIBRATION_NOT_ALLOWED_FOR_ACTOR, innerException: new InvalidOperationException(reason));
            }
            
            if (calibrationRequestArgs.CalibrationInput.skipSuit && calibrationRequestArgs.CalibrationInput.skipGloves)
            {
                throw new ErrorCodeException(ErrorCode.CALIBRATION_NO_DEVICE_SET);
            }

            position.Y = GROUND_PLANE_POS_Y;
            SetNewtonToCalibrationTransform(actor: newton, position: position, rotationEuler: rotationEuler);
            newton.SetCalibrationState(true, input: calibrationRequestArgs.CalibrationInput);
        }
        private void SetNewtonToCalibrationTransform(NewtonComponent actor, Vector3 position, Vector3 rotationEuler)
        {
            // The zero Euler angles are converted to Unity's Euler convention and then to the
            // entity rotation type before use as the calibration rotation.
            actor.SetCalibrationPosition(position: position, EntityHelper.ConvertToEntity(EntityHelper.ConvertToUnityEuler(rotationEuler)));
        }

        /// <summary>
        /// Refreshes the countdown UI, whose state depends on whether Coil Pro calibration is
        /// currently allowed. For Coil Pro requests it then blocks until that is true.
        /// </summary>
        private async Task StartCalibrationValidation(CalibrationRequestArgs calibrationRequestArgs)
        {
            ShowCalibrationCountdownUI(calibrationRequestArgs: calibrationRequestArgs);

            if (calibrationRequestArgs.DoCoilProCalibration)
            {
                await WaitForAllowedCoilProCalibration(calibrationRequestArgs: calibrationRequestArgs);
            }
        }

        /// <summary>
        /// A countdownDelay of zero or less skips the countdown entirely, and the loop moves
        /// straight on to CALIBRATE.
        /// </summary>
        private async Task StartCalibrationCountdown(CalibrationRequestArgs calibrationRequestArgs)
        {
            if (calibrationRequestArgs.CalibrationInput.countdownDelay <= 0)
            {
                return;
            }

            ShowCalibrationCountdownUI(calibrationRequestArgs: calibrationRequestArgs);
            // The callback runs when the countdown completes and repeats the cancellation and
            // eligibility checks. A Coil Pro failure here that reaches the stage loop sends it
            // back to VALIDATE.
            await _calibrationPanel.StartCountdown(calibrationRequestArgs.CalibrationInput.countdownDelay, () =>
            {
                // Re-check both calibration types upon countdown complete for a final state
                _cancellationTokenSource?.Token.ThrowIfCancellationRequested();
                ThrowIfCalibrationNotAllowed(calibrationRequestArgs: calibrationRequestArgs, checkCoilProCalibrationAllowed: true);
            });
        }
        private void ShowCalibrationCountdownUI(CalibrationRequestArgs calibrationRequestArgs)
        {
            // Arguments: whether this is a Coil Pro run, whether coil calibration is allowed now,
            // and whether more than one coil actor is involved.
            _calibrationPanel.ShowCalibrationCountdownUI(
                calibrationRequestArgs.DoCoilProCalibration,
                calibrationRequestArgs.IsCoilProCalibrationAllowed(),
                calibrationRequestArgs.CoilActorsToCalibrate.Count > 1);
        }
        /// <summary>
        /// Returns at once when eligible. Otherwise it shows the in-range actor list and polls
        /// every 16 ms until the request reports Coil Pro calibration allowed, then hides the list.
        /// </summary>
        private async Task WaitForAllowedCoilProCalibration(CalibrationRequestArgs calibrationRequestArgs)
        {
            if (calibrationRequestArgs.IsCoilProCalibrationAllowed() == true)
            {
                return;
            }

            _calibrationPanel.SetShowActorsInRangeList(true);
            while (calibrationRequestArgs.IsCoilProCalibrationAllowed() == false)
            {
                // A missing cancellation source counts as cancelled, so the wait cannot keep
                // polling after the flow has released its source.
                if (_cancellationTokenSource?.IsCancellationRequested ?? true)
                {
                    throw new OperationCanceledException();
                }

                await Task.Delay(millisecondsDelay: FRAME_DURATION_AT_60_FPS);

                // Only the general per-actor check runs here. An actor becoming ineligible throws
                // CALIBRATION_NOT_ALLOWED_FOR_ACTOR, which the stage loop does not retry, so the
                // flow fails.
                ThrowIfCalibrationNotAllowed(calibrationRequestArgs: calibrationRequestArgs);
            }

            _calibrationPanel.SetShowActorsInRangeList(false);
        }
        /// <summary>
        /// Throws for the first failing actor, in list order. The stricter Coil Pro check (within 1
        /// m and with Stable residual quality) runs only when the request is Coil Pro and the
        /// caller asks for it.
        /// </summary>
        private void ThrowIfCalibrationNotAllowed(CalibrationRequestArgs calibrationRequestArgs, bool checkCoilProCalibrationAllowed = false)
        {
            foreach (NewtonComponent newton in calibrationRequestArgs.ActorsToCalibrate)
            {
                if (newton.IsCalibrationAllowed(reason: out string reason) == false)
                {
                    throw new ErrorCodeException(ErrorCode.CALIBRATION_NOT_ALLOWED_FOR_ACTOR, innerException: new InvalidOperationException(reason));
                }
            }

            // Both values are passed by ref and reused across the coil actor loop, so each check
            // sees what the previous one left.
            string coilProReason = default;
            CoilCalibrationState coilCalibrationState = default;
            if (calibrationRequestArgs.DoCoilProCalibration && checkCoilProCalibrationAllowed)
            {
                foreach (NewtonComponent newton in calibrationRequestArgs.CoilActorsToCalibrate)
                {
                    if (newton.IsCoilProCalibrationAllowed(
                        reason: ref coilProReason,
                        ref coilCalibrationState,
                        maxDistanceInMeters: 1f, 
                        coilResidualQuality: CoilResidualQuality.Stable) == false)
                    {
                        throw new ErrorCodeException(ErrorCode.COIL_PRO_CALIBRATION_NOT_ALLOWED_FOR_ACTOR, innerException: new InvalidOperationException(coilProReason));
                    }
                }
            }
        }

        private async Task StartCalibration(CalibrationRequestArgs calibrationRequestArgs)
        {
            // Final full check just before committing, since actors may have moved or lost
            // eligibility during the countdown.
            ThrowIfCalibrationNotAllowed(calibrationRequestArgs: calibrationRequestArgs, checkCoilProCalibrationAllowed: true);
            _calibrationPanel.ShowCalibrationOngoing();

            if (calibrationRequestArgs.DoCoilProCalibration)
            {
                await CalibratePositionAndPose(calibrationRequestArgs: calibrationRequestArgs);
            } else {
                await CalibratePose(calibrationRequestArgs: calibrationRequestArgs);
            }
        }

        #region Calibration Methods
        /// <summary>
        /// Gives each actor its own copy of the input so per-actor flags do not leak between
        /// actors. Every coil actor gets the root alignment flag, but only the first coil actor has
        /// skipCoil cleared and skipCoil_Y taken from its custom height setting. Non-coil actors
        /// get the copy unchanged.
        /// </summary>
        private async Task CalibratePositionAndPose(CalibrationRequestArgs calibrationRequestArgs)
        {
            List<Task> tasks = new List<Task>();

            bool firstCoil = true;
            foreach (var newton in calibrationRequestArgs.ActorsToCalibrate)
            {
                var input = (EntityTypes.CommandApiTypes.CommandAPICalibrationInput)calibrationRequestArgs.CalibrationInput.Clone();

                CoilProComponent coilProComponent;

                // These will only apply the first Coil Pro Actor 
                // to help keep them aligned when moved during calibration
                if (CoilProHelper.IsCoilProAttached(actor: newton, out coilProComponent))
                {
                    input.DoRootAlignmentToCoilSpace = _doRootAlignmentToCoilSpace;

                    if (firstCoil)
                    {
                        input.skipCoil = false;
                        input.skipCoil_Y = coilProComponent.UseCustomHeight;
                        firstCoil = false;
                    }
                }

                tasks.Add(CalibrateNewton(newton, input));
            }

            // All actors calibrate concurrently. Awaiting WhenAll waits for every task and then
            // rethrows the first failure into the stage loop.
            await Task.WhenAll(tasks);
        }

        /// <summary>
        /// Every actor shares the same input instance, since nothing here changes it per actor.
        /// </summary>
        private async Task CalibratePose(CalibrationRequestArgs calibrationRequestArgs)
        {
            List<Task> tasks = new List<Task>();
            foreach (var newton in calibrationRequestArgs.ActorsToCalibrate)
            {
                tasks.Add(CalibrateNewton(newton, calibrationRequestArgs.CalibrationInput));
            }

            await Task.WhenAll(tasks);
        }
        /// <summary>
        /// Checks eligibility again per actor before sending the request. Coil actors use the Coil
        /// Pro check with the 1-unit distance, and other actors use the general check. Tracking
        /// runs only after the runtime calibration has completed without throwing.
        /// </summary>
        private async Task CalibrateNewton(NewtonComponent newton, EntityTypes.CommandApiTypes.CommandAPICalibrationInput input)
        {
            if (_activeScene == null)
            {
                throw new NullReferenceException($"{nameof(_activeScene)}");
            }

            string coilProReason = default;
            CoilCalibrationState coilCalibrationState = default;

            // Checks for critical differences between the coil or actor offsets
            // before sending a new calibrate pose request
            if (CoilProHelper.IsCoilProAttached(actor: newton, out CoilProComponent coilComponent))
            {
                if (newton.IsCoilProCalibrationAllowed(
                    reason: ref coilProReason,
                    ref coilCalibrationState,
                    DISTANCE_BETWEEN_ACTORS_IN_COIL_CALIBRATION, 
                    CoilResidualQuality.Stable) == false)
                {
                    throw new ErrorCodeException(ErrorCode.COIL_PRO_CALIBRATION_NOT_ALLOWED_FOR_ACTOR, innerException: new InvalidOperationException(coilProReason));
                }
            } else if (newton.IsCalibrationAllowed(reason: out string reason) == false)
            {
                throw new ErrorCodeException(ErrorCode.CALIBRATION_NOT_ALLOWED_FOR_ACTOR, innerException: new InvalidOperationException(reason));
            }

            if (input.skipSuit && input.skipGloves)
            {
                throw new ErrorCodeException(ErrorCode.CALIBRATION_NO_DEVICE_SET);
            }

            await StudioRuntimeUnity.CalibrateActor(_activeScene, newton, input);

            _mixPanelTrackingManager.TrackActorCalibrated(newton, input);
        }
        #endregion
        #region Cleanup Methods
        /// <summary>
        /// Runs on success, failure and cancellation. On success the panel lingers for 1500 ms
        /// before closing; otherwise it closes at once. The method then leaves calibration mode,
        /// clears actor calibration states, hides the visualizers and, after a successful Coil Pro
        /// run, resets the coil residual volume.
        /// </summary>
        private async Task EndCalibrationFlow(CalibrationRequestArgs calibrationRequestArgs, bool successfulCalibration)
        {
            _calibrationState = CalibrationState.END;
            await _calibrationPanel.EndCalibration(successfulCalibration ? COMPLETE_CALIBRATION_DELAY : 0);

            // Kicks off the Actor selection if the selected actvor has calibration state visualizer active.
            if (calibrationRequestArgs.ActorsToCalibrate.Count > 0)
            {
                // Only the first actor is reported, which starts actor selection when that actor's
                // calibration visualizer is active.
                StudioUIManager.FireOnNewtonCalibrated(calibrationRequestArgs.ActorsToCalibrate[0]);
            }

            StudioUIManager.uiContextManager.SetIsInCalibrationMode(false);

            // Clearing happens here rather than in the runtime because DoCalibrationFlow sets
            // AutoClearCalibrationState to false.
            ClearAllActorsCalibrationState(actorsCalibrated: calibrationRequestArgs.ActorsToCalibrate);
            EntityVisualizer.Instance.SetCalibrationVisibility(false, calibrationRequestArgs: null);

            if (successfulCalibration && calibrationRequestArgs.DoCoilProCalibration)
            {
                ScenePresenter.instance.ResetCoilProResidualVolume(
                    calibrationRequestArgs.CoilActorsToCalibrate[0].entity.world.GetCoilPro(), 
                    false);
            }
        }
        private void ClearAllActorsCalibrationState(List<NewtonComponent> actorsCalibrated)
        {
            foreach (var actor in actorsCalibrated)
            {
                // Returns each actor to the balanced pose while turning its calibration state off.
                actor.SetCalibrationState(state: false, input: EntityTypes.Animation.BalancedNewtonPose.BalancePose);
            }
        }
        #endregion
        #region Util Methods
        /// <summary>
        /// Ties the panel's cancel button and the "close-popup" keyboard shortcut to the same
        /// setting, so both are offered or withdrawn together.
        /// </summary>
        private void SetCanCancelCalibration(bool canCancel)
        {
            _calibrationPanel.SetCancelButtonVisibility(canCancel);
            
            if (canCancel)
            {
                ShortcutsManager.instance.SubscribeToKeyboardShortcut("close-popup", CancelCalibrationOperation);
            } else {
                ShortcutsManager.instance.UnsubscribeFromKeyboardShortcut("close-popup", CancelCalibrationOperation);
            }
        }
        /// <summary>
        /// Only signals the current flow's token; with no flow running the source is null and the
        /// call does nothing.
        /// </summary>
        public void CancelCalibrationOperation()
        {
            _cancellationTokenSource?.Cancel();
        }
        /// <summary>
        /// Builds a request from every calibratable actor in the scene. With no command input it
        /// uses the list-only constructor; otherwise the command input is carried along.
        /// </summary>
        private void CalibrateAllActors(EntityTypes.CommandApiTypes.CommandAPICalibrationInput commandApiCalibrateArgs = null)
        {
            if (_activeScene == null)
            {
                throw new NullReferenceException($"{nameof(_activeScene)}");
            }

            List<NewtonComponent> calibratableActorsInScene = GetCalibratableActorsInScene(activeScene: _activeScene).ToList();
            CalibrationRequestArgs args = commandApiCalibrateArgs == null
                ? new CalibrationRequestArgs(calibratableActorsInScene, false)
                : new CalibrationRequestArgs(commandApiCalibrateArgs, calibratableActorsInScene);
            DoCalibrationFlow(calibrationRequestArgs: args);
        }

        /// <summary>
        /// The selected actor is added first when it is calibratable. The HashSet then drops it
        /// when the scene loop reaches the same component again, and non-calibratable components
        /// are skipped.
        /// </summary>
        private HashSet<NewtonComponent> GetCalibratableActorsInScene(IStudioScene activeScene)
        {
            HashSet<NewtonComponent> calibratableActors = new HashSet<NewtonComponent>();

            if (ScenePresenter.instance.TryGetSelectedActor(out _, out _, out NewtonComponent newton, out _))
            {
                if (newton.IsCalibratable(out _))
                {
                    calibratableActors.Add(newton);
                }
            }

            var actorEntities = activeScene.world.GetActors();
            foreach (var entity in actorEntities)
            {
                var newtonComponent = entity.GetComponent<NewtonComponent>();

                if (newtonComponent.IsCalibratable(out _) == false)
                {
                    continue;
                }

                // Avoid duplicate entries.
                calibratableActors.Add(newtonComponent);
            }

            return calibratableActors;
        }
        #endregion

        #endregion
    }
}
