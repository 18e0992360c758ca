/*
 * Exercises the studio's popup panels against a booted runtime, reading their exposed texts and
 * flags and the analytics events that UiTestBase collects in Tracked. ErrorPopupPanel acts as a
 * shared queue: static AddAwakeException and ShowMessage calls feed a panel made by View.Create,
 * and CloseFloatingPanel advances to the next queued error. Other panels report their failures
 * into that box by error code. The confirmation, generic, text-input, firmware, update and terms
 * panels are each opened, driven through their own methods or simulated keys, and checked for what
 * they show and what they run. Shared statics, devices and the update server are reset in finally
 * blocks or at the end of a test.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Assets.Studio2.Scripts.UI.Elements;
using Assets.Studio2.Scripts.UI.Popups;
using DeviceLibrary.Models;
using GarmeDor.models;
using GarmeDor.models.auth;
using Jalvorix.Configuration;
using Stubs.DeviceService;
using Stubs.UpdateServer;
using GarmeDor;
using Jalvorix.Smartsuit.Studio;
using Studio2.Scripts.Exceptions;
using Studio2.Scripts.UI.Elements;
using Studio2.Scripts.UI.MessageBox;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;
using Xunit;

namespace Studio.Tests.UI
{
    public class PopupsTests : UiTestBase
    {
        /// <summary>
        /// Closing moves the box from the awake failure to the login failure. The second identical
        /// login report appears as repeat number 1 rather than as a new entry, and the calibration
        /// failure comes next.
        /// </summary>
        [Fact]
        public async Task Error_box_queues_failures_counts_repeats_and_its_buttons_link_help_and_copy_the_trace()
        {
            await Boot();
            ErrorPopupPanel.AddAwakeException(ErrorCode.STUDIO_RUNTIME, new Exception("No settings"));
            var box = View.Create<ErrorPopupPanel>();
            Assert.Equal("Jalvorix Studio failed to initialize", box.ErrorTitle);
            ErrorPopupPanel.ShowMessage(ErrorCode.LOGIN_FAILED, new InvalidOperationException("Wrong password"));
            ErrorPopupPanel.ShowMessage(ErrorCode.LOGIN_FAILED, new InvalidOperationException("Wrong password"));
            ErrorPopupPanel.ShowMessage(new ErrorCodeException(ErrorCode.CALIBRATION_FAILED, new Exception("Actor moved")));

            box.CloseFloatingPanel();
            Assert.Equal(("Failed to login", "Wrong password", "1"), (box.ErrorTitle, box.ErrorDescription, box.MessageRepeatNumber));
            // The shown error has a log file, named by the box, under the runtime's error log
            // path.
            Assert.True(File.Exists(Path.Combine(StudioRuntimeUnity.ErrorLogFilePath, box.ErrorLogFileName)));
            Assert.Equal("Contact support", box.ErrorPopupButtonText);
            // The press is tracked with the help link in error_url, which is read back from the
            // latest event of that name.
            box.ErrorPopupButtonPressed();
            Assert.Equal("https://go.vendor.example/report_a_bug", (string)LastTracked("error_popup_button_pressed")["error_url"]);

            box.CloseFloatingPanel();
            Assert.True(box.IsVisible);
            Assert.Equal(("Failed to calibrate Actor", "Actor moved", "Learn more"), (box.ErrorTitle, box.ErrorDescription, box.ErrorPopupButtonText));
            // The copied stack trace begins with the exception's type name and message. UiTestBase
            // clears the clipboard when the test is disposed.
            box.CopyStacktraceToClipboard();
            Assert.StartsWith("System.Exception: Actor moved", UnityEngine.GUIUtility.systemCopyBuffer);
            Assert.Equal(4, Tracked.FindAll(e => e.event_name == "error_popup_shown").Count);
            // Closing the last queued error hides the box and clears its title.
            box.CloseFloatingPanel();
            Assert.False(box.IsVisible);
            Assert.Null(box.ErrorTitle);
            // Opening the log file also tracks a button press, which makes two in all.
            box.OpenErrorLogFile();
            Assert.Equal(2, Tracked.FindAll(e => e.event_name == "error_popup_button_pressed").Count);

            // Another code with the same inner message gets its own title, and the same Learn more
            // button.
            ErrorPopupPanel.ShowMessage(ErrorCode.MULTI_ACTOR_CALIBRATION_FAILED, new Exception("Actor moved"));
            Assert.Equal(("Failed to calibrate multiple Actors", "Learn more"), (box.ErrorTitle, box.ErrorPopupButtonText));
            box.CloseFloatingPanel();

            // A failure reported off the main thread reaches the queue (and the box's listeners) on the main thread.
            var threads = new HashSet<int>();
            box.onValueChanged += (_, _) => threads.Add(Environment.CurrentManagedThreadId);
            // Real threading is switched on and AsyncThread is initialised on the test thread. A
            // ShowMessage from the Task.Run worker is therefore only delivered on the next tick.
            // The flag is restored before the asserts.
            AsyncThread.ForceRunOnSameThreadForDebugging = false;
            AsyncThread.Initialize();
            Task.Run(() => ErrorPopupPanel.ShowMessage(ErrorCode.LOGIN_FAILED, new Exception("Offline"))).Wait();
            UnityEngine.PlayerLoop.Tick();
            AsyncThread.ForceRunOnSameThreadForDebugging = true;
            Assert.Equal("Failed to login", box.ErrorTitle);
            // The handler saw only the test thread's id, so the change was raised on the main
            // thread and never on the worker.
            Assert.Equal(new[] { Environment.CurrentManagedThreadId }, threads);
        }

        /// <summary>
        /// Enter confirms once; the second Enter finds the dialog closed and runs nothing. A
        /// confirm action that throws an insufficient-role ApiException closes the dialog and puts
        /// the role error in the box.
        /// </summary>
        [Fact]
        public async Task Enter_confirms_the_dialog_and_a_refused_role_shows_its_own_error()
        {
            await Boot();
            var box = View.Create<ErrorPopupPanel>();
            var dialog = View.Create<ConfirmationDialogPanel>();
            int deleted = 0;
            // cannotUndo appends the cannot-undo sentence to the description.
            dialog.SetValuesAndOpen("Delete scene", "Scene S will be deleted.", async () => deleted++, ErrorCode.DELETE_SCENE_FAILED, cannotUndo: true);
            Assert.EndsWith("You cannot undo this action.", dialog.Description);
            Press(Key.Enter);
            Assert.Equal(1, deleted);
            Assert.False(dialog.IsVisible);
            Press(Key.Enter);
            Assert.Equal(1, deleted);

            dialog.SetValuesAndOpen("Delete scene", "", () => throw new ApiException("no", ApiException.ApiResult.InsufficientRole), ErrorCode.DELETE_SCENE_FAILED);
            dialog.OnConfirm();
            Assert.False(dialog.IsVisible);
            Assert.Equal("Your team role cannot perform this action", box.ErrorTitle);
        }

        /// <summary>
        /// The update-available popup has a single action. Its press is tracked under the popup's
        /// lowercase id, and invoking the absent secondary action throws InvalidOperationException.
        /// </summary>
        [Fact]
        public async Task Generic_popup_shows_its_texts_and_runs_and_tracks_its_only_button()
        {
            await Boot();
            var popup = View.Create<GenericFloatingPanel>();

            FloatingPanel.OpenGenericPopup(GenericPopups.STUDIO_UPDATE_AVAILABLE);
            Assert.Equal("You're running an older version of Jalvorix Studio", popup.TitleText);
            Assert.Equal(("Download Jalvorix Studio", false), (popup.PrimaryActionText, popup.HasSecondaryAction));
            popup.InvokePrimaryAction();

            Assert.Equal("studio_update_available", (string)LastTracked("generic_popup_button_clicked")["popup"]);
            Assert.Throws<InvalidOperationException>(popup.InvokeSecondaryAction);
        }

        /// <summary>
        /// A whitespace-only value counts as empty and disables confirm. A valid value reaches the
        /// callback once and closes the prompt. A callback that throws ErrorCodeException sends its
        /// code to the error box.
        /// </summary>
        [Fact]
        public async Task Text_prompt_refuses_an_empty_name_and_a_failing_rename_shows_the_actions_error()
        {
            await Boot();
            var box = View.Create<ErrorPopupPanel>();
            var prompt = View.Create<GenericStringInputFloatingPanel>();
            var names = new List<string>();
            FloatingPanel.OpenGenericStringInputPopup(new GenericStringInputFieldPanelData("Rename take", names.Add, initialValue: "Take 1"));
            prompt.OnInputFieldValueChanged(" ");
            Assert.Equal(("Field cannot be empty", false), (prompt.ErrorMessageText, prompt.CanConfirm));
            prompt.OnInputFieldValueChanged("Take 2");
            Assert.True(prompt.CanConfirm);
            prompt.InvokeConfirmAction();
            Assert.Equal(new[] { "Take 2" }, names);
            Assert.False(prompt.IsVisible);

            FloatingPanel.OpenGenericStringInputPopup(new GenericStringInputFieldPanelData("Rename device", _ => throw new ErrorCodeException(ErrorCode.DEVICE_RENAME_FAILED)));
            prompt.InvokeConfirmAction();
            Assert.Equal("Failed to update the device name", box.ErrorTitle);
        }

        [Fact]
        public async Task A_usb_device_with_newer_firmware_prompts_once_per_device()
        {
            Directory.CreateDirectory(Path.Combine(DataPath, "Firmware"));
            foreach (var part in new[] { "hub", "sensor" }) File.WriteAllBytes(Path.Combine(DataPath, "Firmware", $"Suit_{part}_1.3.0.0.bin"), new byte[1]);
            await Boot();
            View.Create<Assets.Studio2.Scripts.Views.DeviceManagerView.DeviceManagerFloatingPanel>();
            var prompt = View.Create<FirmwareUpdateNotificationPanel>();
            var suit = new SimulatedDevice(SimulatedDeviceKind.Suit, "suit-" + Guid.NewGuid().ToString("N"), "Suit", 0x01020000, 0x01020000) { OverUsb = true, OverWiFi = true };
            try
            {
                DeviceService.Instance.Connect(suit);
                Assert.True(prompt.IsVisible);
                Assert.Equal(("New hub firmware: v1.3.0.0", true), (prompt.NewHubVersionText, prompt.IsUSBConnected));
                prompt.CloseFloatingPanel();
                DeviceService.Instance.Disconnect(suit.DeviceId);
                DeviceService.Instance.Connect(suit);
                Assert.False(prompt.IsVisible);
            }
            finally { DeviceService.Instance.Disconnect(suit.DeviceId); }
        }

        /// <summary>
        /// A second TryShowPanel with the same version in the same session stays hidden, and only
        /// one shown event is tracked.
        /// </summary>
        [Fact]
        public async Task Coil_pro_firmware_hint_shows_once_a_session()
        {
            await Boot();
            var hint = View.Create<CoilProPotentialFirmwareUpdatePanel>();

            hint.TryShowPanel(FirmwareVersion.Parse("2.1.0.0"), StudioRuntimeUnity.mixPanelTrackingManager);
            Assert.Equal("Latest firmware: v2.1.0.0", hint.LatestFirmwareVersionText);
            hint.CloseFloatingPanel();
            hint.TryShowPanel(FirmwareVersion.Parse("2.1.0.0"), StudioRuntimeUnity.mixPanelTrackingManager);
            Assert.False(hint.IsVisible);
            Assert.Single(Tracked, e => e.event_name == "coil_pro_potential_firmware_update_panel_shown");
        }

        /// <summary>
        /// A local update server publishes 2.2 as a recommended update, and the manager starts at
        /// 2.0 against its URL. The failed update is polled every 50 ms, up to 100 times or 5 s,
        /// before the error is checked. Closing marks 2.2 as skipped but not 2.5. The finally block
        /// clears the manager's static Instance by reflection and disposes the server.
        /// </summary>
        [Fact]
        public async Task Update_panel_shows_the_offered_version_a_failed_update_shows_the_error_and_closing_skips_the_version()
        {
            var server = new UpdateServerStandIn();
            server.Publish("STUDIO", "LocalHost", new Version(2, 2), "UpdateRecommended", "Feature", "New panel", new byte[1]);
            await Boot();
            var box = View.Create<ErrorPopupPanel>();
            var updates = View.Create<StudioUpdateManager>();
            // Points the updater at the local server's URL and leaves version checks enabled.
            SettingsManager.AddJson($"{{\"StudioUpdater\":{{\"Url\":\"{server.BaseUrl}\",\"DisableVersionChecks\":false}}}}");
            await updates.Initialize(SettingsManager.Current, new Version(2, 0), RmpUserPlatform.STUDIO, AuthEnvironment.LocalHost, StudioRuntimeUnity.mixPanelTrackingManager);
            var panel = View.Create<StudioUpdatePanel>();
            try
            {
                panel.OpenFloatingPanel();
                Assert.Equal(("2.2", true), (panel.NewStudioVersion, panel.ShowRecommendedUpdate));
                panel.UpdateStudio(); // the offered package is no archive
                for (int i = 0; i < 100 && panel.IsUpdating; i++) await Task.Delay(50);

                Assert.Equal("Jalvorix Studio update failed", box.ErrorTitle);
                Assert.True(panel.CanClose);
                panel.CloseFloatingPanel();
                var checks = StudioRuntimeUnity.playerPrefs.StudioVersionChecks;
                Assert.Equal((true, false), (checks.WasVersionSkipped(new Version(2, 2)), checks.WasVersionSkipped(new Version(2, 5))));
            }
            finally { typeof(StudioUpdateManager).GetProperty("Instance").SetValue(null, null); server.Dispose(); }
        }

        /// <summary>
        /// A ScrollRect's vertical position is 1 at the top and 0 at the bottom, so 0.5 leaves
        /// accept disabled and 0 enables it.
        /// </summary>
        [Fact]
        public async Task Terms_can_be_accepted_only_after_scrolling_to_the_end()
        {
            await Boot();
            var terms = View.Create<AcceptTermsOfUsePopupPanel>();
            int accepted = 0;
            terms.AcceptTermsOfUseRequested += (_, _) => accepted++;
            var scroll = terms.GetComponentInChildren<ScrollRect>(true);
            terms.OpenFloatingPanel();

            scroll.onValueChanged.Invoke(new Vector2(0, 0.5f));
            Assert.False(terms.CanAcceptTermsOfUse);
            scroll.onValueChanged.Invoke(new Vector2(0, 0));
            Assert.True(terms.CanAcceptTermsOfUse);
            // Accepting raises the event exactly once and closes the panel.
            terms.AcceptTermsOfUseRequest();
            Assert.Equal(1, accepted);
            Assert.False(terms.IsVisible);
        }
    }
}
