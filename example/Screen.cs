using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Example
{
    /// <summary>
    /// The renderer's and speakers' stand-in: prints where the main camera stands and looks, the audio
    /// clips playing, then every active object under an active root Canvas with its text, sprite, slider
    /// value, fade alpha or world-space position, indented by depth, then the shown pointer lines.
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
            if (!t.gameObject.activeSelf)
            {
                return;
            }

            Console.WriteLine(new string(' ', depth * 2) + t.name + Describe(t.gameObject));
            for (int i = 0; i < t.childCount; i++)
            {
                Print(t.GetChild(i), depth + 1);
            }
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

            if (go.GetComponent<Image>() is Image image && image.sprite != null)
            {
                return ": [" + image.sprite.name + "]";
            }

            if (go.GetComponent<CanvasGroup>() is CanvasGroup group)
            {
                return ": alpha " + group.alpha.ToString("0.##", System.Globalization.CultureInfo.InvariantCulture);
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
