/*
 * Builds the divination area: a DivinationSystem, its UI panels, two jiao rigid bodies, anchor
 * points, a start kiosk and a walk-in trigger zone. CreateDivination makes each object with the
 * helpers Point, Jiao and Count, then fills the system's fields by name through Inspector.Set,
 * which reaches private fields on the class or its bases. The start button's forwarder, the
 * auto-start zone and Player.divinationState all receive the same system instance. Player and
 * VRRig are dereferenced here, so both must already exist when CreateDivination runs.
 */
using System.Collections.Generic;
using ELSALIA.DivinationSystem;
using HurricaneVR.Framework.Core.Player;
using I2.Loc;
using UnityEngine;
using UnityEngine.UI;

namespace Example
{
    public sealed partial class MainScene
    {
        /// <summary>
        /// The divination area (x -20..-15, z -5..0): the system with its two jiao blocks and the
        /// points it uses, its canvas, a start kiosk, the walk-in start zone and a full-screen fade.
        /// The blocks land on the scene's Floor.
        /// </summary>
        private void CreateDivination()
        {
            // The system starts with identity rotation and unit scale, so the world positions
            // given to Point and Jiao below translate into plain offsets from (-17.5, 0, -2.5).
            var system = new GameObject("DivinationSystem").AddComponent<DivinationSystem>();
            system.transform.position = new Vector3(-17.5f, 0f, -2.5f);
            // A 90 degree yaw turns each point's forward axis (+Z) onto world +X; all three points
            // share this rotation.
            Quaternion towardEast = Quaternion.Euler(0f, 90f, 0f);
            Transform spot = Point("DivinationSpot", system.transform, new Vector3(-19.5f, 0f, -3f), towardEast);

            RectTransform canvas = Canvas("DivinationCanvas", system.transform);
            RectTransform intro = Panel("DivinationIntro", canvas);
            Localized("DivinationIntroText", intro, "Divination/Intro");
            Text hint = Localized("DivinationThrowHint", canvas, "Divination/ThrowHint");
            RectTransform round = Panel("DivinationRoundResult", canvas);
            Text roundText = Label("DivinationRoundResultText", round, "");
            RectTransform counts = Panel("DivinationCounts", canvas);
            RectTransform result = Panel("DivinationResult", canvas);
            Text lastRound = Label("DivinationLastRoundName", result, "");
            Text resultText = Label("DivinationResultText", result, "");
            Button restart = LocalizedButton("DivinationRestartButton", result, "Divination/Restart");
            Button exit = LocalizedButton("DivinationExitButton", result, "Divination/Exit");
            // Every panel, including the throw hint's own text object, starts inactive; the canvas
            // itself stays active.
            foreach (GameObject panel in new[] { intro.gameObject, hint.gameObject, round.gameObject, counts.gameObject, result.gameObject })
            {
                panel.SetActive(false);
            }

            // Each Set fails with MissingFieldException if DivinationSystem has no field of that
            // exact name, so a renamed field stops scene creation at this point. The two blocks
            // sit 0.2 m apart on z at y 0.0125, half their collider height, and the show offsets
            // of -0.1 and +0.1 on x spread them 0.2 m apart at the show point. handAttachmentPoint
            // is the HVR player's right hand, while windowsHandAttachmentPoint is a fixed scene
            // point.
            system.Set("globalPlayerController", Player)
                .Set("teleportTarget", spot)
                .Set("returnPosition", Point("DivinationReturnPoint", system.transform, new Vector3(-15.5f, 0f, -4f), towardEast))
                .Set("jiao1Object", Jiao("DivinationJiao1", system.transform, new Vector3(-18.5f, 0.0125f, -2.9f)))
                .Set("jiao2Object", Jiao("DivinationJiao2", system.transform, new Vector3(-18.5f, 0.0125f, -3.1f)))
                .Set("windowsHandAttachmentPoint", Point("DivinationHandPoint", system.transform, new Vector3(-18.8f, 1.2f, -3f), towardEast))
                .Set("handAttachmentPoint", VRRig.GetComponent<HVRPlayerController>().RightHand.transform)
                .Set("jiaoShowResultPOS", Point("DivinationShowPoint", system.transform, new Vector3(-18.9f, 1f, -3f), towardEast))
                .Set("jiao1ShowResultPositionOffset", new Vector3(-0.1f, 0f, 0f))
                .Set("jiao2ShowResultPositionOffset", new Vector3(0.1f, 0f, 0f))
                .Set("introductionUI", intro.gameObject)
                .Set("throwHintUI", hint.gameObject)
                .Set("roundResultUI", round.gameObject)
                .Set("roundResultText", roundText)
                .Set("showResultCountUI", true)
                .Set("resultCountUI", counts.gameObject)
                .Set("shengJiaoCountTexts", new List<Text> { Count(counts, "ShengJiao") })
                .Set("xiaoJiaoCountTexts", new List<Text> { Count(counts, "XiaoJiao") })
                .Set("yinJiaoCountTexts", new List<Text> { Count(counts, "YinJiao") })
                .Set("shengJiaoResultText", new LocalizedString { mTerm = "Divination/ShengJiaoResult" })
                .Set("xiaoJiaoResultText", new LocalizedString { mTerm = "Divination/XiaoJiaoResult" })
                .Set("yinJiaoResultText", new LocalizedString { mTerm = "Divination/YinJiaoResult" })
                .Set("daJiResultText", new LocalizedString { mTerm = "Divination/DaJi" })
                .Set("zhongJiResultText", new LocalizedString { mTerm = "Divination/ZhongJi" })
                .Set("xiaoJiResultText", new LocalizedString { mTerm = "Divination/XiaoJi" })
                .Set("resultUI", result.gameObject)
                .Set("lastRoundResultNameText", lastRound)
                .Set("resultText", resultText)
                .Set("restartButton", restart)
                .Set("exitButton", exit)
                .Set("resultPointerActivator", pointerActivator);
            // Registering here lets the player's divination state reach the same instance that the
            // kiosk and the zone use.
            Player.divinationState.divinationSystem = system;

            RectTransform kiosk = Canvas("DivinationStartKiosk", system.transform);
            Button startButton = LocalizedButton("DivinationStartButton", kiosk, "Divination/Start");
            // The forwarder's two fields are assigned directly instead of through Set.
            var forwarder = startButton.gameObject.AddComponent<DivinationSystemStartButton>();
            forwarder.startButton = startButton;
            forwarder.divinationSystem = system;

            // The zone is 1.6 x 2 x 1.6 m and centred at (-16, -1); triggerOnce is false.
            GameObject zone = Zone("DivinationStartZone", new Vector3(-16f, 0f, -1f), new Vector3(1.6f, 2f, 1.6f));
            zone.AddComponent<DivinationAutoStartTrigger>()
                .Set("divinationSystem", system)
                .Set("triggerOnce", false);
        }

