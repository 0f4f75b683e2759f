// Stand-in for the Unity engine: the player loop that a host drives frame by frame, coroutines,
// time, scenes, input (no device), the log and the application's folders.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    // The host's side of the engine: it runs one frame at a time and clears the scene between runs.
    public static class Engine
    {
        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly HashSet<GameObject> kept = new HashSet<GameObject>();
        internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
        internal static int frame;

        public static IEnumerable<GameObject> Roots
        {
            get { return objects.Where(o => o.transform.parent is null).ToList(); }
        }

        // Runs one frame: Start once, then Update on every active script, then the coroutines.
        public static void RunFrame(float deltaTime)
        {
            frame++;
            Time.unscaledDeltaTime = deltaTime;
            Time.deltaTime = deltaTime * Time.timeScale;
            Time.time += Time.deltaTime;
            var scripts = objects.SelectMany(o => o.components).OfType<MonoBehaviour>().ToList();
            foreach (var s in scripts.Where(Runs).ToList())
                if (!s.started) { s.started = true; s.Send("Start"); }
            foreach (var s in scripts)
                if (Runs(s)) s.Send("Update");
            foreach (var co in coroutines.ToList())
                if (co.lastFrame < frame) co.Step();
            coroutines.RemoveAll(c => c.done);
        }

        // The host sends the application's messages (OnApplicationPause, OnApplicationQuit) to
        // every active script.
        public static void SendApplicationMessage(string message, params object[] args)
        {
            foreach (var s in objects.SelectMany(o => o.components).OfType<MonoBehaviour>().Where(Runs).ToList())
                s.Send(message, args);
        }

        static bool Runs(MonoBehaviour s)
        {
            return !s.destroyed && s.enabled && s.awoken && s.gameObject.activeInHierarchy;
        }

        // Drops every object, coroutine, loaded resource and log line, and restores time.
        public static void Reset()
        {
            foreach (var o in objects) { o.destroyed = true; o.components.ForEach(c => c.destroyed = true); }
            objects.Clear();
            kept.Clear();
            coroutines.Clear();
            Resources.cache.Clear();
            Debug.Logs.Clear();
            Time.timeScale = 1;
            Time.time = 0;
        }
    }

    public sealed class Coroutine
    {
        internal MonoBehaviour owner;
        internal IEnumerator routine;
        internal bool done;
        internal int lastFrame;
        internal float resumeAt;

        internal void Step()
        {
            lastFrame = Engine.frame;
            if (done || owner.destroyed || !owner.gameObject.activeInHierarchy) { done = true; return; }
            if (Time.time + 1e-5f < resumeAt) return;
            if (!routine.MoveNext()) { done = true; return; }
            if (routine.Current is WaitForSeconds w) resumeAt = Time.time + w.seconds;
        }
    }

    public sealed class WaitForSeconds
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public static class Time
    {
        public static float deltaTime, unscaledDeltaTime, time;
        public static float timeScale = 1;
    }

    public struct Touch
    {
    }

    public static class Input
    {
        public static bool multiTouchEnabled = true;
        public static Touch[] touches { get { return new Touch[0]; } }
        public static bool GetMouseButtonDown(int button) { return false; }
    }

    public static class Debug
    {
        // Every line logged, for the host to read.
        public static readonly List<string> Logs = new List<string>();
        public static void Log(object message) { Logs.Add(Convert.ToString(message)); }
        public static void LogError(object message) { Logs.Add("Error: " + message); }
    }

    public static class Application
    {
        public static bool isPlaying { get { return true; } }

        public static string persistentDataPath
        {
            get
            {
                var path = Environment.GetEnvironmentVariable("GAME_DATA_PATH");
                if (string.IsNullOrEmpty(path)) path = Path.Combine(Path.GetTempPath(), "game-data");
                Directory.CreateDirectory(path);
                return path;
            }
        }
    }
}

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        public string name;
    }

    public static class SceneManager
    {
        static string active = "";

        public static Scene GetActiveScene() { return new Scene { name = active }; }

        // Scenes are not written: loading one destroys every root object not kept across loads.
        public static void LoadScene(string sceneName)
        {
            active = sceneName;
            foreach (var root in Engine.Roots.Where(r => !Engine.kept.Contains(r))) root.DestroyTree();
        }
    }
}
