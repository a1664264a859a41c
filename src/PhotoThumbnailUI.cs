/*
 * Shows one media item as a clickable thumbnail with an optional localized title. A PhotoSO with
 * an Addressables key loads its sprite asynchronously through a single held handle, released when
 * a new load starts and on destroy; a photo without a key, and any other media type, uses the
 * item's Thumbnail sprite. A click raises OnSelectButtonClick with the item, and the title is
 * re-applied on enable and on LanguageSelected events.
 */
using ELSALIA.GallerySystem;
using System;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;

public class PhotoThumbnailUI : MonoBehaviour
{
    public Button selectButton;
    public Image thumbnailImage;
    public Text titleText;
    public Image titleBG;

    [SerializeField] bool debugMode;

    private MediaItemBaseSO mediaItemSO;
    /// <summary>
    /// The default handle is invalid until the first load, which is why every use checks IsValid.
    /// </summary>
    private AsyncOperationHandle<Sprite> loadHandle;

    public Action<MediaItemBaseSO> OnSelectButtonClick;

    void OnEnable()
    {
        GameEventManager.AddListener(GameEvent.LanguageSelected, OnLanguageSelected);
        // Before Initialize, mediaItemSO is null and UpdateTitle changes nothing.
        UpdateTitle();
    }

    void OnDisable()
    {
        GameEventManager.RemoveListener(GameEvent.LanguageSelected, OnLanguageSelected);
    }

    public void Initialize(MediaItemBaseSO mediaSO)
    {
        mediaItemSO = mediaSO;

        // Load thumbnail and title.
        LoadThumbnail();
        UpdateTitle();

        if (selectButton != null)
        {
            // Clearing first keeps a re-initialized thumbnail from calling OnThumbnailClick twice
            // per click; it also drops any other listeners on the button.
            selectButton.onClick.RemoveAllListeners();
            selectButton.onClick.AddListener(OnThumbnailClick);
        }
    }

    /// <summary>
    /// Load thumbnail image.
    /// </summary>
    void LoadThumbnail()
    {
        // With no item or no Image nothing is loaded and the current sprite stays.
        if (mediaItemSO == null || thumbnailImage == null)
        {
            return;
        }

        // 根據 MediaType 決定載入方式

        if (mediaItemSO is PhotoSO photoSO)
        {
            // Photo - use Addressable
            LoadPhotoFromAddressable(photoSO);
        }
        else
        {
            // 其他類型使用本地 Thumbnail
            thumbnailImage.sprite = mediaItemSO.Thumbnail;
            thumbnailImage.preserveAspect = true;
        }
    }

    /// <summary>
    /// Load photo from Addressable.
    /// </summary>
    void LoadPhotoFromAddressable(PhotoSO photoSO)
    {
        // An empty key falls back to the Thumbnail sprite; with neither, a warning is logged and
        // the previous sprite is kept.
        if (string.IsNullOrEmpty(photoSO.AddressableKey))
        {
            if (photoSO.Thumbnail != null)
            {
                thumbnailImage.sprite = photoSO.Thumbnail;
                thumbnailImage.preserveAspect = true;
            }
            else
            {
                Debug.LogWarning($"[PhotoThumbnailUI] PhotoSO has no thumbnail!");
            }

            return;
        }

        // A rebound thumbnail releases its earlier load first, so only the current handle is held
        // and released in OnDestroy; the earlier one's callback no longer sets the image.
        if (loadHandle.IsValid())
        {
            loadHandle.Completed -= OnPhotoLoadCompleted;
            Addressables.Release(loadHandle);
        }

        loadHandle = Addressables.LoadAssetAsync<Sprite>(photoSO.AddressableKey);
        loadHandle.Completed += OnPhotoLoadCompleted;
    }

    void OnPhotoLoadCompleted(AsyncOperationHandle<Sprite> handle)
    {
        // A failed load and a missing Image both reach the error log; the handle stays held either
        // way until released.
        if (handle.Status == AsyncOperationStatus.Succeeded && thumbnailImage != null)
        {
            thumbnailImage.sprite = handle.Result;
            thumbnailImage.preserveAspect = true;
        }
        else
        {
            Debug.LogError($"[PhotoThumbnailUI] Failed to load photo!");
        }
    }

    void UpdateTitle()
    {
        if (titleText != null && mediaItemSO != null)
        {
            // Title text and its optional background are shown or hidden together, decided by
            // ShouldShowTitle.
            if (mediaItemSO.ShouldShowTitle())
            {
                titleText.text = mediaItemSO.GetLocalizedTitle();
                titleText.gameObject.SetActive(true);
                if (titleBG != null)
                {
                    titleBG.gameObject.SetActive(true);
                }
            }
            else
            {
                titleText.gameObject.SetActive(false);
                if (titleBG != null)
                {
                    titleBG.gameObject.SetActive(false);
                }
            }
        }
    }

    private void OnLanguageSelected(GameEventData _)
    {
        UpdateTitle();
    }

    void OnThumbnailClick()
    {
        if (debugMode)
        {
            Debug.Log($"[PhotoThumbnailUI] Clicked on: {mediaItemSO?.MediaID}");
        }

        // GalleryPageController subscribes here; a thumbnail with no subscriber ignores clicks.
        OnSelectButtonClick?.Invoke(mediaItemSO);
    }

    void OnDestroy()
    {
        if (loadHandle.IsValid())
        {
            Addressables.Release(loadHandle);
        }
    }
}
