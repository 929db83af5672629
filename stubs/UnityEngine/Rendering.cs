// Stand-in for the Unity engine: sprites, renderers, cameras, screen, canvases, gizmos and built-in resources (nothing is drawn).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>A blank placeholder image: only a name and a size in world units (100 pixels per unit).</summary>
    public class Sprite : Object
    {
        [SerializeField] private Vector2 m_Size;

        private Sprite()
        {
        }

        /// <summary>Host: a blank sprite of the given world size.</summary>
        public static Sprite Create(string name, Vector2 size)
        {
            Sprite sprite = new Sprite { m_Size = size };
            sprite.name = name;
            return sprite;
        }

        /// <summary>Local bounds centred on the pivot (the sprite's centre).</summary>
        public Bounds bounds => new Bounds(Vector3.zero, new Vector3(m_Size.x, m_Size.y, 0f));
    }

    public class Renderer : Component
    {
        [SerializeField] private bool m_Enabled = true;
        [SerializeField] private int m_SortingOrder;

        public bool enabled { get => m_Enabled; set => m_Enabled = value; }
        public int sortingOrder { get => m_SortingOrder; set => m_SortingOrder = value; }

        public virtual Bounds bounds => new Bounds(transform.position, Vector3.zero);
    }

    public class SpriteRenderer : Renderer
    {
        [SerializeField] private Sprite m_Sprite;
        [SerializeField] private Color m_Color = Color.white;
        [SerializeField] private bool m_FlipY;

        public Sprite sprite { get => m_Sprite; set => m_Sprite = value; }
        public Color color { get => m_Color; set => m_Color = value; }
        public bool flipY { get => m_FlipY; set => m_FlipY = value; }

        /// <summary>Sprite size times the absolute world scale, at the transform position.</summary>
        public override Bounds bounds
        {
            get
            {
                if (m_Sprite == null) return new Bounds(transform.position, Vector3.zero);
                Vector3 scale = transform.lossyScale;
                Vector3 size = m_Sprite.bounds.size;
                return new Bounds(transform.position, new Vector3(size.x * Math.Abs(scale.x), size.y * Math.Abs(scale.y), 0f));
            }
        }
    }

    public static class Screen
    {
        public static int width { get; private set; } = 1920;
        public static int height { get; private set; } = 1080;

        /// <summary>Host: the size ScreenToWorldPoint and the UI use.</summary>
        public static void SetResolution(int width, int height, bool fullscreen)
        {
            Screen.width = width;
            Screen.height = height;
        }
    }

    /// <summary>Orthographic camera looking down -z at its transform position (rotation ignored).</summary>
    public class Camera : Behaviour
    {
        [SerializeField] private float m_OrthographicSize = 5f;

        /// <summary>First live, enabled camera on an active object.</summary>
        public static Camera main
        {
            get
            {
                foreach (Camera camera in FindObjectsOfType<Camera>())
                {
                    if (camera.isActiveAndEnabled) return camera;
                }
                return null;
            }
        }

        public float orthographicSize { get => m_OrthographicSize; set => m_OrthographicSize = value; }

        // World units per screen pixel: the view is 2 * orthographicSize high.
        private float UnitsPerPixel => Screen.height > 0 ? 2f * m_OrthographicSize / Screen.height : 0f;

        /// <summary>Screen pixels (z = distance in front of the camera) to world.</summary>
        public Vector3 ScreenToWorldPoint(Vector3 position)
        {
            Vector3 camera = transform.position;
            float unit = UnitsPerPixel;
            return new Vector3(
                camera.x + (position.x - Screen.width * 0.5f) * unit,
                camera.y + (position.y - Screen.height * 0.5f) * unit,
                camera.z + position.z);
        }

        /// <summary>World to screen pixels; z is the distance in front of the camera.</summary>
        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Vector3 camera = transform.position;
            float unit = UnitsPerPixel;
            if (unit <= 0f) return new Vector3(0f, 0f, position.z - camera.z);
            return new Vector3(
                (position.x - camera.x) / unit + Screen.width * 0.5f,
                (position.y - camera.y) / unit + Screen.height * 0.5f,
                position.z - camera.z);
        }
    }

    /// <summary>A screen-space overlay canvas, which has no camera.</summary>
    public class Canvas : Behaviour
    {
        public Camera worldCamera => null;
    }

    public class CanvasGroup : Behaviour
    {
        [SerializeField] private bool m_Interactable = true;
        [SerializeField] private bool m_BlocksRaycasts = true;

        public bool interactable { get => m_Interactable; set => m_Interactable = value; }
        public bool blocksRaycasts { get => m_BlocksRaycasts; set => m_BlocksRaycasts = value; }
    }

    /// <summary>Editor drawing: the calls are accepted and kept, nothing is drawn.</summary>
    public static class Gizmos
    {
        public static Color color { get; set; } = Color.white;

        public static void DrawLine(Vector3 from, Vector3 to)
        {
        }
    }

    public static class Resources
    {
        private static readonly Dictionary<string, Object> builtins = new Dictionary<string, Object>();

        /// <summary>Unity's built-in assets: here a blank 1x1 Sprite per path, the same one on each call.</summary>
        public static Object GetBuiltinResource(Type type, string path)
        {
            if (type != typeof(Sprite) && type != typeof(Object)) return null;
            if (!builtins.TryGetValue(path, out Object resource) || resource == null)
            {
                resource = Sprite.Create(path, Vector2.one);
                builtins[path] = resource;
            }
            return resource;
        }
    }
}

namespace UnityEngine.Rendering
{
    /// <summary>Post-processing volume: only its blend weight.</summary>
    public class Volume : MonoBehaviour
    {
        public float weight = 1f;
    }
}
