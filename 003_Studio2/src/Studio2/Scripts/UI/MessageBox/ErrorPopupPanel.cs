/*
 * Builds and shows error popups one at a time. Callers pass an error code and exception, or a
 * prebuilt message record, to static entry points. These resolve display text from a code-keyed
 * table, or from the device library's error info for USB command failures, and snapshot the
 * current log files under a timestamped name. Each message is handed to the main thread and queued
 * on the single registered panel instance. The front of the queue opens only while the panel is
 * hidden, and closing the panel moves on to the next one. Errors recorded before the panel starts
 * are held in a static buffer and replayed in Start. Bound properties derive the title, code,
 * description, guidelines and button text from the message on screen, with defaults as fallback.
 * The panel's buttons open help pages or logs and copy the exception, and each press is reported
 * to the tracking manager.
 */
using DeviceLibrary.Exceptions;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Assets.Studio2.Scripts.Managers;
using Assets.Studio2.Scripts.UI;
using Assets.Studio2.Scripts.Views.SceneView.UI;
using Entities.Abstractions.Helper.IO;
using Entities.Extensions;
using Entities.Persistence.Notifications;
using Serilog;
using Studio2.Scripts.DependencyInjection;
using Studio2.Scripts.Exceptions;
using Studio2.Scripts.Managers;
using Studio2.Scripts.Utilities;
using StudioRuntimes.Presets;
using Object = UnityEngine.Object;
using GUIUtility = UnityEngine.GUIUtility;

namespace Studio2.Scripts.UI.MessageBox
{
    public class ErrorPopupPanel : Jalvorix.Smartsuit.Studio.PopupFloatingPanelSerializedProperty
    {
        /// <summary>
        /// Last fallback in GetErrorDescription, used when neither the message entry nor the
        /// exception's innermost message has non-blank text.
        /// </summary>
        private const string DEFAULT_ERROR_DESCRIPTION = "Something went wrong.";
        /// <summary>
        /// Returned by GetErrorGuidelines whenever the message entry has no non-blank guidelines,
        /// which includes every USB-derived message, since those never set guidelines.
        /// </summary>
        private const string DEFAULT_ERROR_GUIDELINES = "Please try again, restart Studio or contact support. Remember to provide the error logfile.";
        private const string DEFAULT_ERROR_GUIDELINES_CALIBRATION = "Please try again and ensure the required calibration states are retained throughout the calibration.";

        /// <summary>
        /// Static because errors can be recorded before any panel instance exists; Start replays
        /// and then clears it.
        /// </summary>
        private static readonly List<ErrorMessageData> s_errorsInAwake = new();
        /// <summary>
        /// FIFO of messages waiting to open; index 0 is shown next, and the message currently on
        /// screen has already been removed from it.
        /// </summary>
        private readonly List<ErrorMessageData> _messagesToShow = new();

        /// <summary>
        /// Set in Awake and used by every static entry point, so ShowMessage needs a panel that has
        /// already run Awake; if several panels awake, the last one receives all messages.
        /// </summary>
        private static ErrorPopupPanel s_instance;

