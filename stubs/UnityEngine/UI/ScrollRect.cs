// Stand-in for Unity's UI module (UnityEngine.UI.dll): ScrollRect, moved by the drag events as Unity's is (bounds, elasticity, inertia), without scroll bars.
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    /// <summary>
    /// IScrollHandler is not implemented, so the mouse wheel moves nothing here. Unity's ScrollRect
    /// scrolls by scrollSensitivity.
    /// </summary>
    [RequireComponent(typeof(RectTransform))]
    public class ScrollRect : UIBehaviour, IInitializePotentialDragHandler, IBeginDragHandler, IDragHandler, IEndDragHandler
    {
        public enum MovementType { Unrestricted, Elastic, Clamped }
        [Serializable] public class ScrollRectEvent : UnityEvent<Vector2> { }

        public RectTransform content;
        public RectTransform viewport;
        public bool horizontal = true;
        public bool vertical = true;
        public MovementType movementType = MovementType.Elastic;
        public float elasticity = 0.1f;
        public bool inertia = true;
        public float decelerationRate = 0.135f;
        public ScrollRectEvent onValueChanged = new ScrollRectEvent();

        Vector2 pointerStart, contentStart, prevPosition, m_Velocity;
        bool dragging;
        Rect viewBounds, contentBounds;

        public Vector2 velocity { get => m_Velocity; set => m_Velocity = value; }
        protected RectTransform viewRect => null != viewport ? viewport : transform as RectTransform;

        public void StopMovement() { m_Velocity = Vector2.zero; }

        public virtual void OnInitializePotentialDrag(PointerEventData eventData) { m_Velocity = Vector2.zero; }

        public virtual void OnBeginDrag(PointerEventData eventData)
        {
            // Any pointer button starts a drag here, while Unity's ScrollRect drags only with the
            // left button.
            if (!IsActive()) return;
            UpdateBounds();
            // The camera argument is null where Unity passes eventData.pressEventCamera, so screen
            // points map correctly only for an overlay canvas.
            RectTransformUtility.ScreenPointToLocalPointInRectangle(viewRect, eventData.position, null, out pointerStart);
            contentStart = content.anchoredPosition;
            dragging = true;
        }

        public virtual void OnDrag(PointerEventData eventData)
        {
            if (!dragging || !IsActive()) return;
            Vector2 cursor;
            if (!RectTransformUtility.ScreenPointToLocalPointInRectangle(viewRect, eventData.position, null, out cursor)) return;
            UpdateBounds();
            Vector2 position = contentStart + cursor - pointerStart;
            Vector2 offset = CalculateOffset(position - content.anchoredPosition);
            position += offset;
            if (movementType == MovementType.Elastic)
            {
                if (offset.x != 0) position.x -= RubberDelta(offset.x, viewBounds.width);
                if (offset.y != 0) position.y -= RubberDelta(offset.y, viewBounds.height);
            }
            SetContentAnchoredPosition(position);
        }

        public virtual void OnEndDrag(PointerEventData eventData) { dragging = false; }

        protected virtual void SetContentAnchoredPosition(Vector2 position)
        {
            if (!horizontal) position.x = content.anchoredPosition.x;
            if (!vertical) position.y = content.anchoredPosition.y;
            if (position != content.anchoredPosition)
            {
                content.anchoredPosition = position;
                UpdateBounds();
            }
        }

        protected virtual void LateUpdate()
        {
            if (null == content) return;
            UpdateBounds();
            // Uses scaled time, so a timeScale of 0 freezes elastic movement and inertia. Unity's
            // ScrollRect uses Time.unscaledDeltaTime here.
            float dt = Time.deltaTime;
            Vector2 offset = CalculateOffset(Vector2.zero);
            if (!dragging && dt > 0 && (offset != Vector2.zero || m_Velocity != Vector2.zero))
            {
                Vector2 position = content.anchoredPosition;
                position.x = Settle(position.x, offset.x, ref m_Velocity.x, dt);
                position.y = Settle(position.y, offset.y, ref m_Velocity.y, dt);
                if (movementType == MovementType.Clamped)
                    position += CalculateOffset(position - content.anchoredPosition);
                SetContentAnchoredPosition(position);
            }
            if (dragging && inertia && dt > 0)
                m_Velocity = Vector2.Lerp(m_Velocity, (content.anchoredPosition - prevPosition) / dt, dt * 10);
            if (content.anchoredPosition != prevPosition)
            {
                prevPosition = content.anchoredPosition;
                onValueChanged.Invoke(normalizedPosition);
            }
        }

        // One axis after a drag: springs back inside the bounds (elastic), or glides on and slows down (inertia).
        float Settle(float position, float offset, ref float speed, float dt)
        {
            if (movementType == MovementType.Elastic && offset != 0)
            {
                speed = 0;
                // Moves the content by the fraction dt / elasticity of the offset each frame,
                // capped at all of it. Unity's uses Mathf.SmoothDamp with elasticity as the smooth
                // time.
                return position + offset * Mathf.Min(1, dt / elasticity);
            }
            if (!inertia)
            {
                speed = 0;
                return position;
            }
            speed *= Mathf.Pow(decelerationRate, dt);
            if (Mathf.Abs(speed) < 1) speed = 0;
            return position + speed * dt;
        }

        public Vector2 normalizedPosition
        {
            get => new Vector2(horizontalNormalizedPosition, verticalNormalizedPosition);
            set { SetNormalizedPosition(value.x, 0); SetNormalizedPosition(value.y, 1); }
        }

        public float horizontalNormalizedPosition
        {
            get
            {
                UpdateBounds();
                if (contentBounds.width <= viewBounds.width) return viewBounds.xMin > contentBounds.xMin ? 1 : 0;
                return (viewBounds.xMin - contentBounds.xMin) / (contentBounds.width - viewBounds.width);
            }
            set => SetNormalizedPosition(value, 0);
        }

        public float verticalNormalizedPosition
        {
            get
            {
                UpdateBounds();
                if (contentBounds.height <= viewBounds.height) return viewBounds.yMin > contentBounds.yMin ? 1 : 0;
                return (viewBounds.yMin - contentBounds.yMin) / (contentBounds.height - viewBounds.height);
            }
            set => SetNormalizedPosition(value, 1);
        }

        protected virtual void SetNormalizedPosition(float value, int axis)
        {
            UpdateBounds();
            float hidden = axis == 0 ? contentBounds.width - viewBounds.width : contentBounds.height - viewBounds.height;
            float move = axis == 0 ? viewBounds.xMin - value * hidden - contentBounds.xMin : viewBounds.yMin - value * hidden - contentBounds.yMin;
            if (Mathf.Abs(move) <= 0.01f) return;
            Vector2 p = content.anchoredPosition;
            if (axis == 0) { p.x += move; m_Velocity.x = 0; } else { p.y += move; m_Velocity.y = 0; }
            content.anchoredPosition = p;
            UpdateBounds();
        }

        // The view's rect and the content's, both in the view's local space; content smaller than the view counts as the view's size.
        protected void UpdateBounds()
        {
            viewBounds = viewRect.rect;
            if (null == content) return;
            Rect r = content.rect;
            Vector2 min = viewRect.InverseTransformPoint(content.TransformPoint(new Vector3(r.xMin, r.yMin, 0)));
            Vector2 max = viewRect.InverseTransformPoint(content.TransformPoint(new Vector3(r.xMax, r.yMax, 0)));
            Rect b = new Rect(min, max - min);
            if (b.width < viewBounds.width)
            {
                b.x -= (viewBounds.width - b.width) * content.pivot.x;
                b.width = viewBounds.width;
            }
            if (b.height < viewBounds.height)
            {
                b.y -= (viewBounds.height - b.height) * content.pivot.y;
                b.height = viewBounds.height;
            }
            contentBounds = b;
        }

        // How far the content, moved by delta, would have to come back to stay within the view.
        protected Vector2 CalculateOffset(Vector2 delta)
        {
            Vector2 offset = Vector2.zero;
            if (movementType == MovementType.Unrestricted) return offset;
            if (horizontal)
            {
                float min = contentBounds.xMin + delta.x, max = contentBounds.xMax + delta.x;
                if (min > viewBounds.xMin) offset.x = viewBounds.xMin - min;
                else if (max < viewBounds.xMax) offset.x = viewBounds.xMax - max;
            }
            if (vertical)
            {
                float min = contentBounds.yMin + delta.y, max = contentBounds.yMax + delta.y;
                if (max < viewBounds.yMax) offset.y = viewBounds.yMax - max;
                else if (min > viewBounds.yMin) offset.y = viewBounds.yMin - min;
            }
            return offset;
        }

        static float RubberDelta(float overStretching, float viewSize)
        {
            return (1 - (1 / ((Mathf.Abs(overStretching) * 0.55f / viewSize) + 1))) * viewSize * Mathf.Sign(overStretching);
        }
    }
}
