using UnityEngine;

namespace ELSALIA.InfoPopupSystem
{
    /// <summary>
    /// 單獨資訊點：掛在帶 Collider 的物件上，被 InfoPopupDetector 注視 dwellTime 後顯示自己的 popup
    /// </summary>
    public class InfoPoint : MonoBehaviour
    {
        [Tooltip("注視後顯示的資訊視窗")]
        [SerializeField] private GameObject popup;

        /// <summary>
        /// Whether the popup is shown.
        /// </summary>
        public bool IsVisible => popup != null && popup.activeSelf;

        /// <summary>
        /// Shows the popup; calling it again while shown does nothing.
        /// </summary>
        public void Show()
        {
            if (popup != null && !popup.activeSelf)
            {
                popup.SetActive(true);
            }
        }

        /// <summary>
        /// Hides the popup; calling it again while hidden does nothing.
        /// </summary>
        public void Hide()
        {
            if (popup != null && popup.activeSelf)
            {
                popup.SetActive(false);
            }
        }
    }
}
