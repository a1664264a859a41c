/*
 * Keeps the scene's gallery state: the list of registered booth controllers, the booth the player
 * is currently in, and the current display mode. Callers add and remove booths through
 * RegisterBooth and UnregisterBooth, and GetBoothByID searches that list by the ID in each booth's
 * data. SetCurrentBooth moves the player from one booth to another: it calls OnPlayerExit and
 * OnPlayerEnter on the controllers and raises OnBoothExited and OnBoothEntered. SetDisplayMode
 * raises OnDisplayModeChanged only on a real change.
 */
using UnityEngine;
using System.Collections.Generic;
using HurricaneVR.Framework.Core.UI;
using LightShaft.Scripts;

namespace ELSALIA.GallerySystem
{
    /// <summary>
    /// 展覽系統核心管理器（Singleton）
    /// 負責展覽系統的核心功能：
    /// - Booth 管理與註冊
    /// - 狀態控制（當前攤位、顯示模式）
    /// - 系統事件廣播
    /// </summary>
    public class GalleryManager : Singleton<GalleryManager>
    {
        #region Events
        
        [Tooltip("VR UI 輸入模組（僅 VR 版本使用）")]
        [SerializeField] private HVRInputModule hvrInputModule;
        
        // 系統事件
        public System.Action OnLanguageChanged;
        /// <summary>
        /// Raised after the booth's own OnPlayerEnter has run.
        /// </summary>
        public System.Action<BoothController> OnBoothEntered;
        /// <summary>
        /// Raised by SetCurrentBooth and ClearCurrentBooth with the booth being left, but not by
        /// UnregisterBooth.
        /// </summary>
        public System.Action<BoothController> OnBoothExited;
        public System.Action<DisplayMode> OnDisplayModeChanged;
        
        #endregion

        #region Booth Management

        [Header("Booth Management")]
        [SerializeField] private List<BoothController> registeredBooths = new List<BoothController>();
        [SerializeField] private bool debugMode = false;
        
        /// <summary>
        /// 註冊 Booth
        /// </summary>
        public void RegisterBooth(BoothController booth)
        {
            if (booth == null)
            {
                Debug.LogWarning("[GalleryManager] Attempted to register null booth!");
                return;
            }
            
            if (registeredBooths.Contains(booth))
            {
                Debug.LogWarning($"[GalleryManager] Booth {booth.name} is already registered!");
                return;
            }
            
            registeredBooths.Add(booth);
            
            if (debugMode)
                Debug.Log($"[GalleryManager] Registered booth: {booth.name}");
        }
        
        /// <summary>
        /// 取消註冊 Booth
        /// </summary>
        public void UnregisterBooth(BoothController booth)
        {
            if (booth == null) return;
            
            // Remove returns false for a booth not in the list. That skips the log, but the
            // current-booth check below still runs.
            if (registeredBooths.Remove(booth) && debugMode)
                Debug.Log($"[GalleryManager] Unregistered booth: {booth.name}");
            
            // Clears the current booth directly, without calling OnPlayerExit or raising
            // OnBoothExited.
            if (currentBooth == booth)
                currentBooth = null;
        }
        
        /// <summary>
        /// 取得所有已註冊的 Booth（唯讀）
        /// </summary>
        public IReadOnlyList<BoothController> RegisteredBooths => registeredBooths.AsReadOnly();
        
        /// <summary>
        /// 根據 ID 取得 Booth
        /// </summary>
        public BoothController GetBoothByID(string boothID)
        {
            if (string.IsNullOrEmpty(boothID))
                return null;
            
            // Returns the first match in registration order, or null. Booths without BoothData are
            // skipped.
            return registeredBooths.Find(booth => 
                booth != null && 
                booth.BoothData != null && 
                booth.BoothData.BoothID == boothID
            );
        }
        
        #endregion

        #region State Management

        [Header("Current State")]
        [SerializeField] private BoothController currentBooth;
        [SerializeField] private DisplayMode currentDisplayMode = DisplayMode.None;
        
        /// <summary>
        /// 當前所在的 Booth（null 表示不在任何 Booth 內）
        /// </summary>
        public BoothController CurrentBooth => currentBooth;
        
        /// <summary>
        /// 當前顯示模式
        /// </summary>
        public DisplayMode CurrentDisplayMode => currentDisplayMode;
        
        /// <summary>
        /// 設定當前 Booth
        /// </summary>
        public void SetCurrentBooth(BoothController booth)
        {
            // Passing the booth that is already current does nothing, so repeated enter signals do
            // not run the enter logic again.
            if (currentBooth == booth)
                return;
            
            // 通知前一個 Booth 離開
            if (currentBooth != null)
            {
                // The old booth exits and OnBoothExited fires while currentBooth still points to
                // it. Only after that does the field change.
                currentBooth.OnPlayerExit();
                OnBoothExited?.Invoke(currentBooth);
            }
            
            // Passing null leaves the old booth and ends with no current booth.
            currentBooth = booth;
            
            // 通知新 Booth 進入
            if (currentBooth != null)
            {
                currentBooth.OnPlayerEnter();
                OnBoothEntered?.Invoke(currentBooth);
            }
        }
        
        /// <summary>
        /// 清除當前 Booth
        /// </summary>
        public void ClearCurrentBooth(BoothController booth)
        {
            // Only the current booth can clear itself, so a late exit from booth A after booth B
            // became current leaves B in place. Unlike SetCurrentBooth, this does not call the
            // booth's OnPlayerExit.
            if (currentBooth == booth)
            {
                currentBooth = null;
                OnBoothExited?.Invoke(booth);
            }
        }
        
        /// <summary>
        /// 設定顯示模式
        /// </summary>
        public void SetDisplayMode(DisplayMode mode)
        {
            // Setting the same mode again raises no event.
            if (currentDisplayMode == mode)
                return;
            
            currentDisplayMode = mode;
            OnDisplayModeChanged?.Invoke(mode);
            
            if (debugMode)
                Debug.Log($"[GalleryManager] Display mode changed to: {mode}");
        }
        
        #endregion

        #region Public Methods

        /// <summary>
        /// 取得已註冊 Booth 數量
        /// </summary>
        public int GetBoothCount() => registeredBooths.Count;
        
        #endregion

        #region Video Quality Settings

        [Tooltip("Default video quality for playback")]
        [SerializeField] private YoutubeSimplifiedRequest.YoutubeVideoQuality defaultVideoQuality = YoutubeSimplifiedRequest.YoutubeVideoQuality.Hd;
        #endregion
        
        #region Debug Methods
        
        /// <summary>
        /// 在 Inspector 中右鍵執行：輸出所有已註冊的 Booth
        /// </summary>
        [ContextMenu("Debug: Print All Booths")]
        private void DebugPrintAllBooths()
        {
            // Only the total line depends on debugMode. Each booth that has data is printed
            // regardless.
            if (debugMode)
                Debug.Log($"[GalleryManager] Total Booths: {registeredBooths.Count}");
            foreach (var b in registeredBooths)
            {
                if (b != null && b.BoothData != null)
                    Debug.Log($"  - Booth ID: {b.BoothData.BoothID}, Name: {b.name}");
            }
        }
        
        #endregion
    }
}
