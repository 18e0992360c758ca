using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.Controls;
using UnityEngine.InputSystem.Utilities;
using Assets.Studio2.Scripts.Managers;
using Assets.Studio2.Scripts.Views.HelpAndSupportView.KeyboardShortcuts;
using Studio2.CustomInspector;
using Studio2.Scripts.DependencyInjection;
using Studio2.Scripts.Managers.ShortcutsManager.DataStructures;
using TMPro;

namespace Studio2.Scripts.Managers.ShortcutsManager
{
    /// <summary>
    /// Singleton that reads keyboard and mouse each frame, turns presses, releases and holds into
    /// shortcut invocations through ShortcutsInvoker, and dispatches them to callbacks subscribed
    /// by action name. Only the active context and its parent chain are bound.
    /// </summary>
    public class ShortcutsManager : InjectableMonoBehaviour
    {
        [Header("Editor References")]
        [SerializeField] private ShortcutsPresetScriptableObject windowsShortcutsPreset;
        [SerializeField] private ShortcutsPresetScriptableObject macOsShortcutsPreset;
        
        public static ShortcutsManager instance { get; private set; }

        [SerializeField]
        private List<ShortcutCombination> registeredShortcuts = new();

        [HideInInspector] public bool addDummyShortcuts = true;

        private ShortcutsPresetScriptableObject currentOsShortcutsPreset;
        [SerializeField, ReadOnly] private ShortcutContextType currentContextType;
        public event EventHandler onShortcutContextChanged;

        private readonly List<KeysAndMouseActions> pressedKeysInLastFrame = new List<KeysAndMouseActions>();
        private readonly List<KeysAndMouseActions> heldKeysSinceLastFrame = new List<KeysAndMouseActions>();
        private readonly List<KeysAndMouseActions> releasedKeysInLastFrame = new List<KeysAndMouseActions>();
        
        private readonly Dictionary<string, Action> keyboardOnlyShortcutEvents = new Dictionary<string, Action>();
        private readonly Dictionary<string, Action<Vector2, Vector2>> mouseCombinationShortcutEvents = new Dictionary<string, Action<Vector2, Vector2>>();
        private readonly List<KeysAndMouseActions> keysThatOverrideTextInputSpecialCase = new List<KeysAndMouseActions> { KeysAndMouseActions.Escape };
        private string lastMouseActionLoggedToMixpanel = "";
        
        [Header("Held Keys Parameters")]
        [SerializeField] private float initialDelayForHeldShortcut = 0.5f;
        [SerializeField] private float recurringDelayForHeldShortcut = 0.01f;
        private float lastTimeHeldKeysFired;
        private bool initialHeldDelay = true;

        // -------  Cached Inputs
        private Keyboard keyboard;
        private ReadOnlyArray<KeyControl> cachedKeyboardAllKeys;
        private Mouse mouse;
        private Vector2Control mouseScrollControl;
        private Vector2Control mouseMovementControl;
        private ButtonControl mouseRightButtonControl;
        private ButtonControl mouseMiddleButtonControl;
        private ButtonControl mouseForwardButtonControl;
        private ButtonControl mouseBackButtonControl;
        // -------  
        private EventSystem currentEventSystem;
        private ShortcutsInvoker shortcutsInvoker;

        private GameObject currentlySelectedUiObject;
        private TMP_InputField currentlySelectedInputFieldComponent;

        [StudioInject(StudioInjectionKey.IMixPanelTrackingManager)]
        private IStudioMixPanelTrackingManager trackingManager;

        private Serilog.ILogger _logger;
        
        protected override void Awake()
        {
            base.Awake();
            
            _logger = Entities.Abstractions.Helper.Logger.GetLogger<ShortcutsManager>().WithUnityContext(this);
            
            // A duplicate destroys only this component, not its GameObject.
            if (instance != null && instance != this)
            {
                // Handle duplicated ShortcutsManager
                Destroy(this);
                return;
            }

            instance = this;
        }
        
