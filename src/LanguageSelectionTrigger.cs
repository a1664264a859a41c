using UnityEngine;

/// <summary>
/// Trigger collider that requests the language selection stage.
/// Only responds to objects tagged "Player".
/// </summary>
public class LanguageSelectionTrigger : MonoBehaviour
{
    /// <summary>
    /// Called when any collider enters this trigger's bounds.
    /// Only proceeds if the entering object has the "Player" tag.
    /// Invokes WaitForSelectLanguage to advance to the language selection stage.
    /// </summary>
    private void OnTriggerEnter(Collider other)
    {
        // Only colliders tagged "Player" trigger this. It fires on every entry, so re-entering
        // raises the event again.
        if (!other.CompareTag("Player"))
            return;

        GameEventManager.Invoke(GameEvent.WaitForSelectLanguage, null);
    }
}
