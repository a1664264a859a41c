// Stand-in for Unity Addressables: loads complete on a later frame with blank assets for catalogued keys.
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine.ResourceManagement.AsyncOperations;

namespace UnityEngine.AddressableAssets
{
    public static class Addressables
    {
        /// <summary>The catalogue file, one key per line ('#' starts a comment line), read from the output folder.</summary>
        private const string CatalogFileName = "AddressablesCatalog.txt";

        private static readonly List<IAsyncOperation> Pending = new List<IAsyncOperation>();
        private static HashSet<string> catalog;

        static Addressables()
        {
            Engine.TaskPhase += Tick;
            Engine.Resetting += () => Pending.Clear();
        }

        /// <summary>
        /// Completes in the first TaskPhase of a later frame: Succeeded with a blank asset named
        /// after the key when the key is in the catalogue, else Failed with a null Result.
        /// </summary>
        public static AsyncOperationHandle<TObject> LoadAssetAsync<TObject>(object key)
        {
            // In this stub a load never reads real content: at completion the key is only looked
            // up in AddressablesCatalog.txt, and a hit yields a 2×2 blank texture, sprite or
            // default-constructed object. Addressables, by contrast, loads the asset the key
            // points at.
            var operation = new AsyncOperation<TObject>(key?.ToString(), Time.frameCount);
            Pending.Add(operation);
            return new AsyncOperationHandle<TObject>(operation);
        }

        /// <summary>The handle is no longer valid; a load still running still completes.</summary>
        public static void Release<TObject>(AsyncOperationHandle<TObject> handle)
        {
            if (!handle.IsValid())
            {
                throw new InvalidOperationException("Addressables.Release was called on an invalid handle.");
            }

            // In this stub, Release only marks the handle invalid and leaves Result in place.
            // Addressables, by contrast, also lowers the asset's reference count and may unload
            // it.
            handle.Operation.Released = true;
        }

        internal static bool InCatalog(string key)
        {
            if (catalog == null)
            {
                catalog = new HashSet<string>();
                string path = Path.Combine(AppContext.BaseDirectory, CatalogFileName);
                if (File.Exists(path))
                {
                    foreach (string line in File.ReadAllLines(path))
                    {
                        string entry = line.Trim();
                        if (entry.Length > 0 && !entry.StartsWith("#"))
                        {
                            catalog.Add(entry);
                        }
                    }
                }
                else
                {
                    Debug.LogWarning($"[Addressables] {CatalogFileName} not found in {AppContext.BaseDirectory}; every key fails to load.");
                }
            }

            return key != null && catalog.Contains(key);
        }

        private static void Tick()
        {
            foreach (IAsyncOperation operation in Pending.ToArray())
            {
                if (operation.StartFrame < Time.frameCount)
                {
                    Pending.Remove(operation);
                    operation.Complete();
                }
            }
        }
    }
}

namespace UnityEngine.ResourceManagement.AsyncOperations
{
    public enum AsyncOperationStatus
    {
        None,
        Succeeded,
        Failed
    }

    internal interface IAsyncOperation
    {
        int StartFrame { get; }

        void Complete();
    }

    internal sealed class AsyncOperation<TObject> : IAsyncOperation
    {
        private readonly string key;
        private Action<AsyncOperationHandle<TObject>> completed;

        public AsyncOperation(string key, int startFrame)
        {
            this.key = key;
            StartFrame = startFrame;
        }

        public int StartFrame { get; }

        public bool Released { get; set; }

        public bool IsDone { get; private set; }

        public AsyncOperationStatus Status { get; private set; }

        public TObject Result { get; private set; }

        public void AddCompleted(Action<AsyncOperationHandle<TObject>> callback)
        {
            if (IsDone)
            {
                callback?.Invoke(new AsyncOperationHandle<TObject>(this));
            }
            else
            {
                completed += callback;
            }
        }

        public void RemoveCompleted(Action<AsyncOperationHandle<TObject>> callback)
        {
            completed -= callback;
        }

        public void Complete()
        {
            object asset = UnityEngine.AddressableAssets.Addressables.InCatalog(key) ? CreateBlank() : null;
            Status = asset != null ? AsyncOperationStatus.Succeeded : AsyncOperationStatus.Failed;
            Result = asset != null ? (TObject)asset : default;
            IsDone = true;

            Action<AsyncOperationHandle<TObject>> callbacks = completed;
            completed = null;
            if (callbacks == null)
            {
                return;
            }

            foreach (Action<AsyncOperationHandle<TObject>> callback in callbacks.GetInvocationList())
            {
                try
                {
                    callback(new AsyncOperationHandle<TObject>(this));
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
        }

        /// <summary>Blank placeholder art named after the key, or null when TObject can't be made.</summary>
        private object CreateBlank()
        {
            Object asset;
            if (typeof(TObject) == typeof(Sprite))
            {
                asset = Sprite.Create(new Texture2D(2, 2), new Rect(0, 0, 2, 2), new Vector2(0.5f, 0.5f));
            }
            else if (typeof(TObject) == typeof(Texture2D))
            {
                asset = new Texture2D(2, 2);
            }
            else if (typeof(Object).IsAssignableFrom(typeof(TObject)) && typeof(TObject).GetConstructor(Type.EmptyTypes) != null)
            {
                asset = (Object)Activator.CreateInstance(typeof(TObject));
            }
            else
            {
                return null;
            }

            asset.name = key;
            return asset;
        }
    }

    /// <summary>The default handle is invalid: Status None, Result default, IsValid false.</summary>
    public struct AsyncOperationHandle<TObject>
    {
        internal AsyncOperationHandle(AsyncOperation<TObject> operation)
        {
            Operation = operation;
        }

        internal AsyncOperation<TObject> Operation { get; }

        public AsyncOperationStatus Status => Operation?.Status ?? AsyncOperationStatus.None;

        public TObject Result => Operation != null ? Operation.Result : default;

        /// <summary>Fires once when the load completes; added after completion, it fires at once.</summary>
        public event Action<AsyncOperationHandle<TObject>> Completed
        {
            add
            {
                if (Operation == null)
                {
                    throw new InvalidOperationException("Attempting to use an invalid operation handle.");
                }

                Operation.AddCompleted(value);
            }
            remove
            {
                Operation?.RemoveCompleted(value);
            }
        }

        public bool IsValid()
        {
            return Operation != null && !Operation.Released;
        }
    }
}

namespace UnityEngine.ResourceManagement.ResourceLocations
{
    /// <summary>Only imported by the callers; declared so the namespace exists.</summary>
    public interface IResourceLocation
    {
    }
}
