/*
 * Builds the robot guide and its two dialogue zones. The robot gets a CharacterController body, a
 * world-space canvas parented to it whose text a RobotDialogueUI drives, and a RobotGuideSystem
 * holding that UI and a welcome DialogueData of two terms. The zones stand three units either side
 * of the robot's x and three units further along z. Each zone gets a DialogueData that Dialogue
 * builds from its zone ID.
 */
using System.Collections.Generic;
using ELSALIA.RobotGuideSystem;
using I2.Loc;
using UnityEngine;
using UnityEngine.UI;

namespace Example
{
    public sealed partial class MainScene
    {
        /// <summary>
        /// The robot guide with its speech bubble and welcome lines, away from the spawn, and two
        /// dialogue zones beside it: Zone1 speaks once, Zone2 every time.
        /// </summary>
        private static void CreateRobot()
        {
            var robot = new GameObject("Robot");
            robot.transform.position = new Vector3(24f, 0f, 2f);
            robot.AddComponent<CharacterController>().center = new Vector3(0f, 1f, 0f);
            // The robot's model and the zones' markers are blank placeholders.
            robot.AddComponent<Renderer>();

            RectTransform canvas = Canvas("RobotDialogueCanvas", robot.transform);
            canvas.GetComponent<Canvas>().renderMode = RenderMode.WorldSpace;
            Text text = Label("RobotDialogueText", canvas, "");
            var dialogueUI = robot.AddComponent<RobotDialogueUI>()
                .Set("dialogueCanvas", canvas.GetComponent<Canvas>())
                .Set("dialogueText", text);

            robot.AddComponent<RobotGuideSystem>()
                .Set("welcomeDialogueData", Dialogue(DialogueZoneID.Welcome, "Robot/Welcome1", "Robot/Welcome2"))
                .Set("dialogueUI", dialogueUI);

            CreateDialogueZone("RobotZone1", new Vector3(21f, 0f, 5f), DialogueZoneID.Zone1, true);
            CreateDialogueZone("RobotZone2", new Vector3(27f, 0f, 5f), DialogueZoneID.Zone2, false);
        }

        /// <summary>
        /// The indicator sits 2.5 units above the zone's origin and the icon 2 units above it. Only
        /// the icon gets a SpriteRenderer, and the zone receives that renderer.
        /// </summary>
        private static void CreateDialogueZone(string name, Vector3 position, DialogueZoneID id, bool playOnce)
        {
            GameObject zone = Zone(name, position, new Vector3(2f, 2f, 2f));

            var indicator = new GameObject(name + "Indicator");
            indicator.transform.SetParent(zone.transform, false);
            indicator.transform.localPosition = new Vector3(0f, 2.5f, 0f);
            indicator.AddComponent<Renderer>();
            var icon = new GameObject(name + "Icon");
            icon.transform.SetParent(zone.transform, false);
            icon.transform.localPosition = new Vector3(0f, 2f, 0f);

            // The zone's single term is "Robot/" plus the enum's name, so Zone1 gives
            // "Robot/Zone1". playOnce comes straight from the caller.
            zone.AddComponent<DialogueZone>()
                .Set("zoneID", id)
                .Set("dialogueData", Dialogue(id, "Robot/" + id))
                .Set("playOnce", playOnce)
                .Set("unvisitedIndicator", indicator)
                .Set("infoIconSpriteRenderer", icon.AddComponent<SpriteRenderer>());
        }

        /// <summary>
        /// Makes one LocalizedString per term, in the order given, and names the asset after the
        /// zone, as WelcomeDialogue. With no terms the key list is empty.
        /// </summary>
        private static DialogueData Dialogue(DialogueZoneID id, params string[] terms)
        {
            var keys = new List<LocalizedString>();
            foreach (string term in terms)
            {
                keys.Add(new LocalizedString { mTerm = term });
            }

            return new DialogueData { name = id + "Dialogue" }.Set("zoneID", id).Set("dialogueKeys", keys);
        }
    }
}
