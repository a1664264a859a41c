// Stand-in for the HISPlayer SDK (HISPlayerAPI): a renderer that "plays" each stream's URL in game time and
// raises the SDK callbacks on the player loop (UniTask phase), on the main thread. Its URLs are http(s) and
// need the stand-in network (Engine.InternetReachable).
using System;
using System.Collections.Generic;
using UnityEngine;

namespace HISPlayerAPI
{
    public enum HISPlayerError
    {
        /// <summary>The URL is blank or not an absolute http/https URI, or no content was loaded.</summary>
        InvalidUrl,
        ProjectRealtimeStreamNotFound
    }

    public class HISPlayerEventInfo
    {
        public int playerIndex;
    }

    public class HISPlayerErrorInfo
    {
        public int playerIndex;
        public HISPlayerError errorType;
        public string stringInfo;
    }

    /// <summary>
    /// Streams are set up by SetUpPlayer, one per multiStreamProperties entry. ChangeVideoContent loads a URL;
    /// Play opens it: PrepareSeconds of game time later EventPlaybackReady is raised, and one frame after that
    /// EventPlaybackPlay, then the position grows in game time until ClipSeconds, when EventEndOfContent is
    /// raised (nothing loops). A bad URL raises ErrorInfo (InvalidUrl) on the next frame after Play.
    /// When the network goes down, a stream that is opening or playing raises ErrorNetworkFailed, then
    /// EventPlaybackStop, and is stopped; Play while the network is down raises ErrorNetworkFailed on the
    /// next frame and does not open. Buffering and end of playlist are never raised.
    /// </summary>
    public class HISPlayerManager : MonoBehaviour
    {
        /// <summary>Length of every clip, in seconds: the stand-in has no media. Reset to 30 by Engine.Reset.</summary>
        public static float ClipSeconds = 30f;

        /// <summary>Time a stream takes to open its URL before it is ready.</summary>
        private const float PrepareSeconds = 0.5f;

        private static readonly List<HISPlayerManager> Live = new List<HISPlayerManager>();

        public List<StreamProperties> multiStreamProperties = new List<StreamProperties>();

        private readonly List<Stream> streams = new List<Stream>();

        static HISPlayerManager()
        {
            Engine.TaskPhase += TickAll;
            Engine.Resetting += () =>
            {
                Live.Clear();
                ClipSeconds = 30f;
            };
        }

        public class StreamProperties
        {
            public Material material;
        }

        private enum Phase
        {
            Idle,
            Preparing,
            Starting,
            Playing,
            Paused,
            Ended
        }

        private enum Notice
        {
            Stop,
            Pause,
            Error,
            NetworkFailed
        }

        private class Stream
        {
            public string url;
            public Phase phase = Phase.Idle;
            public float secondsLeft;
            public bool ready;
            public double positionMs;
            public long durationMs;
            public float volume = 1f;
            public readonly List<Notice> notices = new List<Notice>();
        }

        protected virtual void Awake()
        {
        }

        protected void SetUpPlayer()
        {
            streams.Clear();
            int count = multiStreamProperties != null ? multiStreamProperties.Count : 1;
            for (int i = 0; i < count; i++)
            {
                streams.Add(new Stream());
            }

            if (!Live.Contains(this))
            {
                Live.Add(this);
            }
        }

        /// <summary>Stops and drops every stream; SetUpPlayer builds them again.</summary>
        protected void Release()
        {
            streams.Clear();
        }

        protected void ChangeVideoContent(int playerIndex, string url)
        {
            Stream s = Get(playerIndex, nameof(ChangeVideoContent));
            if (s == null)
            {
                return;
            }

            s.url = url;
            s.phase = Phase.Idle;
            s.ready = false;
            s.positionMs = 0;
            s.notices.Clear();
        }

