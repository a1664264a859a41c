/*
 * Forwards clicks on the assigned button to the divination system's start handler. Both fields
 * must be set before Start registers the listener.
 */
using UnityEngine;
using UnityEngine.UI;
using ELSALIA.DivinationSystem;

public class DivinationSystemStartButton : MonoBehaviour
{
    public Button startButton;
    public DivinationSystem divinationSystem;

    // Start is called before the first frame update
    void Start()
    {
        startButton.onClick.AddListener(OnClick);
    }

    private void OnClick()
    {
        divinationSystem.OnGameStartButtonPressed();
        Debug.Log("DivinationSystemStartButton: OnClick");
    }
}