        /// <summary>
        /// Code-to-text table consulted by GetErrorMessage, which takes the first entry in list
        /// order whose ErrorCode matches. Fields an entry leaves unset fall back at display time:
        /// description to the exception message or default, guidelines to the default.
        /// </summary>
        private static readonly List<ErrorMessage> s_errorList = new List<ErrorMessage>
        {
            new()
            {
                // UNKNOWN code entry, the only one here pointing at the help centre home article.
                ErrorTitle = "Unknown error",
                ErrorCode = MessageBox.ErrorCode.UNKNOWN,
                HelpArticle = HelpArticles.HELP_CENTER_HOME
            },
            new()
            {
                ErrorTitle = "Jalvorix Studio failed to initialize",
                ErrorCode = MessageBox.ErrorCode.STUDIO_RUNTIME
            },
            new()
            {
                ErrorTitle = "User data failed to load",
                ErrorCode = MessageBox.ErrorCode.PLAYER_PREFS_DESERIALIZATION_FAILED,
                ErrorDescription = "Your local user data and settings could not be loaded.",
                ErrorGuidelines = "All values have been reset to default.",
                ShowHelpButton = false
            },
            new()
            {
                ErrorTitle = "Jalvorix Studio update failed",
                ErrorCode = MessageBox.ErrorCode.STUDIO_UPDATE_FAILED
            },
            new()
            {
                ErrorTitle = "Failed to login",
                ErrorCode = MessageBox.ErrorCode.LOGIN_FAILED
            },
            new()
            {
                ErrorTitle = "Failed to load team",
                ErrorCode = MessageBox.ErrorCode.LOADING_TEAM_FAILED
            },
            new()
            {
                ErrorTitle = "Failed to load scene",
                ErrorCode = MessageBox.ErrorCode.LOADING_SCENE_FAILED
            },
            new()
            {
                ErrorTitle = "Failed to add actor from preset",
                ErrorCode = MessageBox.ErrorCode.SCENE_ADD_ACTOR_FAILED
            },
            new()
            {
                ErrorTitle = "Failed to set actor as clip target",
                ErrorCode = MessageBox.ErrorCode.SET_CLIP_ACTOR_TARGET_FAILED
            },
            new()
            {
                ErrorTitle = "Failed to start recording",
                ErrorCode = MessageBox.ErrorCode.RECORDING_START_FAILED
            },
            new()
            {
                ErrorTitle = "Failed to process recorded clip",
                ErrorCode = MessageBox.ErrorCode.RECORDING_STOP_FAILED
            },
            new()
            {
                ErrorTitle = "Failed to create folder",
                ErrorCode = MessageBox.ErrorCode.CREATE_CLIP_FOLDER_FAILED
            },
            new()
            {
                ErrorTitle = "Failed to delete scene asset",
                ErrorCode = MessageBox.ErrorCode.DELETE_SCENE_ASSET_FAILED
            },
            new()
            {
                ErrorTitle = "Failed to delete clip",
                ErrorCode = MessageBox.ErrorCode.DELETE_SCENE_ASSET_FAILED
            },
            new()
            {
                ErrorTitle = "Failed to delete asset component",
                ErrorCode = MessageBox.ErrorCode.DELETE_ASSET_COMPONENT_FAILED
            },
            new()
            {
                ErrorTitle = "Failed to delete clip folder ",
                ErrorCode = MessageBox.ErrorCode.DELETE_CLIP_FOLDER_FAILED
            },
            new()
            {
                ErrorTitle = "Failed to pair body input device",
                ErrorCode = MessageBox.ErrorCode.PAIR_BODY_TO_ACTOR_FAILED
            },
            new()
            {
                ErrorTitle = "Failed to pair hand input device",
                ErrorCode = MessageBox.ErrorCode.PAIR_HAND_TO_ACTOR_FAILED
            },
            new()
            {
                ErrorTitle = "Failed to pair face input device",
                ErrorCode = MessageBox.ErrorCode.PAIR_FACE_TO_ACTOR_FAILED
            },
            new()
            {
                ErrorTitle = "Failed to retarget Actor to Character",
                ErrorCode = MessageBox.ErrorCode.RETARGET_ACTOR_FAILED
            },
            new()
            {
                ErrorTitle = "Failed to move clip to folder",
                ErrorCode = MessageBox.ErrorCode.MOVE_CLIP_TO_FOLDER_FAILED
            },
            new()
            {
                ErrorTitle = "Asset could not be rendered",
                ErrorCode = MessageBox.ErrorCode.ASSET_FAILED_TO_RENDER
            },
            new()
            {
                ErrorTitle = "Failed to edit Actor profile",
                ErrorCode = MessageBox.ErrorCode.SCENE_EDIT_ACTOR_FAILED
            },
            new()
            {
                ErrorTitle = "Failed to calibrate Actor",
                ErrorCode = MessageBox.ErrorCode.CALIBRATION_FAILED,
                ErrorGuidelines = "Please try again and ensure the required calibration states are retained throughout the calibration.",
                HelpArticle = HelpArticles.CALIBRATION_GUIDE
            },
            new()
            {
                ErrorTitle = "Failed to calibrate multiple Actors",
                ErrorCode = MessageBox.ErrorCode.MULTI_ACTOR_CALIBRATION_FAILED,
                ErrorGuidelines = "Please try again and ensure the required calibration states are retained throughout the calibration.",
                HelpArticle = HelpArticles.CALIBRATION_GUIDE
            },
            new()
            {
                ErrorTitle = "Calibration not allowed",
                ErrorCode = MessageBox.ErrorCode.CALIBRATION_NOT_ALLOWED,
                ErrorGuidelines = "Please try again and ensure the required calibration states are retained throughout the calibration.",
                HelpArticle = HelpArticles.CALIBRATION_GUIDE
            },
            new()
            {
                ErrorTitle = "Actor calibration not allowed",
                ErrorCode = MessageBox.ErrorCode.CALIBRATION_NOT_ALLOWED_FOR_ACTOR,
                ErrorGuidelines = "Please try again and ensure the required calibration states are retained throughout the calibration.",
                HelpArticle = HelpArticles.CALIBRATION_GUIDE
            },
            new()
            {
                ErrorTitle = "Coil Pro calibration not allowed",
                ErrorCode = MessageBox.ErrorCode.COIL_PRO_CALIBRATION_NOT_ALLOWED_FOR_ACTOR,
                ErrorGuidelines = "Please try again and ensure the required calibration states are retained throughout the calibration.",
                HelpArticle = HelpArticles.COIL_PRO_CALIBRATION_GUIDE
            },
            new()
            {
                ErrorTitle = "No live devices to calibrate",
                ErrorCode = MessageBox.ErrorCode.CALIBRATION_NO_DEVICE_SET,
                ErrorGuidelines = "Please try again and ensure the required calibration states are retained throughout the calibration.",
                HelpArticle = HelpArticles.CALIBRATION_GUIDE
            },
            new()
            {
                ErrorTitle = "Failed to create " + StudioPresetType.Actor.GetDescription() + " preset",
                ErrorCode = MessageBox.ErrorCode.CREATE_ACTOR_PRESET_FAILED
            },
            new()
            {
                ErrorTitle = "Failed to update " + StudioPresetType.Actor.GetDescription() + " preset",
                ErrorCode = MessageBox.ErrorCode.UPDATE_ACTOR_PRESET_FAILED
            },
            new()
            {
                ErrorTitle = "Failed to delete " + StudioPresetType.Actor.GetDescription() + " preset",
                ErrorCode = MessageBox.ErrorCode.DELETE_ACTOR_PRESET_FAILED
            },
            new()
            {
                ErrorTitle = "Failed to create " + StudioPresetType.ExportOptions.GetDescription() + " preset",
                ErrorCode = MessageBox.ErrorCode.CREATE_EXPORT_OPTIONS_PRESET_FAILED
            },
            new()
            {
                ErrorTitle = "Failed to update " + StudioPresetType.ExportOptions.GetDescription() + " preset",
                ErrorCode = MessageBox.ErrorCode.UPDATE_EXPORT_OPTIONS_PRESET_FAILED
            },
            new()
            {
                ErrorTitle = "Failed to delete " + StudioPresetType.ExportOptions.GetDescription() + " preset",
                ErrorCode = MessageBox.ErrorCode.DELETE_EXPORT_OPTIONS_PRESET_FAILED
            },
            new()
            {
                ErrorTitle = "Failed to create " + StudioPresetType.FaceFilters.GetDescription() + " preset",
                ErrorCode = MessageBox.ErrorCode.CREATE_FACE_FILTERS_PRESET_FAILED
            },
            new()
            {
                ErrorTitle = "Failed to update " + StudioPresetType.FaceFilters.GetDescription() + " preset",
                ErrorCode = MessageBox.ErrorCode.UPDATE_FACE_FILTERS_PRESET_FAILED
            },
            new()
            {
                ErrorTitle = "Failed to delete " + StudioPresetType.FaceFilters.GetDescription() + " preset",
                ErrorCode = MessageBox.ErrorCode.DELETE_FACE_FILTERS_PRESET_FAILED
            },
            new()
            {
                ErrorTitle = "Failed to export clips",
                ErrorCode = MessageBox.ErrorCode.EXPORT_CLIPS_FAILED
            },
            new()
            {
                ErrorTitle = "Failed to save file",
                ErrorCode = MessageBox.ErrorCode.EXPORT_CLIPS_FAILED_IO_EXCEPTION
            },
            new()
            {
                ErrorTitle = "Failed to create scene",
                ErrorCode = MessageBox.ErrorCode.CREATE_SCENE_FAILED
            },
            new()
            {
                ErrorTitle = "Failed to create project",
                ErrorCode = MessageBox.ErrorCode.CREATE_PROJECT_FAILED
            },
            new()
            {
                ErrorTitle = "Failed to update scene",
                ErrorCode = MessageBox.ErrorCode.UPDATE_SCENE_FAILED
            },
            new()
            {
                ErrorTitle = "Failed to update project",
                ErrorCode = MessageBox.ErrorCode.UPDATE_PROJECT_FAILED
            },
            new()
            {
                ErrorTitle = "Failed to delete scene",
                ErrorCode = MessageBox.ErrorCode.DELETE_SCENE_FAILED
            },
            new()
            {
                ErrorTitle = "Failed to delete project",
                ErrorCode = MessageBox.ErrorCode.DELETE_PROJECT_FAILED
            },
            new()
            {
                ErrorTitle = "Failed to copy sample scene",
                ErrorCode = MessageBox.ErrorCode.COPY_SAMPLE_SCENE_FAILED
            },
            new()
            {
                ErrorTitle = "Your team role cannot perform this action",
                ErrorCode = MessageBox.ErrorCode.INSUFFICIENT_ROLE
            },
            new()
            {
                ErrorTitle = "Failed to copy scene",
                ErrorCode = MessageBox.ErrorCode.COPY_SCENE_FAILED
            },
            new()
            {
                ErrorTitle = "Failed to create or update",
                ErrorCode = MessageBox.ErrorCode.CREATE_UPDATE_ASSET_FAILED
            },
            new()
            {
                ErrorTitle = "Failed to search",
                ErrorCode = MessageBox.ErrorCode.MOTION_LIBRARY_SEARCH_FAILED
            },
            new()
            {
                ErrorTitle = "Failed to update cart",
                ErrorCode = MessageBox.ErrorCode.MOTION_LIBRARY_UPDATE_CART_FAILED
            },
            new()
            {
                ErrorTitle = "Failed to empty cart",
                ErrorCode = MessageBox.ErrorCode.MOTION_LIBRARY_EMPTY_CART_FAILED
            },
            new()
            {
                ErrorTitle = "Failed to checkout cart",
                ErrorCode = MessageBox.ErrorCode.MOTION_LIBRARY_CHECKOUT_CART_FAILED,
            },
            new()
            {
                ErrorTitle = "Failed to download",
                ErrorCode = MessageBox.ErrorCode.MOTION_LIBRARY_DOWNLOAD_FBX_ASSET_FAILED
            },
            new()
            {
                ErrorTitle = "Failed to initialize",
                ErrorCode = MessageBox.ErrorCode.MOTION_LIBRARY_INITIALIZE_FAILED
            },
            new()
            {
                ErrorTitle = "Failed to search for Category",
                ErrorCode = MessageBox.ErrorCode.MOTION_LIBRARY_CATEGORY_SEARCH_FAILED
            },
            new()
            {
                ErrorTitle = "Failed to search for Publisher",
                ErrorCode = MessageBox.ErrorCode.MOTION_LIBRARY_PUBLISHER_SEARCH_FAILED
            },
            new()
            {
                ErrorTitle = "Failed to apply filter",
                ErrorCode = MessageBox.ErrorCode.MOTION_LIBRARY_FACETED_FILTER_TOGGLE_FAILED
            },
            new()
            {
                ErrorTitle = "Failed to search",
                ErrorCode = MessageBox.ErrorCode.MOTION_LIBRARY_CATEGORY_SEARCH_FAILED
            },
            new()
            {
                ErrorTitle = "Failed to generate log file",
                ErrorCode = MessageBox.ErrorCode.DEVICE_GENERATE_LOGFILE_FAILED
            },
            new()
            {
                ErrorTitle = "Failed to install firmware",
                ErrorCode = MessageBox.ErrorCode.DEVICE_FIRMWARE_UPDATE_FAILED
            },
            new()
            {
                ErrorTitle = "Firmware update not allowed",
                ErrorCode = MessageBox.ErrorCode.DEVICE_FIRMWARE_UPDATE_NOT_ALLOWED
            },
            new()
            {
                ErrorTitle = "Failed to update the device name",
                ErrorCode = MessageBox.ErrorCode.DEVICE_RENAME_FAILED
            },
            new()
            {
                ErrorTitle = "Failed to toggle Boost Mode",
                ErrorCode = MessageBox.ErrorCode.DEVICE_BOOST_MODE_TOGGLED_FAILED
            },
            new()
            {
                ErrorTitle = "Failed to scan for WiFi networks",
                ErrorCode = MessageBox.ErrorCode.DEVICE_WIFI_NETWORKS_SCAN_FAILED
            },
            new()
            {
                ErrorTitle = "Failed to apply WiFi settings",
                ErrorCode = MessageBox.ErrorCode.DEVICE_WIFI_APPLY_SETTINGS_FAILED
            },
            new()
            {
                ErrorTitle = "Failed to retrieve firmware data",
                ErrorCode = MessageBox.ErrorCode.DEVICE_FIRMWARE_DATA_LOAD_FAILED
            },
            new()
            {
                ErrorTitle = "Failed to set sensors to bootloader mode",
                ErrorCode = MessageBox.ErrorCode.DEVICE_SET_SENSORS_TO_BOOT_FAILED
            },
            new()
            {
                ErrorTitle = "Failed to connect to app",
                ErrorCode = MessageBox.ErrorCode.DEVICE_APP_PAIR_FAILED
            },
            new()
            {
                ErrorTitle = "Failed to disconnect from app",
                ErrorCode = MessageBox.ErrorCode.DEVICE_APP_UNPAIR_FAILED
            },
            new()
            {
                ErrorTitle = "Device firmware check failed",
                ErrorCode = MessageBox.ErrorCode.DEVICE_FIRMWARE_CHECK_FAILED
            },
            new()
            {
                ErrorTitle = "Could not find device firmware files",
                ErrorCode = MessageBox.ErrorCode.DEVICE_FIRMWARE_FILE_NOT_FOUND
            },
            new()
            {
                ErrorTitle = "USB device error",
                ErrorCode = MessageBox.ErrorCode.DEVICE_USB_ERROR
            },
            new()
            {
                ErrorTitle = "Automatic Wi-Fi connect failed",
                ErrorCode = MessageBox.ErrorCode.DEVICE_WIFI_AUTOMATIC_CONNECT_FAILED,
                ErrorDescription = "Your device could not establish a Wi-Fi connection to this computer using the provided network name and password.",
                ErrorGuidelines = "Try use advanced settings to connect manually."
            },
            new()
            {
                ErrorTitle = "Device IP could be set",
                ErrorCode = MessageBox.ErrorCode.DEVICE_WIFI_AUTO_ASSIGN_DEVICE_IP_FAILED
            },
            new()
            {
                ErrorTitle = "Not available on current subscription plan",
                ErrorCode = MessageBox.ErrorCode.ENTITLEMENT_MISSING
            },
            new()
            {
                ErrorTitle = "Failed to activate Face Capture trial",
                ErrorCode = MessageBox.ErrorCode.FACE_CAPTURE_TRIAL_ACTIVATION_FAILED
            },
            new()
            {
                ErrorTitle = "Drag'n'drop action failed",
                ErrorCode = MessageBox.ErrorCode.DRAG_AND_DROP_FAILED
            },
            new()
            {
                ErrorTitle = "Failed to submit input field",
                ErrorCode = MessageBox.ErrorCode.INPUT_FIELD_SUBMIT_FAILED
            }
        };
        
