// Stand-in for Unity: UI controls; Button.onClick runs its listeners when invoked (the host's click), scrolling keeps its values.
using System;
using UnityEngine.Events;
namespace UnityEngine.UI
{
    public partial class Selectable : MonoBehaviour { }
    public partial class Button : Selectable
    {
        [Serializable] public partial class ButtonClickedEvent : UnityEvent { }
        public ButtonClickedEvent onClick = new ButtonClickedEvent();
    }
    public partial class Scrollbar : Selectable { }
    [RequireComponent(typeof(RectTransform))]
    public partial class ScrollRect : MonoBehaviour
    {
        public enum MovementType { Unrestricted, Elastic, Clamped }
        public enum ScrollbarVisibility { Permanent, AutoHide, AutoHideAndExpandViewport }
        public RectTransform content, viewport;
        public bool horizontal = true, vertical = true;
        public MovementType movementType = MovementType.Elastic;
        public float scrollSensitivity = 1f;
        public Scrollbar verticalScrollbar;
        public ScrollbarVisibility verticalScrollbarVisibility;
    }
}
