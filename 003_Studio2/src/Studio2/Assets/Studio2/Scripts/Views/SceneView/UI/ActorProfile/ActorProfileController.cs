/*
 * Three actor profile panel modes: editing an actor, adding an actor, or editing a preset.
 */
using Studio2.Scripts.DependencyInjection;
using Studio2.Scripts.Managers;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Studio2.Scripts.Views.SceneView.UI.ActorProfile
{
    public enum ActorProfilePanelMode
    {
        EDITING_ACTOR,
        ADDING_ACTOR,
        EDITING_PRESET
    }
}