        private static Transform Point(string name, Transform parent, Vector3 position, Quaternion rotation)
        {
            // The parent is set first with worldPositionStays false, and SetPositionAndRotation
            // then applies world values, so the arguments are world coordinates. For example, the
            // spot at (-19.5, 0, -3) under a system at (-17.5, 0, -2.5) ends at local (-2, 0,
            // -0.5).
            var point = new GameObject(name).transform;
            point.SetParent(parent, false);
            point.SetPositionAndRotation(position, rotation);
            return point;
        }

        /// <summary>A block (筊): its convex side is local +Y, its flat side local -Y.</summary>
        private static GameObject Jiao(string name, Transform parent, Vector3 position)
        {
            var jiao = new GameObject(name);
            jiao.transform.SetParent(parent, false);
            // This is a world position, like the ones in Point, not an offset from the parent.
            jiao.transform.position = position;
            // The block is 6 cm wide, 2.5 cm thick and 12 cm long; the thickness runs along local
            // Y, matching the convex and flat sides.
            jiao.AddComponent<BoxCollider>().size = new Vector3(0.06f, 0.025f, 0.12f);
            jiao.AddComponent<Rigidbody>().mass = 3f;
            return jiao;
        }

        /// <summary>A row of the count panel: the result's name and its count.</summary>
        private static Text Count(RectTransform counts, string result)
        {
            // The label's third argument is the bare result name, for example ShengJiao, unlike
            // the Divination/ terms passed elsewhere; its object is named
            // DivinationShengJiaoLabel.
            Localized("Divination" + result + "Label", counts, result);
            // The count text starts at 0 and is returned to become the single entry in that
            // result's count list.
            return Label("Divination" + result + "Count", counts, "0");
        }
    }
}
