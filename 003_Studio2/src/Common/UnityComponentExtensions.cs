using UnityEngine;

/// <summary>Rect-transform measures for the UI (the look-ups themselves are UnityHelper's extensions).</summary>
public static class UnityComponentExtensions
{
    /// <summary>The rect's corners in world (for a screen-space canvas, screen) coordinates; rounded to whole pixels on request.</summary>
    public static Rect GetWorldRect(this RectTransform rectTransform, bool roundToInt = false)
    {
        var corners = new Vector3[4];
        rectTransform.GetWorldCorners(corners);

        Vector2 min = corners[0], max = corners[0];
        foreach (var corner in corners)
        {
            min = new Vector2(Mathf.Min(min.x, corner.x), Mathf.Min(min.y, corner.y));
            max = new Vector2(Mathf.Max(max.x, corner.x), Mathf.Max(max.y, corner.y));
        }

        if (roundToInt)
        {
            min = new Vector2(Mathf.Round(min.x), Mathf.Round(min.y));
            max = new Vector2(Mathf.Round(max.x), Mathf.Round(max.y));
        }

        return new Rect(min.x, min.y, max.x - min.x, max.y - min.y);
    }

    /// <summary>Where the rect ends along x (its right edge).</summary>
    public static float EndX(this Rect rect) => rect.x + rect.width;

    /// <summary>Where the rect ends along y.</summary>
    public static float EndY(this Rect rect) => rect.y + rect.height;

    /// <summary>Whether the two rects share part of their x range (one stands above or below the other).</summary>
    public static bool IntersectsX(this Rect rect, Rect other) => rect.x < other.EndX() && other.x < rect.EndX();

    /// <summary>Whether the two rects share part of their y range (one stands beside the other).</summary>
    public static bool IntersectsY(this Rect rect, Rect other) => rect.y < other.EndY() && other.y < rect.EndY();
}