        protected void Play(int playerIndex)
        {
            Stream s = Get(playerIndex, nameof(Play));
            if (s == null)
            {
                return;
            }

            if (!IsValidUrl(s.url))
            {
                s.phase = Phase.Idle;
                s.ready = false;
                if (!s.notices.Contains(Notice.Error))
                {
                    s.notices.Clear();
                    s.notices.Add(Notice.Error);
                }

                return;
            }

            if (!Engine.InternetReachable)
            {
                if (!s.notices.Contains(Notice.NetworkFailed))
                {
                    s.notices.Add(Notice.NetworkFailed);
                }

                return;
            }

            switch (s.phase)
            {
                case Phase.Paused:
                    s.notices.Clear();
                    if (s.ready)
                    {
                        s.phase = Phase.Starting;
                    }
                    else
                    {
                        s.phase = Phase.Preparing;
                        s.secondsLeft = PrepareSeconds;
                    }

                    break;
                case Phase.Idle:
                case Phase.Ended:
                    s.notices.Clear();
                    if (s.phase == Phase.Ended && s.positionMs >= s.durationMs)
                    {
                        s.positionMs = 0;
                    }

                    s.ready = false;
                    s.phase = Phase.Preparing;
                    s.secondsLeft = PrepareSeconds;
                    break;
            }
        }

        protected void Pause(int playerIndex)
        {
            Stream s = Get(playerIndex, nameof(Pause));
            if (s == null)
            {
                return;
            }

            if (s.phase == Phase.Preparing || s.phase == Phase.Starting || s.phase == Phase.Playing)
            {
                s.phase = Phase.Paused;
                s.notices.Clear();
                s.notices.Add(Notice.Pause);
            }
        }

        protected void Stop(int playerIndex)
        {
            Stream s = Get(playerIndex, nameof(Stop));
            if (s == null)
            {
                return;
            }

            if (s.phase != Phase.Idle)
            {
                s.notices.Clear();
                s.notices.Add(Notice.Stop);
            }

            s.phase = Phase.Idle;
            s.ready = false;
            s.positionMs = 0;
        }

        protected void Seek(int playerIndex, long time)
        {
            Stream s = Get(playerIndex, nameof(Seek));
            if (s == null)
            {
                return;
            }

            long duration = s.ready ? s.durationMs : ClipMilliseconds();
            s.positionMs = Math.Clamp(time, 0, duration);
        }

        protected void SetVolume(int playerIndex, float volume)
        {
            Stream s = Get(playerIndex, nameof(SetVolume));
            if (s != null)
            {
                s.volume = volume;
            }
        }

        protected bool IsPlaying(int playerIndex)
        {
            Stream s = Find(playerIndex);
            return s != null && s.phase == Phase.Playing;
        }

        /// <summary>Milliseconds played; 0 until the stream is ready.</summary>
        protected long GetVideoPosition(int playerIndex)
        {
            Stream s = Find(playerIndex);
            return s != null && s.ready ? (long)s.positionMs : 0;
        }

        /// <summary>The clip length in milliseconds; 0 until the stream is ready.</summary>
        protected long GetVideoDuration(int playerIndex)
        {
            Stream s = Find(playerIndex);
            return s != null && s.ready ? s.durationMs : 0;
        }

        /// <summary>
        /// What the host's renderer shows: a line per stream holding content, with its material, phase,
        /// URL, position, length and volume.
        /// </summary>
        public static IEnumerable<string> DescribeStreams()
        {
            foreach (HISPlayerManager manager in Live)
            {
                for (int i = 0; manager != null && i < manager.streams.Count; i++)
                {
                    Stream s = manager.streams[i];
                    if (s.url == null || s.phase == Phase.Idle)
                    {
                        continue;
                    }

                    string material = i < manager.multiStreamProperties.Count ? manager.multiStreamProperties[i].material?.name : null;
                    yield return FormattableString.Invariant(
                        $"stream {i} on {material}: {s.phase.ToString().ToLowerInvariant()} {s.url} {s.positionMs / 1000.0:0.0} / {s.durationMs / 1000.0:0} s, volume {s.volume:0.##}");
                }
            }
        }

        protected virtual void EventPlaybackReady(HISPlayerEventInfo eventInfo)
        {
        }

        protected virtual void EventPlaybackPlay(HISPlayerEventInfo eventInfo)
        {
        }

        protected virtual void EventPlaybackPause(HISPlayerEventInfo eventInfo)
        {
        }

        protected virtual void EventPlaybackStop(HISPlayerEventInfo eventInfo)
        {
        }

        protected virtual void EventPlaybackBuffering(HISPlayerEventInfo eventInfo)
        {
        }

        protected virtual void EventEndOfPlaylist(HISPlayerEventInfo eventInfo)
        {
        }

        protected virtual void EventEndOfContent(HISPlayerEventInfo eventInfo)
        {
        }

        protected virtual void ErrorInfo(HISPlayerErrorInfo errorInfo)
        {
        }