        void Start()
        {
            // Every OS family other than Windows gets the macOS preset.
            ShortcutsPresetScriptableObject currentsShortcutsPreset =
                UnityEngine.SystemInfo.operatingSystemFamily == OperatingSystemFamily.Windows
                    ? windowsShortcutsPreset
                    : macOsShortcutsPreset;

            // Scroll and movement are handed to the invoker as special held actions. They have no
            // release and show up as pressed on every frame with a nonzero delta.
            HashSet<KeysAndMouseActions> specialHeldActions = new HashSet<KeysAndMouseActions>
            {
                KeysAndMouseActions.MouseScroll,
                KeysAndMouseActions.MouseMovement
            };
            
            InitializeInputsAndData(
                shortcutsInvoker: new ShortcutsInvoker(specialHeldActions), 
                readonlyOsShortcutsPreset: currentsShortcutsPreset, 
                currentEventSystem: EventSystem.current, 
                currentKeyboard: Keyboard.current,
                currentMouse: Mouse.current
                );
        }

        // Call Update to control if any of our keys are being pressed.
        void Update()
        {
            // Does nothing until InitializeInputsAndData has stored a keyboard.
            if (keyboard == null)
            {
                return;
            }
            
            // Pressed keys must be gathered before released ones. The press adds a key to
            // heldKeysSinceLastFrame and the release removes it, so a tap inside one frame leaves
            // nothing held.
            pressedKeysInLastFrame.Clear();
            
            CheckForPressedKeysInFrame(pressedKeysInLastFrame, cachedKeyboardAllKeys);

            releasedKeysInLastFrame.Clear();
            
            CheckForReleasedKeysInFrame(releasedKeysInLastFrame, cachedKeyboardAllKeys);
                
            if (pressedKeysInLastFrame.Count > 0)
            {
                // While a focused text field takes typing, the invoker's combination step is reset
                // and only override keys, Escape by default, reach the invoker.
                if (AreWeCurrentlyFocusedOnATextInput())
                {
                    shortcutsInvoker.currentCombinationStep = null;
                    // There is a subset of KeyAndMouseActions that over-ride the given text input field shortcuts and are instead triggered still
                    if (ContainsKeyThatOverridesTextInputSpecialCase(pressedKeysInLastFrame))
                    {
                        // FindAll returns a new list, so clearing pressedKeysInLastFrame next does
                        // not empty filteredList.
                        IEnumerable<KeysAndMouseActions> filteredList = pressedKeysInLastFrame.FindAll(c => keysThatOverrideTextInputSpecialCase.Contains(c));
                        
                        // Clear the list currently focused on a text input and any other keys should be heeded..
                        pressedKeysInLastFrame.Clear();
                        
                        pressedKeysInLastFrame.AddRange(filteredList);
                        
                        // Passes a copy, because this list is cleared and refilled every frame.
                        shortcutsInvoker.ProcessPressedKeys(pressedKeysInLastFrame.ToList());
                    }
                }
                else
                {
                    shortcutsInvoker.ProcessPressedKeys(pressedKeysInLastFrame.ToList());
                }
                
                // Any press or release restarts the hold-repeat timer with the longer initial
                // delay.
                lastTimeHeldKeysFired = Time.realtimeSinceStartup;
                initialHeldDelay = true;
            }
            
            if (releasedKeysInLastFrame.Count > 0)
            {
                shortcutsInvoker.ProcessReleasedKeys(releasedKeysInLastFrame.ToList());
                lastTimeHeldKeysFired = Time.realtimeSinceStartup;
                initialHeldDelay = true;
            }

            // Repeats fire only on frames with no new press or release. With the defaults, the
            // first repeat comes after 0.5 s and later ones every 0.01 s, so in practice about
            // once per frame.
            if (pressedKeysInLastFrame.Count == 0 && releasedKeysInLastFrame.Count == 0 && heldKeysSinceLastFrame.Count > 0)
            {
                // Fire up the held keys shortcuts
                float delayToUse = initialHeldDelay
                    ? initialDelayForHeldShortcut
                    : recurringDelayForHeldShortcut;
                
                if (Time.realtimeSinceStartup > lastTimeHeldKeysFired + delayToUse)
                {
                    shortcutsInvoker.ProcessPressedKeys(heldKeysSinceLastFrame, false, true);   // Process the held keys
                    lastTimeHeldKeysFired = Time.realtimeSinceStartup;
                    initialHeldDelay = false;
                }
            }
        }

