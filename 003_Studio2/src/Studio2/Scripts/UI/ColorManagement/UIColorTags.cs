/*
 * Defines UI color slots: each labelled member pairs a fixed integer with a slash-separated
 * InspectorName label that Unity shows instead of the C# name. Unity serializes enum fields by
 * their integer, so the number assigned to a member, not its position or name, is what a saved
 * scene, prefab or asset keeps. Values are banded by hundreds: General 0–13, Text 100–111, Panels
 * 200–207, Components and Buttons sharing the 300s, Icons 400–411, Signal 500–512, Action 600–604,
 * Special 700–704 and Input Devices 800–815. The final eight members have no label and reuse
 * existing values as extra names.
 */
using UnityEngine;

namespace Studio2.Scripts.UI.ColorManagement
{
    /// <summary>
    /// An ENUM of Tags that link to UITheme SOs, so we can have the same color reference across different UI Gameobjects,
    /// from as many Studio2 core scripts as possible. Currently using a hacky implementation for listing these for the Unity editor.
    /// Had some issues naming entries with '/' character iteratively (readability).
    /// </summary>
    public enum UIColorTags
    {
        // GENERAL:
        [InspectorName("General/Unselected Background/Normal")]             UnselectedBackground = 0,
        /// <summary>
        /// This member sits second in the list yet holds 13, the highest General value. Moving
        /// declarations around therefore changes nothing a saved asset depends on; only editing the
        /// number does.
        /// </summary>
        [InspectorName("General/Unselected Background/Hover")]              UnselectedBackgroundHover = 13,
        /// <summary>
        /// Every value from 0 through 13 is taken in this band, so a new General entry needs 14 or
        /// another number no member holds. Reusing a taken number compiles silently and only makes
        /// the new name an alias of the existing slot.
        /// </summary>
        [InspectorName("General/Selected/Background")]                      SelectedBackground = 1,
        /// <summary>
        /// The selected-background variants hold 5 (Hover), 7 (Disabled), 12 (Related) and 11
        /// (Parent), so none of them can be reached by adding a fixed step to SelectedBackground's
        /// 1.
        /// </summary>
        [InspectorName("General/Selected/Background Hover")]                SelectedBackgroundHover = 5,
        [InspectorName("General/Selected/Background Disabled")]             SelectedBackgroundDisabled = 7,
        [InspectorName("General/Selected/Background Related")]              SelectedBackgroundRelated = 12,
        [InspectorName("General/Selected/Background Parent")]              SelectedBackgroundParent = 11,
        /// <summary>
        /// The selected foreground states, 3, 6 and 8, interleave with the background states above
        /// rather than forming their own run.
        /// </summary>
        [InspectorName("General/Selected/Foreground")]                      SelectedForeground = 3,
        [InspectorName("General/Selected/Foreground Hover")]                SelectedForegroundHover = 6,
        [InspectorName("General/Selected/Foreground Disabled")]             SelectedForegroundDisabled = 8,
        /// <summary>
        /// Commercial Foreground is 9, while its Background entries are 2 and 10; the shared
        /// submenu comes only from the label path and does not depend on the numbers.
        /// </summary>
        [InspectorName("General/Commercial/Foreground")]                    CommercialForeground = 9,
        [InspectorName("General/Commercial/Background")]                    CommercialBackground = 2,
        [InspectorName("General/Commercial/Background Disabled")]           CommercialBackgroundDisabled = 10,
        [InspectorName("General/Pure White for Tint")]                      PureWhiteForTint = 4,

