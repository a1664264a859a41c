/*
 * Holds one booth's editor-authored data: an ID, a thumbnail item, a localized title and
 * description, an ordered list of sub-topic assets, and two flags about loading media on entry and
 * exit. Lookups read that list by position or by SubTopicID, and GetTotalMediaCount adds up the
 * media counts of its sub-topics. OnValidate runs in the editor whenever the asset changes. It
 * logs a warning for each empty field and strips null slots out of the list.
 */
using UnityEngine;
using System.Collections.Generic;
using I2.Loc;

namespace ELSALIA.GallerySystem
{
    /// <summary>
    /// Booth 資料容器（ScriptableObject）
    /// 定義攤位的基本資訊和次主題清單
    /// </summary>
    [CreateAssetMenu(fileName = "New Booth", menuName = "ELSALIA/Gallery/Booth", order = 20)]
    public class BoothSO : ScriptableObject
    {
        /// <summary>
        /// GalleryManager.GetBoothByID matches on this value, so when two booths share an ID that
        /// lookup returns the one registered first.
        /// </summary>
        [Tooltip("Unique identifier for system internal use")]
        [SerializeField] private string boothID;
        
        [Tooltip("Booth thumbnail displayed outside the booth")]
        [SerializeField] private MediaItemBaseSO thumbnailMediaItem; // 攤位封面
        
        [Tooltip("Booth title I2 Localization Key")]
        [SerializeField] private LocalizedString titleLocKey;
        
        [Tooltip("Booth description I2 Localization Key")]
        [SerializeField] private LocalizedString descriptionLocKey;
        
        [Tooltip("List of SubTopics (SubTopicSO can be shared by multiple Booths)")]
        [SerializeField] private List<SubTopicSO> subTopics = new List<SubTopicSO>();
        
        [Tooltip("Auto load all media when player enters booth")]
        [SerializeField] private bool autoLoadOnEnter = false;
        
        [Tooltip("Auto unload all media when player exits booth")]
        [SerializeField] private bool autoUnloadOnExit = true;
        
        // 公開屬性
        public string BoothID => boothID;
        public MediaItemBaseSO ThumbnailMediaItem => thumbnailMediaItem;
        public LocalizedString TitleLocKey => titleLocKey;
        public LocalizedString DescriptionLocKey => descriptionLocKey;
        /// <summary>
        /// Returns the serialized list itself, so adding or removing entries through this property
        /// changes the asset's own list.
        /// </summary>
        public List<SubTopicSO> SubTopics => subTopics;
        public bool AutoLoadOnEnter => autoLoadOnEnter;
        public bool AutoUnloadOnExit => autoUnloadOnExit;
        
        /// <summary>
        /// 取得在地化的 Booth 標題
        /// </summary>
        public string GetBoothLocalizedTitle()
        {
            // The LocalizedString is converted to string both for this check and for the result,
            // so an empty conversion falls back to boothID rather than returning an empty title.
            if (string.IsNullOrEmpty(titleLocKey))
                return boothID;
            return (string)titleLocKey;
        }
        
        /// <summary>
        /// 取得在地化的 Booth 描述
        /// </summary>
        public string GetBoothLocalizedDescription()
        {
            if (string.IsNullOrEmpty(descriptionLocKey))
                return string.Empty;
            return (string)descriptionLocKey;
        }
        
        /// <summary>
        /// 取得次主題數量
        /// </summary>
        public int GetSubTopicCount()
        {
            // A null list counts as zero sub-topics instead of throwing.
            return subTopics?.Count ?? 0;
        }
        
        /// <summary>
        /// 取得指定索引的次主題
        /// </summary>
        public SubTopicSO GetSubTopic(int index)
        {
            // Valid indices run from 0 to Count-1. With three sub-topics, index 3 or -1 logs a
            // warning and yields null.
            if (subTopics == null || index < 0 || index >= subTopics.Count)
            {
                Debug.LogWarning($"[BoothSO] {name} index {index} is out of range!", this);
                return null;
            }
            return subTopics[index];
        }
        
        /// <summary>
        /// 根據 ID 查找次主題
        /// </summary>
        public SubTopicSO GetSubTopicByID(string subTopicID)
        {
            if (subTopics == null || string.IsNullOrEmpty(subTopicID))
                return null;
            
            // Null slots are skipped. If several sub-topics share the ID, the first in list order
            // wins, and no match returns null.
            return subTopics.Find(subTopic => subTopic != null && subTopic.SubTopicID == subTopicID);
        }
        
        /// <summary>
        /// 取得總媒體數量（所有次主題的媒體項目總和）
        /// </summary>
        public int GetTotalMediaCount()
        {
            if (subTopics == null) return 0;
            
            int total = 0;
            // Each entry is counted as often as it appears, so a sub-topic listed twice adds its
            // media twice.
            foreach (var subTopic in subTopics)
            {
                if (subTopic != null)
                    total += subTopic.GetMediaCount();
            }
            return total;
        }
        
        /// <summary>
        /// The null-slot removal runs only when the list is non-empty, so a list holding only nulls
        /// is emptied without the no-SubTopics warning on that pass.
        /// </summary>
        private void OnValidate()
        {
            // 檢查並警告空欄位
            if (string.IsNullOrEmpty(boothID))
                Debug.LogWarning($"[BoothSO] {name} boothID is empty, please set unique identifier!", this);
            
            if (string.IsNullOrEmpty(titleLocKey))
                Debug.LogWarning($"[BoothSO] {name} titleLocKey is empty!", this);
            
            if (string.IsNullOrEmpty(descriptionLocKey))
                Debug.LogWarning($"[BoothSO] {name} descriptionLocKey is empty!", this);
            
            if (thumbnailMediaItem == null)
                Debug.LogWarning($"[BoothSO] {name} has no thumbnail media item set!", this);
            
            // 檢查次主題清單
            if (subTopics == null || subTopics.Count == 0)
            {
                Debug.LogWarning($"[BoothSO] {name} has no SubTopics!", this);
            }
            else
            {
                // 移除空引用
                subTopics.RemoveAll(subTopic => subTopic == null);
            }
        }
    }
}
