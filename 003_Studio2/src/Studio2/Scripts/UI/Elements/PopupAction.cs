/*
 * Pairs a button label with the callback that runs when that button is pressed.
 */
using System;

namespace Studio2.Scripts.UI.Elements
{
    public class PopupAction
    {
        public string Text { get; }

        public Action Action { get; }

        public PopupAction(string text, Action action)
        {
            Text = text;
            Action = action;
        }
    }
}