        /// <summary>
        /// Identity through which the floating panel base class registers and opens this panel.
        /// </summary>
        public override Jalvorix.Smartsuit.Studio.FloatingPanelIdentity Identity => Jalvorix.Smartsuit.Studio.FloatingPanelIdentity.MESSAGE_BOX;

        /// <summary>
        /// Exception.StackTrace is null for an exception that was created but never thrown, so such
        /// errors hide the stack trace container.
        /// </summary>
        public bool ShowStacktraceContainer => !string.IsNullOrWhiteSpace(ErrorStacktrace);

        /// <summary>
        /// Reset to false in OnPanelClose so every newly opened message starts collapsed.
        /// </summary>
        public bool StacktraceExpanded { get; private set; }

        public bool HasStacktrace => !string.IsNullOrWhiteSpace(ErrorStacktrace);

        /// <summary>
        /// The comparison with true turns the null case (no message on screen) into false.
        /// </summary>
        public bool ShowHelpButton => _messageShown?.ErrorMessage.ShowHelpButton == true;

        /// <summary>
        /// These read-only strings all return null while no message is shown, since each one goes
        /// through _messageShown.
        /// </summary>
        public string ErrorTitle => _messageShown?.ErrorMessage.ErrorTitle;
        public string ErrorCode => GetErrorCodeText();
        public string ErrorDescription => GetErrorDescription();
        public string ErrorGuidelines => GetErrorGuidelines();
        /// <summary>
        /// Stack trace of the exception as stored in the message data; for an ErrorCodeException
        /// that is its inner exception when one exists.
        /// </summary>
        public string ErrorStacktrace => _messageShown?.Exception?.StackTrace;
        public string ErrorLogFileName => _messageShown?.LogfileName;
        /// <summary>
        /// Empty until a message has repeated; UpdateMessageCounter writes the count as text.
        /// </summary>
        public string MessageRepeatNumber { get; private set; } = "";

