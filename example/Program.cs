using System;
using System.Globalization;
using UnityEngine;
using UnityEngine.UI;

namespace Example
{
    /// <summary>
    /// Runs MainScene and turns typed lines into device input. Nothing moves between lines except
    /// through "wait"; end of input or "quit" ends the program. "-- vr" starts on the VR platform.
    /// </summary>
    public static class Program
    {
        public static void Main(string[] args)
        {
            MainScene scene = MainScene.Build(Array.IndexOf(args, "vr") >= 0);
            string line;
            while (!Engine.QuitRequested && (line = Console.ReadLine()) != null)
            {
                string[] words = line.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
                if (words.Length == 0)
                {
                    continue;
                }

                Console.WriteLine("> " + line.Trim());
                if (words[0] == "quit")
                {
                    break;
                }

                if (!Run(scene, words))
                {
                    Console.WriteLine("? unknown command or wrong arguments: " + line.Trim());
                }
            }
        }

        private static bool Run(MainScene scene, string[] words)
        {
            string arg = words.Length > 1 ? words[1] : null;
            switch (words[0])
            {
                case "wait" when arg != null && TryNumber(arg, out float seconds):
                    Engine.Run(seconds);
                    return true;
                case "press" when arg != null:
                    scene.WindowsInput.QueueButton(arg);
                    return true;
                case "click" when arg != null:
                    Click(arg);
                    return true;
                case "screen":
                    Screen.Print();
                    return true;
                default:
                    return false;
            }
        }

        private static void Click(string name)
        {
            Button button = GameObject.Find(name)?.GetComponent<Button>();
            if (button == null || !button.isActiveAndEnabled || !button.interactable)
            {
                Console.WriteLine($"No active, interactable button named {name}.");
                return;
            }

            button.onClick.Invoke();
        }

        private static bool TryNumber(string text, out float value)
        {
            return float.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out value);
        }
    }
}
