using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The developer tools' on-screen menu: a row of buttons, one per registered window; a button opens its window below
/// the row, or closes it when it is already open.
/// </summary>
public class DeveloperGUIWindowManager : MonoBehaviour
{
    private const float BUTTON_WIDTH = 150;
    private const float BUTTON_HEIGHT = 20;
    private const float MARGIN = 10;

    private readonly List<IDeveloperGUIWindow> _windows = new List<IDeveloperGUIWindow>();
    private readonly List<string> _titles = new List<string>();

    public IDeveloperGUIWindow openWindow { get; private set; }

    public void RegisterWindow(IDeveloperGUIWindow window, string title)
    {
        if (window == null || _windows.Contains(window))
            return;

        _windows.Add(window);
        _titles.Add(title);
    }

    private void OnGUI()
    {
        for (int i = 0; i < _windows.Count; i++)
        {
            var buttonRect = new Rect(MARGIN + i * (BUTTON_WIDTH + MARGIN), MARGIN, BUTTON_WIDTH, BUTTON_HEIGHT);
            if (GUI.Button(buttonRect, _titles[i]))
                openWindow = openWindow == _windows[i] ? null : _windows[i];
        }

        if (openWindow == null)
            return;

        var size = openWindow.GetWindowSize();
        openWindow.Render(new Rect(MARGIN, 2 * MARGIN + BUTTON_HEIGHT, size.x, size.y));
    }
}