        protected virtual void ErrorNetworkFailed(HISPlayerErrorInfo errorInfo)
        {
        }

        private static void TickAll()
        {
            foreach (HISPlayerManager manager in Live.ToArray())
            {
                if (manager == null)
                {
                    Live.Remove(manager);
                    continue;
                }

                if (manager.isActiveAndEnabled)
                {
                    manager.Tick();
                }
            }
        }

        private void Tick()
        {
            Stream[] current = streams.ToArray();
            for (int i = 0; i < current.Length; i++)
            {
                Stream s = current[i];
                if (!IsCurrent(i, s))
                {
                    continue;
                }

                // The network went down under a stream that is opening or playing.
                if (!Engine.InternetReachable && (s.phase == Phase.Preparing || s.phase == Phase.Starting || s.phase == Phase.Playing))
                {
                    Stop(i);
                    s.notices.Insert(0, Notice.NetworkFailed);
                }

                Notice[] notices = s.notices.ToArray();
                s.notices.Clear();
                foreach (Notice notice in notices)
                {
                    Raise(i, notice, s);
                }

                // A callback may have released or rebuilt the player.
                if (!IsCurrent(i, s))
                {
                    continue;
                }

                switch (s.phase)
                {
                    case Phase.Preparing:
                        s.secondsLeft -= Time.deltaTime;
                        if (s.secondsLeft <= 0f)
                        {
                            s.ready = true;
                            s.durationMs = ClipMilliseconds();
                            s.positionMs = Math.Min(s.positionMs, s.durationMs);
                            s.phase = Phase.Starting;
                            EventPlaybackReady(new HISPlayerEventInfo { playerIndex = i });
                        }

                        break;
                    case Phase.Starting:
                        s.phase = Phase.Playing;
                        EventPlaybackPlay(new HISPlayerEventInfo { playerIndex = i });
                        break;
                    case Phase.Playing:
                        // The position grows by the scaled Time.deltaTime, as the Preparing
                        // countdown does, so Time.timeScale speeds, slows or freezes playback
                        // here; a real video player keeps playing at real-time speed.
                        s.positionMs += Time.deltaTime * 1000.0;
                        if (s.positionMs >= s.durationMs)
                        {
                            s.positionMs = s.durationMs;
                            s.phase = Phase.Ended;
                            EventEndOfContent(new HISPlayerEventInfo { playerIndex = i });
                        }

                        break;
                }
            }
        }

        private void Raise(int index, Notice notice, Stream s)
        {
            switch (notice)
            {
                case Notice.Stop:
                    EventPlaybackStop(new HISPlayerEventInfo { playerIndex = index });
                    break;
                case Notice.Pause:
                    EventPlaybackPause(new HISPlayerEventInfo { playerIndex = index });
                    break;
                case Notice.Error:
                    string info = string.IsNullOrWhiteSpace(s.url)
                        ? "No content URL"
                        : $"Cannot open URL: {s.url}";
                    ErrorInfo(new HISPlayerErrorInfo
                    {
                        playerIndex = index,
                        errorType = HISPlayerError.InvalidUrl,
                        stringInfo = info
                    });
                    break;
                case Notice.NetworkFailed:
                    string failure = $"Network unreachable: {s.url}";
                    Debug.LogWarning($"[HISPlayerManager] ErrorNetworkFailed: [{index}] {failure}");
                    ErrorNetworkFailed(new HISPlayerErrorInfo { playerIndex = index, stringInfo = failure });
                    break;
            }
        }

        private bool IsCurrent(int index, Stream s)
        {
            return index < streams.Count && streams[index] == s;
        }

        private Stream Get(int playerIndex, string caller)
        {
            Stream s = Find(playerIndex);
            if (s == null)
            {
                Debug.LogError($"[HISPlayerManager] {caller}: no stream {playerIndex} (set up {streams.Count})");
            }

            return s;
        }

        private Stream Find(int playerIndex)
        {
            return playerIndex >= 0 && playerIndex < streams.Count ? streams[playerIndex] : null;
        }

        private static long ClipMilliseconds()
        {
            return (long)(Math.Max(0f, ClipSeconds) * 1000.0);
        }

        private static bool IsValidUrl(string url)
        {
            return !string.IsNullOrWhiteSpace(url)
                && Uri.TryCreate(url.Trim(), UriKind.Absolute, out Uri uri)
                && (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps)
                && !string.IsNullOrEmpty(uri.Host);
        }
    }
}