        /// <summary>
        /// Uses the same TryGetHelpUrl check as ErrorPopupButtonPressed, so the label always
        /// matches where the button leads.
        /// </summary>
        public string ErrorPopupButtonText { get
        {
            return  TryGetHelpUrl(out string _) ? "Learn more" : "Contact support";
        }
        }

        /// <summary>
        /// Message on screen, or null between a close and the next show; EnqueueMessage compares
        /// incoming codes against it to merge repeats.
        /// </summary>
        private ErrorMessageData _messageShown;

        /// <summary>
        /// Also reached from the static ShowMessage through s_instance, so tracking likewise needs
        /// the panel to exist.
        /// </summary>
        [StudioInject(StudioInjectionKey.IMixPanelTrackingManager)]
        private readonly IStudioMixPanelTrackingManager _mixPanelTrackingManager;

        /// <summary>
        /// Created in Awake with this panel as Unity context; UpdateMessageBox swaps the context
        /// per message.
        /// </summary>
        private ILogger _logger;

        protected override void Awake()
        {
            base.Awake();
            // Registration happens here rather than in Start, so other objects' Start code can
            // already route errors to the panel; anything earlier must use AddAwakeException.
            s_instance = this;
            _logger = Entities.Abstractions.Helper.Logger.GetLogger<ErrorPopupPanel>().WithUnityContext(this);
        }

