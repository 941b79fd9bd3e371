// Stand-in for the Unity engine's screen and UI layout. World space is screen pixels, as on a
// screen-space overlay canvas; no camera renders here.
namespace UnityEngine
{
    public static class Screen
    {
        public static int width => 1920;
        public static int height => 1080;
    }

    public enum RenderMode { ScreenSpaceOverlay, ScreenSpaceCamera, WorldSpace }

    public sealed class Canvas : Component
    {
        public RenderMode renderMode { get; set; }
        public int sortingOrder { get; set; }
        public Camera worldCamera { get; set; }
    }

    public sealed class Camera : Component { }

    public sealed class RectTransform : Transform
    {
        public Vector2 anchorMin { get; set; } = new Vector2(0.5f, 0.5f);
        public Vector2 anchorMax { get; set; } = new Vector2(0.5f, 0.5f);
        public Vector2 pivot { get; set; } = new Vector2(0.5f, 0.5f);
        public Vector2 sizeDelta { get; set; } = new Vector2(100f, 100f);
        public Vector2 anchoredPosition { get; set; }

        /// <summary>The rectangle around the pivot, in local units.</summary>
        public Rect rect
        {
            get
            {
                var area = ScreenArea();
                return new Rect(-pivot.x * area.width, -pivot.y * area.height, area.width, area.height);
            }
        }

        public override Vector3 TransformPoint(Vector3 position)
        {
            var area = ScreenArea();
            return new Vector3(area.x + pivot.x * area.width + position.x, area.y + pivot.y * area.height + position.y, position.z);
        }

        /// <summary>
        /// Where the rectangle lies on screen. One whose parent is no RectTransform covers the screen,
        /// as an overlay canvas does; the others are laid out in their parent's area from their anchors.
        /// </summary>
        private Rect ScreenArea()
        {
            if (!(parent is RectTransform outer)) return new Rect(0f, 0f, Screen.width, Screen.height);
            var within = outer.ScreenArea();
            var left = within.x + anchorMin.x * within.width;
            var right = within.x + anchorMax.x * within.width;
            var bottom = within.y + anchorMin.y * within.height;
            var top = within.y + anchorMax.y * within.height;
            var width = right - left + sizeDelta.x;
            var height = top - bottom + sizeDelta.y;
            var pivotX = left + (right - left) * pivot.x + anchoredPosition.x;
            var pivotY = bottom + (top - bottom) * pivot.y + anchoredPosition.y;
            return new Rect(pivotX - pivot.x * width, pivotY - pivot.y * height, width, height);
        }
    }

    public static class RectTransformUtility
    {
        /// <summary>World points are screen pixels here, whatever the camera.</summary>
        public static Vector2 WorldToScreenPoint(Camera cam, Vector3 worldPoint) => new Vector2(worldPoint.x, worldPoint.y);
    }
}

namespace UnityEngine.UI
{
    public class Graphic : MonoBehaviour
    {
        public Color color { get; set; } = Color.white;
        public bool raycastTarget { get; set; } = true;
    }
}
