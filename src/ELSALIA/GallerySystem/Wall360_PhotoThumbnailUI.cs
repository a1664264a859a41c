/*
 * Shows one PhotoSO's thumbnail, title and description on a gallery card.
 */
using UnityEngine;
using UnityEngine.UI;

namespace ELSALIA.GallerySystem
{
    public class Wall360_PhotoThumbnailUI : MonoBehaviour
    {
        private PhotoSO photoSO;

        public Text titleText;
        public Text descriptionText;
        public Image thumbnailImage;

        public void Initialize(PhotoSO photoSO)
        {
            this.photoSO = photoSO;
            if (thumbnailImage != null)
            {
                thumbnailImage.sprite = photoSO.Thumbnail;
                thumbnailImage.preserveAspect = true;
            }

            // Title and description are written only when the photo has them; otherwise the Text
            // keeps its previous content. A non-null photoSO is expected.
            if (titleText != null && photoSO.HasTitle)
            {
                titleText.text = photoSO.TitleLocKey;
            }

            if (descriptionText != null && photoSO.HasDescription)
            {
                descriptionText.text = photoSO.DescriptionLocKey;
            }
        }
    }
}
