using System;
using System.Globalization;
using UnityEngine;

/// <summary>
/// Size and parsing helpers, and the Transform and Bounds extension methods.
/// </summary>
public static class KUtils
{
    /// <summary>
    /// Width and height of the object in world units, from the bounds of the renderers of its look
    /// (children included; joint lines, trails and particles left out), or of its 2D colliders
    /// when it has no such renderer; zero when it has neither. With a camera, the size is in that
    /// camera's screen pixels instead.
    /// </summary>
    public static Vector2 SizeOfObject(KObject obj, Camera cam, bool includeInactive)
    {
        Vector3 min = Vector3.zero;
        Vector3 max = Vector3.zero;
        bool found = false;

        foreach (Renderer rend in obj.gameObject.GetComponentsInChildren<Renderer>(includeInactive))
        {
            if (rend is LineRenderer || rend is TrailRenderer || rend is ParticleSystemRenderer)
                continue;
            Grow(rend.bounds, ref min, ref max, ref found);
        }
        if (!found)
        {
            foreach (Collider2D col in obj.gameObject.GetComponentsInChildren<Collider2D>(includeInactive))
            {
                Grow(col.bounds, ref min, ref max, ref found);
            }
        }

        if (cam != null)
        {
            Rect rect = ScreenRect(min, max, cam);
            return new Vector2(rect.width, rect.height);
        }
        return new Vector2(max.x - min.x, max.y - min.y);
    }

    private static void Grow(Bounds bounds, ref Vector3 min, ref Vector3 max, ref bool found)
    {
        if (!found)
        {
            min = bounds.min;
            max = bounds.max;
            found = true;
            return;
        }

        if (min.x > bounds.min.x)
            min.x = bounds.min.x;
        if (min.y > bounds.min.y)
            min.y = bounds.min.y;
        if (max.x < bounds.max.x)
            max.x = bounds.max.x;
        if (max.y < bounds.max.y)
            max.y = bounds.max.y;
    }

    /// <summary>
    /// Reads "(x, y, z)", as Vector3.ToString writes it, or "x,y,z", in the invariant culture.
    /// Other text throws FormatException.
    /// </summary>
    public static Vector3 ParseVector3(string text)
    {
        string[] parts = text.Trim().TrimStart('(').TrimEnd(')').Split(',');
        if (parts.Length != 3)
        {
            throw new FormatException("Not a Vector3: " + text);
        }
        return new Vector3(
            float.Parse(parts[0], CultureInfo.InvariantCulture),
            float.Parse(parts[1], CultureInfo.InvariantCulture),
            float.Parse(parts[2], CultureInfo.InvariantCulture));
    }

    /// <summary>
    /// The first descendant with that name, depth first; null if there is none.
    /// </summary>
    public static Transform Search(this Transform root, string name)
    {
        foreach (Transform child in root)
        {
            if (child.name == name)
            {
                return child;
            }
            Transform found = child.Search(name);
            if (found != null)
            {
                return found;
            }
        }
        return null;
    }

    public static Transform FindDeepChild(this Transform root, string name)
    {
        return root.Search(name);
    }

    /// <summary>
    /// The bounds as a rectangle of the camera's screen pixels.
    /// </summary>
    public static Rect ToScreenSpace(this Bounds bounds, Camera cam)
    {
        return ScreenRect(bounds.min, bounds.max, cam);
    }

    private static Rect ScreenRect(Vector3 min, Vector3 max, Camera cam)
    {
        Vector3 a = cam.WorldToScreenPoint(min);
        Vector3 b = cam.WorldToScreenPoint(max);
        return new Rect(Mathf.Min(a.x, b.x), Mathf.Min(a.y, b.y), Mathf.Abs(b.x - a.x), Mathf.Abs(b.y - a.y));
    }
}
