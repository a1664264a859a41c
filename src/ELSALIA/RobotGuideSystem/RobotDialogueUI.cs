/*
 * Drives the robot's speech-bubble canvas. ShowCanvas and HideCanvas fade a CanvasGroup's alpha in
 * a coroutine, and each call increments visibilityRequestId so that a completion callback from a
 * superseded fade is ignored. Callers await ShowDialogueText once per line: it writes the text,
 * either at once or with a typewriter effect, then holds for dialogueDisplayDuration, which paces
 * the sequence. While the bubble is shown, LateUpdate turns it toward the player camera around the
 * vertical axis only.
 */
using System.Threading;

using Cysharp.Threading.Tasks;

using HurricaneVR.Framework.Core.Player;

using UnityEngine;
using UnityEngine.UI;
using System;

namespace ELSALIA.RobotGuideSystem
{
    /// <summary>
    /// Controls the robot's dialogue speech bubble canvas.
    /// Handles canvas opening/closing animations and dialogue text with typewriter effect.
    /// </summary>
    public class RobotDialogueUI : MonoBehaviour
    {
        [SerializeField, Tooltip("Dialogue Canvas")]
        private Canvas dialogueCanvas;
        
        [Tooltip("Canvas offset relative to robot")]
        [SerializeField] private Vector3 canvasOffset = new Vector3(0f, 2f, 0f);
        
        [Tooltip("Billboard rotation speed (已棄用，現在使用立即面向)")]
        [SerializeField, HideInInspector] private float billboardSpeed = 10f;
        
        [Tooltip("Dialogue Text component")]
        [SerializeField] private Text dialogueText;
        
        [Tooltip("Dialogue display duration per sentence")]
        [SerializeField] private float dialogueDisplayDuration = 3f;

        [SerializeField, Tooltip("Fade in/out duration")]
        private float fadeDuration = 0.3f;
        
        [Tooltip("Typewriter speed (seconds per character)")]
        [SerializeField] private float typewriterSpeed = 0.05f;
        
        [SerializeField, Tooltip("Enable typewriter effect")]
        private bool typewriterEffect = false;
        
        /// <summary>
        /// Assigned in Start; until then, LateUpdate skips billboarding.
        /// </summary>
        private Transform playerCamera;
        private CanvasGroup canvasGroup;
        /// <summary>
        /// Set at the start of a Show or Hide call, not when the fade ends, so billboarding stops
        /// as soon as a hide begins.
        /// </summary>
        private bool isShowing;
        private Coroutine fadeCoroutine;
        /// <summary>
        /// Each fade callback captures this value and acts only if no later Show or Hide has
        /// changed it.
        /// </summary>
        private int visibilityRequestId;
        private void Awake()
        {
            // dialogueCanvas must be assigned. A CanvasGroup is added if missing so fades have
            // something to drive, and the canvas starts fully transparent and inactive.
            canvasGroup = dialogueCanvas.GetComponent<CanvasGroup>();
            
            if (canvasGroup == null)
            {
                canvasGroup = dialogueCanvas.gameObject.AddComponent<CanvasGroup>();
            }
            
            canvasGroup.alpha = 0f;
            canvasGroup.blocksRaycasts = false;
            dialogueCanvas.gameObject.SetActive(false);
        }

        private void Start()
        {
            // Prefers the HVR player's camera; otherwise it falls back to Camera.main.
            var player = FindObjectOfType<HVRPlayerController>();
            if (player != null)
                playerCamera = player.Camera.transform;
            else
                playerCamera = Camera.main.transform;
        }

        private void LateUpdate()
        {
            if (isShowing && playerCamera != null)
            {
                UpdateBillboard();
            }
        }

        private void UpdateBillboard()
        {
            Vector3 directionToCamera = playerCamera.position - dialogueCanvas.transform.position;
            // Zeroing y keeps the bubble upright. The 0.1 threshold skips rotation when the camera
            // is almost directly above or below, where the horizontal direction is near zero.
            directionToCamera.y = 0;

            if (directionToCamera.magnitude > 0.1f)
            {
                // Pointing forward away from the camera lets the camera view the canvas along its
                // forward axis, which is how a world-space canvas reads correctly.
                dialogueCanvas.transform.rotation = Quaternion.LookRotation(-directionToCamera);
            }
        }

        public void ShowCanvas()
        {
            visibilityRequestId++;
            int requestId = visibilityRequestId;
            isShowing = true;
            if (fadeCoroutine != null)
            {
                StopCoroutine(fadeCoroutine);
                fadeCoroutine = null;
            }

            // The fade starts from the current alpha: if a hide is interrupted at 0.4, the show
            // fades from 0.4 up to 1 over the full fadeDuration.
            dialogueCanvas.gameObject.SetActive(true);
            dialogueCanvas.transform.localPosition = canvasOffset;
            fadeCoroutine = StartCoroutine(
                FadeCanvas(canvasGroup.alpha, 1f, fadeDuration, () =>
                {
                    if (requestId != visibilityRequestId)
                    {
                        return;
                    }

                    fadeCoroutine = null;
                }));
        }

