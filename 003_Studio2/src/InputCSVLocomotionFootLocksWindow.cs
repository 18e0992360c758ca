/*
 * Provides a developer debug window that loads foot-lock intervals from two CSV files, one per
 * foot, and writes them into the locomotion layer of the clip in isolation mode. The window is
 * enabled only behind a feature flag. It listens for isolation-mode changes and caches the active
 * clip; for a clip that is not a multi-clip, it finds the Newton component and time action of the
 * locomotion layer. Render draws IMGUI buttons to pick each file, and ParseCsvData turns a file
 * into an on/off float curve stored in _footCurves. Once both curves exist, the copy button hands
 * them to the Newton component and then requests a refresh of the two isLocked curves.
 */
using System;
using System.IO;
using System.Linq;
using System.Globalization;
using Entities.Abstractions.Helper.IO;
using Entities.Animation.ClipPlayer;
using Entities.Animation.Layers;
using Entities.Helper;
using Studio2.Scripts.DependencyInjection;

using StudioRuntimes.Managers;

using UnityEngine;

using Assets.Studio2.Scripts.Managers;

using Assets.Studio2.Scripts.Views.SceneView.UI.LACS;
using LACSTimeline = Assets.Studio2.Scripts.Views.SceneView.UI.LACS.LACSTimeline;

using Entities.Animation.Constraints;

using Jalvorix;
using Jalvorix.Configuration;
using Studio2;

using Vector3 = UnityEngine.Vector3;

namespace Studio2.Scripts.TemporaryScripts
{
    public class InputCSVLocomotionFootLocksWindow : InjectableMonoBehaviour, IDeveloperGUIWindow
    {
        private readonly Vector2 _windowSize = new Vector2(350, 200);

        private const string NOT_IN_ISOLATION_MODE_MESSAGE = "Enter Isolation mode on a clip first";
        private const string LOAD_CSV_MESSAGE = "Input locomotion footlocks from csv";
        private const string MULTICLIP_DETECTED_MESSAGE = "multiclips are not supported yet";

        /// <summary>
        /// Drawn at the top of the window in every state. The other controls appear only while
        /// _uiEnabled is true.
        /// </summary>
        private string _mainMessage = NOT_IN_ISOLATION_MODE_MESSAGE;

        private string _pathToLeftCsv = null;
        private string _pathToRightCsv = null;

        /// <summary>
        /// Index 0 holds the left foot curve and index 1 the right. A slot stays null until a file
        /// with at least one data row is parsed for that foot.
        /// </summary>
        private readonly Entities.Animation.AnimXCurves.FloatCurve[] _footCurves = new Entities.Animation.AnimXCurves.FloatCurve[2];


        /// <summary>
        /// True only while in clip isolation mode on a clip that is not a multi-clip.
        /// </summary>
        private bool _uiEnabled = false;

        [StudioInject(StudioInjectionKey.IStudioSceneManager)]
        private readonly ISceneManager _sceneManager;

        private StudioRuntimes.IStudioScene _activeScene;
        private IClipPlayer _activeClip;



        /// <summary>
        /// Both are set by PrepareLocomotionLayerForCopy. While either is null, the copy step
        /// returns without doing anything.
        /// </summary>
        private Entities.Components.NewtonComponent _newtonComponent;
        private Entities.Animation.Actions.TimeAction _timeAction;

        protected override void Awake()
        {
            base.Awake();

            // The feature flag defaults to false. Unless the setting is present and true, the
            // component disables itself before it registers the window or subscribes to
            // isolation-mode changes.
            if (!SettingsManager.Current.GetValue<bool>("FeatureFlags.InputCSVLocomotionFootLocks", false))
            {
                enabled = false;
                return;
            }

            var windowManager = FindObjectOfType<DeveloperGUIWindowManager>();
            windowManager.RegisterWindow(this, LOAD_CSV_MESSAGE);

            StudioUIManager.uiContextManager.IsInClipIsolationMode.onValueChanged += IsInClipIsolationModeOnonValueChanged;
        }

