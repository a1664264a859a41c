using UnityEngine;

namespace ELSALIA.InfoPopupSystem
{
    /// <summary>
    /// 資訊點群組：一次顯示 / 隱藏所有子物件上的 InfoPoint
    /// </summary>
    public class InfoPointGroup : MonoBehaviour
    {
        /// <summary>
        /// Whether the group was shown by ShowAll and not hidden since.
        /// </summary>
        public bool IsShowing { get; private set; }

        /// <summary>
        /// Shows every InfoPoint under the group.
        /// </summary>
        public void ShowAll()
        {
            IsShowing = true;
            foreach (var point in GetComponentsInChildren<InfoPoint>(true))
            {
                point.Show();
            }
        }

        /// <summary>
        /// Hides every InfoPoint under the group.
        /// </summary>
        public void HideAll()
        {
            IsShowing = false;
            foreach (var point in GetComponentsInChildren<InfoPoint>(true))
            {
                point.Hide();
            }
        }
    }
}
