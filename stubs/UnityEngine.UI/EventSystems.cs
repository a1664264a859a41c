// Stand-in for UnityEngine.EventSystems: EventSystem tracks the current instance and its input module; no UI raycasting.
using System.Collections.Generic;

namespace UnityEngine.EventSystems
{
    public class UIBehaviour : MonoBehaviour
    {
    }

    public abstract class BaseInputModule : UIBehaviour
    {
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

        /// <summary>Clears the list: the stand-in has no graphic raycasters.</summary>
        public void RaycastAll(PointerEventData eventData, List<RaycastResult> raycastResults)
        {
            raycastResults.Clear();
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
