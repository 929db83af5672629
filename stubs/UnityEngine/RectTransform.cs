// Stand-in for the Unity engine: RectTransform, the Transform of UI objects (anchors, pivot, size).
namespace UnityEngine
{
    public class RectTransform : Transform
    {
        [SerializeField] private Vector2 m_AnchorMin = new Vector2(0.5f, 0.5f);
        [SerializeField] private Vector2 m_AnchorMax = new Vector2(0.5f, 0.5f);
        [SerializeField] private Vector2 m_SizeDelta = new Vector2(100f, 100f);
        [SerializeField] private Vector2 m_Pivot = new Vector2(0.5f, 0.5f);

        protected internal RectTransform()
        {
        }

        /// <summary>The pivot's offset from the anchor reference point; stored as the local position.</summary>
        public Vector2 anchoredPosition
        {
            // The local position is what gets stored, so if the parent's size changes,
            // anchoredPosition shifts instead. In Unity, anchoredPosition stays and the local
            // position moves.
            get
            {
                Vector2 reference = AnchorReference();
                Vector3 local = localPosition;
                return new Vector2(local.x - reference.x, local.y - reference.y);
            }
            set
            {
                Vector2 reference = AnchorReference();
                localPosition = new Vector3(value.x + reference.x, value.y + reference.y, localPosition.z);
            }
        }

        public Vector2 sizeDelta
        {
            get => m_SizeDelta;
            set => m_SizeDelta = value;
        }

        public Vector2 anchorMin
        {
            get => m_AnchorMin;
            set => KeepAnchoredPosition(() => m_AnchorMin = value);
        }

        public Vector2 anchorMax
        {
            get => m_AnchorMax;
            set => KeepAnchoredPosition(() => m_AnchorMax = value);
        }

        public Vector2 pivot
        {
            get => m_Pivot;
            set => KeepAnchoredPosition(() => m_Pivot = value);
        }

        /// <summary>In local space around the pivot; size = sizeDelta plus the anchors' share of the parent's size.</summary>
        public Rect rect
        {
            get
            {
                // A RectTransform whose parent is not a RectTransform gets a parent size of zero
                // here, so its anchors add nothing. In Unity, a screen-space canvas root is sized
                // to the screen.
                Vector2 parentSize = ParentRect == null ? Vector2.zero : ParentRect.rect.size;
                float width = m_SizeDelta.x + (m_AnchorMax.x - m_AnchorMin.x) * parentSize.x;
                float height = m_SizeDelta.y + (m_AnchorMax.y - m_AnchorMin.y) * parentSize.y;
                return new Rect(-m_Pivot.x * width, -m_Pivot.y * height, width, height);
            }
        }

        public Vector2 offsetMin
        {
            get => anchoredPosition - Multiply(m_SizeDelta, m_Pivot);
            set
            {
                Vector2 offset = value - offsetMin;
                m_SizeDelta -= offset;
                anchoredPosition += Multiply(offset, Vector2.one - m_Pivot);
            }
        }

        public Vector2 offsetMax
        {
            get => anchoredPosition + Multiply(m_SizeDelta, Vector2.one - m_Pivot);
            set
            {
                Vector2 offset = value - offsetMax;
                m_SizeDelta += offset;
                anchoredPosition += Multiply(offset, m_Pivot);
            }
        }

        private static Vector2 Multiply(Vector2 a, Vector2 b) => new Vector2(a.x * b.x, a.y * b.y);

        private RectTransform ParentRect => parent as RectTransform;

        /// <summary>Where the anchors put the pivot in the parent's local space when anchoredPosition is zero.</summary>
        private Vector2 AnchorReference()
        {
            RectTransform parentRect = ParentRect;
            if (parentRect == null)
            {
                return Vector2.zero;
            }
            Rect area = parentRect.rect;
            float ax = m_AnchorMin.x + (m_AnchorMax.x - m_AnchorMin.x) * m_Pivot.x;
            float ay = m_AnchorMin.y + (m_AnchorMax.y - m_AnchorMin.y) * m_Pivot.y;
            return new Vector2(area.x + area.width * ax, area.y + area.height * ay);
        }

        /// <summary>Script changes to anchors or pivot keep anchoredPosition, as in Unity.</summary>
        private void KeepAnchoredPosition(System.Action change)
        {
            Vector2 kept = anchoredPosition;
            change();
            anchoredPosition = kept;
        }
    }
}