        private void OnApplicationFocus(bool hasFocus)
        {
            if (hasFocus == false)
            {
                pressedKeysInLastFrame.Clear();
                releasedKeysInLastFrame.Clear();
                heldKeysSinceLastFrame.Clear();
                
                // On losing focus all key state is dropped, so keys down at the switch don't stay
                // in the held list and keep repeating.
                shortcutsInvoker?.ClearCurrentKeysData();
            }
        }

        /// <summary>
        /// Copies the read only shortcuts preset to a new shortcut preset,which can then be programmatically changed
        /// </summary>
        /// <param name="readonlyOsShortcutsPreset"> Read Only ShortcutsPreset that MUST match the current os </param>
        /// <param name="trackingManager"> The mixpanel tracking manager used to track shortcut actions</param>
        public void InitializeInputsAndData(ShortcutsInvoker shortcutsInvoker, ShortcutsPresetScriptableObject readonlyOsShortcutsPreset, 
            EventSystem currentEventSystem, Keyboard currentKeyboard, Mouse currentMouse, 
            IStudioMixPanelTrackingManager trackingManager = null)
        {
            if (readonlyOsShortcutsPreset != null)
            {
                // Instantiate copies the asset, so shortcuts added at runtime change the copy, not
                // the project asset. Without a preset, currentOsShortcutsPreset must already be
                // set or the Initialize call below fails.
                currentOsShortcutsPreset = Instantiate(readonlyOsShortcutsPreset);
            }

            this.shortcutsInvoker = shortcutsInvoker;
            this.currentEventSystem = currentEventSystem;
            
            // An injected tracking manager is replaced only when one is passed in.
            if (trackingManager != null)
            {
                this.trackingManager = trackingManager;
            }

            keyboard = currentKeyboard;
            mouse = currentMouse;
            
            // Null keys are dropped once here instead of on every frame.
            cachedKeyboardAllKeys = keyboard.allKeys.Where(x => x != null).ToArray();
            
            mouseScrollControl = currentMouse.scroll;
            mouseMovementControl = currentMouse.delta;
            mouseRightButtonControl = currentMouse.rightButton;
            mouseMiddleButtonControl = currentMouse.middleButton;
            mouseForwardButtonControl = currentMouse.forwardButton;
            mouseBackButtonControl = currentMouse.backButton;
            
            // Needs this.shortcutsInvoker assigned, since SetShortcutsPreset clears the invoker's
            // data.
            SetShortcutsPreset(currentOsShortcutsPreset);
            
            currentOsShortcutsPreset.Initialize();
            
            // Use this flag to toggle the dummy shortcuts that are for demo purposes
            if (addDummyShortcuts)
            {
                DummyShortcutsSubscriber.AddSubscribeShortcuts(this);
            }
        }

        /// <summary>
        /// Sets the shortcuts preset and registers the initial shortcuts
        /// </summary>
        /// <param name="shortcutsPreset">Shortcut Preset to be used for this session</param>
        public void SetShortcutsPreset(ShortcutsPresetScriptableObject shortcutsPreset)
        {
            if (shortcutsPreset != null)
            {
                ClearAllRegisteredBindings();
                RegisterShortcutBindings(shortcutsPreset.GetGlobalContext());
                currentOsShortcutsPreset = shortcutsPreset;
            }
            else
            {
                _logger.Warning("Tried to add a NULL Shortcuts Preset.");
            }
        }