        // TEXT:
        // Title:
        [InspectorName("Text/Title Text")]                                  TextTitle = 109,
        // Primary:
        [InspectorName("Text/Primary Text/Normal")]                         PrimaryTextNormal = 100,
        /// <summary>
        /// The primary text states Normal, Hover, Click and Selected run from 100 to 103 in that
        /// order. The Semi-transparent and Dark entries below hold 110 and 111, past the secondary
        /// range, TextDisabled and TextTitle.
        /// </summary>
        [InspectorName("Text/Primary Text/Hover")]                          PrimaryTextHover = 101,
        [InspectorName("Text/Primary Text/Click")]                          PrimaryTextClick = 102,
        [InspectorName("Text/Primary Text/Selected")]                       PrimaryTextSelected = 103,
        [InspectorName("Text/Primary Text/Normal Semi-transparent")]        PrimaryTextNormalSemitransparent = 110,
        [InspectorName("Text/Primary Text/Dark")]                           PrimaryTextDark = 111,
        // Secondary:
        [InspectorName("Text/Secondary Text/Normal")]                       SecondaryTextNormal = 104,
        /// <summary>
        /// Secondary text repeats the primary order at 104–107, so within these two runs each state
        /// is its base plus 0, 1, 2 or 3; for example, Click is 102 and 106.
        /// </summary>
        [InspectorName("Text/Secondary Text/Hover")]                        SecondaryTextHover = 105,
        [InspectorName("Text/Secondary Text/Click")]                        SecondaryTextClick = 106,
        [InspectorName("Text/Secondary Text/Selected")]                     SecondaryTextSelected = 107,
        /// <summary>
        /// One disabled text slot, 108, serves both styles, and its label sits directly under Text
        /// rather than inside either style's submenu. With it, every value from 100 to 111 is in
        /// use.
        /// </summary>
        [InspectorName("Text/Disabled Text")]                               TextDisabled = 108,

        // PANELS:
        [InspectorName("Panels/Primary Panel Background")]                  PrimaryPanelBg = 200,
        /// <summary>
        /// Panels fill 200–207 completely, so the next free number in this band is 208.
        /// </summary>
        [InspectorName("Panels/Primary Panel Background Disabled")]         PrimaryPanelBgDisabled = 201,
        [InspectorName("Panels/Secondary Panel Background")]                SecondaryPanelBg = 202,
        [InspectorName("Panels/Secondary Panel Background Disabled")]       SecondaryPanelBgDisabled = 203,
        [InspectorName("Panels/Panel Divider")]                             PanelsDivider = 204,
        [InspectorName("Panels/Panel Outline")]                             PanelOutline = 206,
        [InspectorName("Panels/Tooltip & Context Menu Background")]         TooltipContextMenuBg = 205,
        [InspectorName("Panels/Tooltip & Context Menu Outline")]            TooltipContextMenuBgOutline = 207,

