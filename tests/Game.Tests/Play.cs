using System.Collections;
using System.Reflection;
using Example;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Game.Tests
{
    /// <summary>
    /// Shared helper: a fresh engine and MainScene per test, and the loop stepped in game time.
    /// </summary>
    public static class Play
    {
        public static MainScene Scene(bool vr = false)
        {
            Engine.Reset();
            // Listeners that a destroyed scene left on the static bus (e.g. a state exited by no
            // one) would otherwise answer the next scene's events.
            var events = (IDictionary)typeof(GameEventManager)
                .GetField("eventsDict", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null);
            events.Clear();
            return MainScene.Build(vr);
        }

        public static void Seconds(float seconds)
        {
            Engine.Run(seconds);
        }

        public static void Frames(int count)
        {
            for (int i = 0; i < count; i++)
            {
                Engine.Step();
            }
        }

        public static bool Shown(string name)
        {
            GameObject go = GameObject.Find(name);
            return go != null && go.activeInHierarchy;
        }
    }
}