        /// <summary>
        /// Subscribes one of our actions to a keyboard only Shortcut.. then to be Fired if it currently active and sub-contextually appropriate
        /// </summary>
        /// <param name="actionName">The action defined in the Shortcuts combination scriptable object</param>
        /// <param name="callback">The action we want to fire on-demand</param>
        /// <returns>New subscription token that can be Unsubscribed from</returns>
        public ShortcutSubscriptionToken SubscribeToKeyboardShortcut(string actionName, Action callback)
        {
            // Several callbacks per action combine into one multicast delegate. Subscribing before
            // the shortcut is registered is allowed: RegisterShortcutBindings never overwrites an
            // existing entry.
            if (!keyboardOnlyShortcutEvents.ContainsKey(actionName))
            {
                keyboardOnlyShortcutEvents.Add(actionName, callback);
            }
            else
            {
                if (keyboardOnlyShortcutEvents[actionName] != null)
                {
                    keyboardOnlyShortcutEvents[actionName] += callback;
                }
                else
                {
                    keyboardOnlyShortcutEvents[actionName] = callback;
                }
            }

            // Removal with -= takes out one occurrence of the same delegate instance, so a
            // callback subscribed twice needs two unsubscribes.
            return new ShortcutSubscriptionToken(actionName, callback);
        }
        
        /// <summary>
        /// Subscribes one of our actions to a keyboard and mouse combination Shortcut.. then to be Fired if it currently active and sub-content appropriate
        /// </summary>
        /// <param name="actionName"> The action defined in the Shortcut combination scriptable object</param>
        /// <param name="callback"> The action we want to fire on-demand</param>
        /// <returns>New subscription token that can be Unsubscribed from</returns>
        public ShortcutSubscriptionToken SubscribeToMouseShortcut(string actionName, Action<Vector2, Vector2> callback)
        {
            if (!mouseCombinationShortcutEvents.ContainsKey(actionName))
            {
                mouseCombinationShortcutEvents.Add(actionName, callback);
            }
            else
            {
                if (mouseCombinationShortcutEvents[actionName] != null)
                {
                    mouseCombinationShortcutEvents[actionName] += callback;
                }
                else
                {
                    mouseCombinationShortcutEvents[actionName] = callback;
                }
            }

            return new ShortcutSubscriptionToken(actionName, callback);
        }
        
        /// <summary>
        /// Adds a new Dummy Shortcut to a Context without registering its event.Redundant "actionName" variable
        /// </summary>
        /// <param name="hardcodedShortcutName">Sets shortcutActionName and actionName</param>
        /// <param name="keyCombination">The Keys to be Pressed </param>
        /// <param name="contextType">The Shortcut Context to add the Shortcut</param>
        /// <param name="namedGroupInContext">The Shortcut Group to add the Shortcut</param>
        public ShortcutCombination SubscribeDummyShortcut(string hardcodedShortcutName,
            List<KeysAndMouseActions> keyCombination, ShortcutContextType contextType,
            string namedGroupInContext = "", bool refiresIfHeld = false)
        {
            var newShortcut = new ShortcutCombination(hardcodedShortcutName, keyCombination, hardcodedShortcutName, true, refiresIfHeld);
            currentOsShortcutsPreset.GetContext(contextType).AddShortcut(newShortcut, namedGroupInContext);

            return newShortcut;
        }
        
        /// <summary>
        /// Unsubscribes from any ShortcutSubscription Token
        /// </summary>
        /// <param name="subscriptionToken">Token generated from a Shortcut subscription</param>
        public void UnsubscribeFrom(ShortcutSubscriptionToken subscriptionToken)
        {
            // isMouseShortcut picks which dictionary the callback is removed from.
            if (!subscriptionToken.isMouseShortcut)
            {
                UnsubscribeFromKeyboardShortcut(subscriptionToken.actionName, subscriptionToken.callback);
            }
            else
            {
                UnsubscribeFromMouseShortcut(subscriptionToken.actionName, subscriptionToken.callbackWithParameter);
            }
        }

