// Stand-in for UnityEngine.UI (uGUI): controls and graphics are plain data with listener lists; nothing is drawn.
// The settings Unity serialises are [SerializeField], so Instantiate copies them.
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class Selectable : UIBehaviour
    {
        [field: SerializeField] public bool interactable { get; set; } = true;
    }

    public class Button : Selectable
    {
        public class ButtonClickedEvent : UnityEvent
        {
        }

        public ButtonClickedEvent onClick { get; set; } = new ButtonClickedEvent();
    }

    /// <summary>
    /// value is kept in [minValue, maxValue]; setting value, or a bound that moves it, invokes
    /// onValueChanged when it changes. SetValueWithoutNotify does not.
    /// </summary>
    public class Slider : Selectable
    {
        public class SliderEvent : UnityEvent<float>
        {
        }

        [SerializeField] private float minLimit;
        [SerializeField] private float maxLimit = 1f;
        [SerializeField] private float current;

        public SliderEvent onValueChanged { get; set; } = new SliderEvent();

        public float minValue
        {
            get => minLimit;
            set
            {
                minLimit = value;
                Set(current, true);
            }
        }

        public float maxValue
        {
            get => maxLimit;
            set
            {
                maxLimit = value;
                Set(current, true);
            }
        }

        public virtual float value
        {
            get => current;
            set => Set(value, true);
        }

        public virtual void SetValueWithoutNotify(float input)
        {
            Set(input, false);
        }

        private void Set(float input, bool notify)
        {
            float clamped = Mathf.Clamp(input, minLimit, maxLimit);
            if (clamped == current)
            {
                return;
            }

            current = clamped;
            if (notify)
            {
                onValueChanged.Invoke(current);
            }
        }
    }

    public abstract class Graphic : UIBehaviour
    {
        [field: SerializeField] public virtual Color color { get; set; } = Color.white;
    }

    public abstract class MaskableGraphic : Graphic
    {
    }

    public class Image : MaskableGraphic
    {
        [field: SerializeField] public Sprite sprite { get; set; }

        [field: SerializeField] public bool preserveAspect { get; set; }
    }

    public class Text : MaskableGraphic
    {
        [field: SerializeField] public virtual string text { get; set; } = "";
    }

    /// <summary>The normalized positions are plain values (0 = left/bottom, 1 = right/top); content is not moved.</summary>
    public class ScrollRect : UIBehaviour
    {
        [field: SerializeField] public RectTransform viewport { get; set; }

        public float horizontalNormalizedPosition { get; set; }

        public float verticalNormalizedPosition { get; set; } = 1f;
    }

    public abstract class LayoutGroup : UIBehaviour
    {
    }

    public abstract class HorizontalOrVerticalLayoutGroup : LayoutGroup
    {
    }

    public class HorizontalLayoutGroup : HorizontalOrVerticalLayoutGroup
    {
    }

    public class VerticalLayoutGroup : HorizontalOrVerticalLayoutGroup
    {
    }

    public static class LayoutRebuilder
    {
        /// <summary>
        /// A layout group on the root places its active children edge to edge by their size, from
        /// the left (horizontal) or the top (vertical); the root keeps its own size.
        /// </summary>
        public static void ForceRebuildLayoutImmediate(RectTransform layoutRoot)
        {
            var group = layoutRoot.GetComponent<HorizontalOrVerticalLayoutGroup>();
            if (group == null)
            {
                return;
            }

            bool horizontal = group is HorizontalLayoutGroup;
            float edge = horizontal ? -layoutRoot.pivot.x * layoutRoot.sizeDelta.x : (1f - layoutRoot.pivot.y) * layoutRoot.sizeDelta.y;
            for (int i = 0; i < layoutRoot.childCount; i++)
            {
                if (!(layoutRoot.GetChild(i) is RectTransform child) || !child.gameObject.activeSelf)
                {
                    continue;
                }

                Vector3 p = child.localPosition;
                Vector2 size = child.sizeDelta;
                child.localPosition = horizontal
                    ? new Vector3(edge + child.pivot.x * size.x, p.y, p.z)
                    : new Vector3(p.x, edge - (1f - child.pivot.y) * size.y, p.z);
                edge += horizontal ? size.x : -size.y;
            }
        }
    }
}
