// Stand-in for UnityEngine.Resources and UnityEngine.SceneManagement: resources and scenes are JSON data
// files under EngineHost.DataPath (Resources/<path>.json, Scenes/<name>.json; Scenes/BuildSettings.json lists
// the scenes by build index). A resource path with no file answers null, but for art (a Sprite, Texture,
// Material, AudioClip...) asked for by its type, which gets a blank placeholder.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;

namespace UnityEngine
{
    public static class Resources
    {
        static readonly Dictionary<string, Object> cache = new Dictionary<string, Object>();

        internal static void ClearCache() { cache.Clear(); }

        public static Object Load(string path) { return Load(path, typeof(Object)); }
        public static T Load<T>(string path) where T : Object { return Load(path, typeof(T)) as T; }

        public static Object Load(string path, Type type)
        {
            if (!cache.TryGetValue(path, out Object asset))
            {
                string file = Path.Combine(EngineHost.DataPath, "Resources", path + ".json");
                if (File.Exists(file))
                {
                    using (JsonDocument doc = DataLoader.Read(file))
                    {
                        JsonElement root = doc.RootElement;
                        if (root.TryGetProperty("asset", out _)) asset = DataLoader.LoadAsset(file, root);
                        else asset = DataLoader.LoadPrefab(file, root, go => { go.name = Path.GetFileName(path); cache[path] = go; });
                    }
                    cache[path] = asset;
                }
                else if (type != typeof(Object) && type != typeof(GameObject) && !typeof(Component).IsAssignableFrom(type) && type.GetConstructor(Type.EmptyTypes) != null)
                {
                    // Unity's Resources.Load returns null when no resource has the path; this stub
                    // instead returns a new blank object of the asked type, named after the path's
                    // last part. It caches that object, so later loads of the same path return it.
                    asset = (Object)Activator.CreateInstance(type);
                    asset.name = Path.GetFileName(path);
                    cache[path] = asset;
                }
                else return null;
            }
            if (asset is GameObject go && typeof(Component).IsAssignableFrom(type)) return go.GetComponent(type);
            return type.IsInstanceOfType(asset) ? asset : null;
        }

        /// <summary>
        /// This stub frees nothing, and its operation is already done when returned; Unity unloads
        /// unreferenced assets and completes the operation in a later frame.
        /// </summary>
        public static AsyncOperation UnloadUnusedAssets() { return new AsyncOperation { isDone = true }; }
    }
}

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single, Additive }

    /// <summary>
    /// Scene is a class here, so two Scene values are equal only when they are the same object;
    /// Unity's Scene is a struct.
    /// </summary>
    public class Scene
    {
        internal static readonly Scene DontDestroy = new Scene("DontDestroyOnLoad");

        public string name { get; }

        internal Scene(string name) { this.name = name; }
    }

    public static class SceneManager
    {
        static Scene active;

        // New objects go to the active scene; before any scene loads, to a scene of their own.
        internal static Scene ActiveSceneForNewObjects { get { return active ?? (active = new Scene("Untitled")); } }

        internal static void Reset() { active = null; }

        static string[] BuildScenes()
        {
            string file = Path.Combine(EngineHost.DataPath, "Scenes", "BuildSettings.json");
            using (JsonDocument doc = DataLoader.Read(file))
                return doc.RootElement.EnumerateArray().Select(e => e.GetString()).ToArray();
        }

        public static void LoadScene(int sceneBuildIndex) { LoadScene(BuildScenes()[sceneBuildIndex], LoadSceneMode.Single); }
        public static void LoadScene(string sceneName) { LoadScene(sceneName, LoadSceneMode.Single); }
        public static void LoadScene(string sceneName, LoadSceneMode mode) { LoadSceneAsync(sceneName, mode); }

        // The load happens in the frame's operations step, after the Update calls.
        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode)
        {
            var op = new AsyncOperation();
            op.onRun = () => Load(sceneName, mode);
            EngineHost.Operations.Add(op);
            return op;
        }

        static void Load(string sceneName, LoadSceneMode mode)
        {
            string file = Path.Combine(EngineHost.DataPath, "Scenes", sceneName + ".json");
            // Unity only logs this message as an error when the scene is not in the build
            // settings; this stub throws from the frame's operations step.
            if (!File.Exists(file)) throw new ArgumentException("Scene '" + sceneName + "' couldn't be loaded because it has not been added to the build settings");
            if (mode == LoadSceneMode.Single)
            {
                foreach (GameObject go in GameObject.AllInScenes().Where(g => g.transform.parent == null && g.scene != Scene.DontDestroy).ToArray())
                    Object.Destroy(go);
                EngineHost.FlushDestroys();
            }
            var scene = new Scene(sceneName);
            // In Unity an additive load leaves the active scene as it was; this stub also makes an
            // additively loaded scene active when no scene, or only the "Untitled" placeholder, is
            // active.
            if (mode == LoadSceneMode.Single || active == null || active.name == "Untitled") active = scene;
            List<GameObject> roots;
            using (JsonDocument doc = DataLoader.Read(file)) roots = DataLoader.LoadScene(file, doc.RootElement);
            foreach (GameObject root in roots) root.scene = scene;
            foreach (GameObject root in roots) root.RunActivation();
        }
    }
}
