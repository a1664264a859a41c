/*
 * Reads commands from standard input one line at a time and turns each into an action on a built
 * MainScene: simulated desktop or controller input, UI clicks and slider values, moving or turning
 * the player, calling component methods, switching network reachability, or printing the screen.
 * Main builds the scene from the command-line flags, then passes each non-blank line, split into
 * words, to Run. Run matches the first word and the word count against its cases and hands off to
 * a helper. Click, SetSlider, GoTo, Face, Call and Aim print their own message when a name matches
 * nothing and still count as handled. Only "wait" calls Engine.Run.
 */
using System;
using System.Globalization;
using System.Reflection;
using ELSALIA.Platform;
using _NORVALIA.Scripts.Utility;
using HurricaneVR.Framework.ControllerInput;
using HurricaneVR.Framework.Shared;
using UnityEngine;
using UnityEngine.UI;

namespace Example
{
    /// <summary>
    /// Runs MainScene and turns typed lines into device input. Nothing moves between lines except
    /// through "wait"; end of input or "quit" ends the program. "-- vr" starts on the VR platform;
    /// "-- hisplayer" plays 360 videos on HISPlayer, "-- envloop" turns the environment loop on.
    /// </summary>
    public static class Program
    {
        public static void Main(string[] args)
        {
            // Each flag is matched as a whole argument anywhere in args, so "vr" turns on the VR
            // platform but "vr1" does not.
            MainScene scene = MainScene.Build(Array.IndexOf(args, "vr") >= 0);
            scene.SetVideoOptions(Array.IndexOf(args, "hisplayer") >= 0, Array.IndexOf(args, "envloop") >= 0);
            string line;
            // The quit flag is checked before each read, so a quit raised by a command or by the
            // engine stops the loop before it waits for another line.
            while (!Engine.QuitRequested && (line = Console.ReadLine()) != null)
            {
                // RemoveEmptyEntries collapses runs of spaces, so "click  Ok" still gives two
                // words. A blank line gives none and is skipped without an echo.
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

        /// <summary>
        /// Returns false only when no case matches or a pointer or aim helper rejects its
        /// arguments. Main then prints the unknown-command line.
        /// </summary>
        private static bool Run(MainScene scene, string[] words)
        {
            string arg = words.Length > 1 ? words[1] : null;
            switch (words[0])
            {
                // Case order matters because the first case whose guard holds wins. "wait x" fails
                // TryNumber, matches no later case, and so is reported as unknown.
                case "wait" when arg != null && TryNumber(arg, out float seconds):
                    Engine.Run(seconds);
                    return true;
                // With two words the button is queued as a single press. With three words the
                // button is held down or released until the next "press NAME up".
                case "press" when words.Length == 2:
                    scene.WindowsInput.QueueButton(arg);
                    return true;
                case "press" when words.Length == 3 && (words[2] == "down" || words[2] == "up"):
                    scene.WindowsInput.SetButton(arg, words[2] == "down");
                    return true;
                case "move" when words.Length == 3 && TryVector(words, out Vector2 move):
                    scene.WindowsInput.SetValue("Move", move);
                    return true;
                case "look" when words.Length == 3 && TryVector(words, out Vector2 look):
                    scene.WindowsInput.SetValue("Look", look);
                    return true;
                case "click" when words.Length == 2:
                    Click(arg, 1);
                    return true;
                // nth counts from 1. "click Ok 0" and "click Ok x" fail this guard and are
                // reported as unknown.
                case "click" when words.Length == 3 && int.TryParse(words[2], out int nth) && nth > 0:
                    Click(arg, nth);
                    return true;
                case "slider" when words.Length == 3 && TryNumber(words[2], out float value):
                    SetSlider(arg, value);
                    return true;
                case "goto" when arg != null:
                    GoTo(scene, arg);
                    return true;
                case "face" when arg != null:
                    Face(scene, arg);
                    return true;
                // Exactly one dot is required, so "Panel.Show" is accepted but "Show" and "A.B.C"
                // are not.
                case "call" when words.Length == 3 && words[2].Split('.').Length == 2:
                    Call(arg, words[2]);
                    return true;
                // This case sits above the button case, so "vr left aim X" is always treated as an
                // aim. An unknown device makes Aim return false.
                case "vr" when words.Length == 4 && words[2] == "aim":
                    return Aim(scene, arg, words[3]);
                case "pointer" when arg != null:
                    return CallPointerHelper(words);
                // The length check comes before TryVRButton, which indexes words[3] without a
                // bounds check of its own.
                case "vr" when words.Length == 4 && TryVRButton(scene, words, out HVRController hand, out HVRButtons button):
                    hand.SetButton(button, words[3] == "down");
                    return true;
                case "network" when arg == "down" || arg == "up":
                    Engine.InternetReachable = arg == "up";
                    return true;
                case "screen":
                    Screen.Print();
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Clicks the nth active, interactable button named NAME that can be seen: one under an object
        /// scaled to zero is hidden (copies of a prefab share a name, so nth tells them apart).
        /// </summary>
        private static void Click(string name, int nth)
        {
            // Matching buttons are counted in the order FindObjectsOfType returns them.
            foreach (Button button in UnityEngine.Object.FindObjectsOfType<Button>())
            {
                // Because && short-circuits, nth is decremented only for buttons that pass every
                // earlier test. With nth 2, the first visible match brings it to 1 and the second
                // to 0, and that second button is clicked.
                if (button.name == name && button.isActiveAndEnabled && button.interactable && Screen.Visible(button.transform) && --nth == 0)
                {
                    button.onClick.Invoke();
                    return;
                }
            }

            Console.WriteLine($"No active, interactable button named {name}.");
        }

        private static void SetSlider(string name, float value)
        {
            // GameObject.Find returns the first active object with that name. If that object has
            // no Slider, the not-found message is printed even when another object with the same
            // name does.
            Slider slider = GameObject.Find(name)?.GetComponent<Slider>();
            if (slider == null || !slider.isActiveAndEnabled || !slider.interactable)
            {
                Console.WriteLine($"No active, interactable slider named {name}.");
                return;
            }

            // Setting Slider.value clamps it to the slider's range and invokes onValueChanged, as
            // a drag would.
            slider.value = value;
        }

        /// <summary>Puts the active player rig at the named object; triggers fire on the next frame.</summary>
        private static void GoTo(MainScene scene, string name)
        {
            GameObject target = GameObject.Find(name);
            if (target == null)
            {
                Console.WriteLine($"No active object named {name}.");
                return;
            }

            // The Windows rig is used whenever it is active in the hierarchy, otherwise the VR
            // rig. Only the position is moved and the rotation is kept.
            GameObject rig = scene.WindowsRig.activeInHierarchy ? scene.WindowsRig : scene.VRRig;
            rig.transform.position = target.transform.position;
        }

        /// <summary>Turns the active view toward the named object: the Windows look, or the VR head.</summary>
        private static void Face(MainScene scene, string name)
        {
            GameObject target = GameObject.Find(name);
            Camera camera = scene.Platform.ActiveCamera;
            if (target == null || camera == null)
            {
                Console.WriteLine($"No active object named {name}, or no active camera.");
                return;
            }

            // The direction runs from the camera to the target, so the result looks straight at
            // the target's pivot, including any pitch.
            Quaternion look = Quaternion.LookRotation(target.transform.position - camera.transform.position);
            // On the Windows rig the turn goes through the controller, so its own look state
            // follows. On the VR rig the camera transform is set directly.
            if (scene.WindowsRig.activeInHierarchy)
            {
                scene.WindowsRig.GetComponent<WindowsPlayerController>().ApplyLookRotation(look);
            }
            else
            {
                camera.transform.rotation = look;
            }
        }

        /// <summary>
        /// Calls a method without arguments of a component on the named object ("Component.Method"),
        /// as a UnityEvent or a ContextMenu item set in the Inspector does.
        /// </summary>
        private static void Call(string name, string target)
        {
            string[] parts = target.Split('.');
            // Types are matched by their short name only, and the first matching component wins. A
            // missing object gives an empty array, so the null check below covers it.
            Component component = Array.Find(GameObject.Find(name)?.GetComponents<Component>() ?? new Component[0],
                c => c.GetType().Name == parts[0]);
            // Type.EmptyTypes limits the lookup to parameterless overloads, and a method that
            // takes arguments is reported as missing.
            MethodInfo method = component?.GetType().GetMethod(parts[1],
                BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
            if (method == null)
            {
                Console.WriteLine($"No method {target} on an active object named {name}.");
                return;
            }

            method.Invoke(component, null);
        }

        /// <summary>Turns the tracked headset or a controller (head|left|right) toward the named object.</summary>
        private static bool Aim(MainScene scene, string device, string name)
        {
            // "head" means the child named VRCamera under the VR rig. A device word other than
            // these three gives null.
            Transform tracked = device == "head" ? scene.VRRig.transform.Find("VRCamera")
                : device == "left" ? scene.LeftController.transform
                : device == "right" ? scene.RightController.transform : null;
            if (tracked == null)
            {
                return false;
            }

            GameObject target = GameObject.Find(name);
            if (target == null)
            {
                Console.WriteLine($"No active object named {name}.");
                // A missing target still returns true, because the device word was valid and the
                // message is already printed.
                return true;
            }

            tracked.rotation = Quaternion.LookRotation(target.transform.position - tracked.position);
            return true;
        }

        /// <summary>
        /// Calls the HVR UI pointer helper: "pointer manual on|off", "pointer select left|right NAME",
        /// "pointer raycast left|right", "pointer clear".
        /// </summary>
        private static bool CallPointerHelper(string[] words)
        {
            HVRUIPointerHelper helper = HVRUIPointerHelper.Instance;
            // side falls back to Right when no hand word is given. Only the cases that require a
            // hand use it.
            bool hand = words.Length > 2 && (words[2] == "left" || words[2] == "right");
            HVRHandSide side = hand && words[2] == "left" ? HVRHandSide.Left : HVRHandSide.Right;
            switch (words[1])
            {
                case "manual" when words.Length == 3 && words[2] == "on":
                    helper.EnableManualControl();
                    return true;
                case "manual" when words.Length == 3 && words[2] == "off":
                    helper.DisableManualControl();
                    return true;
                case "select" when words.Length == 4 && hand:
                    helper.SetUIElement(side, GameObject.Find(words[3]));
                    return true;
                case "raycast" when words.Length == 3 && hand:
                    helper.TrySetUIElementFromRaycast(side);
                    return true;
                case "clear" when words.Length == 2:
                    helper.ClearAllPointers();
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>Reads "vr left|right grip|trigger|secondary|menu down|up".</summary>
        private static bool TryVRButton(MainScene scene, string[] words, out HVRController hand, out HVRButtons button)
        {
            // The hand is resolved first, and an unknown side leaves it null so the method returns
            // false.
            hand = words[1] == "left" ? scene.LeftController : words[1] == "right" ? scene.RightController : null;
            // Parsing ignores case, so "Grip" and "grip" both work. Primary is excluded, so "vr
            // left primary down" is rejected.
            bool known = Enum.TryParse(words[2], true, out button) && button != HVRButtons.Primary;
            return hand != null && known && (words[3] == "down" || words[3] == "up");
        }

        private static bool TryVector(string[] words, out Vector2 value)
        {
            // The non-short-circuit & runs both parses so x and y are always assigned. "move 0 1"
            // gives (0, 1), while "move a 1" gives (0, 1) and returns false.
            bool ok = TryNumber(words[1], out float x) & TryNumber(words[2], out float y);
            value = new Vector2(x, y);
            return ok;
        }

        private static bool TryNumber(string text, out float value)
        {
            // The invariant culture makes "0.5" parse whatever the machine's locale is.
            // NumberStyles.Float allows a sign, a decimal point and an exponent but no thousands
            // separator, so "1,5" fails.
            return float.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out value);
        }
    }
}
