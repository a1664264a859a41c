// Stand-in for UnityEngine.EventSystems: EventSystem tracks the current instance and its input module, has that module
// process once a frame in its Update, and raycasts the graphics of world-space canvases that have an event camera.
using System.Collections.Generic;
using System.Linq;
using UnityEngine.UI;

namespace UnityEngine.EventSystems
{
    public class UIBehaviour : MonoBehaviour
    {
    }

    public abstract class BaseInputModule : UIBehaviour
    {
        /// <summary>Called by the EventSystem in its Update, once a frame, while this is its current module.</summary>
        public abstract void Process();
    }

    public abstract class PointerInputModule : BaseInputModule
    {
    }

    public class EventSystem : UIBehaviour
    {
        /// <summary>Set when an EventSystem is enabled, cleared when that one is disabled.</summary>
        public static EventSystem current { get; set; }

        static EventSystem()
        {
            Engine.Resetting += () => current = null;
        }

        /// <summary>The first enabled BaseInputModule on this GameObject, or null.</summary>
        public BaseInputModule currentInputModule
        {
            get
            {
                foreach (BaseInputModule module in GetComponents<BaseInputModule>())
                {
                    if (module.isActiveAndEnabled)
                    {
                        return module;
                    }
                }

                return null;
            }
        }

        /// <summary>
        /// Fills the list with the active graphics whose rect the ray from each world-space canvas's event
        /// camera (worldCamera) through eventData.position crosses from the front: nearer canvases first,
        /// and within a canvas the last drawn first.
        /// </summary>
        public void RaycastAll(PointerEventData eventData, List<RaycastResult> raycastResults)
        {
            raycastResults.Clear();
            var canvasHits = new List<(float distance, List<RaycastResult> hits)>();
            foreach (Canvas canvas in FindObjectsOfType<Canvas>())
            {
                Camera camera = canvas.worldCamera;
                if (camera == null || !canvas.isActiveAndEnabled || canvas.renderMode != RenderMode.WorldSpace)
                {
                    continue;
                }

                Ray ray = camera.ViewportPointToRay(new Vector3(eventData.position.x / camera.pixelWidth,
                    eventData.position.y / camera.pixelHeight, 0f));
                var hits = new List<RaycastResult>();
                foreach (Graphic graphic in canvas.GetComponentsInChildren<Graphic>())
                {
                    Transform t = graphic.transform;
                    float facing = Vector3.Dot(ray.direction, t.forward);
                    float distance = facing > 1e-6f ? Vector3.Dot(t.position - ray.origin, t.forward) / facing : -1f;
                    if (distance < 0f || !graphic.enabled || !(t is RectTransform rect))
                    {
                        continue;
                    }

                    Vector3 point = ray.GetPoint(distance);
                    Vector3 local = t.InverseTransformPoint(point);
                    if (Mathf.Abs(local.x / rect.sizeDelta.x + rect.pivot.x - 0.5f) <= 0.5f &&
                        Mathf.Abs(local.y / rect.sizeDelta.y + rect.pivot.y - 0.5f) <= 0.5f)
                    {
                        hits.Insert(0,
                            new RaycastResult { gameObject = graphic.gameObject, distance = distance, worldPosition = point });
                    }
                }

                if (hits.Count > 0)
                {
                    canvasHits.Add((hits[0].distance, hits));
                }
            }

            raycastResults.AddRange(canvasHits.OrderBy(c => c.distance).SelectMany(c => c.hits));
        }

        private void Update()
        {
            currentInputModule?.Process();
        }

        private void OnEnable()
        {
            current = this;
        }

        private void OnDisable()
        {
            if (current == this)
            {
                current = null;
            }
        }
    }

    public abstract class AbstractEventData
    {
        /// <summary>Unity clears the event's "used" flag here; the stand-in has none, so nothing changes.</summary>
        public virtual void Reset()
        {
        }
    }

    public class BaseEventData : AbstractEventData
    {
        public BaseEventData(EventSystem eventSystem)
        {
        }
    }

    public class PointerEventData : BaseEventData
    {
        public PointerEventData(EventSystem eventSystem) : base(eventSystem)
        {
        }

        public Vector2 position { get; set; }

        public RaycastResult pointerCurrentRaycast { get; set; }
    }

    public struct RaycastResult
    {
        public float distance;
        public Vector3 worldPosition;

        public GameObject gameObject { get; set; }
    }
}
