/*
 * Pages through a list of Wall360_Page panels, showing one at a time, and turns video play and
 * stop requests into PlayVideo360 and StopVideo360 game events. The previous and next buttons move
 * currentPageIndex with wraparound. UpdatePage then shows that page and hides every other one
 * through its CanvasGroup.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace ELSALIA.GallerySystem
{
    public class Wall360Controller : Singleton<Wall360Controller>
    {
        public YoutubeVRController youtubeVRController;
        public List<Wall360_Page> pageList;
        public Button previousPageButton;
        public Button nextPageButton;

        public int currentPageIndex = 0;

        private void Start()
        {
            previousPageButton.onClick.AddListener(OnPreviousPageButtonClick);
            nextPageButton.onClick.AddListener(OnNextPageButtonClick);
            UpdatePage();
        }

        void OnPreviousPageButtonClick()
        {
            // Stepping back from 0 wraps to the last page: with 3 pages, 0 becomes -1 and then 2.
            currentPageIndex--;
            if (currentPageIndex < 0)
            {
                currentPageIndex = pageList.Count - 1;
            }

            UpdatePage();
        }

        void OnNextPageButtonClick()
        {
            // Stepping forward past the end wraps to 0: with 3 pages, 2 becomes 3 and then 0.
            currentPageIndex++;
            if (currentPageIndex >= pageList.Count)
            {
                currentPageIndex = 0;
            }

            UpdatePage();
        }

        void UpdatePage()
        {
            for (int i = 0; i < pageList.Count; i++)
            {
                pageList[i].SetActive(i == currentPageIndex);
            }
        }

        public void PlayYouTubeVideo(YouTubeVideoSO youTubeVideoSO)
        {
            Debug.Log($"[Wall360Controller] Playing YouTube video: {youTubeVideoSO.YoutubeURL}");
            // The event data carries both the URL and the asset itself.
            GameEventManager.Invoke(GameEvent.PlayVideo360, new GameEventData(youTubeVideoSO.YoutubeURL, youTubeVideoSO));
        }

        public void StopYouTubeVideo()
        {
            Debug.Log("[Wall360Controller] Stopping YouTube video");
            GameEventManager.Invoke(GameEvent.StopVideo360);
        }
        
        /// <summary>
        /// Runs Initialize on every page in list order. This repeats the work that the shown
        /// content pages also do in their own Start.
        /// </summary>
        public void SimulateInitialize()
        {
            for (int i = 0; i < pageList.Count; i++)
            {
                pageList[i].Initialize();
            }
        }
        
        void SimulatePreviousPage()
        {
            OnPreviousPageButtonClick();
        }
        
        void SimulateNextPage()
        {
            OnNextPageButtonClick();
        }
    }
}
