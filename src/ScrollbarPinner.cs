/*
 * Keeps the mod list's scrollbar at a fixed distance inside the right edge of the canvas. The list
 * is widened from its left edge, which would otherwise carry the scrollbar along with it.
 */
using UnityEngine;

namespace ModList
{
    /// Moves its scrollbar every frame so that the bar's right edge sits Margin units inside the
    /// right edge of CanvasRect.
    internal sealed class ScrollbarPinner : MonoBehaviour
    {
        private readonly Vector3[] corners = new Vector3[4];

        internal RectTransform CanvasRect { get; set; }

        internal float Margin { get; set; }

        /// <summary>
        /// After the layout has run, so its placement is the one corrected. The shift is measured in
        /// the canvas's units and applied to the bar's position in its parent, which is unscaled
        /// against the canvas.
        /// </summary>
        private void LateUpdate()
        {
            if (CanvasRect == null) return;

            RectTransform bar = (RectTransform)transform;
            bar.GetWorldCorners(corners);
            // Index 2 is the top right corner.
            float right = CanvasRect.InverseTransformPoint(corners[2]).x;
            float shift = CanvasRect.rect.xMax - Margin - right;

            if (!Mathf.Approximately(shift, 0f))
                bar.anchoredPosition = new Vector2(bar.anchoredPosition.x + shift, bar.anchoredPosition.y);
        }
    }
}