        private void OnDestroy()
        {
            StudioUIManager.uiContextManager.IsInClipIsolationMode.onValueChanged -= IsInClipIsolationModeOnonValueChanged;
        }

        private void IsInClipIsolationModeOnonValueChanged(object sender, bool e)
        {
            _uiEnabled = e;

            // The clip is captured at the moment isolation mode is entered. A null scene or world
            // leaves _activeClip null; that passes the multi-clip check and leaves the Newton
            // component and time action null.
            if (e)
            {
                _activeScene = _sceneManager.GetActiveIStudioScene();
                _activeClip = _activeScene?.world?.activeClip;

                if (_activeClip?.clipType == ClipType.MULTI)
                {
                    // A multi-clip turns the controls back off even though isolation mode is on.
                    _uiEnabled = false;
                    _mainMessage = MULTICLIP_DETECTED_MESSAGE;
                }
                else
                {
                    _mainMessage = LOAD_CSV_MESSAGE;
                    PrepareLocomotionLayerForCopy();
                }
            }
            else
            {
                // Only the scene and clip references are cleared here. Loaded paths and parsed
                // curves are kept.
                _activeScene = null;
                _activeClip = null;
                _mainMessage = NOT_IN_ISOLATION_MODE_MESSAGE;
            }
            
        }

        public Vector2 GetWindowSize()
        {
            return _windowSize;
        }

        /// <summary>
        /// Uses immediate-mode drawing: positions are pixel offsets from windowRect, and each
        /// button's click is handled in the same call that draws it.
        /// </summary>
        public void Render(Rect windowRect)
        {
            GUI.Label(new Rect(windowRect.x + 10, windowRect.y, 300, 20), _mainMessage);

            if (!_uiEnabled)
            {
                return;
            }

            if (GUI.Button(new Rect(windowRect.x + 10, windowRect.y + 40, 150, 20), "Load Left Foot file"))
            {
                // If the dialog returns null or whitespace, parsing is skipped and the file name
                // label for this foot is no longer drawn.
                _pathToLeftCsv = CrossPlatform.SelectSingleFile(""
                    , "csv");

                if (!string.IsNullOrWhiteSpace(_pathToLeftCsv))
                {
                    ParseCsvData(_pathToLeftCsv, LACSTimeline.Foot.Left);
                }
            }

            if (!string.IsNullOrWhiteSpace(_pathToLeftCsv))
            {
                GUI.Label(new Rect(windowRect.x + 10, windowRect.y + 80, 150, 20), Path.GetFileName(_pathToLeftCsv) ?? "");
                if (_footCurves[0] != null)
                {
                    GUI.Label(new Rect(windowRect.x + 10, windowRect.y + 110, 150, 20), $"No of keys {_footCurves[0].keyCount}");
                }
            }

            if (GUI.Button(new Rect(windowRect.x + 170, windowRect.y + 40, 150, 20), "Load Right Foot file"))
            {
                _pathToRightCsv = CrossPlatform.SelectSingleFile(""
                    , "csv");

                if (!string.IsNullOrWhiteSpace(_pathToRightCsv))
                {
                    ParseCsvData(_pathToRightCsv, LACSTimeline.Foot.Right);
                }
            }
            if (!string.IsNullOrWhiteSpace(_pathToRightCsv))
            {
                GUI.Label(new Rect(windowRect.x + 170, windowRect.y + 80, 150, 20), Path.GetFileName(_pathToRightCsv) ?? "");

                if (_footCurves[1] != null)
                {
                    GUI.Label(new Rect(windowRect.x + 170, windowRect.y + 110, 150, 20), $"No of keys {_footCurves[1].keyCount}");
                }
            }

            // Copying is offered only once both feet have a parsed curve.
            if (_footCurves[0] != null && _footCurves[1] != null)
            {
                if (GUI.Button(new Rect(windowRect.x + 70, windowRect.y + 160, 200, 20), "Copy FootLocks to active clip"))
                {
                    CopyCurvesToLocomotionLayer();
                }
            }
        }

