/*
 * Serves theme colours statically from the serialized config of whichever instance awoke last.
 */
using System;
using Studio2.Scripts.UI.ColorManagement;
using UnityEngine;

public class StudioColorManager : MonoBehaviour
{
    private static StudioColorManager instance;

    [SerializeField] private StudioColorManagerConfig _config;

    /// <summary>
    /// Returns null before any instance has awoken, whereas both GetColor overloads dereference the
    /// instance directly and need Awake to have run.
    /// </summary>
    public static StudioColorManagerConfig config => instance?._config;

    private void Awake()
    {
        instance = this;
    }

    public static Color GetColor(UIColorTags tag)
    {
        return instance._config.currentTheme.GetUIColor(tag);
    }

    public static Color GetColor(StudioColorTags tag)
    {
        return instance._config.currentTheme.GetStudioColor(tag);
    }

    [Serializable]
    public class StudioColorManagerConfig
    {
        public ColorTheme currentTheme;
    }
}