        public void HideCanvas()
        {
            visibilityRequestId++;
            int requestId = visibilityRequestId;
            isShowing = false;
            if (fadeCoroutine != null)
            {
                StopCoroutine(fadeCoroutine);
                fadeCoroutine = null;
            }

            // The canvas remains active during the fade-out and is deactivated only if no newer
            // Show or Hide has happened in the meantime.
            fadeCoroutine = StartCoroutine(FadeCanvas(canvasGroup.alpha, 0f, fadeDuration, () =>
            {
                if (requestId != visibilityRequestId)
                {
                    return;
                }

                dialogueCanvas.gameObject.SetActive(false);
                fadeCoroutine = null;
            }));
        }
        
        /// <summary>
        /// Display dialogue text - linear sequential appearance (async version)
        /// </summary>
        /// <param name="text">Text to display</param>
        /// <param name="cancellationToken">Cancellation token</param>
        public async UniTask ShowDialogueText(string text, CancellationToken cancellationToken = default)
        {
            // Without a Text component the method returns at once with no hold, so a caller's line
            // sequence runs on without pauses.
            if (dialogueText == null)
            {
                return;
            }
            
            // Clear previous text
            dialogueText.text = string.Empty;
            
            // Typewriter effect or instant display
            if (typewriterEffect)
            {
                await ShowTypewriterText(text, cancellationToken);
            }
            else
            {
                dialogueText.text = text;
                // The delay follows Time.timeScale, so a timescale of 0 holds the line. Cancelling
                // the token ends the delay with an OperationCanceledException.
                await UniTask.Delay(TimeSpan.FromSeconds(dialogueDisplayDuration), ignoreTimeScale: false, 
                    delayTiming: Cysharp.Threading.Tasks.PlayerLoopTiming.Update, 
                    cancellationToken: cancellationToken);
            }
        }
        
        /// <summary>
        /// Typewriter effect display
        /// </summary>
        private async UniTask ShowTypewriterText(string text, CancellationToken cancellationToken)
        {
            // The loop runs to i == Length so the last step shows the whole string. For "Hi" it
            // shows "", "H", then "Hi", each followed by a typewriterSpeed wait, which is 0.15 s
            // at 0.05 s per character, before the hold.
            for (int i = 0; i <= text.Length; i++)
            {
                if (cancellationToken.IsCancellationRequested)
                    break;
                
                dialogueText.text = text.Substring(0, i);
                await UniTask.Delay(TimeSpan.FromSeconds(typewriterSpeed), ignoreTimeScale: false,
                    delayTiming: Cysharp.Threading.Tasks.PlayerLoopTiming.Update,
                    cancellationToken: cancellationToken);
            }
            
            if (!cancellationToken.IsCancellationRequested)
            {
                await UniTask.Delay(TimeSpan.FromSeconds(dialogueDisplayDuration), ignoreTimeScale: false,
                    delayTiming: Cysharp.Threading.Tasks.PlayerLoopTiming.Update,
                    cancellationToken: cancellationToken);
            }
        }
        
        /// <summary>
        /// Canvas fade in/out
        /// </summary>
        private System.Collections.IEnumerator FadeCanvas(float fromAlpha, float toAlpha, float duration, System.Action onComplete = null)
        {
            // Elapsed grows by the frame delta, so the last t may exceed 1, and Lerp clamps it.
            // For duration 0.3 with 0.1 s frames, alpha steps through 1/3, 2/3 and 1. A duration
            // of 0 or less skips the loop and snaps to the target.
            float elapsed = 0f;
            
            while (elapsed < duration)
            {
                elapsed += Time.deltaTime;
                float t = elapsed / duration;
                canvasGroup.alpha = Mathf.Lerp(fromAlpha, toAlpha, t);
                yield return null;
            }
            
            canvasGroup.alpha = toAlpha;
            // Raycasts are blocked only after a fade ends above 0.5, which in practice means a
            // completed show; during a fade, the previous setting stays.
            canvasGroup.blocksRaycasts = toAlpha > 0.5f;
            onComplete?.Invoke();
        }
        
        /// <summary>
        /// Set the canvas offset and apply it to the canvas position
        /// </summary>
        public void SetCanvasOffset(Vector3 offset)
        {
            // The stored offset is also reapplied by every later ShowCanvas.
            canvasOffset = offset;
            if (dialogueCanvas != null)
            {
                dialogueCanvas.transform.localPosition = canvasOffset;
            }
        }
    }
}
