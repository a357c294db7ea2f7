// Stand-in for UnityEngine.SceneManagement: SceneManager, Scene, LoadSceneMode (scenes hold nothing of their own).
using System;
using System.Collections.Generic;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single = 0, Additive = 1 }

    public struct Scene
    {
        internal int m_handle;
        internal string m_name;
        internal int m_buildIndex;

        internal Scene(int handle, string name, int buildIndex)
        {
            m_handle = handle;
            m_name = name;
            m_buildIndex = buildIndex;
        }

        public int handle { get { return m_handle; } }
        public string name { get { return m_name; } }

        public GameObject[] GetRootGameObjects()
        {
            var list = new List<GameObject>();
            foreach (GameObject go in EngineLoop.SceneObjects())
                if (go.transform.parent == null && go.m_scene == m_handle && !go.m_dontDestroy)
                    list.Add(go);
            return list.ToArray();
        }

        public override bool Equals(object other) { return other is Scene s && s.m_handle == m_handle; }
        public override int GetHashCode() { return m_handle; }
    }

    public static class SceneManager
    {
        class PendingLoad
        {
            public string name;
            public int index;
            public LoadSceneMode mode;
            public AsyncOperation op;
            public int frame;
        }

        static int s_nextHandle = 1;
        /// <summary>
        /// The starting scene has an empty name and build index -1, where Unity's first scene
        /// carries its own name and index.
        /// </summary>
        internal static Scene s_active = new Scene(1, "", -1);
        static readonly List<PendingLoad> s_pending = new List<PendingLoad>();

        public static event Action<Scene, LoadSceneMode> sceneLoaded;

        public static Scene GetActiveScene() { return s_active; }

        public static void LoadScene(string sceneName) { LoadScene(sceneName, LoadSceneMode.Single); }
        public static void LoadScene(string sceneName, LoadSceneMode mode) { Queue(sceneName, mode); }
        public static AsyncOperation LoadSceneAsync(string sceneName) { return LoadSceneAsync(sceneName, LoadSceneMode.Single); }
        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode) { return Queue(sceneName, mode); }
        public static AsyncOperation LoadSceneAsync(int sceneBuildIndex) { return LoadSceneAsync(sceneBuildIndex, LoadSceneMode.Single); }
        public static AsyncOperation LoadSceneAsync(int sceneBuildIndex, LoadSceneMode mode) { return Queue(NameOf(sceneBuildIndex), mode); }

        static string NameOf(int index)
        {
            if (index < 0 || index >= EngineLoop.ScenesInBuild.Count)
                throw new ArgumentException("Scene with build index " + index + " couldn't be loaded because it has not been added to the build settings.");
            return EngineLoop.ScenesInBuild[index];
        }

        static AsyncOperation Queue(string name, LoadSceneMode mode)
        {
            // A name missing from the build list gets index -1 and still loads in this stub,
            // whereas Unity logs an error and loads nothing.
            var load = new PendingLoad { name = name, index = EngineLoop.ScenesInBuild.IndexOf(name), mode = mode, op = new AsyncOperation(), frame = Time.frameCount };
            s_pending.Add(load);
            return load.op;
        }

        // Called at the start of each frame: a load queued in an earlier frame completes when its activation is allowed.
        internal static void ProcessLoads()
        {
            while (s_pending.Count > 0)
            {
                PendingLoad load = s_pending[0];
                if (load.frame >= Time.frameCount)
                    return;
                load.op.m_progress = 0.9f;
                if (!load.op.allowSceneActivation)
                    return;
                s_pending.RemoveAt(0);
                var scene = new Scene(++s_nextHandle, load.name, load.index);
                if (load.mode == LoadSceneMode.Single)
                {
                    // The objects made before the first load belong to the first scene (the host builds it that way).
                    bool first = s_active.m_handle == 1;
                    foreach (GameObject go in EngineLoop.SceneObjects())
                        if (first)
                            go.m_scene = scene.m_handle;
                        else if (go.transform.parent == null && !go.m_dontDestroy)
                            EngineLoop.DestroyNow(go);
                    s_active = scene;
                    Time.timeSinceLevelLoad = 0f;
                }
                if (EngineLoop.SceneContents.TryGetValue(load.name, out Action build))
                    build();
                load.op.Complete();
                Action<Scene, LoadSceneMode> handlers = sceneLoaded;
                if (handlers != null)
                    foreach (Action<Scene, LoadSceneMode> h in handlers.GetInvocationList())
                    {
                        try
                        {
                            h(scene, load.mode);
                        }
                        catch (Exception e)
                        {
                            Debug.LogException(e);
                        }
                    }
            }
        }

        internal static void ResetScenes()
        {
            s_pending.Clear();
            s_active = new Scene(1, "", -1);
            s_nextHandle = 1;
            sceneLoaded = null;
        }
    }
}