        // COMPONENTS:
        // Inputs:
        [InspectorName("Components/Input Field/Field Background")]                        InputFieldBg = 300,
        /// <summary>
        /// The input field's outline states are scattered: Normal is 390, Hover is 301, and Click,
        /// Selected and Disabled are 328–330. As a result, neighbouring numbers in the 300s belong
        /// to unrelated components.
        /// </summary>
        [InspectorName("Components/Input Field/Field Outline Normal")]                    InputFieldOutlineNormal = 390,
        [InspectorName("Components/Input Field/Field Outline Hover")]                     InputFieldOutlineHover = 301,
        [InspectorName("Components/Input Field/Field Outline Click")]                     InputFieldOutlineClick = 328,
        [InspectorName("Components/Input Field/Field Outline Selected")]                  InputFieldOutlineSelected = 329,
        [InspectorName("Components/Input Field/Field Outline Disabled")]                  InputFieldOutlineDisabled = 330,
        /// <summary>
        /// Field text and placeholder hold 314 and 315, directly before the checkbox run that
        /// starts at 316.
        /// </summary>
        [InspectorName("Components/Input Field/Field Text")]                              InputFieldText = 314,
        [InspectorName("Components/Input Field/Field Text Placeholder")]                  InputFieldTextPlaceholder = 315,
        /// <summary>
        /// The value label, 391, sits between the outline's 390 and the dashboard tile run starting
        /// at 392.
        /// </summary>
        [InspectorName("Components/Input Field/Field Value Label")]                       InputFieldValueLabel = 391,
        // Dropdown:
        [InspectorName("Components/Dropdown/Dropdown Foldout Background")]               DropdownFoldoutBackground = 339,
        [InspectorName("Components/Dropdown/Dropdown Foldout Outline")]                   DropdownFoldoutOutline = 338,
        // Checkbox:
        [InspectorName("Components/Checkbox/Checkbox Background Normal")]                CheckboxBackgroundNormal = 316,
        /// <summary>
        /// Checkbox states follow the common Normal, Hover, Click, Selected, Disabled order at
        /// 316–320, and the checkmark follows at 321.
        /// </summary>
        [InspectorName("Components/Checkbox/Checkbox Background Hover")]                 CheckboxBackgroundHover = 317,
        [InspectorName("Components/Checkbox/Checkbox Background Click")]                 CheckboxBackgroundClick = 318,
        [InspectorName("Components/Checkbox/Checkbox Background Selected")]              CheckboxBackgroundSelected = 319,
        [InspectorName("Components/Checkbox/Checkbox Background Disabled")]              CheckboxBackgroundDisabled = 320,
        [InspectorName("Components/Checkbox/Checkbox Checkmark")]                         CheckboxCheckmark = 321,
        // Slider:
        [InspectorName("Components/Progress Bar + Slider/Background")]                    SliderBackground = 340,
        /// <summary>
        /// A single label path covers both progress bars and sliders, so both pick from the same
        /// 340–346 values. The filled background is 341 and the handle states run from 342 to 346.
        /// </summary>
        [InspectorName("Components/Progress Bar + Slider/Background Filled")]             SliderBackgroundFilled = 341,
        [InspectorName("Components/Progress Bar + Slider/Handle Normal")]                 SliderHandleNormal = 342,
        [InspectorName("Components/Progress Bar + Slider/Handle Hover")]                  SliderHandleHover = 343,
        [InspectorName("Components/Progress Bar + Slider/Handle Click")]                  SliderHandleClick = 344,
        [InspectorName("Components/Progress Bar + Slider/Handle Selected")]               SliderHandleSelected = 345,
        [InspectorName("Components/Progress Bar + Slider/Handle Disabled")]               SliderHandleDisabled = 346,
        // Scrollbar:
        [InspectorName("Components/Scrollbar/Scrollbar Background")]                      ScrollbarBackground = 322,
        /// <summary>
        /// Scrollbar handle states 323–327 follow the same five-state order as the slider handle
        /// (342–346), the searchbar background (347–351) and the dashboard tile (392–396).
        /// </summary>
        [InspectorName("Components/Scrollbar/Scrollbar Handle Normal")]                   ScrollbarHandleNormal = 323,
        [InspectorName("Components/Scrollbar/Scrollbar Handle Hover")]                    ScrollbarHandleHover = 324,
        [InspectorName("Components/Scrollbar/Scrollbar Handle Click")]                    ScrollbarHandleClick = 325,
        [InspectorName("Components/Scrollbar/Scrollbar Handle Selected")]                 ScrollbarHandleSelected = 326,
        [InspectorName("Components/Scrollbar/Scrollbar Handle Disabled")]                 ScrollbarHandleDisabled = 327,
        // Timeline
        [InspectorName("Components/Timeline/Foot Locks Background")]                      FootLocksBg = 368,
        // Searchbar:
        [InspectorName("Components/Searchbar/Searchbar Background Normal")]               SearchbarBackgroundNormal = 347,
        [InspectorName("Components/Searchbar/Searchbar Background Hover")]                SearchbarBackgroundHover = 348,
        [InspectorName("Components/Searchbar/Searchbar Background Click")]                SearchbarBackgroundClick = 349,
        [InspectorName("Components/Searchbar/Searchbar Background Selected")]             SearchbarBackgroundSelected = 350,
        [InspectorName("Components/Searchbar/Searchbar Background Disabled")]             SearchbarBackgroundDisabled = 351,
        /// <summary>
        /// Searchbar text and placeholder, 352 and 353, end the run that begins at 347; the link
        /// button continues from 354.
        /// </summary>
        [InspectorName("Components/Searchbar/Searchbar Text")]                            SearchbarText = 352,
        [InspectorName("Components/Searchbar/Searchbar Text Placeholder")]                SearchbarTextPlaceholder = 353,
        // Tags:
        [InspectorName("Components/Tags/Generic Tag Dark")]                               DarkTag = 371,
        /// <summary>
        /// The two generic tags take 371 and 372; 373 belongs to IconButtonIconHover in the Buttons
        /// group.
        /// </summary>
        [InspectorName("Components/Tags/Generic Tag Light")]                              LightTag = 372,
        // Dashboard Tile:
        [InspectorName("Components/Dashboard Tile/Normal")]                               DashboardTileImageNormal = 392,
        [InspectorName("Components/Dashboard Tile/Hover")]                                DashboardTileImageHover = 393,
        [InspectorName("Components/Dashboard Tile/Click")]                                DashboardTileImageClick = 394,
        [InspectorName("Components/Dashboard Tile/Selected")]                             DashboardTileImageSelected = 395,
        /// <summary>
        /// No member holds 369, 370, 374, 375 or 383–389, and 396 is the highest value in the 300s.
        /// Because the two groups share one range, a new Components or Buttons entry must avoid
        /// every number already used here by either group.
        /// </summary>
        [InspectorName("Components/Dashboard Tile/Disabled")]                             DashboardTileImageDisabled = 396,
        
