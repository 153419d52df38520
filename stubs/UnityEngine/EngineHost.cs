// A plain stand-in of the Unity engine: the host program's side of it. Unity's own player does
// this part (loading scenes and assets, running the frame loop, feeding input); here the host
// program and the tests call it.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public static class EngineHost
    {
        internal static readonly Dictionary<string, Action> s_scenes = new Dictionary<string, Action>();

        /// <summary>
        /// A fresh world: destroys every scene object (kept ones too), resets Time (timeScale 1,
        /// time 0), Input, Screen (1280 x 720), Random's seed, the log, the ad service's state and
        /// the quit flag, and keeps PlayerPrefs in this file from now on (read if it exists).
        /// Registered prefabs and scenes, and assets loaded from the Resources folder, stay: the
        /// game's static fields hold them for the whole process.
        /// </summary>
        public static void Reset(string playerPrefsPath, string resourcesFolder)
        {
            World.Clear();
            Physics.Clear();
            AudioSource.Clear();
            Time.Reset();
            Input.Reset();
            SetScreen(1280, 720);
            Random.Seed(12345);
            Log.Clear();
            Exceptions.Clear();
            Advertisements.Advertisement.Reset();
            QuitRequested = false;
            Application.loadedLevelName = "";
            Application.s_pendingLoad = null;
            Application.s_pendingOps.Clear();
            PlayerPrefs.Open(playerPrefsPath);
            Resources.s_folder = resourcesFolder;
        }

        /// <summary>
        /// Objects made while build runs are assets: outside the scene, no life cycle, not found by
        /// Find*. The root it returns is what Resources.Load(path) and LoadAll(its folder) give. A
        /// path registered already is left as it is (build is not called).
        /// </summary>
        public static void RegisterPrefab(string path, Func<GameObject> build)
        {
            if (Resources.s_prefabs.ContainsKey(path)) return;
            GameObject root;
            World.prefabBuild++;
            try { root = build(); }
            finally { World.prefabBuild--; }
            if (root is object) Resources.s_prefabs[path] = root;
        }

        /// <summary>
        /// build makes a scene's objects; it is called by LoadScene and by
        /// Application.LoadLevelAsync(name). Registering a name again replaces it.
        /// </summary>
        public static void RegisterScene(string name, Action build) { s_scenes[name] = build; }

        /// <summary>
        /// At once: destroys the roots that are not kept, runs the scene's build with no life-cycle
        /// calls, then Awake and OnEnable for every active behaviour in creation order, and sets
        /// Application.loadedLevelName. Start comes before each behaviour's first Update.
        /// </summary>
        public static void LoadScene(string name)
        {
            Action build;
            if (name == null || !s_scenes.TryGetValue(name, out build))
            {
                Debug.LogError("Scene '" + name + "' couldn't be loaded because it has not been registered");
                return;
            }
            foreach (GameObject go in World.objects.ToArray())
                if (!go.m_destroyed && go.m_transform.m_parent == null && !go.m_kept) World.DestroyNow(go);
            World.Compact();
            Application.loadedLevelName = name;
            World.defer++;
            try { build(); }
            catch (Exception e) { World.LogException(e); }
            finally { World.defer--; }
            World.AwakePass();
        }

        /// <summary>
        /// Runs frames at 60 to the second: fixed steps that are due (0.02 s of scaled time each),
        /// Update, coroutines, LateUpdate, then the frame's destroys and scene load. Stops early
        /// once Application.Quit was called.
        /// </summary>
        public static void RunFrames(int count)
        {
            for (int i = 0; i < count && !QuitRequested; i++) Frame();
        }

        static void Frame()
        {
            const double frameTime = 1.0 / 60.0;
            World.frame++;
            Time.s_realtime += frameTime;
            Time.s_delta = (float)(frameTime * Time.timeScale);
            Time.s_time += frameTime * Time.timeScale;
            Input.BeginFrame();

            World.StartPass();
            while (Time.timeScale > 0f && Time.fixedDeltaTime > 0f && Time.s_fixedTime + Time.fixedDeltaTime <= Time.s_time + 1e-9)
            {
                Time.s_fixedTime += Time.fixedDeltaTime;
                Time.s_inFixed = true;
                try
                {
                    World.UpdatePass(0);
                    Physics.Step(Time.fixedDeltaTime);
                    World.CoroutinePass(true);
                }
                finally { Time.s_inFixed = false; }
            }
            World.StartPass();
            World.UpdatePass(1);
            World.CoroutinePass(false);
            World.UpdatePass(2);

            AudioSource.Tick((float)frameTime);
            World.ProcessDestroys();
            string load = Application.s_pendingLoad;
            if (load != null)
            {
                Application.s_pendingLoad = null;
                LoadScene(load);
                foreach (AsyncOperation op in Application.s_pendingOps) op.isDone = true;
                Application.s_pendingOps.Clear();
            }
            World.Compact();
        }

        /// <summary>Holds or lets go of a key; a key that becomes held is GetKeyDown in the next frame only.</summary>
        public static void SetKey(KeyCode key, bool held)
        {
            if (!held) Input.s_held.Remove(key);
            else if (Input.s_held.Add(key)) Input.s_becameHeld.Add(key);
        }

        /// <summary>Input.touches from the next frame on: these, until set again (none: no touches).</summary>
        public static void SetTouches(params Touch[] touches)
        {
            Input.s_nextTouches = touches == null ? new Touch[0] : (Touch[])touches.Clone();
        }

        public static void SetAcceleration(Vector3 acceleration) { Input.s_acceleration = acceleration; }

        public static void SetScreen(int width, int height)
        {
            Screen.width = width;
            Screen.height = height;
        }

        /// <summary>Every line logged since Reset (Debug.Log, failed asserts, exceptions), in order.</summary>
        public static readonly List<string> Log = new List<string>();

        /// <summary>The exceptions thrown by scripts and coroutines since Reset, as logged.</summary>
        public static readonly List<string> Exceptions = new List<string>();

        /// <summary>Set by Application.Quit.</summary>
        public static bool QuitRequested { get; private set; }

        internal static void RequestQuit() { QuitRequested = true; }
    }
}