        protected override void Start()
        {
            base.Start();
            // Each buffered error goes through the full ShowMessage path, so it is tracked now,
            // not when it was recorded; the first becomes visible and the rest queue behind it.
            foreach (var msg in s_errorsInAwake)
            {
                ShowMessage(msg);
            }

            // Emptied after replay so the same messages are not shown again.
            s_errorsInAwake.Clear();
        }

        protected override void OnPanelClose()
        {
            base.OnPanelClose();

            // Collapsing the stack trace here keeps the expanded state from leaking into the next
            // message.
            StacktraceExpanded = false;

            // Only a close that ended a displayed message advances the queue. _messageShown is
            // cleared first so that a later error with the same code is queued as a new popup
            // instead of being counted against the closed one.
            if (_messageShown != null)
            {
                _messageShown = null;
                // Opens the next queued message, if any, provided the panel is no longer visible.
                ShowNextAvailableMessage();
            }
        }

        /// <summary>
        /// Error code and metadata come from the wrapper, while the inner exception, when present,
        /// supplies the stack trace and the description fallback, so the root cause is what the
        /// user sees.
        /// </summary>
        public static void ShowMessage(ErrorCodeException exception, Object obj = null)
        {
            ShowMessage(exception.errorCode, exception.InnerException ?? exception, obj, exception.metadata);
        }

