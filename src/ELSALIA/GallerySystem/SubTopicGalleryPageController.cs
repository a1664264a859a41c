/*
 * Fills a fixed set of thumbnail slots with one page of sub-topics and forwards each slot's
 * selection as a single event. Initialize maps slot i to subTopicsArray[i] and tags it with the
 * global index pageStartIndex + i, so the array must hold only this page's items, starting at that
 * index. Slots beyond the array, or with a null entry, are hidden.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace ELSALIA.GallerySystem
{
    /// <summary>
    /// 一頁的 SubTopic Gallery 控制器
    /// 負責管理一頁內的多個 SubTopicThumbnailUI 縮圖
    /// </summary>
    public class SubTopicGalleryPageController : MonoBehaviour
    {
        [SerializeField] private List<SubTopicThumbnailUI> thumbnailSlots = new List<SubTopicThumbnailUI>();

        private List<SubTopicSO> subTopics = new List<SubTopicSO>();
        private int startIndex = 0;

        public event Action<int> OnSubTopicSelected;

        public List<SubTopicSO> SubTopics => subTopics; // 公開

        private void OnDestroy()
        {
            // 取消訂閱事件
            foreach (var slot in thumbnailSlots)
            {
                if (slot != null)
                {
                    slot.OnSubTopicSelected -= HandleSubTopicSelected;
                }
            }
        }

        /// <summary>
        /// 初始化此頁面（設定子專題數據）
        /// </summary>
        /// <param name="subTopicsArray">子專題數組</param>
        /// <param name="pageStartIndex">此頁面在總陣列中的起始索引</param>
        public void Initialize(SubTopicSO[] subTopicsArray, int pageStartIndex)
        {
            this.subTopics = new List<SubTopicSO>(subTopicsArray);
            this.startIndex = pageStartIndex;

            // 為每個縮圖位置初始化數據
            for (int i = 0; i < thumbnailSlots.Count; i++)
            {
                if (i < subTopics.Count && subTopics[i] != null)
                {
                    thumbnailSlots[i].gameObject.SetActive(true);
                    // For example, on the third page of four-slot pages, pageStartIndex 8 makes
                    // slot 1 report index 9.
                    thumbnailSlots[i].Initialize(subTopics[i], startIndex + i);
                    thumbnailSlots[i].OnSubTopicSelected += HandleSubTopicSelected;
                }
                else
                {
                    // 隱藏多餘的縮圖位置
                    thumbnailSlots[i].gameObject.SetActive(false);
                }
            }
        }

        private void HandleSubTopicSelected(int subTopicIndex)
        {
            // Passes the global index through unchanged, so listeners get no slot or page number.
            OnSubTopicSelected?.Invoke(subTopicIndex);
        }
    }
}
