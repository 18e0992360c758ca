using Studio2.Scripts.Data;
using Studio2.Scripts.Data.GlobalActors;
using Studio2.Scripts.Data.GlobalActorSetups;
using Studio2.Scripts.DependencyInjection;
using Studio2.Scripts.Managers;
using Studio2.Scripts.Jalvorix.UI.LampPostConnections.UI;
using Studio2.Scripts.Utils;
using Studio2.Scripts.Views.UI.InfoContent;
using Studio2.Scripts.Views.UI.ObjectPool.View;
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
