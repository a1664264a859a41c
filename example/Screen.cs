using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Example
{
    /// <summary>
    /// The renderer's stand-in: prints every active object under an active root Canvas with its text,
    /// sprite or slider value, indented by depth.
    /// </summary>
    public static class Screen
    {
        public static void Print()
        {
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

            return "";
        }
    }
}
