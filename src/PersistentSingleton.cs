/// <summary>
/// Singleton that survives scene loads: the registered instance is moved to the scene root and
/// marked DontDestroyOnLoad.
/// </summary>
public abstract class PersistentSingleton<T> : Singleton<T> where T : UnityEngine.MonoBehaviour
{
    protected override void Awake()
    {
        base.Awake();
        if (Instance != this)
        {
            return;
        }

        // DontDestroyOnLoad only works on root objects.
        transform.SetParent(null);
        DontDestroyOnLoad(gameObject);
    }
}
