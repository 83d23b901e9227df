// Stand-in for Unity's UI module (UnityEngine.UI.dll): UnityEngine.Events and UnityEngine.EventSystems.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);

    // The listeners added at run time (and by the view loader for what the inspector wired).
    public abstract class UnityEventBase<TAction> where TAction : Delegate
    {
        readonly List<TAction> calls = new List<TAction>();
        public void AddListener(TAction call) { calls.Add(call); }
        public void RemoveListener(TAction call) { calls.RemoveAll(c => c.Equals(call)); }
        public void RemoveAllListeners() { calls.Clear(); }
        // A copy, so that a listener may add or remove listeners while the event is invoked.
        protected List<TAction> listeners => new List<TAction>(calls);
    }

    [Serializable]
    public class UnityEvent : UnityEventBase<UnityAction>
    {
        public void Invoke() { foreach (var c in listeners) c(); }
    }

    [Serializable]
    public class UnityEvent<T0> : UnityEventBase<UnityAction<T0>>
    {
        public void Invoke(T0 arg0) { foreach (var c in listeners) c(arg0); }
    }
}

namespace UnityEngine.EventSystems
{
    public class UIBehaviour : MonoBehaviour
    {
        public virtual bool IsActive() { return isActiveAndEnabled; }
    }

    // A scene's EventSystem object, with the part of Unity's StandaloneInputModule and GraphicRaycaster: the pointer (the mouse,
    // which the first touch also moves) goes to the topmost active graphic under it that is a raycast target and not masked out,
    // and the down/up/click and drag events to the nearest handlers above it.
    public class EventSystem : UIBehaviour
    {
        public static EventSystem current { get; set; }
        public int pixelDragThreshold = 10;
        PointerEventData pointer;

        protected virtual void OnEnable() { current = this; }
        protected virtual void OnDisable() { if (current == this) current = null; }

        protected virtual void Update()
        {
            if (current != this) return;
            Vector2 pos = Input.mousePosition;
            // Only the left mouse button is handled here, while Unity's input module also sends
            // events for the right and middle buttons.
            if (Input.GetMouseButtonDown(0))
            {
                GameObject over = raycast(pos);
                pointer = new PointerEventData(this) { position = pos, pressPosition = pos };
                pointer.pointerPress = execute<IPointerDownHandler>(over, h => h.OnPointerDown(pointer)) ?? handler<IPointerClickHandler>(over);
                pointer.pointerDrag = handler<IDragHandler>(over);
                execute<IInitializePotentialDragHandler>(pointer.pointerDrag, h => h.OnInitializePotentialDrag(pointer));
            }
            if (null == pointer) return;
            pointer.delta = pos - pointer.position;
            pointer.position = pos;
            if (null != pointer.pointerDrag && !pointer.dragging && (pos - pointer.pressPosition).sqrMagnitude >= pixelDragThreshold * pixelDragThreshold)
            {
                execute<IBeginDragHandler>(pointer.pointerDrag, h => h.OnBeginDrag(pointer));
                pointer.dragging = true;
                if (pointer.pointerPress != pointer.pointerDrag)
                {
                    execute<IPointerUpHandler>(pointer.pointerPress, h => h.OnPointerUp(pointer));
                    pointer.pointerPress = null;
                }
            }
            if (pointer.dragging && pointer.delta != Vector2.zero)
                execute<IDragHandler>(pointer.pointerDrag, h => h.OnDrag(pointer));
            if (!Input.GetMouseButtonUp(0)) return;
            execute<IPointerUpHandler>(pointer.pointerPress, h => h.OnPointerUp(pointer));
            if (null != pointer.pointerPress && pointer.pointerPress == handler<IPointerClickHandler>(raycast(pos)))
                execute<IPointerClickHandler>(pointer.pointerPress, h => h.OnPointerClick(pointer));
            // Unlike Unity, no drop event follows the drag's end, so no IDropHandler under the
            // pointer is told about it.
            if (pointer.dragging)
                execute<IEndDragHandler>(pointer.pointerDrag, h => h.OnEndDrag(pointer));
            pointer = null;
        }

        // Canvases by sorting order, then in tree order: what comes later is drawn on top.
        static GameObject raycast(Vector2 pos)
        {
            GameObject top = null;
            foreach (GameObject root in EngineHost.allRootObjects().OrderBy(r => r.GetComponent<Canvas>()?.sortingOrder ?? 0))
                top = hit(root.transform, pos) ?? top;
            return top;
        }

        static GameObject hit(Transform t, Vector2 pos)
        {
            if (!t.gameObject.activeInHierarchy) return null;
            var rt = t as RectTransform;
            bool inside = null != rt && RectTransformUtility.RectangleContainsScreenPoint(rt, pos);
            var mask = t.GetComponent<UI.Mask>();
            if (!inside && null != mask && mask.enabled) return null;
            var g = t.GetComponent<UI.Graphic>();
            // CanvasGroup is not consulted here, so a group with blocksRaycasts off still lets its
            // graphics be hit, unlike Unity's raycaster.
            GameObject found = inside && null != g && g.raycastTarget && g.enabled ? t.gameObject : null;
            for (int i = 0; i < t.childCount; i++) found = hit(t.GetChild(i), pos) ?? found;
            return found;
        }

        static GameObject handler<T>(GameObject go) where T : class, IEventSystemHandler
        {
            for (Transform t = null == go ? null : go.transform; null != t; t = t.parent)
                foreach (var c in t.GetComponents<Component>())
                    if (c is T && (!(c is Behaviour b) || b.isActiveAndEnabled)) return t.gameObject;
            return null;
        }

        static GameObject execute<T>(GameObject go, Action<T> call) where T : class, IEventSystemHandler
        {
            go = handler<T>(go);
            if (null == go) return null;
            foreach (var c in go.GetComponents<Component>())
                if (c is T h && (!(c is Behaviour b) || b.isActiveAndEnabled)) call(h);
            return go;
        }
    }

    public class BaseEventData
    {
        /// <summary>
        /// The event system passed in is dropped in this stub, while Unity's BaseEventData keeps
        /// it.
        /// </summary>
        public BaseEventData(EventSystem eventSystem) { }
    }

    public class PointerEventData : BaseEventData
    {
        public enum InputButton { Left, Right, Middle }
        public PointerEventData(EventSystem eventSystem) : base(eventSystem) { }
        /// <summary>
        /// This stub never sets pointerId or clickCount, so both stay 0. Unity gives the left mouse
        /// button pointerId -1 and sets clickCount to at least 1 on a press.
        /// </summary>
        public int pointerId;
        public Vector2 position, delta, pressPosition;
        public InputButton button;
        public int clickCount;
        public bool dragging;
        public GameObject pointerPress, pointerDrag;
    }

    public interface IEventSystemHandler { }
    public interface IPointerDownHandler : IEventSystemHandler { void OnPointerDown(PointerEventData eventData); }
    public interface IPointerUpHandler : IEventSystemHandler { void OnPointerUp(PointerEventData eventData); }
    public interface IPointerClickHandler : IEventSystemHandler { void OnPointerClick(PointerEventData eventData); }
    public interface IInitializePotentialDragHandler : IEventSystemHandler { void OnInitializePotentialDrag(PointerEventData eventData); }
    public interface IBeginDragHandler : IEventSystemHandler { void OnBeginDrag(PointerEventData eventData); }
    public interface IDragHandler : IEventSystemHandler { void OnDrag(PointerEventData eventData); }
    public interface IEndDragHandler : IEventSystemHandler { void OnEndDrag(PointerEventData eventData); }
}
