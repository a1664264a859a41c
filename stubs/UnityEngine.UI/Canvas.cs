// Stand-in for Unity's UI module types in namespace UnityEngine (Canvas, CanvasGroup, RenderMode): plain data holders.
namespace UnityEngine
{
    public enum RenderMode
    {
        ScreenSpaceOverlay,
        WorldSpace
    }

    public sealed class Canvas : Behaviour
    {
        [field: SerializeField] public RenderMode renderMode { get; set; } = RenderMode.ScreenSpaceOverlay;

        [field: SerializeField] public Camera worldCamera { get; set; }
    }

    public sealed class CanvasGroup : Behaviour
    {
        [SerializeField] private float alphaValue = 1f;

        /// <summary>Clamped to [0, 1].</summary>
        public float alpha
        {
            get => alphaValue;
            set => alphaValue = Mathf.Clamp01(value);
        }

        [field: SerializeField] public bool interactable { get; set; } = true;

        [field: SerializeField] public bool blocksRaycasts { get; set; } = true;
    }
}
