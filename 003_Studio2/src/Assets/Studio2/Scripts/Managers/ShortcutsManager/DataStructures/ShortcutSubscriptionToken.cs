/*
 * Pairs an action name with the callback to run for it, either a plain action or one taking two
 * Vector2 values; each constructor sets only one of the two callbacks.
 */
using System;
using JetBrains.Annotations;
using UnityEngine;

namespace Studio2.Scripts.Managers.ShortcutsManager.DataStructures
{
    public class ShortcutSubscriptionToken
    {
        public readonly string actionName;
        public readonly Action callback;
        public readonly Action<Vector2, Vector2> callbackWithParameter;
        
        [UsedImplicitly]
        public ShortcutSubscriptionToken(string actionName, Action callback)
        {
            this.actionName = actionName;
            this.callback = callback;
        }
        
        [UsedImplicitly]
        public ShortcutSubscriptionToken(string actionName, Action<Vector2, Vector2> callbackWithParameter)
        {
            this.actionName = actionName;
            this.callbackWithParameter = callbackWithParameter;
        }

        /// <summary>
        /// Depends only on the delegate being non-null, so a null Vector2 callback reads as a
        /// keyboard token.
        /// </summary>
        public bool isMouseShortcut => callbackWithParameter != null;
    }
}
