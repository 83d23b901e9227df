// Stand-in for the Unity engine (UnityEngine.dll): vectors, quaternions, rectangles, colours, Mathf.
using System;

namespace UnityEngine
{
    public struct Vector2 { }
    public struct Vector3 { }
    public struct Color { }
    public struct Color32 { }
    public struct Rect { }
    public class RectOffset { }
    public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }
}
