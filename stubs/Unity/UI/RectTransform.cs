// Stand-in of Unity (RectTransform, Canvas): not the real engine; only what src/ uses.
namespace UnityEngine
{
    /// <summary>
    /// A Transform with a rectangle: sizeDelta is its size (no layout groups run here), pivot
    /// places it around the local position, anchors are plain values the scripts read back.
    /// </summary>
    public class RectTransform : Transform
    {
        public Vector2 sizeDelta = new Vector2(100f, 100f);
        public Vector2 pivot = new Vector2(0.5f, 0.5f);
        public Vector2 anchorMin = new Vector2(0.5f, 0.5f);
        public Vector2 anchorMax = new Vector2(0.5f, 0.5f);

        public Rect rect => new Rect(-pivot.x * sizeDelta.x, -pivot.y * sizeDelta.y, sizeDelta.x, sizeDelta.y);

        public Vector2 anchoredPosition
        {
            get => localPosition;
            set => localPosition = new Vector3(value.x, value.y, localPosition.z);
        }

        public Vector2 offsetMin
        {
            get => new Vector2(anchoredPosition.x - sizeDelta.x * pivot.x, anchoredPosition.y - sizeDelta.y * pivot.y);
            set => SetOffsets(value, offsetMax);
        }

        public Vector2 offsetMax
        {
            get => new Vector2(anchoredPosition.x + sizeDelta.x * (1f - pivot.x), anchoredPosition.y + sizeDelta.y * (1f - pivot.y));
            set => SetOffsets(offsetMin, value);
        }

        void SetOffsets(Vector2 min, Vector2 max)
        {
            sizeDelta = new Vector2(max.x - min.x, max.y - min.y);
            anchoredPosition = new Vector2(min.x + sizeDelta.x * pivot.x, min.y + sizeDelta.y * pivot.y);
        }

        /// <summary>Corners in world space: bottom-left, top-left, top-right, bottom-right.</summary>
        public void GetWorldCorners(Vector3[] corners)
        {
            var r = rect;
            corners[0] = TransformPoint(new Vector3(r.x, r.y, 0f));
            corners[1] = TransformPoint(new Vector3(r.x, r.y + r.height, 0f));
            corners[2] = TransformPoint(new Vector3(r.x + r.width, r.y + r.height, 0f));
            corners[3] = TransformPoint(new Vector3(r.x + r.width, r.y, 0f));
        }
    }

    public class Canvas : Behaviour
    {
        /// <summary>Stand-in: layout is never deferred here, so there is nothing to flush.</summary>
        public static void ForceUpdateCanvases() { }
    }
}
