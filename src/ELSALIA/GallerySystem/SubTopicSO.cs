/*
 * Groups a list of media item assets under one sub-topic, with its own localized title and
 * description and a chosen thumbnail item. Lookups guard against a null list and null entries,
 * returning empty results or null instead of throwing. LoadAllMedia and UnloadAllMedia pass the
 * call on to every non-null item, so each item's own rules, such as PhotoSO's asynchronous load,
 * decide when media is ready. OnValidate keeps subTopicID equal to the asset name and strips null
 * entries.
 */
using System.Collections.Generic;
using UnityEngine;
using I2.Loc;

namespace ELSALIA.GallerySystem
{
    /// <summary>
    /// 子專題類別（SubTopic），包含多個媒體項目
    /// </summary>
    [CreateAssetMenu(fileName = "New SubTopic", menuName = "ELSALIA/Gallery/SubTopic", order = 10)]
    public class SubTopicSO : ScriptableObject
    {
        [Tooltip("Unique identifier for system internal use")]
        public string subTopicID;

        [Tooltip("SubTopic title I2 Localization Key")]
        [SerializeField] private LocalizedString titleLocKey;

        [Tooltip("SubTopic description I2 Localization Key")]
        [SerializeField] private LocalizedString descriptionLocKey;

        [Tooltip("List of media items (photos, videos, etc.)")]
        [SerializeField] private List<MediaItemBaseSO> mediaItems = new List<MediaItemBaseSO>();

        [Tooltip("SubTopic thumbnail displayed in grid mode")]
        [SerializeField] private MediaItemBaseSO thumbnailMediaItem;

        // 公開屬性
        public string SubTopicID => subTopicID;
        public LocalizedString TitleLocKey => titleLocKey;
        public LocalizedString DescriptionLocKey => descriptionLocKey;
        public List<MediaItemBaseSO> MediaItems => mediaItems;
        public MediaItemBaseSO ThumbnailMediaItem { get { return thumbnailMediaItem; } }

        /// <summary>
        /// 取得子專題標題翻譯
        /// </summary>
        public string GetLocalizedTitle()
        {
            if (string.IsNullOrEmpty(titleLocKey))
                return string.Empty;

            return LocalizationManager.GetTranslation(titleLocKey);
        }

        /// <summary>
        /// 取得子專題敘述翻譯
        /// </summary>
        public string GetLocalizedDescription()
        {
            if (string.IsNullOrEmpty(descriptionLocKey))
                return string.Empty;

            return LocalizationManager.GetTranslation(descriptionLocKey);
        }

        /// <summary>
        /// 取得媒體項目數量
        /// </summary>
        public int GetMediaCount()
        {
            // A null list counts as zero items.
            return mediaItems?.Count ?? 0;
        }

        /// <summary>
        /// 取得指定索引的媒體項目
        /// </summary>
        public MediaItemBaseSO GetMediaItem(int index)
        {
            // For example, with three items, index 3 or -1 logs a warning and returns null rather
            // than throwing.
            if (mediaItems == null || index < 0 || index >= mediaItems.Count)
            {
                Debug.LogWarning($"[SubTopicSO] {name} index {index} is out of range!", this);
                return null;
            }

            return mediaItems[index];
        }

        /// <summary>
        /// 取得指定類型的媒體項目列表
        /// </summary>
        public List<MediaItemBaseSO> GetMediaItemsByType(MediaType mediaType)
        {
            if (mediaItems == null)
                return new List<MediaItemBaseSO>();

            // Filters on each item's mediaType field, so a PhotoSO marked Video360 is returned as
            // a video.
            return mediaItems.FindAll(item => item != null && item.MediaType == mediaType);
        }

        /// <summary>
        /// 載入子專題中所有媒體項目
        /// </summary>
        public void LoadAllMedia()
        {
            if (mediaItems == null)
                return;

            foreach (var mediaItem in mediaItems)
            {
                if (mediaItem != null)
                {
                    // For a PhotoSO, Load only starts an asynchronous request, so the log below
                    // does not mean the textures are ready.
                    mediaItem.Load();
                }
            }

            Debug.Log($"[SubTopicSO] {name} loaded all media items.", this);
        }

        /// <summary>
        /// 卸載子專題中所有媒體項目
        /// </summary>
        public void UnloadAllMedia()
        {
            if (mediaItems == null)
                return;

            foreach (var mediaItem in mediaItems)
            {
                if (mediaItem != null)
                {
                    mediaItem.Unload();
                }
            }

            Debug.Log($"[SubTopicSO] {name} unloaded all media items.", this);
        }

        /// <summary>
        /// Inspector 編輯時的驗證
        /// </summary>
        private void OnValidate()
        {
            subTopicID = name;
            // 驗證媒體項目列表
            if (mediaItems == null || mediaItems.Count == 0)
            {
                Debug.LogWarning($"[SubTopicSO] {name} has no media items!", this);
                // Returning here skips the cleanup below, which has nothing to remove in this
                // case.
                return;
            }

            // 移除空的媒體項目
            mediaItems.RemoveAll(item => item == null);
        }

        /// <summary>
        /// 取得縮圖（優先從媒體項目中取第一個有縮圖的）
        /// </summary>
        public Sprite GetRepresentativeThumbnail()
        {
            if (mediaItems == null || mediaItems.Count == 0)
                return null;

            // 遍歷所有媒體項目，尋找第一個有設定 Thumbnail 的項目
            var itemWithThumbnail = mediaItems.Find(item => item != null && item.Thumbnail != null);

            // This is null when no item has a thumbnail, and list order decides which item is
            // used.
            return itemWithThumbnail?.Thumbnail;
        }
    }
}
