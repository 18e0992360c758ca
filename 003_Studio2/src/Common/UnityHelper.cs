using System.Globalization;
using Studio2.Scripts.UI.ColorManagement;
using TMPro;
using UnityEngine;

/// <summary>Small helpers over Unity objects used by the UI.</summary>
public static class UnityHelper
{
    public static RectTransform GetRectTransform(this Component component) => component.transform as RectTransform;

    public static RectTransform GetRectTransform(this GameObject gameObject) => gameObject.transform as RectTransform;

    public static Color GetColor(UIColorTags tag) => StudioColorManager.GetColor(tag);

    /// <summary>Reads the field's text as a number, with either '.' or ',' as the decimal separator.</summary>
    public static bool TryGetInputFieldFloatValue(TMP_InputField inputField, out float value)
    {
        string text = inputField.text?.Trim().Replace(',', '.');
        return float.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out value);
    }

    /// <summary>Shows the field's text from its start again after an edit.</summary>
    public static void ResetTextPosition(TMP_InputField inputField)
    {
        inputField.SetTextWithoutNotify(inputField.text);
        inputField.ForceLabelUpdate();
    }
}
