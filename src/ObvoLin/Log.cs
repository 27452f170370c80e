/*
 * Formats messages with string.Format and sends them to the Unity console as warnings or errors,
 * and draws debug lines and rectangle outlines in the scene. Methods marked
 * Conditional("UNITY_EDITOR") are dropped at compile time, along with their argument expressions,
 * in builds that do not define that symbol; the unmarked Warning and Error overloads run in every
 * build. The Debug alias picks Unity's Debug over System.Diagnostics.Debug, since both namespaces
 * are imported.
 */
using System.Diagnostics;
using UnityEngine;
using Debug = UnityEngine.Debug;

namespace ObvoLin;

public static class Log
{
    /// <summary>
    /// Arguments are still evaluated when UNITY_EDITOR is defined, so costly ToString calls or
    /// allocations happen only in editor builds.
    /// </summary>
    [Conditional("UNITY_EDITOR")]
    public static void WarningEditorOnly(string message, object arg0)
    {
        Debug.LogWarning(string.Format(message, arg0));
    }
    
    [Conditional("UNITY_EDITOR")]
    public static void WarningEditorOnly(string message, object arg0, object arg1)
    {
        Debug.LogWarning(string.Format(message, arg0, arg1));
    }

    [Conditional("UNITY_EDITOR")]
    public static void WarningEditorOnly(string message, object arg0, object arg1, object arg2)
    {
        Debug.LogWarning(string.Format(message, arg0, arg1, arg2));
    }

    /// <summary>
    /// If message refers to a placeholder index beyond the supplied arguments, string.Format throws
    /// a FormatException instead of logging.
    /// </summary>
    public static void Warning(string message, object arg0)
    {
        Debug.LogWarning(string.Format(message, arg0));
    }
    
    public static void Warning(string message, object arg0, object arg1)
    {
        Debug.LogWarning(string.Format(message, arg0, arg1));
    }

    public static void Warning(string message, object arg0, object arg1, object arg2)
    {
        Debug.LogWarning(string.Format(message, arg0, arg1, arg2));
    }

    [Conditional("UNITY_EDITOR")]
    public static void ErrorEditorOnly(string message, object arg0)
    {
        Debug.LogError(string.Format(message, arg0));
    }
    
    [Conditional("UNITY_EDITOR")]
    public static void ErrorEditorOnly(string message, object arg0, object arg1)
    {
        Debug.LogError(string.Format(message, arg0, arg1));
    }

    [Conditional("UNITY_EDITOR")]
    public static void ErrorEditorOnly(string message, object arg0, object arg1, object arg2)
    {
        Debug.LogError(string.Format(message, arg0, arg1, arg2));
    }

    public static void Error(string message, object arg0)
    {
        Debug.LogError(string.Format(message, arg0));
    }

    public static void Error(string message, object arg0, object arg1)
    {
        Debug.LogError(string.Format(message, arg0, arg1));
    }

    public static void Error(string message, object arg0, object arg1, object arg2)
    {
        Debug.LogError(string.Format(message, arg0, arg1, arg2));
    }
    
    [Conditional("UNITY_EDITOR")]
    public static void Bounds2(Vector3 min, Vector3 max, Color color, float disappearTime = 10f)
    {
    }

    [Conditional("UNITY_EDITOR")]
    public static void Bounds(Vector3 pos, Vector3 extents, Color color, float disappearTime = 10f)
    {
        // The four segments trace a closed rectangle in the XY plane at pos.z, ignoring extents.z;
        // for pos (0,0,0) and extents (1,2,5) the corners visited are (-1,-2), (-1,2), (1,2),
        // (1,-2), then back to (-1,-2).
        Debug.DrawLine(pos + new Vector3(-extents.x, -extents.y), pos + new Vector3(-extents.x, extents.y), color, disappearTime, false);
        Debug.DrawLine(pos + new Vector3(-extents.x, extents.y), pos + new Vector3(extents.x, extents.y), color, disappearTime, false);
        Debug.DrawLine(pos + new Vector3(extents.x, extents.y), pos + new Vector3(extents.x, -extents.y), color, disappearTime, false);
        Debug.DrawLine(pos + new Vector3(extents.x, -extents.y), pos + new Vector3(-extents.x, -extents.y), color, disappearTime, false);
    }
    
    [Conditional("UNITY_EDITOR")]
    public static void Line(Vector3 start, Vector3 end, Color color, float disappearTime = 10f)
    {
        // Passing false for depthTest draws the line on top of scene geometry rather than hiding
        // it behind objects.
        Debug.DrawLine(start, end, color, disappearTime, false);
    }
    
    [Conditional("UNITY_EDITOR")]
    public static void Point(Vector3 point, float size, Color color, float disappearTime = 10f)
    {
    }

    [Conditional("UNITY_EDITOR")]
    public static void GizmosBounds(Vector3 pos, Vector3 extents, Color color)
    {
        // Gizmos.color stays set after this method returns, so later gizmo draws use this color
        // unless they set their own.
        Gizmos.color = color;
        
        Gizmos.DrawLine(pos + new Vector3(-extents.x, -extents.y), pos + new Vector3(-extents.x, extents.y));
        Gizmos.DrawLine(pos + new Vector3(-extents.x, extents.y), pos + new Vector3(extents.x, extents.y));
        Gizmos.DrawLine(pos + new Vector3(extents.x, extents.y), pos + new Vector3(extents.x, -extents.y));
        Gizmos.DrawLine(pos + new Vector3(extents.x, -extents.y), pos + new Vector3(-extents.x, -extents.y));
        
    }
}
