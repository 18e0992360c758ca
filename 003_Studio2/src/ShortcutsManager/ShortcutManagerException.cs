/*
 * Message-only exception that ShortcutsInvoker throws on invalid unsubscribes or leaves.
 */
using System;

namespace Studio2.Scripts.Managers.ShortcutsManager
{
    public class ShortcutManagerException : Exception
    {
        public ShortcutManagerException(string message) : base(message)
        {
        }
    }
}
