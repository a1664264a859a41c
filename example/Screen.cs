using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Example
{
    /// <summary>
    /// The renderer's and speakers' stand-in: prints where the main camera stands and looks, the audio
    /// clips playing, each visible renderer in the world (where it stands, its sprite colour), then
    /// every active object under an active root Canvas with its text, sprite, slider value or scroll position,
    /// indented by depth; an object scaled to zero is hidden with its children.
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

            foreach (AudioSource source in UnityEngine.Object.FindObjectsOfType<AudioSource>())
            {
                if (source.isPlaying)
                {
                    Console.WriteLine($"Audio: {source.clip.name} on {source.name}");
                }
            }

            foreach (Renderer renderer in UnityEngine.Object.FindObjectsOfType<Renderer>())
            {
                if (renderer.enabled && !(renderer is LineRenderer line && line.positionCount < 2))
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
        }

        private static void Print(Transform t, int depth)
        {
            if (!t.gameObject.activeSelf || t.localScale == Vector3.zero)
            {
                return;
            }

            Console.WriteLine(new string(' ', depth * 2) + t.name + Describe(t.gameObject));
            for (int i = 0; i < t.childCount; i++)
            {
                Print(t.GetChild(i), depth + 1);
            }
        }

        /// <summary>False when the object or a parent is scaled to zero (e.g. a booth's hidden pages).</summary>
        public static bool Visible(Transform t)
        {
            for (; t != null; t = t.parent)
            {
                if (t.localScale == Vector3.zero)
                {
                    return false;
                }
            }

            return true;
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

            return "";
        }
    }
}
