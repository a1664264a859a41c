using UnityEngine;

/// <summary>
/// Scene singleton base: the first instance to wake registers itself as Instance, a later duplicate
/// destroys its own GameObject. Instance is never created on demand; it is null until an instance
/// wakes and again after it is destroyed.
/// </summary>
public abstract class Singleton<T> : MonoBehaviour where T : MonoBehaviour
{
    public static T Instance { get; private set; }

    protected virtual void Awake()
    {
        if (Instance != null && Instance != this)
        {
            // Derived Awake methods check Instance != this after base.Awake() and stop there.
            Destroy(gameObject);
            return;
        }

        Instance = this as T;
    }

    protected virtual void OnDestroy()
    {
        if (Instance == this)
        {
            Instance = null;
        }
    }
}
