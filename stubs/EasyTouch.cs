// Stand-in for the EasyTouch plug-in (touch gestures): the host puts a finger down, moves it and lifts it at
// world points, and the static events that the game's scripts listen to are raised with the picked object.
// It is a small working replacement written for this project, not the plug-in's code.

using UnityEngine;

/// <summary>Touch events of one finger, driven by the host.</summary>
public static class EasyTouch
{
    public delegate void TouchStartHandler(Gesture gesture);
    public delegate void DragStartHandler(Gesture gesture);
    public delegate void DragHandler(Gesture gesture);
    public delegate void DragEndHandler(Gesture gesture);

    public static event TouchStartHandler On_TouchStart;
    public static event DragStartHandler On_DragStart;
    public static event DragHandler On_Drag;
    public static event DragEndHandler On_DragEnd;

    static bool fingerDown;             // Is the finger on the screen?
    static bool dragged;                // Has it moved since it went down?
    static GameObject picked;           // Object picked when the finger went down.
    static Vector2 point;               // Where the finger is, in world x/y.

    /// <summary>
    /// Puts the finger down: picks the object whose enabled 2D collider (on an active, non-prefab object) lies
    /// under the point, the one nearest the camera (smallest z) where several do, and raises On_TouchStart.
    /// </summary>
    public static void FingerDown(Vector2 worldPoint)
    {
        fingerDown = true;
        dragged = false;
        point = worldPoint;
        picked = null;
        float nearestZ = float.MaxValue;
        foreach (Collider2D col in Player.ActiveColliders())
        {
            float z = col.transform.position.z;
            if (col.OverlapPoint(worldPoint) && z < nearestZ)
            {
                nearestZ = z;
                picked = col.gameObject;
            }
        }
        On_TouchStart?.Invoke(NewGesture());
    }

    /// <summary>
    /// Moves the finger: the first move raises On_DragStart (at the point where the finger went down, as the
    /// plug-in recognizes a drag as soon as the finger leaves it), then every move raises On_Drag at the new point.
    /// </summary>
    public static void FingerMove(Vector2 worldPoint)
    {
        if (!fingerDown)
            return;
        if (!dragged)
        {
            dragged = true;
            On_DragStart?.Invoke(NewGesture());
        }
        point = worldPoint;
        On_Drag?.Invoke(NewGesture());
    }

    /// <summary>Lifts the finger, raising On_DragEnd if it was dragged.</summary>
    public static void FingerUp()
    {
        if (!fingerDown)
            return;
        fingerDown = false;
        if (dragged)
            On_DragEnd?.Invoke(NewGesture());
        dragged = false;
    }

    static Gesture NewGesture()
    {
        return new Gesture { pickObject = picked, point = point };
    }
}

/// <summary>What a touch event reports: the object picked at finger down and where the finger is.</summary>
public class Gesture
{
    public GameObject pickObject;
    internal Vector2 point;

    /// <summary>The finger's world x/y; z is camera z + z (or z itself when worldZ).</summary>
    public Vector3 GetTouchToWordlPoint(float z, bool worldZ)
    {
        Camera cam = Camera.main;
        float cameraZ = cam != null ? cam.transform.position.z : 0;
        return new Vector3(point.x, point.y, worldZ ? z : cameraZ + z);
    }
}
