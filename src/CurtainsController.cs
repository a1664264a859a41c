/*
 * Opens or closes a pair of curtains by tweening both transforms' scale to the open or closed
 * vector, killing running tweens first so a reversal starts from the current scale. onComplete is
 * attached to the left curtain's tween alone.
 */
using System;
using UnityEngine;
using DG.Tweening;

public class CurtainsController : MonoBehaviour
{
    public Transform curtainsLeft;
    public Transform curtainsRight;

    public float openTime = 1.0f;
    public float closeTime = 1.0f;
    public Vector3 curtainsOpenScale = new Vector3(0.25f, 1.0f, 1.0f);
    public Vector3 curtainsClosedScale = new Vector3(1.85f, 1.0f, 1.0f);

    bool isOpen;

    public void CurtainsAnimation(bool openCurtains, Action onComplete = null)
    {
        // A killed tween's OnComplete does not run, so an interrupted call's callback is dropped.
        curtainsLeft.DOKill();
        curtainsRight.DOKill();
        if (openCurtains)
        {
            curtainsLeft.DOScale(curtainsOpenScale, openTime).OnComplete(() => { onComplete?.Invoke(); });
            curtainsRight.DOScale(curtainsOpenScale, openTime);
            isOpen = true;
        }
        else
        {
            curtainsLeft.DOScale(curtainsClosedScale, closeTime).OnComplete(() => { onComplete?.Invoke(); });
            curtainsRight.DOScale(curtainsClosedScale, closeTime);
            isOpen = false;
        }
    }
}
