/*
 * Event bus tests check listener add, invoke and remove on GameEventManager, and the typed access
 * rules of GameEventData payloads. TryGet returns false and Get throws for a bad index or a wrong
 * type; for a null element, TryGet returns false.
 */
using System;
using System.Collections.Generic;
using Xunit;

namespace Game.Tests
{
    public class EventBusTests
    {
        [Fact]
        public void ListenersGetTheDataUntilRemoved()
        {
            Play.Scene();
            var received = new List<float>();
            Action<GameEventData> listener = data => received.Add(data.Get<float>(0));

            GameEventManager.AddListener(GameEvent.MasterVolumeSetRequested, listener);
            GameEventManager.Invoke(GameEvent.MasterVolumeSetRequested, new GameEventData(0.25f));
            GameEventManager.RemoveListener(GameEvent.MasterVolumeSetRequested, listener);
            GameEventManager.Invoke(GameEvent.MasterVolumeSetRequested, new GameEventData(0.75f));
            // This event carries no data and has no matching listener, so nothing is added. The
            // list keeps only the 0.25 sent before removal.
            GameEventManager.Invoke(GameEvent.VrRoomSpeakAudioStarted);

            Assert.Equal(new[] { 0.25f }, received);
        }

        [Fact]
        public void TryGetReportsWrongIndexTypeOrNullAsFalseWhileGetThrows()
        {
            var data = new GameEventData("url", null);

            Assert.True(data.TryGet(0, out string url));
            Assert.Equal("url", url);
            // A string stored at index 0 fails a float TryGet instead of converting.
            Assert.False(data.TryGet(0, out float _));
            // Index 1 holds null, so TryGet returns false even though the requested type is
            // string.
            Assert.False(data.TryGet(1, out string _));
            Assert.False(data.TryGet(2, out string _));
            Assert.Throws<InvalidCastException>(() => data.Get<float>(0));
            // Get fails loudly, with InvalidCastException for a wrong type and
            // IndexOutOfRangeException for index 2 past the two elements.
            Assert.Throws<IndexOutOfRangeException>(() => data.Get<string>(2));
        }
    }
}
