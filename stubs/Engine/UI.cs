// Stand-in for Unity's uGUI (UnityEngine.UI) and event system (UnityEngine.EventSystems), not served here: controls that hold
// their state (Button.onClick/interactable, Image and RawImage colours, Slider.value), the current EventSystem with its
// selection, and the pointer interfaces. Nothing is drawn. Button.Press() is the click (as Unity's Button.Press does).
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.EventSystems
{
    public abstract class UIBehaviour : MonoBehaviour
    {
        public virtual bool IsActive() => isActiveAndEnabled;
    }

    public class BaseEventData { }
    public class PointerEventData : BaseEventData { }

    public interface IEventSystemHandler { }
    public interface IPointerExitHandler : IEventSystemHandler { void OnPointerExit(PointerEventData eventData); }

    // The current event system: created on first use when no scene holds one.
    public class EventSystem : UIBehaviour
    {
        private static EventSystem _current;
        public static EventSystem current
        {
            get
            {
                if (_current) return _current;
                var go = new GameObject("EventSystem");
                DontDestroyOnLoad(go);
                return _current = go.AddComponent<EventSystem>();
            }
        }

        public GameObject currentSelectedGameObject { get; private set; }
        public void SetSelectedGameObject(GameObject selected) => currentSelectedGameObject = selected;

        // Whether the pointer is over a UI object: the one given with the last Mouse.current.Press (stand-in).
        public bool IsPointerOverGameObject() => InputSystem.Mouse.current._over && InputSystem.Mouse.current._over.activeInHierarchy;
    }
}

namespace UnityEngine.UI
{
    public abstract class Graphic : UIBehaviour
    {
        [SerializeField] protected Color m_Color = Color.white;
        public virtual Color color { get => m_Color; set => m_Color = value; }
    }

    public abstract class MaskableGraphic : Graphic { }
    public class Image : MaskableGraphic { }
    public class RawImage : MaskableGraphic { }

    public class Selectable : UIBehaviour
    {
        [SerializeField] private bool m_Interactable = true;
        public bool interactable { get => m_Interactable; set => m_Interactable = value; }
        public virtual bool IsInteractable() => m_Interactable;
        public virtual void Select() => EventSystem.current.SetSelectedGameObject(gameObject);
    }

    public class Button : Selectable
    {
        [Serializable] public class ButtonClickedEvent : UnityEvent { }
        [SerializeField] private ButtonClickedEvent m_OnClick = new();
        public ButtonClickedEvent onClick => m_OnClick;

        // The click: runs onClick when the button is active and interactable.
        public void Press()
        {
            if (!IsActive() || !IsInteractable()) return;
            m_OnClick.Invoke();
        }
    }

    public class Slider : Selectable
    {
        [SerializeField] private float m_MinValue, m_MaxValue = 1f, m_Value;
        public virtual float value { get => m_Value; set => m_Value = Mathf.Clamp(value, m_MinValue, m_MaxValue); }
    }
}
