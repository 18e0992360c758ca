/*
 * Shows one StudioSceneCommand in the scene history list: its name, bold when it is the latest
 * undoable action, its time, and a primary or secondary text colour depending on whether it can be
 * redone. The instancer sets the bold state through RefreshUI.
 */
using System;
using Studio2.Scripts.UI.ColorManagement;
using StudioRuntimes;
using UnityEngine;

namespace Assets.Studio2.Scripts.Views.SceneView.RightPanel.SceneHistory
{
    public class SceneHistoryEntry : DataViewEntryWithProperty<StudioSceneCommand>
    {
        public Sprite Icon {get; private set;}
        public string EntryText
        {
            get
            {
                // Wraps the name in rich-text bold tags when the instancer has marked this command
                // as the latest action.
                return _isLatestAction ? "<b>" + value.CommandName + "</b>" : value.CommandName;;
            }
        }

        public string DetailsText
        {
            get
            {
                // The standard "T" format is the long time pattern of the current culture, for
                // example 14:05:32.
                return value.Timestamp.ToString("T");
            }
        }

        public Color  EntryTextColor
        {
            get
            {
                // Commands that can be redone get the primary text colour; all others get the
                // secondary colour.
                return StudioColorManager.GetColor(value.IsRedoable ? (UIColorTags.PrimaryTextNormal) : (UIColorTags.SecondaryTextNormal));
            }
        }

        protected override string ViewName => value.CommandName;
        
        private bool _isLatestAction;


        public void RefreshUI(bool isLatestAction)
        {
            _isLatestAction = isLatestAction;
            RaiseOnValueChanged();
        }

        public void InvokeEntryAction()
        {
            if(value.Action == null)
            {
                // A command with no Action throws instead of doing nothing.
                throw new NotImplementedException($"{value} does not have an action defined");
            }
            value.Action();
        }
    }
}
