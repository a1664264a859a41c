using System;
using HISPlayerAPI;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Example
{
    /// <summary>
    /// The renderer's and speakers' stand-in: prints where the main camera stands and looks, the sky,
    /// the HISPlayer streams, the audio clips playing, each visible renderer in the world (where it
    /// stands, its sprite colour), then every visible object under an active root Canvas with its text,
    /// sprite, slider value or scroll position (a CanvasGroup's alpha below 1, a child's offset or scale, a world-space
    /// canvas's position), indented by depth; an object scaled to zero or in a CanvasGroup at alpha 0 is
    /// hidden with its children. Then the shown pointer lines.
    /// </summary>
    public static class Screen
    {
        public static void Print()
        {
            Camera camera = Camera.main;
            if (camera != null)
            {
                Vector3 p = camera.transform.position;
                Vector3 e = camera.transform.eulerAngles;
                Console.WriteLine(FormattableString.Invariant(
                    $"View: camera at ({p.x:0.00}, {p.y:0.00}, {p.z:0.00}), yaw {e.y:0}, pitch {Mathf.DeltaAngle(0f, e.x):0}"));
            }

            if (RenderSettings.skybox != null)
            {
                Console.WriteLine("Sky: " + RenderSettings.skybox.name);
            }

            foreach (string stream in HISPlayerManager.DescribeStreams())
            {
                Console.WriteLine("Video: " + stream);
            }

            foreach (AudioSource source in UnityEngine.Object.FindObjectsOfType<AudioSource>())
            {
                if (source.isPlaying)
                {
                    Console.WriteLine($"Audio: {source.clip.name} on {source.name}");
                }
            }

            foreach (Renderer renderer in UnityEngine.Object.FindObjectsOfType<Renderer>())
            {
                if (renderer.enabled && !(renderer is LineRenderer))
                {
                    Vector3 p = renderer.transform.position;
                    string colour = renderer is SpriteRenderer sprite ? ", " + sprite.color : "";
                    Console.WriteLine(FormattableString.Invariant(
                        $"Seen: {renderer.name} at ({p.x:0.00}, {p.y:0.00}, {p.z:0.00}), yaw {renderer.transform.eulerAngles.y:0}{colour}"));
                }
            }

            foreach (Canvas canvas in UnityEngine.Object.FindObjectsOfType<Canvas>())
            {
                if (canvas.transform.parent == null || canvas.transform.parent.GetComponentInParent<Canvas>() == null)
                {
                    Print(canvas.transform, 0);
                }
            }

            foreach (LineRenderer line in UnityEngine.Object.FindObjectsOfType<LineRenderer>())
            {
                if (line.enabled)
                {
                    Console.WriteLine("Line on " + line.name + (line.positionCount < 2
                        ? ""
                        : ": " + Point(line.GetPosition(0)) + " to " + Point(line.GetPosition(1))));
                }
            }
        }

        private static void Print(Transform t, int depth)
        {
            if (!t.gameObject.activeSelf || Hidden(t))
            {
                return;
            }

            CanvasGroup group = t.GetComponent<CanvasGroup>();

            string alpha = group != null && group.alpha < 1f ? FormattableString.Invariant($" (alpha {group.alpha:0.00})") : "";
            Console.WriteLine(new string(' ', depth * 2) + t.name + alpha + Describe(t.gameObject) + (depth > 0 ? Placement(t) : ""));
            for (int i = 0; i < t.childCount; i++)
            {
                Print(t.GetChild(i), depth + 1);
            }
        }

        /// <summary>
        /// False when the object or a parent is scaled to zero (e.g. a booth's hidden pages) or is a
        /// fully transparent CanvasGroup (e.g. the 360 wall's hidden pages).
        /// </summary>
        public static bool Visible(Transform t)
        {
            for (; t != null; t = t.parent)
            {
                if (Hidden(t))
                {
                    return false;
                }
            }

            return true;
        }

        private static bool Hidden(Transform t)
        {
            return t.localScale == Vector3.zero || t.GetComponent<CanvasGroup>() is CanvasGroup group && group.alpha == 0f;
        }

        /// <summary>Where a child is drawn off its parent: its local position and scale when not at rest.</summary>
        private static string Placement(Transform t)
        {
            Vector3 p = t.localPosition;
            Vector3 s = t.localScale;
            return (p != Vector3.zero ? FormattableString.Invariant($" at ({p.x:0.00}, {p.y:0.00}, {p.z:0.00})") : "")
                + (s != Vector3.one ? FormattableString.Invariant($" scale ({s.x:0.00}, {s.y:0.00}, {s.z:0.00})") : "");
        }

        private static string Describe(GameObject go)
        {
            if (go.GetComponent<Text>() is Text text)
            {
                return ": \"" + text.text + "\"";
            }

            if (go.GetComponent<TMP_Text>() is TMP_Text tmp)
            {
                return ": \"" + tmp.text + "\"";
            }

            if (go.GetComponent<Slider>() is Slider slider)
            {
                return ": " + slider.value.ToString("0.##", System.Globalization.CultureInfo.InvariantCulture);
            }

            if (go.GetComponent<ScrollRect>() is ScrollRect scroll)
            {
                return FormattableString.Invariant($": scrolled to ({scroll.horizontalNormalizedPosition:0.##}, {scroll.verticalNormalizedPosition:0.##})");
            }

            if (go.GetComponent<Image>() is Image image && image.sprite != null)
            {
                return ": [" + image.sprite.name + "]";
            }

            if (go.GetComponent<Canvas>() is Canvas canvas && canvas.renderMode == RenderMode.WorldSpace)
            {
                return " at " + Point(go.transform.position);
            }

            return "";
        }

        private static string Point(Vector3 p)
        {
            return FormattableString.Invariant($"({p.x:0.00}, {p.y:0.00}, {p.z:0.00})");
        }
    }
}