        // BUTTONS:
        // Primary Filled:
        [InspectorName("Buttons/Primary Button/Normal")]                                  PrimaryButtonNormal = 302,
        /// <summary>
        /// Primary button states run from 302 to 306 with text at 307. Its disabled text sits at
        /// 331 because 308 onward is held by the secondary button.
        /// </summary>
        [InspectorName("Buttons/Primary Button/Hover")]                                   PrimaryButtonHover = 303,
        [InspectorName("Buttons/Primary Button/Click")]                                   PrimaryButtonClick = 304,
        [InspectorName("Buttons/Primary Button/Selected")]                                PrimaryButtonSelected = 305,
        [InspectorName("Buttons/Primary Button/Disabled")]                                PrimaryButtonDisabled = 306,
        [InspectorName("Buttons/Primary Button/Text")]                                    PrimaryButtonText = 307,
        [InspectorName("Buttons/Primary Button/Text Disabled")]                           PrimaryButtonTextDisabled = 331,
        // Secondary Filled:
        [InspectorName("Buttons/Secondary Button/Normal")]                                SecondaryButtonNormal = 308,
        [InspectorName("Buttons/Secondary Button/Hover")]                                 SecondaryButtonHover = 309,
        [InspectorName("Buttons/Secondary Button/Click")]                                 SecondaryButtonClick = 310,
        [InspectorName("Buttons/Secondary Button/Selected")]                              SecondaryButtonSelected = 311,
        [InspectorName("Buttons/Secondary Button/Disabled")]                              SecondaryButtonDisabled = 312,
        [InspectorName("Buttons/Secondary Button/Text")]                                  SecondaryButtonText = 313,
        /// <summary>
        /// Secondary disabled text, 332, follows the primary's 331 rather than its own run at
        /// 308–313.
        /// </summary>
        [InspectorName("Buttons/Secondary Button/Text Disabled")]                         SecondaryButtonTextDisabled = 332,
        // Caution Filled:
        [InspectorName("Buttons/Caution Button/Normal")]                                  CautionButtonNormal = 376,
        /// <summary>
        /// Caution buttons use one unbroken run of seven values, 376 through 382. They follow the
        /// same Normal to Text Disabled order that the Brand Bright button uses at 361–367.
        /// </summary>
        [InspectorName("Buttons/Caution Button/Hover")]                                   CautionButtonHover = 377,
        [InspectorName("Buttons/Caution Button/Click")]                                   CautionButtonClick = 378,
        [InspectorName("Buttons/Caution Button/Selected")]                                CautionButtonSelected = 379,
        [InspectorName("Buttons/Caution Button/Disabled")]                                CautionButtonDisabled = 380,
        [InspectorName("Buttons/Caution Button/Text")]                                    CautionButtonText = 381,
        [InspectorName("Buttons/Caution Button/Text Disabled")]                           CautionButtonTextDisabled = 382,
        // Icon Button:
        [InspectorName("Buttons/Icon Button/Background Normal")]                          IconButtonNormal = 333,
        /// <summary>
        /// Icon button backgrounds occupy 333–337, while its icon tags are spread out: Normal is
        /// 359, Hover is 373 and Disabled is 360.
        /// </summary>
        [InspectorName("Buttons/Icon Button/Background Hover")]                           IconButtonHover = 334,
        [InspectorName("Buttons/Icon Button/Background Click")]                           IconButtonClick = 335,
        [InspectorName("Buttons/Icon Button/Background Selected")]                        IconButtonSelected = 336,
        [InspectorName("Buttons/Icon Button/Background Disabled")]                        IconButtonDisabled = 337,
        [InspectorName("Buttons/Icon Button/Icon")]                                       IconButtonIcon = 359,
        [InspectorName("Buttons/Icon Button/Icon Hover")]                                 IconButtonIconHover = 373,
        [InspectorName("Buttons/Icon Button/Icon Disabled")]                              IconButtonIconDisabled = 360,
        // Link Button:
        [InspectorName("Buttons/Link Button/Normal")]                                     LinkButtonNormal = 354,
        /// <summary>
        /// The link button states, 354–358, have no text or disabled-text tags of their own.
        /// </summary>
        [InspectorName("Buttons/Link Button/Hover")]                                      LinkButtonHover = 355,
        [InspectorName("Buttons/Link Button/Click")]                                      LinkButtonClick = 356,
        [InspectorName("Buttons/Link Button/Selected")]                                   LinkButtonSelected = 357,
        [InspectorName("Buttons/Link Button/Disabled")]                                   LinkButtonDisabled = 358,
        // Brand Bright Filled:
        [InspectorName("Buttons/Brand Button Bright/Normal")]                             BrandButtonBrightNormal = 361,
        [InspectorName("Buttons/Brand Button Bright/Hover")]                              BrandButtonBrightHover = 362,
        [InspectorName("Buttons/Brand Button Bright/Click")]                              BrandButtonBrightClick = 363,
        [InspectorName("Buttons/Brand Button Bright/Selected")]                           BrandButtonBrightSelected = 364,
        [InspectorName("Buttons/Brand Button Bright/Disabled")]                           BrandButtonBrightDisabled = 365,
        [InspectorName("Buttons/Brand Button Bright/Text")]                               BrandButtonBrightText = 366,
        [InspectorName("Buttons/Brand Button Bright/Text Disabled")]                      BrandButtonTextBrightDisabled = 367,
        
