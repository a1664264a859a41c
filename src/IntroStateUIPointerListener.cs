/*
 * Turns the VR controller UI pointers on when the player enters the intro state and off when the
 * player leaves it, for each hand whose flag is set.
 */
using ELSALIA.GallerySystem;
using HurricaneVR.Framework.Shared;
using UnityEngine;

/// <summary>
/// Shows Intro-state UI pointer visuals for VR controllers.
/// </summary>
public class IntroStateUIPointerListener : MonoBehaviour
{
    [Header("Pointer Activator")]
    [SerializeField]
    private UIPointerDirectActivator pointerActivator;

    [Header("Hands")]
    [SerializeField] private bool useLeftHand = true;
    [SerializeField] private bool useRightHand = true;

    private void OnEnable()
    {
        GameEventManager.AddListener(GameEvent.PlayerStateEnteredIntro, OnPlayerStateEnteredIntro);
        GameEventManager.AddListener(GameEvent.PlayerStateExitedIntro, OnPlayerStateExitedIntro);
    }

    private void OnDisable()
    {
        GameEventManager.RemoveListener(GameEvent.PlayerStateEnteredIntro, OnPlayerStateEnteredIntro);
        GameEventManager.RemoveListener(GameEvent.PlayerStateExitedIntro, OnPlayerStateExitedIntro);
    }

    /// <summary>
    /// If no activator is assigned, both handlers do nothing. Each hand is handled on its own, so
    /// clearing one flag leaves that hand's pointer untouched.
    /// </summary>
    private void OnPlayerStateEnteredIntro(GameEventData _)
    {
        if (pointerActivator == null)
        {
            return;
        }

        if (useLeftHand)
        {
            pointerActivator.Activate(HVRHandSide.Left);
        }

        if (useRightHand)
        {
            pointerActivator.Activate(HVRHandSide.Right);
        }
    }

    /// <summary>
    /// The flags are read again when the intro is exited, so only the hands enabled at that moment
    /// are deactivated.
    /// </summary>
    private void OnPlayerStateExitedIntro(GameEventData _)
    {
        if (pointerActivator == null)
        {
            return;
        }

        if (useLeftHand)
        {
            pointerActivator.Deactivate(HVRHandSide.Left);
        }

        if (useRightHand)
        {
            pointerActivator.Deactivate(HVRHandSide.Right);
        }
    }
}