        /// <summary>
        /// Unsubscribes from any ShortcutSubscriptionTokens in a list
        /// </summary>
        /// <param name="subscriptionTokens">List of Shortcut subscription tokens</param>
        public void UnsubscribeFrom(List<ShortcutSubscriptionToken> subscriptionTokens)
        {
            foreach (ShortcutSubscriptionToken token in subscriptionTokens)
            {
                UnsubscribeFrom(token);
            }
        }

        /// <summary>
        /// Removes the callback from the keyboardOnlyDelegate at that action name
        /// </summary>
        /// <param name="actionName">Name of the shortcut we want to unsucscribe</param>
        public void UnsubscribeFromKeyboardShortcut(string actionName, Action callback)
        {
            // An entry can hold null once all of its callbacks are removed; the key itself is
            // kept.
            if (keyboardOnlyShortcutEvents.ContainsKey(actionName) && keyboardOnlyShortcutEvents[actionName] != null)
            {
                keyboardOnlyShortcutEvents[actionName] -= callback;
            }
        }
        
        /// <summary>
        /// Removes the callback from the mouseShortcutDelegate at an action name
        /// </summary>
        /// <param name="actionName">Name of the shortcut we want to unsubscribe</param>
        public void UnsubscribeFromMouseShortcut(string actionName, Action<Vector2, Vector2> callback)
        {
            if (mouseCombinationShortcutEvents.ContainsKey(actionName) && mouseCombinationShortcutEvents[actionName] != null)
            {
                mouseCombinationShortcutEvents[actionName] -= callback;
            }
        }
        
        /// <summary>
        /// Sets the active shortcut context to the Global Context Only
        /// </summary>
        public void SetGlobalShortcutContextOnly()
        {
            ClearAllRegisteredBindings();
            RegisterShortcutBindings(currentOsShortcutsPreset.GetGlobalContext());
        }
        
