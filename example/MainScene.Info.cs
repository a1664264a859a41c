using ELSALIA.InfoPopupSystem;
using ELSALIA.Utility;
using UnityEngine;
using UnityEngine.UI;

namespace Example
{
    public sealed partial class MainScene
    {
        /// <summary>The layer the info points' colliders sit on, the only one the detector's ray tests.</summary>
        private const int InfoLayer = 8;

        /// <summary>
        /// The info area (x 5..10, z 20..25): a zone that shows the group on entering, a zone that
        /// hands the player's gaze to the detector, a group of two points and a single point on the
        /// info layer, each with a popup, and an invisible wall along its east side.
        /// </summary>
        private static void CreateInfoArea()
        {
            new GameObject("InfoPopupDetector").AddComponent<InfoPopupDetector>()
                .Set("detectionLayer", (LayerMask)(1 << InfoLayer));

            var group = new GameObject("InfoGroup").AddComponent<InfoPointGroup>();
            group.transform.position = new Vector3(8.5f, 1.6f, 24f);
            InfoBoard("InfoGroupPointA", group.transform, new Vector3(-0.6f, 0f, 0f), "Temple history");
            InfoBoard("InfoGroupPointB", group.transform, new Vector3(0.6f, 0f, 0f), "Temple festivals");
            InfoBoard("InfoSinglePoint", null, new Vector3(5.5f, 1.6f, 24f), "Opera stage");

            Zone("InfoDirectZone", new Vector3(9.25f, 0f, 21f), new Vector3(1.5f, 2f, 2f))
                .AddComponent<InfoPopupTriggerZone>()
                .Set("showGroupOnEnter", true)
                .Set("targetGroup", group);
            // The gaze zone's collider is left a solid one, as a level designer may forget to tick
            // it; the zone makes it a trigger on waking, with a warning.
            Zone("InfoGazeZone", new Vector3(6.5f, 0f, 21f), new Vector3(3f, 2f, 2f), false)
                .AddComponent<InfoPopupTriggerZone>();

            var wall = new GameObject("InfoWall");
            wall.transform.position = new Vector3(9.9f, 1f, 22.5f);
            wall.AddComponent<BoxCollider>().size = new Vector3(0.2f, 2f, 5f);
            wall.AddComponent<Renderer>();
            wall.AddComponent<InvisibleWallController>();
        }


        /// <summary>An info point with a board-sized collider on the info layer and a hidden popup.</summary>
        private static void InfoBoard(string name, Transform parent, Vector3 position, string text)
        {
            var point = new GameObject(name) { layer = InfoLayer };
            point.transform.SetParent(parent, false);
            point.transform.localPosition = position;
            point.AddComponent<BoxCollider>().size = new Vector3(0.8f, 0.6f, 0.1f);

            RectTransform popup = Canvas(name.Replace("Point", "Popup"), point.transform);
            Label(name.Replace("Point", "PopupText"), popup, text);
            popup.gameObject.SetActive(false);
            point.AddComponent<InfoPoint>().Set("popup", popup.gameObject);
        }
    }
}
