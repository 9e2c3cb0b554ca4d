// Stand-in for Unity's uGUI (UnityEngine.UI) and event system (UnityEngine.EventSystems), not served here: controls that hold
// their state (Button.onClick/interactable, Image, RawImage, Slider.value), the current EventSystem with its
// selection, and the pointer interfaces. Nothing is drawn. Button.Press() is the click (as Unity's Button.Press does).
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.EventSystems
{
    public abstract class UIBehaviour : MonoBehaviour
    {
        public virtual bool IsActive() => isActiveAndEnabled;
    }

    public class BaseEventData
    {
        public BaseEventData(EventSystem eventSystem) => currentInputModule = eventSystem;
        public EventSystem currentInputModule { get; }
        public GameObject selectedObject { get; set; }
        public bool used { get; private set; }
        public void Use() => used = true;
    }

    public class PointerEventData : BaseEventData
    {
        public enum InputButton { Left, Right, Middle }
        public PointerEventData(EventSystem eventSystem) : base(eventSystem) { }
        public InputButton button { get; set; }
        public Vector2 position { get; set; }
        public GameObject pointerEnter { get; set; }
        public GameObject pointerPress { get; set; }
    }

    public interface IEventSystemHandler { }
    public interface IPointerEnterHandler : IEventSystemHandler { void OnPointerEnter(PointerEventData eventData); }
    public interface IPointerExitHandler : IEventSystemHandler { void OnPointerExit(PointerEventData eventData); }
    public interface IPointerClickHandler : IEventSystemHandler { void OnPointerClick(PointerEventData eventData); }
    public interface ISubmitHandler : IEventSystemHandler { void OnSubmit(BaseEventData eventData); }
    public interface ISelectHandler : IEventSystemHandler { void OnSelect(BaseEventData eventData); }
    public interface IDeselectHandler : IEventSystemHandler { void OnDeselect(BaseEventData eventData); }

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
            set => _current = value;
        }

        public GameObject currentSelectedGameObject { get; private set; }
        public bool alreadySelecting { get; private set; }

        private void OnEnable() => _current = this;
        private void OnDisable() { if (_current == this) _current = null; }

        public void SetSelectedGameObject(GameObject selected) => SetSelectedGameObject(selected, new BaseEventData(this));
        public void SetSelectedGameObject(GameObject selected, BaseEventData pointer)
        {
            if (alreadySelecting || currentSelectedGameObject == selected) return;
            alreadySelecting = true;
            try
            {
                if (currentSelectedGameObject)
                    foreach (var h in currentSelectedGameObject.GetComponents<IDeselectHandler>()) h.OnDeselect(pointer);
                currentSelectedGameObject = selected;
                if (selected)
                    foreach (var h in selected.GetComponents<ISelectHandler>()) h.OnSelect(pointer);
            }
            finally { alreadySelecting = false; }
        }

        // Whether the pointer is over a UI object: the one given with the last Mouse.current.Press (stand-in).
        public bool IsPointerOverGameObject() => InputSystem.Mouse.current._over && InputSystem.Mouse.current._over.activeInHierarchy;
        public bool IsPointerOverGameObject(int pointerId) => IsPointerOverGameObject();
    }
}

namespace UnityEngine.UI
{
    public abstract class Graphic : UIBehaviour
    {
        [SerializeField] protected Color m_Color = Color.white;
        [SerializeField] private bool m_RaycastTarget = true;
        public virtual Color color { get => m_Color; set => m_Color = value; }
        public bool raycastTarget { get => m_RaycastTarget; set => m_RaycastTarget = value; }
        public RectTransform rectTransform => transform as RectTransform;
    }

    public abstract class MaskableGraphic : Graphic { }

    public class Image : MaskableGraphic
    {
        [SerializeField] private Sprite m_Sprite;
        public Sprite sprite { get => m_Sprite; set => m_Sprite = value; }
    }

    public class RawImage : MaskableGraphic
    {
        [SerializeField] private Texture m_Texture;
        public Texture texture { get => m_Texture; set => m_Texture = value; }
    }

    public class Selectable : UIBehaviour, ISelectHandler, IDeselectHandler
    {
        [SerializeField] private bool m_Interactable = true;
        [SerializeField] private Graphic m_TargetGraphic;
        public bool interactable { get => m_Interactable; set => m_Interactable = value; }
        public Graphic targetGraphic { get => m_TargetGraphic; set => m_TargetGraphic = value; }
        public Image image { get => m_TargetGraphic as Image; set => m_TargetGraphic = value; }
        public virtual bool IsInteractable() => m_Interactable;
        public virtual void Select() => EventSystem.current.SetSelectedGameObject(gameObject);
        public virtual void OnSelect(BaseEventData eventData) { }
        public virtual void OnDeselect(BaseEventData eventData) { }
    }

    public class Button : Selectable, IPointerClickHandler, ISubmitHandler
    {
        [Serializable] public class ButtonClickedEvent : UnityEvent { }
        [SerializeField] private ButtonClickedEvent m_OnClick = new();
        public ButtonClickedEvent onClick { get => m_OnClick; set => m_OnClick = value; }

        // The click: runs onClick when the button is active and interactable.
        public void Press()
        {
            if (!IsActive() || !IsInteractable()) return;
            m_OnClick.Invoke();
        }

        public virtual void OnPointerClick(PointerEventData eventData) { if (eventData.button == PointerEventData.InputButton.Left) Press(); }
        public virtual void OnSubmit(BaseEventData eventData) => Press();
    }

    public class Slider : Selectable
    {
        [Serializable] public class SliderEvent : UnityEvent<float> { }
        [SerializeField] private float m_MinValue, m_MaxValue = 1f, m_Value;
        [SerializeField] private bool m_WholeNumbers;
        [SerializeField] private SliderEvent m_OnValueChanged = new();
        public SliderEvent onValueChanged { get => m_OnValueChanged; set => m_OnValueChanged = value; }
        public float minValue { get => m_MinValue; set { m_MinValue = value; Set(m_Value, false); } }
        public float maxValue { get => m_MaxValue; set { m_MaxValue = value; Set(m_Value, false); } }
        public bool wholeNumbers { get => m_WholeNumbers; set { m_WholeNumbers = value; Set(m_Value, false); } }
        public virtual float value { get => m_Value; set => Set(value, true); }
        public float normalizedValue { get => Mathf.InverseLerp(m_MinValue, m_MaxValue, m_Value); set => this.value = Mathf.Lerp(m_MinValue, m_MaxValue, value); }
        public virtual void SetValueWithoutNotify(float input) => Set(input, false);

        private void Set(float input, bool notify)
        {
            var v = Mathf.Clamp(input, Mathf.Min(m_MinValue, m_MaxValue), Mathf.Max(m_MinValue, m_MaxValue));
            if (m_WholeNumbers) v = Mathf.Round(v);
            if (m_Value == v) return;
            m_Value = v;
            if (notify) m_OnValueChanged.Invoke(v);
        }
    }
}
