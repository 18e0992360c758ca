using Jalvorix.Core.AttributesAndCustomDrawers.Scripts.AttributesAndDrawers.Core;
using Jalvorix.Smartsuit.Studio;
using Studio.Scripts.Jalvorix.UI.Panels;
using Studio2.Scripts.Data;
using Studio2.Scripts.Managers;
using Studio2.Scripts.Utils;
using Studio2.Scripts.Views.UI.Localization;
using Studio2.Scripts.Views.UI.ObjectPool.View;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;

namespace Assets.Studio2.Scripts.Views.SceneView.UI.StudioSettings
{
    public enum StudioSettingsTabs
    {
        GENERAL,
        SCENE,
        DEVICES,
        API,
    }
}
