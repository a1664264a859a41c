/*
 * Passes a player entering or leaving this object's trigger collider on to the linked
 * BoothController first, then to the two UnityEvents wired in the Inspector. Only colliders whose
 * own GameObject is tagged Player pass the filter, so an untagged child collider of the player is
 * ignored.
 */
using UnityEngine;
using UnityEngine.Events;

namespace ELSALIA.GallerySystem
{
    /// <summary>
    /// 攤位觸發區域
    /// 偵測使用者進入/離開並通知對應的 BoothController
    /// </summary>
    public class BoothTrigger : MonoBehaviour
    {
        /// <summary>
        /// Optional. When it is unassigned, only the UnityEvents fire.
        /// </summary>
        public BoothController boothController;
        
        public UnityEvent onTriggerPlayerEnter;
        
        public UnityEvent onTriggerPlayerExit;
        
        [SerializeField] private bool debugMode = false;
        
        /// <summary>
        /// 當有物件進入觸發區域時執行
        /// </summary>
        /// <param name="other">進入的物件</param>
        private void OnTriggerEnter(Collider other)
        {
            // 確認進入的是玩家
            if (other.CompareTag("Player"))
            {
                // The frame number prefix lets enter and exit calls be placed in time against each
                // other.
                if (debugMode)
                {
                    Debug.Log($"{Time.frameCount}[BoothTrigger] OnTriggerPlayerEnter: {gameObject.name}");
                }
                
                // 通知 BoothController
                if (boothController != null)
                {
                    // The controller handles the entry before the UnityEvent listeners run, so
                    // listeners run after whatever the controller's handler has done.
                    boothController.OnTriggerPlayerEnter();
                }
                
                // 觸發 UnityEvent
                onTriggerPlayerEnter?.Invoke();
            }
        }
        
        /// <summary>
        /// 當有物件離開觸發區域時執行
        /// </summary>
        /// <param name="other">離開的物件</param>
        private void OnTriggerExit(Collider other)
        {
            // 確認離開的是玩家
            if (other.CompareTag("Player"))
            {
                // Exit uses the same Player-tag filter and the same order as entry: controller
                // first, then the exit event.
                if (debugMode)
                {
                    Debug.Log($"{Time.frameCount}[BoothTrigger] OnTriggerPlayerExit: {gameObject.name}");
                }
                
                // 通知 BoothController
                if (boothController != null)
                {
                    boothController.OnTriggerPlayerExit();
                }
                
                // 觸發 UnityEvent
                onTriggerPlayerExit?.Invoke();
            }
        }
    }
}