        // ICONS:
        [InspectorName("Icons/Title Icon/Normal")]                                        TitleIcon = 411,
        /// <summary>
        /// TitleIconNormalSemitransparent holds 410 and TitleIcon holds 411, both above the Dark
        /// run, so every value in the Icons band 400–411 is used.
        /// </summary>
        [InspectorName("Icons/Title Icon/Normal Semi-transparent")]                       TitleIconNormalSemitransparent = 410,
        // Primary:
        [InspectorName("Icons/Primary Icon/Normal")]                                      PrimaryIconNormal = 400,
        /// <summary>
        /// The primary icon states, Normal through Disabled, sit at 400–404.
        /// </summary>
        [InspectorName("Icons/Primary Icon/Hover")]                                       PrimaryIconHover = 401,
        [InspectorName("Icons/Primary Icon/Click")]                                       PrimaryIconClick = 402,
        [InspectorName("Icons/Primary Icon/Selected")]                                    PrimaryIconSelected = 403,
        [InspectorName("Icons/Primary Icon/Disabled")]                                    IconDisabled = 404,
        // Dark:
        [InspectorName("Icons/Dark Icon/Normal")]                                         DarkIconNormal = 405,
        /// <summary>
        /// Dark icons repeat the primary order five higher, so within these runs a dark state is
        /// its primary counterpart plus 5; for example, Hover is 401 and 406.
        /// </summary>
        [InspectorName("Icons/Dark Icon/Hover")]                                          DarkIconHover = 406,
        [InspectorName("Icons/Dark Icon/Click")]                                          DarkIconClick = 407,
        [InspectorName("Icons/Dark Icon/Selected")]                                       DarkIconSelected = 408,
        [InspectorName("Icons/Dark Icon/Disabled")]                                       DarkIconDisabled = 409,
        
