using System.Collections;
using System.Reflection;
using Example;
using UnityEngine;
using UnityEngine.UI;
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

        /// <summary>Plays the intro through to NormalState, choosing English.</summary>
        public static MainScene SceneInNormalPlay()
        {
            MainScene scene = Scene();
            Seconds(2.1f);
            Click("EnglishButton");
            Seconds(1.1f);
            scene.WindowsInput.QueueButton("Interact");
            Frames(2);
            Assert.IsType<NormalState>(scene.Player.CurrentState);
            return scene;
        }

        public static void Click(string name)
        {
            Button button = GameObject.Find(name).GetComponent<Button>();
            Assert.True(button.isActiveAndEnabled && button.interactable, name + " is not clickable");
            button.onClick.Invoke();
        }

        public static bool Shown(string name)
        {
            GameObject go = GameObject.Find(name);
            return go != null && go.activeInHierarchy;
        }
    }
}
