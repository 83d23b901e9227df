// Stand-in for Unity's UI module (UnityEngine.UI, UnityEngine.Events, UnityEngine.EventSystems).
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);
    public class UnityEvent { }
    public class UnityEvent<T0> { }
}

namespace UnityEngine.EventSystems
{
    public class PointerEventData { }
    public class UIBehaviour : MonoBehaviour { }
}

namespace UnityEngine.UI
{
    public class Graphic : EventSystems.UIBehaviour { }
    public class MaskableGraphic : Graphic { }
    public class Text : MaskableGraphic { }
    public class Image : MaskableGraphic { }
    public class RawImage : MaskableGraphic { }
    public class Selectable : EventSystems.UIBehaviour { }
    public class Button : Selectable { }
    public class Dropdown : Selectable { }
    public class ScrollRect : EventSystems.UIBehaviour { }
    public class LayoutGroup : EventSystems.UIBehaviour { }
    public class GridLayoutGroup : LayoutGroup { public enum Constraint { Flexible, FixedColumnCount, FixedRowCount } }
}
