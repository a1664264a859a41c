/*
 * Holds the shared, Inspector-edited data of one gallery media item: an ID, a media type, a grid
 * thumbnail and optional title and description localization keys. Load and Unload are left to
 * subclasses. The title and the description each pass through the same gate, a show flag plus a
 * non-empty key, so GetLocalizedTitle returns an empty string exactly when ShouldShowTitle is
 * false, and the description works the same way. OnValidate only logs warnings in the editor and
 * changes no field.
 */
using UnityEngine;

namespace ELSALIA.GallerySystem
{
    /// <summary>
    /// Media item base class (pure data, no logic)
    /// </summary>
    public abstract class MediaItemBaseSO : ScriptableObject
    {
        /// <summary>
        /// The asset generator sets these private fields through SerializedObject by their string
        /// names, such as "developRemarks" and "mediaID", so renaming a field needs the same change
        /// there.
        /// </summary>
        [Tooltip("Developer remarks")]
        [SerializeField] private string developRemarks;

        [Tooltip("Label notes")]
        [SerializeField] private string labelNotes;

        [Tooltip("Unique identifier for system internal use")]
        [SerializeField] private string mediaID;
        
        /// <summary>
        /// This value is set on its own, apart from the subclass, and
        /// SubTopicSO.GetMediaItemsByType filters on it rather than on the concrete type.
        /// </summary>
        [Tooltip("Media type: Photo / 2D Video / 360 Video")]
        [SerializeField] private MediaType mediaType;
        
        [Tooltip("Thumbnail displayed in grid mode")]
        [SerializeField] private Sprite thumbnail;
    
        [Tooltip("Whether to display title")]
        [SerializeField] private bool hasTitle = false;
        /// <summary>
        /// The generator writes this LocalizedString's mTerm as "category/key", or as the bare key
        /// when no category prefix is set.
        /// </summary>
        [Tooltip("Title I2 Localization Key (required when hasTitle = true)")]
        [SerializeField] private I2.Loc.LocalizedString titleLocKey;

        /// <summary>
        /// This defaults to true, unlike hasTitle, so a new asset warns in OnValidate until a
        /// description key is filled in or this flag is cleared.
        /// </summary>
        [Tooltip("Whether to display description text")]
        [SerializeField] private bool hasDescription = true;

        [Tooltip("Description I2 Localization Key (required when hasDescription = true)")]
        [SerializeField] private I2.Loc.LocalizedString descriptionLocKey;

        // 抽象方法，由子類實現
        public abstract void Load();
        public abstract void Unload();

        // 公開屬性
        public string MediaID => mediaID;
        public MediaType MediaType => mediaType;
        public Sprite Thumbnail => thumbnail;

        /// <summary>
        /// 是否顯示標題
        /// </summary>
        public bool HasTitle => hasTitle;

        /// <summary>
        /// 標題 I2 Localization Key（開發時使用）
        /// </summary>
        public I2.Loc.LocalizedString TitleLocKey => titleLocKey;


        public bool HasDescription => hasDescription;

        /// <summary>
        /// 敘述 I2 Localization Key（開發時使用）
        /// </summary>
        public I2.Loc.LocalizedString DescriptionLocKey => descriptionLocKey;

        /// <summary>
        /// 取得當前語言的標題翻譯
        /// </summary>
        public string GetLocalizedTitle()
        {
            // For example, hasTitle set to true with an empty key returns "" without calling I2.
            if (!hasTitle || string.IsNullOrEmpty(titleLocKey))
                return string.Empty;

            return I2.Loc.LocalizationManager.GetTranslation(titleLocKey);
        }

        /// <summary>
        /// 取得當前語言的敘述翻譯
        /// </summary>
        public string GetLocalizedDescription()
        {
            if (!hasDescription || string.IsNullOrEmpty(descriptionLocKey))
                return string.Empty;

            return I2.Loc.LocalizationManager.GetTranslation(descriptionLocKey);
        }

        /// <summary>
        /// 檢查是否應該顯示標題
        /// </summary>
        public bool ShouldShowTitle()
        {
            return hasTitle && !string.IsNullOrEmpty(titleLocKey);
        }

        /// <summary>
        /// 檢查是否應該顯示敘述
        /// </summary>
        public bool ShouldShowDescription()
        {
            return hasDescription && !string.IsNullOrEmpty(descriptionLocKey);
        }

        /// <summary>
        /// Inspector 編輯時的驗證
        /// </summary>
        protected virtual void OnValidate()
        {
            // 自動警告：如果啟用了顯示但 Key 是空的
            if (hasTitle && string.IsNullOrEmpty(titleLocKey))
            {
                Debug.LogWarning($"[{name}] hasTitle is true but titleLocKey is empty!", this);
            }

            if (hasDescription && string.IsNullOrEmpty(descriptionLocKey))
            {
                Debug.LogWarning($"[{name}] hasDescription is true but descriptionLocKey is empty!", this);
            }

            // 驗證 MediaID 不為空
            if (string.IsNullOrEmpty(mediaID))
            {
                Debug.LogWarning($"[{name}] mediaID is empty, please set unique identifier!", this);
            }
        }
    }
}
