/*
 * Shows one sub-topic as a clickable grid tile. Initialize stores the SubTopicSO and its global
 * index, sets the thumbnail sprite from its ThumbnailMediaItem and fills in the title. The title
 * is redrawn on every enable and on each LanguageSelected game event while enabled, so a language
 * change made while the tile is hidden still shows once it comes back. A button click raises
 * OnSubTopicSelected with the stored index.
 */
using UnityEngine;
using UnityEngine.UI;

namespace ELSALIA.GallerySystem
{
    /// <summary>
    /// 代表 SubTopicSO（子專題）縮圖列表中的單一項目
    /// 顯示子專題的縮圖和標題
    /// </summary>
    public class SubTopicThumbnailUI : MonoBehaviour
    {
        [SerializeField] private Image thumbnailImage;
        [SerializeField] private Text titleText;
        [SerializeField] private Image titleBG;
        [SerializeField] private Button selectButton;

        private SubTopicSO subTopicData;
        private int subTopicIndex;

        public event System.Action<int> OnSubTopicSelected;

        private void Awake()
        {
            // 按鈕點擊時觸發事件
            if (selectButton != null)
            {
                selectButton.onClick.AddListener(OnButtonClick);
            }
        }

        private void OnEnable()
        {
            GameEventManager.AddListener(GameEvent.LanguageSelected, OnLanguageSelected);
            // On a fresh tile this runs before Initialize, and with no data yet it just hides the
            // title and its background.
            RefreshLocalizedText();
        }

        private void OnDisable()
        {
            GameEventManager.RemoveListener(GameEvent.LanguageSelected, OnLanguageSelected);
        }

        private void OnDestroy()
        {
            // 清理按鈕事件監聽
            if (selectButton != null)
            {
                selectButton.onClick.RemoveListener(OnButtonClick);
            }
        }        

        /// <summary>
        /// 初始化縮圖 UI，設定子專題數據
        /// </summary>
        public void Initialize(SubTopicSO subTopic, int index)
        {
            this.subTopicData = subTopic;
            this.subTopicIndex = index;
      
            RefreshLocalizedText();

            // 更新縮圖
            if (thumbnailImage != null && subTopic != null && subTopic.ThumbnailMediaItem != null)
            {
                thumbnailImage.sprite = subTopic.ThumbnailMediaItem.Thumbnail;
                thumbnailImage.preserveAspect = true;
                // The image object is only ever switched on here, and the else branch leaves its
                // active state alone.
                thumbnailImage.gameObject.SetActive(true);
            }
            else if (thumbnailImage != null)
            {
                // A reused slot drops the previous sub-topic's sprite.
                thumbnailImage.sprite = null;
            }
        }

        /// <summary>
        /// 刷新文字（可在語言變更時調用）
        /// </summary>
        private void RefreshLocalizedText()
        {
            if (titleText == null) return;

            // The title shows only when a key is set, and the background follows the same flag so
            // no empty bar is left behind.
            bool hasTitle = subTopicData != null && !string.IsNullOrEmpty(subTopicData.TitleLocKey);
            titleText.gameObject.SetActive(hasTitle);
            if (titleBG != null)
                titleBG.gameObject.SetActive(hasTitle);

            if (hasTitle)
            {
                titleText.text = subTopicData.GetLocalizedTitle();
            }
        }

        /// <summary>
        /// 語言變更回調
        /// </summary>
        private void OnLanguageSelected(GameEventData eventData)
        {
            RefreshLocalizedText();
        }

        /// <summary>
        /// 按鈕點擊事件
        /// </summary>
        private void OnButtonClick()
        {
            // Sends the index given at Initialize, or zero if Initialize never ran.
            OnSubTopicSelected?.Invoke(subTopicIndex);
        }
    }
}