        // SIGNAL:
        [InspectorName("Signal/Info Primary")]                                            SignalInfoPrimary = 500,
        /// <summary>
        /// Each signal kind has Primary, Secondary and Background at consecutive values, and the
        /// kinds start every 3: Info 500, Success 503, Warning 506, Error 509. Warning Background
        /// is therefore 506 + 2 = 508.
        /// </summary>
        [InspectorName("Signal/Info Secondary")]                                          SignalInfoSecondary = 501,
        [InspectorName("Signal/Info Background")]                                         SignalInfoBg = 502,
        [InspectorName("Signal/Success Primary")]                                         SignalSuccessPrimary = 503,
        [InspectorName("Signal/Success Secondary")]                                       SignalSuccessSecondary = 504,
        [InspectorName("Signal/Success Background")]                                      SignalSuccessBg = 505,
        [InspectorName("Signal/Warning Primary")]                                         SignalWarningPrimary = 506,
        [InspectorName("Signal/Warning Secondary")]                                       SignalWarningSecondary = 507,
        [InspectorName("Signal/Warning Background")]                                      SignalWarningBg = 508,
        [InspectorName("Signal/Error Primary")]                                           SignalErrorPrimary = 509,
        [InspectorName("Signal/Error Secondary")]                                         SignalErrorSecondary = 510,
        [InspectorName("Signal/Error Background")]                                        SignalErrorBg = 511,
        /// <summary>
        /// SignalNone, 512, is the last Signal value and comes after all twelve kind-specific
        /// entries.
        /// </summary>
        [InspectorName("Signal/None")]                                                    SignalNone = 512,
        
        // ACTION:
        [InspectorName("Action/Record Button Normal")]                                    RecordButtonNormal = 600,
        /// <summary>
        /// The record button states, 600–604, use the same Normal, Hover, Click, Selected, Disabled
        /// order as the other five-state runs.
        /// </summary>
        [InspectorName("Action/Record Button Hover")]                                     RecordButtonHover = 601,
        [InspectorName("Action/Record Button Click")]                                     RecordButtonClick = 602,
        [InspectorName("Action/Record Button Selected")]                                  RecordButtonSelected = 603,
        [InspectorName("Action/Record Button Disabled")]                                  RecordButtonDisabled = 604,
        
        // SPECIAL:
        [InspectorName("Special/Isolation Mode")]                                         IsolationMode = 700,
        [InspectorName("Special/Close Button Background")]                                CloseButtonBackground = 701,
        /// <summary>
        /// The transform axes are consecutive, so Y is X + 1 (703) and Z is X + 2 (704).
        /// </summary>
        [InspectorName("Special/Transform/X")]                                            TransformX = 702,
        [InspectorName("Special/Transform/Y")]                                            TransformY = 703,
        [InspectorName("Special/Transform/Z")]                                            TransformZ = 704,
        