        /// <summary>
        /// Reads the file line by line and treats the first line as a header. Each later row needs
        /// at least three comma-separated fields: an integer, then the segment start and end in
        /// seconds. The times are parsed with the invariant culture, so a dot is always the decimal
        /// separator. Every row adds a true key at the start time and a false key at the end time.
        /// A file with fewer than two lines returns 0 and leaves that foot's previous curve in
        /// place. A malformed row throws from Parse before the curve is stored.
        /// </summary>
        private int ParseCsvData(string pathToCSV, LACSTimeline.Foot foot)
        {
            var csvLines = IOHelper.ReadAllLines(pathToCSV);
            if (csvLines.Length < 2)
            {
                return 0;
            }

            var floatCurve = new Entities.Animation.AnimXCurves.FloatCurve();

            for (int i = 1; i < csvLines.Length; i++)
            {
                var values = csvLines[i].Split(',');

                int id = int.Parse(values[0]);

                EntityTypes.TimeLong segmentOn = EntityTypes.TimeLong.Seconds(float.Parse(values[1], CultureInfo.InvariantCulture));
                EntityTypes.TimeLong segmentOff = EntityTypes.TimeLong.Seconds(float.Parse(values[2], CultureInfo.InvariantCulture));

                floatCurve.AddKey(segmentOn, true);
                floatCurve.AddKey(segmentOff, false);
            }

            if (foot == LACSTimeline.Foot.Left)
            {
                _footCurves[0] = floatCurve;
            }
            else
            {
                _footCurves[1] = floatCurve;
            }

            // Returns half the key count, which is one per row when each AddKey adds a key; for
            // example, three data rows give six keys and return 3.
            return floatCurve.keyCount / 2;
        }

        /// <summary>
        /// Scans every layer of an actor clip; when several layers carry a locomotion constraint,
        /// the last one found wins. For any other clip type, both fields stay null.
        /// </summary>
        private void PrepareLocomotionLayerForCopy()
        {
            _newtonComponent = null;
            _timeAction = null;
            if (_activeClip is Entities.Animation.ActorClip aClip)
            {
                foreach (var layer in aClip.GetLayers())
                {
                    LocomotionConstraint locomotionConstraint;

                    
                    if (BaseLayerHelper.IsLocomotionConstraintAvailable(layer, out locomotionConstraint))
                    {
                        _newtonComponent = aClip.GetMainTargetNewton();
                        _timeAction = layer.action as Entities.Animation.Actions.TimeAction;
                    }
                }

            }
        }

        void CopyCurvesToLocomotionLayer()
        {
            if (_newtonComponent == null || _timeAction == null)
            {
                return;
            }
            // The left and right curves are passed in _footCurves order, matching the slots that
            // ParseCsvData fills.
            _newtonComponent.CopyFootLocksCurves(_timeAction, true, false, _footCurves[0], _footCurves[1]);

            var footGaitAnalyzerComponent = _newtonComponent.footGaitAnalyzerComponent;

            // Builds the property paths of each foot analyzer's isLocked value, left first, so the
            // matching curves can be fetched from the time action.
            var isLockedPaths = new[]
            {
                _newtonComponent.animatableComponent.GetPathForPropertyInComponent(footGaitAnalyzerComponent.LeftFootAnalyzer, "isLocked"),
                _newtonComponent.animatableComponent.GetPathForPropertyInComponent(footGaitAnalyzerComponent.RightFootAnalyzer, "isLocked"),
            };

            var leftFloatCurve = _timeAction.GetFCurve("*MainTarget*", isLockedPaths[0].ToString()) as Entities.Animation.AnimXCurves.FloatCurve;
            var rightFloatCurve = _timeAction.GetFCurve("*MainTarget*", isLockedPaths[1].ToString()) as Entities.Animation.AnimXCurves.FloatCurve;

            // Raises a change request at time zero on both isLocked curves, marking the copied
            // data as changed from the start of the clip.
            leftFloatCurve.RaiseChangeRequested(EntityTypes.TimeLong.zero);
            rightFloatCurve.RaiseChangeRequested(EntityTypes.TimeLong.zero);
        }
    }
}