        /// <summary>
        /// Convenience overload: builds the message data, including a log snapshot, then queues it.
        /// </summary>
        public static void ShowMessage(ErrorCode errorCode, Exception exception, Object obj = null, Dictionary<string, object> metadata = null)
        {
            ShowMessage(GenerateErrorMessageData(errorCode, exception, obj, metadata));
        }

        /// <summary>
        /// Also used by AddAwakeException, so the log snapshot is taken when the error is recorded,
        /// not when it is finally displayed. RepeatedTimes starts at 0, which UpdateMessageCounter
        /// renders as an empty counter.
        /// </summary>
        public static ErrorMessageData GenerateErrorMessageData(ErrorCode errorCode, Exception exception, Object obj = null, Dictionary<string, object> metadata = null)
        {
            // Runs for every generated message, including repeats that EnqueueMessage later merges
            // into a counter, so each call copies the log files (or reuses a copy from the same
            // second).
            var logFileName = CopyErrorLogFile();
            var message = GetErrorMessage(errorCode, exception);

            // An exception's HelpLink is used only when the table or USB info supplied no URL; a
            // HelpArticle on the entry still takes precedence later in TryGetHelpUrl.
            if (string.IsNullOrWhiteSpace(message.Url))
            {
                if(!string.IsNullOrWhiteSpace(exception?.HelpLink))
                {
                    // Fallback support for exceptions which supply a help link
                    message.Url = exception.HelpLink;
                }
            }

            return new ErrorMessageData
            {
                ErrorMessage = message,
                RepeatedTimes = 0,
                Exception = exception,
                LogfileName = logFileName,
                Object = obj,
                Metadata = metadata
            };
        }
        
        /// <summary>
        /// Accepts prebuilt data, so callers can generate a message once and show it later.
        /// </summary>
        public static void ShowMessage(ErrorMessageData messageData)
        {
            // Queue changes and opening the panel touch Unity UI, so they are posted to the main
            // thread; this method may return before the popup is queued.
            AsyncThread.RunOnMainThread(() =>
            {
                s_instance.EnqueueMessage(messageData);
                s_instance.ShowNextAvailableMessage();
            });

            // Tracking runs on the caller's thread for every call, including duplicates merged
            // into a repeat counter, so the event count can exceed the number of popups.
            s_instance._mixPanelTrackingManager.TrackNewErrorMessage(messageData.ErrorMessage, messageData.Exception, messageData.Metadata);
            // USB command failures send an extra event carrying the device-level exception in
            // addition to the generic error event.
            if(messageData.Exception is USBCommandException usbCommandException)
            {
                s_instance._mixPanelTrackingManager.TrackUSBCommandError(usbCommandException);
            }
        }

        /// <summary>
        /// For errors raised before the panel's Start; nothing is shown or tracked until Start
        /// drains the buffer.
        /// </summary>
        public static void AddAwakeException(ErrorCode errorCode, Exception exception)
        {
            s_errorsInAwake.Add(GenerateErrorMessageData(errorCode, exception));
        }

        /// <summary>
        /// Resolves display text for a code, preferring device-supplied info for USB command
        /// exceptions over the static table.
        /// </summary>
        private static ErrorMessage GetErrorMessage(ErrorCode errorCode, Exception exception)
        {
            // A USB failure gets a fresh message built from the device library's info. The
            // caller's code is kept for the code label, with the device code appended, and title,
            // description and URL come from the device info.
            if (exception is USBCommandException usbCommandException)
            {
                var info = DeviceLibrary.USBErrorCodes.GetErrorInfo(usbCommandException.resultCode, usbCommandException.errorCodeType);

                return new ErrorMessage
                {
                    ErrorCode = errorCode,
                    UsbResultCode = info.errorCode,
                    ErrorTitle = info.title,
                    ErrorDescription = info.description,
                    Url = info.url,
                };
            }

            // Plain table lookup by the caller's code; if the code has no entry, Find returns
            // null.
            return s_errorList.Find(x => x.ErrorCode == errorCode);
        }