        /// <summary>
        /// Sets the active input context to a new input context
        /// </summary>
        /// <param name="contextType">Input context to use</param>
        public void SetShortcutContext(ShortcutContextType contextType)
        {
            // The context is registered before its parents. If the invoker rejects a repeated
            // combination, as the warning in RegisterShortcutBindings suggests, the child's
            // binding wins over the parent's.
            ClearAllRegisteredBindings();
            
            ShortcutContext newShortcutContext = currentOsShortcutsPreset.GetContext(contextType);
            RegisterShortcutBindings(newShortcutContext);
            SetParentContextShortcutsRecursively(newShortcutContext);

            currentContextType = contextType;
            // Raised after currentContextType is set, so handlers see the new type.
            onShortcutContextChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Clears all registered key bindings
        /// </summary>
        public void ClearAllRegisteredBindings()
        {
            registeredShortcuts.Clear();

            pressedKeysInLastFrame.Clear();
            releasedKeysInLastFrame.Clear();
            // Requires shortcutsInvoker, which is set only by InitializeInputsAndData.
            shortcutsInvoker.ClearAllShortcutData();
        }

        public ShortcutContextType GetCurrentContextType()
        {
            return currentContextType;
        }
        
        public ShortcutsPresetScriptableObject GetCurrentShortcutsPreset()
        {
            return currentOsShortcutsPreset;
        }

        public ShortcutContext GetContextFromType(ShortcutContextType shortcutContextType)
        {
            return currentOsShortcutsPreset.GetContextFromType(shortcutContextType);
        }

        public List<ShortcutGroup> GetNamedShortcutGroups(ShortcutContextType contextType, bool includeChildrenContexts)
        {
            return currentOsShortcutsPreset.GetNamedShortcutGroups(contextType, includeChildrenContexts);
        }

        public ShortcutCombination GetShortcutByActionName(string actionName)
        {
            return currentOsShortcutsPreset.GetShortcutByActionName(actionName);
        }

        public string GetShortcutNiceString(ShortcutCombination shortcutCombination)
        {
            string shortcutString = "";
            List<KeysAndMouseActions> shortcutCombinationList = shortcutCombination.GetInputCombinationList();

            foreach (KeysAndMouseActions keyAndMouseAction in shortcutCombinationList)
            {
                shortcutString += new KeyDisplay(keyAndMouseAction).keyName;
                if (keyAndMouseAction != shortcutCombinationList.Last())
                {
                    shortcutString += " + ";
                }
            }

            return shortcutString;
        }

        public string GetShortcutNiceString(string actionName)
        {
            return GetShortcutNiceString(GetShortcutByActionName(actionName));
        }
        
        /// <summary>
        /// Recursive function to register parent context shortcuts
        /// </summary>
        /// <param name="currentContext">Current Shortcut Context we are looking for a parent of</param>
        private void SetParentContextShortcutsRecursively(ShortcutContext currentContext)
        {
            // Stops at Global or at a context without a parent; the parent chain must end, or this
            // recurses without limit.
            if (currentContext.GetContextType() == ShortcutContextType.Global || currentContext.GetParentContextType() == ShortcutContextType.None)
            {
                return;
            }
            
            RegisterShortcutBindings(currentOsShortcutsPreset.GetContext(currentContext.GetParentContextType()));
            SetParentContextShortcutsRecursively(currentOsShortcutsPreset.GetContext(currentContext.GetParentContextType()));
        }

        private void RegisterShortcutBindings(ShortcutContextBase shortcutContext)
        {
            if (shortcutContext == null)
            {
                _logger.Error("Shortcuts Manager: Tried to register a null shortcut context.");
                return;
            }
            
            // A no-op placeholder per action name lets the Fire methods find a key before anyone
            // subscribes. Existing subscribers are kept.
            foreach (ShortcutCombination shortcutCombination in shortcutContext.GetAllContextsShortcutCombinations())
            {
                // Dummy shortcuts are never bound to input.
                if (shortcutCombination.isDummy)
                {
                    continue;
                }
                
                if (!shortcutCombination.IsMouseAction())
                {
                    if (!keyboardOnlyShortcutEvents.ContainsKey(shortcutCombination.GetShortcutName()))
                    {
                        keyboardOnlyShortcutEvents.Add(shortcutCombination.GetShortcutName(), () => {});
                    }
                }
                else
                {
                    // If action name doesnt exist, then add the action name and no-op
                    if (!mouseCombinationShortcutEvents.ContainsKey(shortcutCombination.GetShortcutName()))
                    {
                        mouseCombinationShortcutEvents.Add(shortcutCombination.GetShortcutName(), (Vector2 a, Vector2 b) => {});
                    }
                }
                
                // For each action in the shortcut scriptable, create a method invocation that corresponds to the actionName
                // Subscribe the callback mouse and scroll delta parameters that will take our CACHED values in our update.
                bool subscribed;
                if (shortcutCombination.IsMouseAction())
                {
                    subscribed = shortcutsInvoker.SubscribeToShortcut(
                        shortcutCombination.GetInputCombinationList(), 
                        () =>
                        {
                            // The deltas are read when the shortcut fires, not when it is
                            // subscribed.
                            FireMouseAction(shortcutCombination.GetShortcutName(), mouseMovementControl.ReadValue(), mouseScrollControl.ReadValue());
                        }, 
                        shortcutCombination.GetRefireIfHeld());
                }
                else
                {
                    subscribed = shortcutsInvoker.SubscribeToShortcut(
                        shortcutCombination.GetInputCombinationList(), 
                        () =>
                        {
                            FireKeyboardOnlyAction(shortcutCombination.GetShortcutName());
                        }, 
                        shortcutCombination.GetRefireIfHeld());
                }

                // Only shortcuts the invoker accepted appear in registeredShortcuts.
                if (subscribed)
                {
                    registeredShortcuts.Add(shortcutCombination);
                }
                else
                {
                    _logger.Warning("Shortcuts Manager: Subscription to Shortcut failed.Check for any possible duplicate key-combinations in the same context (or between default and the current one)");
                }
            }
        }

        /// <summary>
        /// Fires a keyboard only event at actionName
        /// </summary>
        /// <param name="actionName">Name of the Keyboard Shortcut Event</param>
        private void FireKeyboardOnlyAction(string actionName)
        {
            if (!keyboardOnlyShortcutEvents.ContainsKey(actionName))
            {
                _logger.Warning("Shortcuts Manager: Requested Keyboard Action Event does not exist!");
                return;
            }
                
            if (keyboardOnlyShortcutEvents[actionName] == null)
            {
                _logger.Warning("Shortcuts Manager: Requested Keyboard Action has null delegate.");
                return;
            }
            
            keyboardOnlyShortcutEvents[actionName]?.Invoke(); // Null-conditional since it may be a null delegate
            InvokeTrackingEvent(actionName);
         }

        /// <summary>
        /// Fires a keyboard and mouse event at actionName
        /// </summary>
        /// <param name="actionName">Name of the action event</param>
        /// <param name="mouseMovementDelta"> CACHED mouse movement delta STORED in the shortcuts manager</param>
        /// <param name="mouseScrollDelta"> CACHED mouse scroll delta STORED in the shortcuts manager</param>
        private void FireMouseAction(string actionName, Vector2 mouseMovementDelta, Vector2 mouseScrollDelta)
        {
            if (!mouseCombinationShortcutEvents.ContainsKey(actionName))
            {
                _logger.Warning("Shortcuts Manager: Requested Mouse Action Event does not exist!");
                return;
            }

            if (mouseCombinationShortcutEvents[actionName] == null)
            {
                _logger.Warning("Shortcuts Manager: Requested Mouse Action has null delegate.");
                return;
            }
            
            mouseCombinationShortcutEvents[actionName]?.Invoke(mouseMovementDelta, mouseScrollDelta); // Null-conditional since this may be a null delegate
            
            // Mouse actions are tracked only when the action name differs from the last one
            // tracked, so continuous movement or scroll is not sent every frame. Keyboard actions
            // are tracked on every fire.
            if (actionName != lastMouseActionLoggedToMixpanel)
            {
                InvokeTrackingEvent(actionName);
                lastMouseActionLoggedToMixpanel = actionName;
            }
        }

        /// <summary>
        /// Call this an other important functions to log action callbacks to mixpanel if possible
        /// </summary>
        /// <param name="actionEvent"></param>
        private void InvokeTrackingEvent(string actionEvent)
        {
            trackingManager?.TrackShortcutActionFired(actionEvent);
        }

        /// <summary>
        /// Populate the given lists with the keys that are active in the last frame
        /// </summary>
        private void CheckForPressedKeysInFrame(
            List<KeysAndMouseActions> pressedKeysInLastFrameList, ReadOnlyArray<KeyControl> keyboardAllKeys)
        {
            foreach(KeyControl keyControl in keyboardAllKeys.Where(x => x != null && x.wasPressedThisFrame))
            {   
                // Relies on KeysAndMouseActions sharing its numeric values with the input system's
                // key codes. Mouse entries are added separately below.
                KeysAndMouseActions keyAsKeysAndMouseAction = (KeysAndMouseActions)keyControl.keyCode;
                pressedKeysInLastFrameList.Add(keyAsKeysAndMouseAction);
                heldKeysSinceLastFrame.Add(keyAsKeysAndMouseAction);
            }
            
            // No Cached. The shortcuts invoker will have cached versions of these said Values in the end..
            Vector2 mouseScrollVector = mouseScrollControl.ReadValue();

            // Any nonzero scroll or movement delta counts as a press for this frame; these are
            // never added to the held list.
            if (!mouseScrollVector.Equals(Vector2.zero))
            {
                pressedKeysInLastFrameList.Add(KeysAndMouseActions.MouseScroll);
            }

            Vector2 mouseMovementVector = mouseMovementControl.ReadValue();

            if (!mouseMovementVector.Equals(Vector2.zero))
            {
                pressedKeysInLastFrameList.Add(KeysAndMouseActions.MouseMovement);
            }
            
            if (mouseRightButtonControl.wasPressedThisFrame)
            {
                pressedKeysInLastFrameList.Add(KeysAndMouseActions.MouseRightButton);
            }
            
            if (mouseMiddleButtonControl.wasPressedThisFrame)
            {
                pressedKeysInLastFrameList.Add(KeysAndMouseActions.MouseMiddleButton);
            }

            if (mouseForwardButtonControl.wasPressedThisFrame)
            {
                pressedKeysInLastFrameList.Add(KeysAndMouseActions.MouseFowardButton);
            }

            if (mouseBackButtonControl.wasPressedThisFrame)
            {
                pressedKeysInLastFrameList.Add(KeysAndMouseActions.MouseBackButton);
            }
        }
        
        /// <summary>
        /// Scroll and movement have no release, so only buttons and keys are checked here.
        /// </summary>
        private void CheckForReleasedKeysInFrame(
            List<KeysAndMouseActions> releasedKeysInLastFrameList, ReadOnlyArray<KeyControl> keyboardAllKeys)
        {
            foreach(KeyControl keyControl in keyboardAllKeys.Where(x => x != null && x.wasReleasedThisFrame))
            {   
                KeysAndMouseActions keyAsKeysAndMouseAction = (KeysAndMouseActions)keyControl.keyCode;
                releasedKeysInLastFrameList.Add(keyAsKeysAndMouseAction);
                
                heldKeysSinceLastFrame.Remove(keyAsKeysAndMouseAction);
            }
            
            if (mouseRightButtonControl.wasReleasedThisFrame)
            {
                releasedKeysInLastFrameList.Add(KeysAndMouseActions.MouseRightButton);
            }
            
            if (mouseMiddleButtonControl.wasReleasedThisFrame)
            {
                releasedKeysInLastFrameList.Add(KeysAndMouseActions.MouseMiddleButton);
            }

            if (mouseForwardButtonControl.wasReleasedThisFrame)
            {
                releasedKeysInLastFrameList.Add(KeysAndMouseActions.MouseFowardButton);
            }

            if (mouseBackButtonControl.wasReleasedThisFrame)
            {
                releasedKeysInLastFrameList.Add(KeysAndMouseActions.MouseBackButton);
            }
        }

        private bool AreWeCurrentlyFocusedOnATextInput()
        {
            // When the selection changes, an active input field counts as focused without checking
            // isFocused. On later frames isFocused is also required.
            if (currentlySelectedUiObject != currentEventSystem.currentSelectedGameObject)
            {
                currentlySelectedUiObject = currentEventSystem.currentSelectedGameObject;
                currentlySelectedInputFieldComponent = null;

                if (currentlySelectedUiObject == null)
                {
                    return false;
                }

                currentlySelectedInputFieldComponent = currentlySelectedUiObject.GetComponent<TMP_InputField>();

                return currentlySelectedInputFieldComponent != null && currentlySelectedUiObject.activeSelf;
            }
            else
            {
                return currentlySelectedUiObject != null
                       && currentlySelectedUiObject.activeSelf
                       && currentlySelectedInputFieldComponent != null
                       && currentlySelectedInputFieldComponent.isFocused;
            }
        }

        private bool ContainsKeyThatOverridesTextInputSpecialCase(List<KeysAndMouseActions> keys)
        {
            foreach (KeysAndMouseActions key in keysThatOverrideTextInputSpecialCase)
            {
                if (keys.Contains(key))
                {
                    return true;
                }
            }

            return false;
        }
    }
}
