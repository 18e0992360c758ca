/*
 * Settings panel tabs numbered 0 to 3 in order: general, scene, devices and API.
 */
using Jalvorix.Smartsuit.Studio;
using Studio.Scripts.Jalvorix.UI.Panels;
using Studio2.Scripts.Managers;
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