        /// <summary>
        /// Queues a message or merges it as a repeat, so a burst of identical errors produces one
        /// popup with a count.
        /// </summary>
        private void EnqueueMessage(ErrorMessageData newMessage)
        {
            // Contains relies on whatever equality ErrorMessageData defines, while the increment
            // below targets the first queued entry with the same ErrorCode.
            if(_messagesToShow.Contains(newMessage))
            {
                // The repeat is recorded on the queued entry, so its counter appears as soon as
                // that entry opens.
                var idx = _messagesToShow.FindIndex(x => x.ErrorMessage.ErrorCode == newMessage.ErrorMessage.ErrorCode);
                _messagesToShow[idx].RepeatedTimes++;
            }
            else if(_messageShown != null && newMessage.ErrorMessage.ErrorCode == _messageShown.ErrorMessage.ErrorCode)
            {
                // A repeat of the message on screen bumps its counter in place. For example, two
                // more errors with the shown code raise RepeatedTimes from 0 to 2 and the label
                // shows "2".
                _messageShown.RepeatedTimes++;
                UpdateMessageCounter(_messageShown.RepeatedTimes);
            }
            else
            {
                // Otherwise the message is appended, waiting behind any already queued.
                s_instance._messagesToShow.Add(newMessage);
            }

            // Notifies bindings even when only a counter changed, so the visible repeat number
            // refreshes.
            RaiseOnValueChanged();
        }

        /// <summary>
        /// Opens the front of the queue unless something is already on screen; called after each
        /// enqueue and after each close.
        /// </summary>
        private void ShowNextAvailableMessage()
        {
            // Nothing to show
            if(_messagesToShow.Count == 0)
            {
                return;
            }
            // While a popup is open, new messages wait; OnPanelClose calls back here to show them.
            if(IsVisible)
            {
                return;
            }

            // Taking index 0 keeps arrival order.
            _messageShown = _messagesToShow[0];
            _messagesToShow.RemoveAt(0);
            UpdateMessageBox(_messageShown);
        }

        private void UpdateMessageBox(ErrorMessageData message)
        {
            // The error is logged when it is displayed, not when it is queued, using the caller's
            // Unity object as log context, or the panel when none was passed.
            _logger.WithUnityContext(message.Object ?? this).Error(message.Exception, message.ErrorMessage.ErrorTitle);

            // Repeats gathered while the message waited in the queue show as soon as it opens.
            UpdateMessageCounter(message.RepeatedTimes);

            OpenFloatingPanel();
            RaiseOnValueChanged();
        }

        /// <summary>
        /// Turns the repeat count into label text: 0 gives an empty string, so no badge shows, and
        /// 3 gives "3".
        /// </summary>
        private void UpdateMessageCounter(int counter)
        {
            MessageRepeatNumber = counter > 0 ? counter.ToString() : ""; 
        }

        /// <summary>
        /// Flips the expanded state and notifies bindings; the state is reset again on close.
        /// </summary>
        public void ToggleStacktraceExpanded()
        {
            StacktraceExpanded = !StacktraceExpanded;

            RaiseOnValueChanged();
        }

        /// <summary>
        /// With a help URL, opens it and tracks "help_article"; otherwise opens the help centre
        /// new-request page and tracks "contact_support". The same URL is both tracked and opened.
        /// </summary>
        public void ErrorPopupButtonPressed()
        {
            bool hasUrl = TryGetHelpUrl(out var url);
            string interactionId = hasUrl ? "help_article" : "contact_support";
            string urlToTrack = hasUrl ? url : UiUtilities.GetUrl(HelpArticles.HELP_CENTER_NEW_REQUEST);
            
            // Uses the ErrorCode property text, so USB errors are tracked with their device code
            // appended.
            _mixPanelTrackingManager.TrackErrorMessageButtonPressed(ErrorCode, interactionId, urlToTrack);
            
            UrlHyperlink.OpenUrl(urlToTrack);
        }
        
        /// <summary>
        /// Opens the folder holding the logs, not the snapshot for this error.
        /// </summary>
        public void OpenErrorLogFileFolder()
        {
            _mixPanelTrackingManager.TrackErrorMessageButtonPressed(ErrorCode, "open_logfile_folder");
            // Creating the folder first means OpenFolder always gets an existing path, even before
            // any log has been written.
            Jalvorix.CrossPlatform.CreateFolderIfNotExist(StudioRuntimeUnity.LogFilePath);
            Jalvorix.CrossPlatform.OpenFolder(StudioRuntimeUnity.LogFilePath);
        }

        /// <summary>
        /// Opens the log snapshot recorded for the message on screen; without a message there is no
        /// file name, so the call is only logged.
        /// </summary>
        public void OpenErrorLogFile()
        {
            if (_messageShown == null)
            {
                _logger.Error("No message shown - no file specified to open");

                return;
            }

            _mixPanelTrackingManager.TrackErrorMessageButtonPressed(ErrorCode, "open_logfile");
            StudioRuntimeUnity.OpenErrorLogFile(_messageShown.LogfileName);
        }

        /// <summary>
        /// Copies exception.ToString(), which includes the type, message, inner exceptions and
        /// stack trace, not just the StackTrace text, then confirms with a notification.
        /// </summary>
        public void CopyStacktraceToClipboard()
        {
            _mixPanelTrackingManager.TrackErrorMessageButtonPressed(ErrorCode, "stacktrace");
            GUIUtility.systemCopyBuffer = NormalizeExceptionMessage(_messageShown.Exception);
            NotificationSystem.Log("Copied stacktrace to clipboard", NotificationType.Information);
        }
        