        // INPUT DEVICES:
        [InspectorName("Input Devices/Connection/USB")]                                   InputDeviceConnectionUSB = 800,
        [InspectorName("Input Devices/Connection/WiFi")]                                  InputDeviceConnectionWifi = 801,
        /// <summary>
        /// Connection and pairing each get two values: USB is 800 and WiFi 801, Paired is 802 and
        /// Unpaired 803.
        /// </summary>
        [InspectorName("Input Devices/Pairing/Paired")]                                   InputDevicePaired = 802,
        [InspectorName("Input Devices/Pairing/Unpaired")]                                 InputDeviceUnpaired = 803,
        [InspectorName("Input Devices/Status/Connected")]                                 InputDeviceStatusConnected = 804,
        /// <summary>
        /// Each device status has a foreground value and a background value one higher: Connected
        /// 804/805, Disconnected 806/807, Error 808/809, Initializing 810/811 and Update Available
        /// 812/813.
        /// </summary>
        [InspectorName("Input Devices/Status/Connected Bg")]                              InputDeviceStatusConnectedBg = 805,
        [InspectorName("Input Devices/Status/Disconnected")]                              InputDeviceStatusDisconnected = 806,
        [InspectorName("Input Devices/Status/Disconnected Bg")]                           InputDeviceStatusDisconnectedBg = 807,
        [InspectorName("Input Devices/Status/Error")]                                     InputDeviceStatusError = 808,
        [InspectorName("Input Devices/Status/Error Bg")]                                  InputDeviceStatusErrorBg = 809,
        [InspectorName("Input Devices/Status/Initializing")]                              InputDeviceStatusInitializing = 810,
        [InspectorName("Input Devices/Status/Initializing Bg")]                           InputDeviceStatusInitializingBg = 811,
        [InspectorName("Input Devices/Status/Update Available")]                          InputDeviceStatusUpdateAvailable = 812,
        [InspectorName("Input Devices/Status/Update Available Bg")]                       InputDeviceStatusUpdateAvailableBg = 813,
        /// <summary>
        /// The coil capture space entries, 814 and 815, are the highest values in the enum.
        /// </summary>
        [InspectorName("Input Devices/Coil Capture Space/Connected")]                     CoilCaptureSpaceConnected = 814,
        [InspectorName("Input Devices/Coil Capture Space/Disconnected")]                  CoilCaptureSpaceDisconnected = 815,
        /// <summary>
        /// Members from here on have no InspectorName and take another member's value, so they add
        /// names, not slots. A field set to CoilConnectedEffectivePrimary stores 814, exactly as
        /// CoilCaptureSpaceConnected does, and changing the target's number moves the alias with
        /// it.
        /// </summary>
        CoilConnectedEffectivePrimary = CoilCaptureSpaceConnected,
        CoilConnectedInefectivePrimary = CoilCaptureSpaceDisconnected,
        /// <summary>
        /// The connecting aliases map to the Initializing pair, 810 and 811, so any value equal to
        /// one also equals the other.
        /// </summary>
        InputDeviceStatusConnecting = InputDeviceStatusInitializing,
        InputDeviceStatusConnectingBackground = InputDeviceStatusInitializingBg,
        /// <summary>
        /// Because an alias and its target share one value, a switch cannot list both as case
        /// labels, and Enum.ToString on 804 or 806 may return either name.
        /// </summary>
        DeviceDiagnosticConnected = InputDeviceStatusConnected,
        DeviceDiagnosticDisconnected = InputDeviceStatusDisconnected,
        /// <summary>
        /// These two refer to Text values, 103 and 100, even though they are declared after the
        /// Input Devices band; an alias takes its target's number whatever its position.
        /// </summary>
        RENAME_DEVICE_ENABLED = PrimaryTextSelected,
        DEVICE_INFO_TEXT_COLOR = PrimaryTextNormal,
    }
}
