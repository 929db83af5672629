// Stand-in for the Unity engine: uGUI (Graphic, Image, Selectable, Button), UnityEvent, TextMeshPro text and event-system types.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    /// <summary>Run-time listeners only (no persistent, inspector-wired calls).</summary>
    [Serializable]
    public class UnityEvent
    {
        [NonSerialized] private List<UnityAction> listeners = new List<UnityAction>();

        public void AddListener(UnityAction call)
        {
            if (call != null) Listeners.Add(call);
        }

        /// <summary>Calls the listeners in the order they were added (a snapshot, so listeners may change the list).</summary>
        public void Invoke()
        {
            foreach (UnityAction call in Listeners.ToArray()) call();
        }

        // A deserialized or copied event may come without the list.
        private List<UnityAction> Listeners => listeners ?? (listeners = new List<UnityAction>());
    }
}

namespace UnityEngine
{
    public static class RectTransformUtility
    {
        /// <summary>
        /// Screen-space canvas: the root canvas is centred on the screen, so the rect's screen position is
        /// the screen centre plus its world offset from the root canvas; local = screen - that position.
        /// </summary>
        public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint)
        {
            localPoint = Vector2.zero;
            if (rect == null) return false;
            // cam is never read, and the rect's rotation and scale are not undone. Unity instead
            // maps the point through the camera onto the rect's plane and into its local space.
            Vector2 screenCentre = new Vector2(Screen.width * 0.5f, Screen.height * 0.5f);
            Transform root = rect;
            for (Transform t = rect; t != null; t = t.parent)
            {
                if (t.GetComponent<Canvas>() != null) root = t;
            }
            Vector2 rectScreenPosition = screenCentre + ((Vector2)rect.position - (Vector2)root.position);
            localPoint = screenPoint - rectScreenPosition;
            return true;
        }
    }
}

namespace UnityEngine.EventSystems
{
    public abstract class UIBehaviour : MonoBehaviour
    {
    }

    public interface IEventSystemHandler
    {
    }

    public interface IPointerClickHandler : IEventSystemHandler
    {
        void OnPointerClick(PointerEventData eventData);
    }

    public interface IPointerDownHandler : IEventSystemHandler
    {
        void OnPointerDown(PointerEventData eventData);
    }

    /// <summary>The scene's input module owner; the first enabled one becomes current.</summary>
    public class EventSystem : UIBehaviour
    {
        public static EventSystem current { get; set; }

        /// <summary>
        /// Empty in this stub. Unity's EventSystem stores the object as currentSelectedGameObject
        /// and sends deselect and select events.
        /// </summary>
        public void SetSelectedGameObject(GameObject selected)
        {
        }

        private void OnEnable()
        {
            if (current == null) current = this;
        }

        private void OnDisable()
        {
            if (current == this) current = null;
        }
    }

    public class BaseEventData
    {
        /// <summary>
        /// The event system argument is dropped here. Unity's BaseEventData keeps it to reach the
        /// current input module and the selected object.
        /// </summary>
        public BaseEventData(EventSystem eventSystem)
        {
        }
    }

    public class PointerEventData : BaseEventData
    {
        public enum InputButton
        {
            Left = 0,
            Right = 1,
        }

        public PointerEventData(EventSystem eventSystem) : base(eventSystem)
        {
        }

        public InputButton button { get; set; }
    }
}

namespace UnityEngine.UI
{
    public abstract class Graphic : UIBehaviour
    {
        [SerializeField] private Color m_Color = Color.white;
        [SerializeField] private bool m_RaycastTarget = true;

        public virtual Color color { get => m_Color; set => m_Color = value; }
        public virtual bool raycastTarget { get => m_RaycastTarget; set => m_RaycastTarget = value; }
        public RectTransform rectTransform => transform as RectTransform;
    }

    public class Image : Graphic
    {
        public enum Type
        {
            Simple = 0,
            Sliced = 1,
            Filled = 3,
        }

        public enum FillMethod
        {
            Horizontal = 0,
            Radial360 = 4,
        }

        public enum OriginHorizontal
        {
            Left = 0,
        }

        [SerializeField] private Sprite m_Sprite;
        [SerializeField] private Type m_Type = Type.Simple;
        [SerializeField] private FillMethod m_FillMethod = FillMethod.Radial360;
        [SerializeField] private int m_FillOrigin;
        [SerializeField] private float m_FillAmount = 1f;
        [SerializeField] private bool m_PreserveAspect;

        public Sprite sprite { get => m_Sprite; set => m_Sprite = value; }
        public Type type { get => m_Type; set => m_Type = value; }
        public FillMethod fillMethod { get => m_FillMethod; set => m_FillMethod = value; }
        public int fillOrigin { get => m_FillOrigin; set => m_FillOrigin = value; }
        public float fillAmount { get => m_FillAmount; set => m_FillAmount = Mathf.Clamp01(value); }
        public bool preserveAspect { get => m_PreserveAspect; set => m_PreserveAspect = value; }
    }

    /// <summary>Animator trigger names a Selectable uses in Animation transition mode (Unity's defaults).</summary>
    [Serializable]
    public class AnimationTriggers
    {
        [SerializeField] private string m_NormalTrigger = "Normal";
        [SerializeField] private string m_HighlightedTrigger = "Highlighted";
        [SerializeField] private string m_PressedTrigger = "Pressed";
        [SerializeField] private string m_SelectedTrigger = "Selected";
        [SerializeField] private string m_DisabledTrigger = "Disabled";

        public string normalTrigger => m_NormalTrigger;
        public string highlightedTrigger => m_HighlightedTrigger;
        public string pressedTrigger => m_PressedTrigger;
        public string selectedTrigger => m_SelectedTrigger;
        public string disabledTrigger => m_DisabledTrigger;
    }

    public class Selectable : UIBehaviour
    {
        public enum Transition
        {
            ColorTint = 1,
            Animation = 3,
        }

        [SerializeField] private bool m_Interactable = true;
        [SerializeField] private Graphic m_TargetGraphic;
        [SerializeField] private Transition m_Transition = Transition.ColorTint;
        [SerializeField] private AnimationTriggers m_AnimationTriggers = new AnimationTriggers();

        public bool interactable { get => m_Interactable; set => m_Interactable = value; }
        public Graphic targetGraphic { get => m_TargetGraphic; set => m_TargetGraphic = value; }
        public Transition transition => m_Transition;
        public AnimationTriggers animationTriggers => m_AnimationTriggers;
    }

    public class Button : Selectable
    {
        [Serializable]
        public class ButtonClickedEvent : UnityEvent
        {
        }

        [SerializeField] private ButtonClickedEvent m_OnClick = new ButtonClickedEvent();

        public ButtonClickedEvent onClick => m_OnClick;
    }
}

namespace TMPro
{
    public abstract class TMP_Text : UnityEngine.UI.Graphic
    {
        [SerializeField] private string m_text = string.Empty;
        [SerializeField] private bool m_isRichText = true;

        public virtual string text { get => m_text; set => m_text = value; }
        public bool richText { get => m_isRichText; set => m_isRichText = value; }
    }

    public class TextMeshProUGUI : TMP_Text
    {
    }
}
