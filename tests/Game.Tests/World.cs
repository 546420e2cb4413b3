using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using TeamUtility.IO;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Game.Tests
{
    /// <summary>A fresh engine for each test, with exact 50 fps frames and its own persistent data folder.</summary>
    public abstract class World : IDisposable
    {
        protected readonly string dataDir = Path.Combine(Path.GetTempPath(), "game-tests-" + Guid.NewGuid().ToString("N"));
        protected readonly List<string> logs = new List<string>();

        protected World()
        {
            NewRun();
            InputManager.RestoreDefaults();
        }

        /// <summary>As a new start of the program: objects, scenes and loaded preferences are gone, the files stay.</summary>
        protected void NewRun()
        {
            Engine.Reset(Path.Combine(dataDir, "persistent"));
            Time.captureFramerate = 50;
            Application.logMessageReceived += (message, stack, type) => { lock (logs) logs.Add(type + ": " + message); };
            foreach (Type t in new[] { typeof(Settings), typeof(GameManager), typeof(Reticle), typeof(PlayerInteract) })
                t.GetField("instance").SetValue(null, null);
        }

        protected bool Logged(string part) { lock (logs) return logs.Exists(l => l.Contains(part)); }

        /// <summary>As a scene is loaded: the fields are set before the scripts wake.</summary>
        protected static GameObject Build(string name, Action<GameObject> setup = null, Transform parent = null)
        {
            var go = new GameObject(name);
            go.SetActive(false);
            if (parent != null) go.transform.SetParent(parent, false);
            setup?.Invoke(go);
            go.SetActive(true);
            return go;
        }

        protected static void SetField(object target, string field, object value) =>
            target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).SetValue(target, value);

        protected static T GetField<T>(object target, string field) =>
            (T)target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).GetValue(target);

        public virtual void Dispose()
        {
            Engine.Reset();
            try { Directory.Delete(dataDir, true); } catch (IOException) { }
        }
    }
}
