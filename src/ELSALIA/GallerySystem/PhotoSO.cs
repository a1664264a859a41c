/*
 * Loads one photo texture through Addressables by addressableKey and holds it until Unload. Load
 * starts an asynchronous request, and its Completed callback, OnLoadCompleted, stores the texture
 * and sets isLoaded. Until that happens, GetLoadedTexture returns null with a warning, so callers
 * must wait for IsLoaded. Unload releases the handle and clears the texture, and OnDestroy calls
 * Unload.
 */
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;

namespace ELSALIA.GallerySystem
{
    /// <summary>
    /// Photo media item
    /// </summary>
    [CreateAssetMenu(fileName = "New Photo", menuName = "ELSALIA/Gallery/Photo", order = 1)]
    public class PhotoSO : MediaItemBaseSO
    {
        [Tooltip("Addressable system resource key")]
        [SerializeField] private string addressableKey;

        /// <summary>
        /// This stays default and invalid until the first Load. It is kept after a failure so a
        /// retry can release it.
        /// </summary>
        private AsyncOperationHandle<Texture2D> loadHandle;
        private Texture2D loadedTexture;
        private bool isLoaded = false;

        /// <summary>
        /// Addressable 資源鍵值（用於 UI 顯示）
        /// </summary>
        public string AddressableKey => addressableKey;

        public override void Load()
        {
            if (isLoaded)
            {
                Debug.LogWarning($"[PhotoSO] {name} is already loaded, no need to reload.", this);
                return;
            }

            if (string.IsNullOrEmpty(addressableKey))
            {
                Debug.LogError($"[PhotoSO] {name} addressableKey is empty, cannot load!", this);
                return;
            }

            // Loading is asynchronous, and isLoaded stays false until OnLoadCompleted succeeds.
            // A load still pending is left to finish; the handle of a failed one is released
            // before the retry replaces it.
            if (loadHandle.IsValid())
            {
                if (loadHandle.Status == AsyncOperationStatus.None)
                    return;
                Addressables.Release(loadHandle);
            }
            loadHandle = Addressables.LoadAssetAsync<Texture2D>(addressableKey);
            loadHandle.Completed += OnLoadCompleted;
        }

        public override void Unload()
        {
            // Only a successful load is undone here. A pending or failed handle is left as it is,
            // to be handled by a later Load.
            if (!isLoaded)
                return;

            // 取消 Addressable 資源引用
            if (loadHandle.IsValid())
            {
                Addressables.Release(loadHandle);
            }

            // Drops the texture reference together with the released handle.
            loadedTexture = null;
            isLoaded = false;
        }

        /// <summary>
        /// 取得已載入的 Texture2D
        /// </summary>
        public Texture2D GetLoadedTexture()
        {
            if (!isLoaded)
            {
                Debug.LogWarning($"[PhotoSO] {name} is not loaded yet, please call Load() first.", this);
                return null;
            }

            return loadedTexture;
        }

        /// <summary>
        /// 檢查是否已載入
        /// </summary>
        public bool IsLoaded => isLoaded;

        private void OnLoadCompleted(AsyncOperationHandle<Texture2D> handle)
        {
            // On failure isLoaded stays false, so a later Load call retries and releases this
            // handle first.
            if (handle.Status == AsyncOperationStatus.Succeeded)
            {
                loadedTexture = handle.Result;
                isLoaded = true;
                Debug.Log($"[PhotoSO] {name} loaded successfully!", this);
            }
            else
            {
                Debug.LogError($"[PhotoSO] {name} failed to load! Key: {addressableKey}", this);
            }
        }

        protected override void OnValidate()
        {
            // Runs the base warnings for title, description and mediaID before the photo-specific
            // check.
            base.OnValidate();

            // 驗證 Addressable Key 不為空
            if (string.IsNullOrEmpty(addressableKey))
            {
                Debug.LogWarning($"[PhotoSO] {name} addressableKey is empty!", this);
            }
        }

        private void OnDestroy()
        {
            Unload();
        }
    }
}