        /// <summary>
        /// In UTF-8 only U+0000 encodes to a zero byte and no multi-byte sequence contains one, so
        /// dropping zero bytes and decoding again removes exactly the NUL characters from the text.
        /// </summary>
        private string NormalizeExceptionMessage(Exception exception) => Encoding.UTF8.GetString(Encoding.UTF8.GetBytes(exception.ToString()).Where(x => x != 0).ToArray());

        /// <summary>
        /// Builds the code label. For example, a USB error whose ErrorCode is DEVICE_USB_ERROR and
        /// whose UsbResultCode is 12 gives "DEVICE_USB_ERROR (12)"; table entries keep a zero
        /// result code and show the enum name only.
        /// </summary>
        private string GetErrorCodeText()
        {
            if (_messageShown == null)
            {
                return null;
            }

            string errorCodeString = _messageShown.ErrorMessage.ErrorCode.ToString();

            if(_messageShown.ErrorMessage.UsbResultCode > 0)
            {
                errorCodeString = $"{errorCodeString} ({_messageShown.ErrorMessage.UsbResultCode.ToString()})";
            }
            
            return errorCodeString;
        }

        /// <summary>
        /// Fallback order: the entry's own description, then the message of the innermost exception
        /// (GetBaseException), then the default text; null only while nothing is shown.
        /// </summary>
        private string GetErrorDescription()
        {
            if (_messageShown == null)
            {
                return null;
            }

            if (!string.IsNullOrWhiteSpace(_messageShown.ErrorMessage.ErrorDescription))
            {
                return _messageShown.ErrorMessage.ErrorDescription;
            }

            if (!string.IsNullOrWhiteSpace(_messageShown.Exception?.GetBaseException().Message))
            {
                return _messageShown.Exception.GetBaseException().Message;
            }

            return DEFAULT_ERROR_DESCRIPTION;
        }

        /// <summary>
        /// Only two levels: the entry's guidelines, or the default text.
        /// </summary>
        private string GetErrorGuidelines()
        {
            if (_messageShown == null)
            {
                return null;
            }

            if (!string.IsNullOrWhiteSpace(_messageShown.ErrorMessage.ErrorGuidelines))
            {
                return _messageShown.ErrorMessage.ErrorGuidelines;
            }

            return DEFAULT_ERROR_GUIDELINES;
        }

        /// <summary>
        /// A HelpArticle on the entry wins over a plain Url, which may come from USB info or an
        /// exception's HelpLink. The method returns true only for a non-blank result and sets the
        /// out value to null when nothing is shown.
        /// </summary>
        private bool TryGetHelpUrl(out string errorUrl)
        {
            errorUrl = null;

            if (_messageShown == null)
            {
                return false;
            }

            if (_messageShown.ErrorMessage.HelpArticle != null)
            {
                errorUrl = UiUtilities.GetUrl(_messageShown.ErrorMessage.HelpArticle.Value);
            }
            else
            {
                errorUrl = _messageShown.ErrorMessage.Url;
            }

            return !string.IsNullOrWhiteSpace(errorUrl);
        }
        
        /// <summary>
        /// Snapshots every current Studio log file to the error-log location, naming each copy with
        /// the current local time to the second followed by the log's name. Returns the file name
        /// of the first copy, and null when there are no log files.
        /// </summary>
        private static string CopyErrorLogFile()
        {
            // With second resolution, two errors in the same second map to the same snapshot
            // names.
            string dateTimeFormatted = String.Format("{0:dd_MM_yyyy_HH_mm_ss}", DateTime.Now);
            string lastLogFile = null;
            
            foreach (var studioLogFile in StudioRuntimeUnity.StudioLogFiles)
            {
                var logFile = StudioRuntimeUnity.GetLogFileName(studioLogFile);
                var logFilePath = Path.Combine(StudioRuntimeUnity.LogFilePath, logFile);
                var newLogFileName = dateTimeFormatted + "_" + studioLogFile;
                var newLogFilePath = StudioRuntimeUnity.GetErrorLogFullPath(newLogFileName ?? "");
                
                // A snapshot from the same second is reused: the loop stops and returns that
                // existing path without copying the remaining files. File.Copy would otherwise
                // throw because the destination exists.
                if (IOHelper.FileExists(newLogFilePath))
                {
                    return newLogFilePath;
                }

                File.Copy(logFilePath, newLogFilePath);

                // Only the first copied file's name is kept, so the message points at the first
                // entry of StudioLogFiles.
                if (lastLogFile == null)
                {
                    lastLogFile = StudioRuntimeUnity.GetLogFileName(newLogFileName);
                }
            }

            return lastLogFile;
        }
    }
}
