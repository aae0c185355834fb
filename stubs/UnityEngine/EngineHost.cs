// Stand-in for the Unity player loop. The host (the example player or a test) sets the data and
// PlayerPrefs folders, loads the first scene and calls Frame(); each frame moves time by a fixed step
// and runs Start, FixedUpdate, the pointer, Update, coroutines, timers, LateUpdate, OnGUI and the
// end-of-frame destroys.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    public static class EngineHost
    {
        // Folder holding Resources/ and Scenes/ (the game's Assets folder as copied to the build output).
        public static string DataPath = Path.Combine(AppContext.BaseDirectory, "Assets");
        public static float TimeStep = 0.05f;
        // Set once the app closes (Quit).
        public static bool QuitRequested { get; internal set; }
        // Runs before the Update calls of each frame (the pointer's events).
        internal static event Action PreUpdate;
        public static event Action OnReset;

        static readonly List<GameObject> objects = new List<GameObject>();
        // The behaviours that have each per-frame message.
        static readonly Dictionary<string, List<Behaviour>> updaters = new Dictionary<string, List<Behaviour>>
        {
            { "FixedUpdate", new List<Behaviour>() }, { "Update", new List<Behaviour>() }, { "LateUpdate", new List<Behaviour>() },
            { "OnGUI", new List<Behaviour>() }
        };
        static readonly List<Behaviour> pendingStarts = new List<Behaviour>();
        static readonly List<Object> destroyQueue = new List<Object>();
        internal static readonly List<Coroutine> Coroutines = new List<Coroutine>();
        static readonly List<Timer> timers = new List<Timer>();
        internal static readonly List<AsyncOperation> Operations = new List<AsyncOperation>();
        static int deadCount;

        class Timer
        {
            public float at;
            public Action action;
        }

        internal static void Register(GameObject go) { objects.Add(go); }
        internal static void Register(Behaviour b)
        {
            foreach (var pair in updaters) if (b is MonoBehaviour && Messages.Find(b.GetType(), pair.Key) != null) pair.Value.Add(b);
        }
        internal static void QueueStart(Behaviour b) { pendingStarts.Add(b); }
        internal static void QueueDestroy(Object o) { if (!destroyQueue.Contains(o)) destroyQueue.Add(o); }

        internal static IEnumerable<GameObject> AllObjects()
        {
            for (int i = 0; i < objects.Count; i++)
            {
                if (!objects[i].destroyed) yield return objects[i];
            }
        }

        internal static void Delay(float seconds, Action action)
        {
            timers.Add(new Timer { at = Time.time + seconds, action = action });
        }

        // Clears every object, scene, timer and cached resource, and sets time back to zero.
        public static void Reset()
        {
            foreach (GameObject go in objects.ToArray()) if (!go.destroyed && go.transform.parent == null) Object.DestroyImmediate(go);
            objects.Clear(); foreach (var list in updaters.Values) list.Clear(); pendingStarts.Clear(); destroyQueue.Clear();
            Coroutines.Clear(); timers.Clear(); Operations.Clear();
            Time.Reset();
            Random.InitState(0);
            QuitRequested = false;
            Resources.ClearCache();
            SceneManagement.SceneManager.Reset();
            OnReset?.Invoke();
        }

        public static void Frame()
        {
            Time.Advance(TimeStep);
            RunStarts();
            Call("FixedUpdate");
            PreUpdate?.Invoke();
            RunStarts();
            Call("Update");
            RunCoroutines();
            RunTimers();
            RunOperations();
            Call("LateUpdate");
            GUI.BeginPass();
            Call("OnGUI");
            GUI.EndPass();
            Input.EndFrame();
            FlushDestroys();
            Compact();
        }

        // Closes the app as the player does when it quits (Application.Quit, or the user closing it): OnApplicationQuit to
        // the behaviours of the active objects, PlayerPrefs saved; then no more frames run.
        public static void Quit()
        {
            if (QuitRequested) return;
            QuitRequested = true;
            foreach (MonoBehaviour mb in Object.FindObjectsOfType<MonoBehaviour>()) Messages.Invoke(mb, "OnApplicationQuit");
            PlayerPrefs.Save();
        }

        // Runs frames for the given game time, or until the app quits.
        public static void Run(float seconds)
        {
            float end = Time.time + seconds;
            while (Time.time < end - TimeStep * 0.5f && !QuitRequested) Frame();
        }

        // Runs frames until the condition holds; false when maxSeconds of game time pass first.
        public static bool RunUntil(Func<bool> condition, float maxSeconds = 60f)
        {
            float end = Time.time + maxSeconds;
            while (!condition())
            {
                if (Time.time >= end || QuitRequested) return false;
                Frame();
            }
            return true;
        }

        static void Call(string message)
        {
            foreach (Behaviour b in updaters[message].ToArray()) if (b.Runs) Messages.Invoke((MonoBehaviour)b, message);
        }

        static void RunStarts()
        {
            while (pendingStarts.Count > 0)
            {
                Behaviour[] batch = pendingStarts.ToArray();
                pendingStarts.Clear();
                foreach (Behaviour b in batch)
                {
                    if (!b.destroyed && !DestroyQueued(b) && b.gameObject.activeInHierarchy && b.enabled) b.RunStart();
                }
            }
        }

        // Destroy()ed (it, its object or an object above): no Start, as in Unity.
        static bool DestroyQueued(Behaviour b)
        {
            if (destroyQueue.Contains(b)) return true;
            for (Transform t = b.transform; t != null; t = t.parent) if (destroyQueue.Contains(t.gameObject)) return true;
            return false;
        }

        static void RunCoroutines()
        {
            foreach (Coroutine c in Coroutines.ToArray())
            {
                if (c.Ready()) c.Step();
            }
            Coroutines.RemoveAll(c => c.done);
        }

        static void RunTimers()
        {
            foreach (Timer t in timers.Where(t => t.at <= Time.time).ToArray())
            {
                timers.Remove(t);
                try { t.action(); } catch (Exception e) { Debug.LogException(e); }
            }
        }

        static void RunOperations()
        {
            foreach (AsyncOperation op in Operations.ToArray())
            {
                Operations.Remove(op);
                try { op.onRun?.Invoke(); } catch (Exception e) { Debug.LogException(e); }
                op.isDone = true;
            }
        }

        internal static void FlushDestroys()
        {
            while (destroyQueue.Count > 0)
            {
                Object[] batch = destroyQueue.ToArray();
                destroyQueue.Clear();
                foreach (Object o in batch)
                {
                    try { if (!o.destroyed) o.DestroyNow(); } catch (Exception e) { Debug.LogException(e); }
                    deadCount++;
                }
            }
        }

        static void Compact()
        {
            if (deadCount < 500) return;
            deadCount = 0;
            objects.RemoveAll(g => g.destroyed);
            foreach (var list in updaters.Values) list.RemoveAll(b => b.destroyed);
        }
    }
}
