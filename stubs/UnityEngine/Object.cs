// Stand-in for the Unity engine (UnityEngine.dll): objects, components and the scene hierarchy.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Object
    {
        public string name;
    }

    public sealed class GameObject : Object { }
    public class Component : Object { }
    public class Transform : Component { }
    public sealed class RectTransform : Transform { }
    public class Behaviour : Component { }
    public class MonoBehaviour : Behaviour { }
    public class Canvas : Behaviour { }
    public class AsyncOperation { }
    public enum LogType { Error, Assert, Warning, Log, Exception }
    public enum ThreadPriority { Low, BelowNormal, Normal, High }
    public class Debug { }

    public class HideInInspector : Attribute { }
    public class SerializeField : Attribute { }
    public class ExecuteInEditMode : Attribute { }
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)] public class RequireComponent : Attribute { public RequireComponent(Type t) { } }
    public class RangeAttribute : Attribute { public RangeAttribute(float min, float max) { } }
}

namespace UnityEngine.SceneManagement
{
    public struct Scene { }
}
