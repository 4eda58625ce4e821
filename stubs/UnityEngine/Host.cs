// Stand-in for the Unity engine, not Unity's code: the player loop (boot, frames, coroutines, time),
// scenes and resources, with what a host needs to register assets and drive it.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public static class Host
    {
        public const float deltaTime = 0.02f;
        internal static readonly List<GameObject> all = new List<GameObject>();
        static readonly List<Coroutine> _routines = new List<Coroutine>();
        static GameObject _prefabs;
        internal static float time;

        /// <summary>
        /// A new object kept under an inactive holder, so that it never wakes while its copies do.
        /// </summary>
        public static GameObject Prefab(string name) {
            if (_prefabs == null) { _prefabs = new GameObject("Prefabs") { activeSelf = false, persistent = true }; }
            var go = new GameObject(name);
            go.transform.parent = _prefabs.transform;
            return go;
        }

        /// <summary>
        /// Clears what an earlier boot left, runs the game's RuntimeInitializeOnLoadMethod methods,
        /// BeforeSplashScreen ones first, then loads the first scene.
        /// </summary>
        public static void Boot(Assembly game, string firstScene) {
            foreach (var go in all.Where(g => g.transform.parent == null && g != _prefabs).ToArray()) { Object.Destroy(go); }
            _routines.Clear();
            time = 0;
            var methods = game.GetTypes().SelectMany(t => t.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic));
            foreach (var type in new[] { RuntimeInitializeLoadType.BeforeSplashScreen, RuntimeInitializeLoadType.BeforeSceneLoad }) {
                foreach (var m in methods.Where(m => m.GetCustomAttribute<RuntimeInitializeOnLoadMethodAttribute>()?.loadType == type)) {
                    m.Invoke(null, null);
                }
            }
            SceneManagement.SceneManager.LoadScene(firstScene);
        }

        public static void Run(float seconds) {
            for (var n = (int)Math.Round(seconds / deltaTime); n > 0; n--) { Frame(); }
        }

        /// <summary>
        /// Advances the time, runs Start and Update, then the routines that are due, those waiting
        /// for the end of the frame last.
        /// </summary>
        public static void Frame() {
            time += deltaTime;
            var live = all.Where(g => g.activeInHierarchy).SelectMany(g => g.components).OfType<MonoBehaviour>().ToArray();
            foreach (var b in live.Where(b => b.live && !b.started)) {
                b.started = true;
                if (b.Call("Start") is IEnumerator routine) { b.StartCoroutine(routine); }
            }
            foreach (var b in live.Where(b => b.live)) { b.Call("Update"); }
            Resume(c => !(c.wait is WaitForEndOfFrame) && time >= c.until);
            Resume(c => c.wait is WaitForEndOfFrame);
        }

        static void Resume(Func<Coroutine, bool> due) {
            var now = _routines.Where(due).ToArray();
            _routines.RemoveAll(now.Contains);
            foreach (var c in now) { Step(c); }
        }

        // Runs a routine up to its next yield; it ends with its object's destruction or deactivation.
        internal static void Step(Coroutine c) {
            if (c.owner == null || !c.owner.gameObject.activeInHierarchy) { return; }
            try {
                if (!c.routine.MoveNext()) { return; }
            } catch (Exception e) {
                Debug.LogError(e);
                return;
            }
            c.wait = c.routine.Current;
            c.until = c.wait is WaitForSeconds w ? time + w.seconds : 0;
            _routines.Add(c);
        }
    }

    public sealed class Coroutine
    {
        internal MonoBehaviour owner;
        internal IEnumerator routine;
        internal object wait;
        internal float until;
    }

    public sealed class WaitForEndOfFrame { }

    public class WaitForSeconds
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    // No time scale here, so real time is game time.
    public class WaitForSecondsRealtime : WaitForSeconds
    {
        public WaitForSecondsRealtime(float time) : base(time) { }
    }

    public static class Time
    {
        public static float time => Host.time;
        public static float deltaTime => Host.deltaTime;
    }

    public static class Resources
    {
        static readonly Dictionary<string, Object> _assets = new Dictionary<string, Object>();

        public static void Register(string path, Object asset) { _assets[path] = asset; }
        public static T Load<T>(string path) where T : Object => _assets.TryGetValue(path, out var a) ? a as T : null;
    }

    public static class Debug
    {
        public static void LogError(object message) { Console.Error.WriteLine(message); }
    }

    public enum RuntimeInitializeLoadType { BeforeSceneLoad, BeforeSplashScreen }

    public class RuntimeInitializeOnLoadMethodAttribute : Attribute
    {
        public RuntimeInitializeOnLoadMethodAttribute(RuntimeInitializeLoadType loadType) { this.loadType = loadType; }
        public RuntimeInitializeLoadType loadType { get; }
    }

    public class SerializeField : Attribute { }
    public class HideInInspector : Attribute { }

    public class TextAreaAttribute : Attribute
    {
        public TextAreaAttribute(int minLines, int maxLines) { }
    }

    public class CreateAssetMenuAttribute : Attribute
    {
        public string fileName;
        public string menuName;
    }
}

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        public string name { get; internal set; }
    }

    public static class SceneManager
    {
        static readonly Dictionary<string, GameObject> _scenes = new Dictionary<string, GameObject>();
        static Scene _active;

        public static void Register(string sceneName, GameObject prefab) { _scenes[sceneName] = prefab; }
        public static Scene GetActiveScene() => _active;

        /// <summary>
        /// Destroys every root object not kept by DontDestroyOnLoad, then makes the scene's objects.
        /// </summary>
        public static void LoadScene(string sceneName) {
            foreach (var go in Host.all.Where(g => g.transform.parent == null && !g.persistent).ToArray()) { Object.Destroy(go); }
            _active = new Scene { name = sceneName };
            if (_scenes.TryGetValue(sceneName, out var prefab)) { Object.Instantiate(prefab); }
        }
    }
}
