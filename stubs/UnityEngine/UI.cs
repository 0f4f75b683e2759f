// Stand-in for the Unity engine's UI: the widgets keep their state, and a host presses a button
// with onClick.Invoke() or ExecuteEvents. Nothing is drawn.
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class MaskableGraphic : MonoBehaviour
    {
        public Color color = Color.white;
    }

    public class Text : MaskableGraphic
    {
        public string text = "";
        public Font font;
    }

    public class Image : MaskableGraphic
    {
        public float fillAmount = 1;
        public Sprite sprite;
    }

    public class RawImage : MaskableGraphic
    {
        public Texture texture;
    }

    public class Shadow : MonoBehaviour
    {
        public Color effectColor = new Color(0, 0, 0, 0.5f);
    }

    public class Outline : Shadow
    {
    }

    public class Selectable : MonoBehaviour
    {
        public bool interactable = true;
    }

    public class Button : Selectable, IPointerClickHandler
    {
        public class ButtonClickedEvent : UnityEvent { }

        public ButtonClickedEvent onClick = new ButtonClickedEvent();

        public void OnPointerClick(PointerEventData eventData)
        {
            // The click's pointer button is ignored here; Unity's Button answers only the left
            // button.
            if (interactable && gameObject.activeInHierarchy) onClick.Invoke();
        }
    }

    public class Toggle : Selectable, IPointerClickHandler
    {
        public void OnPointerClick(PointerEventData eventData)
        {
            if (interactable && gameObject.activeInHierarchy) isOn = !isOn;
        }

        public class ToggleEvent : UnityEvent<bool> { }

        public ToggleEvent onValueChanged = new ToggleEvent();
        [SerializeField] bool m_IsOn;

        public bool isOn
        {
            get { return m_IsOn; }
            set { if (m_IsOn == value) return; m_IsOn = value; onValueChanged.Invoke(value); }
        }
    }

    public class InputField : Selectable
    {
        public class SubmitEvent : UnityEvent<string> { }

        public string text = "";
        public SubmitEvent onEndEdit = new SubmitEvent();

        /// <summary>
        /// Empty here; in Unity these focus the field for typing.
        /// </summary>
        public void ActivateInputField() { }
        public void Select() { }
    }

    public class Scrollbar : Selectable
    {
        /// <summary>
        /// A plain field, unlike Unity's value, which clamps to 0..1.
        /// </summary>
        public float value;
    }

    public class ScrollRect : MonoBehaviour
    {
        public class ScrollRectEvent : UnityEvent<Vector2> { }

        public RectTransform content;
        public ScrollRectEvent onValueChanged = new ScrollRectEvent();
    }
}
