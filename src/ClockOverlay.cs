using System;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace FateCoop.DayNight
{
    /// <summary>
    /// A small clock beside the game's own location title.
    ///
    /// The clock is a TextMeshPro label using a font taken from the game's own labels,
    /// so it reads as part of the game. The plugin decides when it is shown.
    /// </summary>
    internal sealed class ClockOverlay : MonoBehaviour
    {
        private Canvas canvas;
        private TextMeshProUGUI label;
        private RectTransform rect;
        private float nextPlace;
        private float nextBuild;
        private bool shown;

        internal static ClockOverlay Instance { get; private set; }

        /// <summary>
        /// Only one overlay is ever created; later calls return at once, so the driver cannot stack
        /// a second clock.
        /// </summary>
        internal static void Install(Transform parent)
        {
            if (Instance != null) return;
            var go = new GameObject("FATE Day Night Clock");
            go.transform.SetParent(parent, false);
            Instance = go.AddComponent<ClockOverlay>();
        }

        /// <summary>Called every frame by the driver. The overlay decides what can be shown.</summary>
        internal void Set(bool show, string clock)
        {
            if (!show)
            {
                if (label != null) label.gameObject.SetActive(false);
                shown = false;
                return;
            }
            // Building is retried at most once a second, because no font may be available in the
            // first frames.
            if (label == null && Time.unscaledTime >= nextBuild)
            {
                nextBuild = Time.unscaledTime + 1f;
                Build();
            }
            // The label stays null until a build succeeds; until then the clock is silently not
            // shown.
            if (label == null || rect == null) return;
            if (!shown)
            {
                label.gameObject.SetActive(true);
                shown = true;
            }
            // Assigning only on change spares TextMeshPro a re-layout on frames where the minute
            // has not moved.
            if (label.text != clock) label.text = clock;
            // Placement scans every TextMeshPro label in memory, so it runs every two seconds
            // rather than every frame.
            if (Time.unscaledTime >= nextPlace)
            {
                nextPlace = Time.unscaledTime + 2f;
                Place();
            }
        }

        private bool Build()
        {
            if (label != null && label.gameObject != null) return true;
            var font = FindFont();
            if (font == null) return false;

            var root = new GameObject("Clock Canvas", typeof(RectTransform));
            root.transform.SetParent(transform, false);
            canvas = root.AddComponent<Canvas>();
            canvas.renderMode = RenderMode.ScreenSpaceOverlay;
            // A high sorting order keeps this overlay canvas drawn above overlay canvases with
            // lower orders.
            canvas.sortingOrder = 300;

            var go = new GameObject("Clock", typeof(RectTransform));
            go.transform.SetParent(root.transform, false);
            label = go.AddComponent<TextMeshProUGUI>();
            label.font = font;
            label.fontSharedMaterial = font.material;
            label.text = string.Empty;
            // Rich text is off so the clock string is shown literally, never parsed as tags.
            label.richText = false;
            // Not a raycast target, so the label never swallows clicks meant for the game's UI
            // underneath.
            label.raycastTarget = false;
            label.textWrappingMode = TextWrappingModes.NoWrap;
            label.alignment = TextAlignmentOptions.TopRight;
            label.fontSize = 26f;
            label.color = new Color(1f, 0.9f, 0.7f, 1f);

            rect = (RectTransform)go.transform;
            rect.anchorMin = rect.anchorMax = new Vector2(1f, 1f);
            rect.pivot = new Vector2(1f, 1f);
            rect.sizeDelta = new Vector2(320f, 40f);
            // Fallback spot under the top-right corner, the same one Place returns to when no
            // title is found.
            rect.anchoredPosition = new Vector2(-28f, -96f);
            return true;
        }

        /// <summary>Sit just under the game's location title, in the game's own style.</summary>
        private void Place()
        {
            if (rect == null || label == null) return;
            var anchor = FindAnchorLabel();
            if (anchor != null && ScreenRect(anchor.transform as RectTransform, out var title))
            {
                const float clearance = 0.7f;

                // The gap follows the title's height but never drops under 14 px; a 40 px title
                // gives a 28 px gap.
                var gap = Mathf.Max(14f, title.height * clearance);
                // Right-align with the title, keeping a small margin from the screen edge.
                float x = Mathf.Min(title.xMax, Screen.width - 12f);
                // Anchored at the top-right corner, so both offsets are negative. With a 1080 px
                // screen, a title bottom at y 900 and a 28 px gap, y is -(1080 - 900) - 28 = -208.
                rect.anchoredPosition = new Vector2(x - Screen.width, -(Screen.height - title.yMin) - gap);
                // Takes 80% of the title's size, held between 14 and 34; a 30 pt title gives 24
                // pt.
                label.fontSize = Mathf.Clamp(anchor.fontSize * 0.8f, 14f, 34f);
                label.color = anchor.color;
                return;
            }

            // No title on screen: fall back to the fixed position, size and colour used at build
            // time.
            rect.anchoredPosition = new Vector2(-28f, -96f);
            label.fontSize = 26f;
            label.color = new Color(1f, 0.9f, 0.7f, 1f);
        }

        /// <summary>
        /// The game's own location title: a top-right TextMeshPro label whose text is the
        /// current location's name, else one containing it, else a "LOCATION" caption,
        /// else the highest visible label there.
        /// </summary>
        private TextMeshProUGUI FindAnchorLabel()
        {
            var scene = Tableflip.SceneLoad.CurrentScene.ToString();
            // Strips the scene prefix, so "Town_Grove" is matched against titles reading "Grove".
            var place = scene.StartsWith("Town_", StringComparison.Ordinal) ? scene.Substring(5) : scene;

            TextMeshProUGUI containing = null, caption = null, visible = null;
            float containingY = float.MinValue, captionY = float.MinValue, visibleY = float.MinValue;
            foreach (var candidate in Resources.FindObjectsOfTypeAll<TextMeshProUGUI>())
            {
                if (candidate == null || candidate.font == null) continue;
                // Labels under this overlay's own root are skipped, so the clock never anchors to
                // itself.
                if (candidate.transform.root == transform.root) continue;
                var text = (candidate.text ?? string.Empty).Trim();
                if (text.Length == 0) continue;
                // It must be on screen and sit in the top right; an inactive label, or a prefab
                // asset's, keeps its rect but is not drawn.
                if (!candidate.gameObject.activeInHierarchy) continue;
                if (!ScreenRect(candidate.transform as RectTransform, out var bounds)) continue;
                // The label's bottom edge must sit above 55% of screen height, and its left edge
                // right of 55% of the width.
                if (bounds.yMin < Screen.height * 0.55f || bounds.xMin < Screen.width * 0.55f) continue;

                if (text.Equals(place, StringComparison.OrdinalIgnoreCase)) return candidate;
                // A label that contains the place name comes next, the highest first.
                if (place.Length > 2 && text.IndexOf(place, StringComparison.OrdinalIgnoreCase) >= 0)
                {
                    if (bounds.yMax > containingY) { containingY = bounds.yMax; containing = candidate; }
                }
                else if (text.Equals("LOCATION", StringComparison.OrdinalIgnoreCase))
                {
                    if (bounds.yMax > captionY) { captionY = bounds.yMax; caption = candidate; }
                }
                else if (bounds.yMax > visibleY) { visibleY = bounds.yMax; visible = candidate; }
            }
            // Priority: a label containing the name, then the caption, then the highest other
            // top-right label; null if none qualify.
            return containing ?? caption ?? visible;
        }

        private static bool ScreenRect(RectTransform source, out Rect screen)
        {
            // Convert two opposite corners to screen space.
            var canvas = source.GetComponentInParent<Canvas>();
            // Overlay canvases convert with a null camera; other render modes need the canvas's
            // world camera.
            Camera camera = canvas != null && canvas.renderMode != RenderMode.ScreenSpaceOverlay
                ? canvas.worldCamera : null;
            var a = RectTransformUtility.WorldToScreenPoint(camera, source.TransformPoint(source.rect.min));
            var b = RectTransformUtility.WorldToScreenPoint(camera, source.TransformPoint(source.rect.max));
            screen = Rect.MinMaxRect(Mathf.Min(a.x, b.x), Mathf.Min(a.y, b.y),
                                     Mathf.Max(a.x, b.x), Mathf.Max(a.y, b.y));
            // A rect 1 px or smaller counts as not on screen, which filters out collapsed or
            // hidden layouts.
            return screen.width > 1f && screen.height > 1f;
        }

        /// <summary>The font of the first label the game already has up, else TMP's default.</summary>
        private TMP_FontAsset FindFont()
        {
            // FindObjectsOfTypeAll also returns inactive labels, so any loaded game label can lend
            // its font.
            foreach (var candidate in Resources.FindObjectsOfTypeAll<TextMeshProUGUI>())
            {
                if (candidate == null || candidate.font == null) continue;
                if (candidate.transform.root == transform.root) continue;
                return candidate.font;
            }
            return TMP_Settings.defaultFontAsset;
        }
    }
}
