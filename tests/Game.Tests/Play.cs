using System.Collections;
using System.Collections.Generic;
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
        /// <summary>Every message logged since the scene was built (a test may clear it to watch a stretch).</summary>
        public static readonly List<(string Message, LogType Type)> Logs = new List<(string, LogType)>();

        static Play()
        {
            Application.logMessageReceived += (message, _, type) => Logs.Add((message, type));
        }

        public static MainScene Scene(bool vr = false)
        {
            Logs.Clear();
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

        /// <summary>Whether a message holding the text was logged.</summary>
        public static bool Logged(string text) => Logs.Exists(l => l.Message.Contains(text));

        /// <summary>The warnings logged, in order.</summary>
        public static List<string> Warnings() => Logs.FindAll(l => l.Type == LogType.Warning).ConvertAll(l => l.Message);

        /// <summary>The text of the uGUI Text on the named object.</summary>
        public static string TextOf(string name) => GameObject.Find(name).GetComponent<Text>().text;

        public static bool Shown(string name)
        {
            GameObject go = GameObject.Find(name);
            return go != null && go.activeInHierarchy;
        }
    }
}
