/*
 * Wall page that fills each thumbnail slot with the photo at the same index and sets its localized
 * title.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace ELSALIA.GallerySystem
{
    public class Wall360_PhotoGalleryPage : Wall360_Page
    {
        public PhotoSO[] photoSOs;
        public List<Wall360_PhotoThumbnailUI> photoThumbnailUIList;
        public I2.Loc.LocalizedString titleLocKey;
        public Text titleText;

        private void Start()
        {
            Initialize();
        }

        public override void Initialize()
        {
            // The loop is driven by the thumbnail count, so photoSOs must hold at least as many
            // entries as photoThumbnailUIList. Extra photos are ignored.
            for (int i = 0; i < photoThumbnailUIList.Count; i++)
            {
                photoThumbnailUIList[i].Initialize(photoSOs[i]);
            }
            if(titleText != null)
            {
                titleText.text = titleLocKey;
            }
        }
    }
}
