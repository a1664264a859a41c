/*
 * Creates one PhotoThumbnailUI per media item under thumbnailContainer and forwards each
 * thumbnail's selection to thumbnailSelectButtonClickEvent, so listeners get the chosen
 * MediaItemBaseSO without touching the thumbnails.
 */
using System;
using System.Collections.Generic;
using ELSALIA.GallerySystem;
using UnityEngine;

/// <summary>
/// Gallery Page Controller - 相簿頁面控制器
/// </summary>
public class GalleryPageController : MonoBehaviour
{
    [Tooltip("Photo thumbnail prefab")]
    public PhotoThumbnailUI photoThumbnailPrefab;
    [Tooltip("Thumbnail container")]
    public Transform thumbnailContainer;

    public bool debugMode;

    private List<PhotoThumbnailUI> thumbnailUIList = new List<PhotoThumbnailUI>();

    private MediaItemBaseSO[] mediaItems;
    public MediaItemBaseSO[] MediaItems => mediaItems;

    /// <summary>
    /// Subscribers set or add to this field; with none, a click is only logged in debug mode.
    /// </summary>
    public Action<MediaItemBaseSO> thumbnailSelectButtonClickEvent;

    /// <summary>
    /// Initialize the controller with media items.
    /// </summary>
    public void Initialize(MediaItemBaseSO[] mediaItems)
    {
        // mediaItems must not be null, as its Length is read below; a second call appends another
        // set of thumbnails to the ones already created.
        this.mediaItems = mediaItems;
        if (debugMode)
        {
            Debug.Log($"{Time.frameCount} [GalleryPageController] Initialize GalleryPageController with {mediaItems.Length} media items");
        }
        InitializeThumbnails();
    }

    void InitializeThumbnails()
    {
        for (int i = 0; i < mediaItems.Length; i++)
        {
            PhotoThumbnailUI photoThumbnailUI = Instantiate(photoThumbnailPrefab, thumbnailContainer);
            photoThumbnailUI.Initialize(mediaItems[i]);
            // Each subscription is undone in OnDestroy for thumbnails that still exist.
            photoThumbnailUI.OnSelectButtonClick += OnThumbnailSelectButtonClick;
            thumbnailUIList.Add(photoThumbnailUI);
        }

        if (debugMode)
        {
            Debug.Log($"{Time.frameCount} [GalleryPageController] Initialized {thumbnailUIList.Count} thumbnails");
        }
    }

    void OnDestroy()
    {
        // Thumbnails already destroyed compare equal to null and are skipped.
        foreach (PhotoThumbnailUI thumbnailUI in thumbnailUIList)
        {
            if (thumbnailUI != null)
            {
                thumbnailUI.OnSelectButtonClick -= OnThumbnailSelectButtonClick;
            }
        }

        thumbnailUIList.Clear();
    }

    void OnThumbnailSelectButtonClick(MediaItemBaseSO mediaItem)
    {
        if (debugMode)
        {
            Debug.Log(
                $"{Time.frameCount} [GalleryPageController] OnThumbnailSelectButtonClick: {mediaItem.MediaID}");
        }

        // The item is passed through unchanged from the thumbnail.
        thumbnailSelectButtonClickEvent?.Invoke(mediaItem);
    }
}
