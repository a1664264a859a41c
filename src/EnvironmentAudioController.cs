/*
 * Plays background audio through one AudioSource, either repeating one chosen clip or playing
 * random clips one after another, with optional volume fades in and out. Play cancels any running
 * random loop and then starts one of the two modes. Stop cancels both the loop and any fade, then
 * either stops at once or fades out before stopping. The two coroutine handles, playRoutine and
 * fadeRoutine, are the shared state: each start cancels the old routine first, so at most one of
 * each runs, and every fade or restore returns to baseVolume.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class EnvironmentAudioController : MonoBehaviour
{
    [SerializeField]
    private AudioSource audioSource;

    [SerializeField]
    private List<AudioClip> clips = new List<AudioClip>();

    [SerializeField]
    private PlayMode playMode = PlayMode.Loop;

    [SerializeField]
    [Tooltip("PlayMode = Loop 時，使用清單中的第幾首做循環播放。")]
    private int loopClipIndex = 0;

    [SerializeField]
    private bool enableFadeIn = false;

    [SerializeField]
    private bool enableFadeOut = false;

    [SerializeField]
    private float fadeInDuration = 1f;

    [SerializeField]
    private float fadeOutDuration = 1f;

    public enum PlayMode
    {
        Loop,
        Random
    }

    /// <summary>
    /// Reference level for every fade and restore, copied from the source's volume in Awake; any
    /// later change to audioSource.volume is overwritten when the next clip starts.
    /// </summary>
    private float baseVolume = 1f;

    private Coroutine playRoutine;
    private Coroutine fadeRoutine;

    /// <summary>
    /// Index of the previous random pick, -1 before the first, used to avoid the same clip twice in
    /// a row.
    /// </summary>
    private int lastRandomIndex = -1;

    private void Awake()
    {
        if (audioSource == null)
        {
            audioSource = GetComponent<AudioSource>();
        }

        if (audioSource != null)
        {
            baseVolume = audioSource.volume;
        }
    }

    /// <summary>
    /// 依照 Inspector 設定開始播放背景音效。
    /// </summary>
    public void Play()
    {
        if (audioSource == null)
        {
            return;
        }

        if (clips == null || clips.Count == 0)
        {
            return;
        }

        // Cancels an earlier random loop, so calling Play twice never leaves two loops starting
        // clips over each other.
        StopPlayLoopRoutine();

        if (playMode == PlayMode.Random)
        {
            playRoutine = StartCoroutine(RandomPlaybackRoutine());
        }
        else
        {
            PlayLoopClip();
        }
    }

    /// <summary>
    /// 停止背景音效，並依需求執行淡出。
    /// </summary>
    public void Stop()
    {
        if (audioSource == null)
        {
            return;
        }

        StopPlayLoopRoutine();
        // Both routines are cancelled before the isPlaying check, so even when nothing is sounding
        // the random loop cannot start another clip later.
        StopFadeRoutine();

        if (!audioSource.isPlaying)
        {
            return;
        }

        if (enableFadeOut && fadeOutDuration > 0f)
        {
            fadeRoutine = StartCoroutine(FadeOutAndStopRoutine());
        }
        else
        {
            audioSource.Stop();
            audioSource.volume = baseVolume;
        }
    }

    /// <summary>
    /// 靜音或解除靜音。
    /// </summary>
    /// <param name="muted">是否靜音。</param>
    public void SetMuted(bool muted)
    {
        if (audioSource == null)
        {
            return;
        }

        audioSource.mute = muted;
    }

    /// <summary>
    /// 取得背景音效是否正在播放。
    /// </summary>
    public bool IsPlaying()
    {
        return audioSource != null && audioSource.isPlaying;
    }

    private void PlayLoopClip()
    {
        AudioClip loopClip = GetLoopClip();
        if (loopClip == null)
        {
            return;
        }

        PlayClip(loopClip, true);
    }

    private IEnumerator RandomPlaybackRoutine()
    {
        while (true)
        {
            AudioClip clip = GetRandomClip();
            if (clip == null)
            {
                yield break;
            }

            PlayClip(clip, false);

            // Resumes once the clip ends or the source is gone. Because Stop cancels this
            // coroutine before any fade-out, the silence at the end of a fade does not make it
            // pick another clip.
            yield return new WaitWhile(() => audioSource != null && audioSource.isPlaying);
        }
    }

    private void PlayClip(AudioClip clip, bool loop)
    {
        if (audioSource == null || clip == null)
        {
            return;
        }

        // Cancels a fade still running so it cannot lower the volume or stop the source under the
        // new clip; the volume is then reset to baseVolume before any fade-in.
        StopFadeRoutine();

        audioSource.loop = loop;
        audioSource.clip = clip;
        audioSource.volume = baseVolume;
        audioSource.Play();

        if (enableFadeIn && fadeInDuration > 0f)
        {
            fadeRoutine = StartCoroutine(FadeInRoutine());
        }
    }

    private AudioClip GetLoopClip()
    {
        if (clips == null || clips.Count == 0)
        {
            return null;
        }

        // An out-of-range index is reset to 0 and written back to the field, so with 3 clips an
        // index of 5 plays clip 0 from then on.
        if (loopClipIndex < 0 || loopClipIndex >= clips.Count)
        {
            loopClipIndex = 0;
        }

        return clips[loopClipIndex];
    }

    private AudioClip GetRandomClip()
    {
        if (clips == null || clips.Count == 0)
        {
            return null;
        }

        // A single clip is returned directly, because the redraw loop below could never find an
        // index different from lastRandomIndex.
        if (clips.Count == 1)
        {
            lastRandomIndex = 0;
            return clips[0];
        }

        int nextIndex;
        do
        {
            // Unity's integer Random.Range excludes the upper bound, so picks run from 0 to
            // Count-1 and are redrawn until they differ from the last one. For example, with 3
            // clips, after clip 1 only 0 or 2 can come back.
            nextIndex = Random.Range(0, clips.Count);
        }
        while (nextIndex == lastRandomIndex);

        lastRandomIndex = nextIndex;
        return clips[nextIndex];
    }

    private IEnumerator FadeInRoutine()
    {
        if (audioSource == null)
        {
            yield break;
        }

        float elapsed = 0f;
        float targetVolume = baseVolume;
        audioSource.volume = 0f;

        while (elapsed < fadeInDuration)
        {
            elapsed += Time.deltaTime;
            // Example: baseVolume 0.8 and fadeInDuration 1 s give a volume of 0.4 after 0.5 s; the
            // clamp stops the last frame from overshooting.
            float progress = Mathf.Clamp01(elapsed / fadeInDuration);
            audioSource.volume = Mathf.Lerp(0f, targetVolume, progress);
            yield return null;
        }

        audioSource.volume = targetVolume;
        fadeRoutine = null;
    }

    private IEnumerator FadeOutAndStopRoutine()
    {
        if (audioSource == null)
        {
            yield break;
        }

        float elapsed = 0f;
        // Fades from the current volume, so a fade-out that interrupts a fade-in starts from the
        // partial level rather than from baseVolume.
        float startVolume = audioSource.volume;

        while (elapsed < fadeOutDuration)
        {
            elapsed += Time.deltaTime;
            float progress = Mathf.Clamp01(elapsed / fadeOutDuration);
            audioSource.volume = Mathf.Lerp(startVolume, 0f, progress);
            yield return null;
        }

        audioSource.Stop();
        audioSource.volume = baseVolume;
        fadeRoutine = null;
    }

    private void StopPlayLoopRoutine()
    {
        if (playRoutine != null)
        {
            StopCoroutine(playRoutine);
            playRoutine = null;
        }
    }

    private void StopFadeRoutine()
    {
        if (fadeRoutine != null)
        {
            StopCoroutine(fadeRoutine);
            fadeRoutine = null;
        }
    }
}
