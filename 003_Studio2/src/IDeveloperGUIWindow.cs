/*
 * Developer window that reports its size and draws itself into a given rectangle.
 */
using UnityEngine;

public interface IDeveloperGUIWindow
{
    Vector2 GetWindowSize();
    void Render(Rect windowRect);
}
