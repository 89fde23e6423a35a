// Stand-in for Unity's player loop: message methods found by name (any visibility, cached per type), the lifecycle
// (Awake/OnEnable, Start before the first Update, FixedUpdate, Update, coroutines, LateUpdate, end of frame, OnDisable/OnDestroy),
// coroutine scheduling, the end-of-frame destroy queue, scene loading and the main-thread queue.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    static class Engine
    {
        internal const int DontDestroyScene = -1;
        internal static int ActiveScene = 1;
        internal static int s_Deferred;
        internal static bool s_QuitRequested;
        internal static int s_Generation;
        internal static int s_RequestsInFlight; // web requests and media opens of this generation not answered yet (main thread only)
        internal static event Action onReset;
        internal static readonly Dictionary<string, Action> s_SceneBuilders = new Dictionary<string, Action>();
        internal static readonly Dictionary<int, string> s_SceneNames = new Dictionary<int, string>();
        internal static readonly Dictionary<string, Object> s_Resources = new Dictionary<string, Object>();
        static readonly List<GameObject> s_Objects = new List<GameObject>();
        static readonly List<Behaviour> s_Behaviours = new List<Behaviour>();
        static readonly List<Coroutine> s_Coroutines = new List<Coroutine>();
        static readonly List<Object> s_DestroyQueue = new List<Object>();
        static readonly List<KeyValuePair<string, AsyncOperation>> s_PendingLoads = new List<KeyValuePair<string, AsyncOperation>>();
        static readonly ConcurrentQueue<KeyValuePair<int, Action>> s_MainQueue = new ConcurrentQueue<KeyValuePair<int, Action>>();
        static readonly Dictionary<(Type, string, int), MethodInfo> s_Methods = new Dictionary<(Type, string, int), MethodInfo>();
        static Thread s_MainThread;
        static int s_LastScene = 1;
        static bool s_QuitSent;

        internal static bool IsMainThread => s_MainThread == null || s_MainThread == Thread.CurrentThread;

        internal static object NewInstance(Type type)
        {
            if (type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) == null)
                return RuntimeHelpers.GetUninitializedObject(type);
            return Activator.CreateInstance(type, true);
        }

        internal static void Register(GameObject go) => s_Objects.Add(go);

        internal static List<GameObject> LiveObjects() => s_Objects.FindAll(go => !go.m_Destroyed);

        #region Messages
        static MethodInfo FindMethod(Type type, string name, int argCount)
        {
            var key = (type, name, argCount);
            if (s_Methods.TryGetValue(key, out MethodInfo found)) return found;
            for (Type t = type; t != null && t != typeof(Object) && found == null; t = t.BaseType)
                foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (m.Name == name && !m.IsAbstract && !m.ContainsGenericParameters && m.GetParameters().Length == argCount)
                    {
                        found = m;
                        break;
                    }
            s_Methods[key] = found;
            return found;
        }

        internal static object Invoke(Object target, string name, params object[] args)
        {
            MethodInfo m = FindMethod(target.GetType(), name, args.Length);
            if (m == null) return null;
            try
            {
                return m.Invoke(target, BindingFlags.DoNotWrapExceptions, null, args, null);
            }
            catch (Exception e)
            {
                Debug.LogException(e, target);
                return null;
            }
        }

        internal static void Send(GameObject go, string name)
        {
            if (!go.activeInHierarchy) return;
            foreach (Component c in go.m_Components.ToArray())
                if (c is Behaviour b && b.m_Awoken && !b.m_Destroyed) Invoke(b, name);
        }

        internal static void SendTree(GameObject go, string name)
        {
            Send(go, name);
            foreach (Transform child in go.transform.m_Children.ToArray()) SendTree(child.gameObject, name);
        }

        internal static void Broadcast(string name, params object[] args)
        {
            foreach (Behaviour b in s_Behaviours.ToArray())
                if (b.m_OnEnableCalled && !b.m_Destroyed) Invoke(b, name, args);
        }
        #endregion

        #region Lifecycle
        internal static void Sync(Behaviour b)
        {
            if (b.m_Destroyed || s_Deferred > 0) return;
            bool active = b.m_GameObject.activeInHierarchy;
            if (active && !b.m_Awoken)
            {
                b.m_Awoken = true;
                s_Behaviours.Add(b);
                Invoke(b, "Awake");
                if (b.m_Destroyed) return;
                active = b.m_GameObject.activeInHierarchy;
            }
            bool live = active && b.enabled && b.m_Awoken;
            if (live && !b.m_OnEnableCalled)
            {
                b.m_OnEnableCalled = true;
                Invoke(b, "OnEnable");
            }
            else if (!live && b.m_OnEnableCalled)
            {
                b.m_OnEnableCalled = false;
                Invoke(b, "OnDisable");
            }
            if (!active) StopAllCoroutines(b);
        }

        internal static void SyncTree(GameObject go)
        {
            if (go.m_Destroyed || s_Deferred > 0) return;
            foreach (Component c in go.m_Components.ToArray())
                if (c is Behaviour b) Sync(b);
            foreach (Transform child in go.transform.m_Children.ToArray()) SyncTree(child.gameObject);
        }

        internal static void QueueDestroy(Object obj) => s_DestroyQueue.Add(obj);

        internal static void DestroyNow(Object obj)
        {
            if (obj.m_Destroyed) return;
            if (obj is GameObject go)
            {
                DisableTree(go);
                DestroyTree(go);
                Transform p = go.transform.m_Parent;
                if (p != null) p.m_Children.Remove(go.transform);
                go.transform.m_Parent = null;
            }
            else if (obj is Transform)
            {
                Debug.LogError("Destroying the transform component is not permitted. Destroy the GameObject instead.");
            }
            else if (obj is Component c)
            {
                DestroyComponent(c);
                c.m_GameObject.m_Components.Remove(c);
            }
            else
            {
                obj.m_Destroyed = true;
            }
        }

        static void DisableTree(GameObject go)
        {
            foreach (Component c in go.m_Components.ToArray())
                if (c is Behaviour b && b.m_OnEnableCalled)
                {
                    b.m_OnEnableCalled = false;
                    Invoke(b, "OnDisable");
                }
            foreach (Transform child in go.transform.m_Children.ToArray()) DisableTree(child.gameObject);
        }

        static void DestroyTree(GameObject go)
        {
            foreach (Transform child in go.transform.m_Children.ToArray()) DestroyTree(child.gameObject);
            foreach (Component c in go.m_Components.ToArray()) DestroyComponent(c);
            go.m_Destroyed = true;
            s_Objects.Remove(go);
        }

        static void DestroyComponent(Component c)
        {
            if (c.m_Destroyed) return;
            if (c is Behaviour b)
            {
                if (b.m_OnEnableCalled)
                {
                    b.m_OnEnableCalled = false;
                    Invoke(b, "OnDisable");
                }
                if (b is MonoBehaviour mb) StopAllCoroutines(mb);
                if (b.m_Awoken) Invoke(b, "OnDestroy");
            }
            c.m_Destroyed = true;
        }
        #endregion

        #region Coroutines
        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            if (routine == null) throw new NullReferenceException("routine is null");
            if (!owner.m_GameObject.activeInHierarchy)
            {
                Debug.LogError($"Coroutine couldn't be started because the the game object '{owner.name}' is inactive!");
                return null;
            }
            var co = new Coroutine(owner, routine);
            s_Coroutines.Add(co);
            Step(co);
            return co;
        }

        internal static void StopCoroutine(MonoBehaviour owner, Coroutine routine)
        {
            if (routine != null && routine.m_Owner == owner) routine.m_Done = true;
        }

        internal static void StopAllCoroutines(Behaviour owner)
        {
            foreach (Coroutine co in s_Coroutines)
                if (co.m_Owner == owner) co.m_Done = true;
        }

        static void Step(Coroutine co)
        {
            while (!co.m_Done)
            {
                IEnumerator e = co.m_Stack.Peek();
                bool moved;
                try
                {
                    moved = e.MoveNext();
                }
                catch (Exception ex)
                {
                    co.m_Done = true;
                    Debug.LogException(ex, co.m_Owner);
                    return;
                }
                if (co.m_Done) return;
                if (!moved)
                {
                    co.m_Stack.Pop();
                    if (co.m_Stack.Count == 0) co.m_Done = true;
                    continue;
                }
                object y = e.Current;
                if (y is IEnumerator nested)
                {
                    co.m_Stack.Push(nested);
                    continue;
                }
                co.m_Wait = y;
                co.m_Frame = Time.frameCount;
                if (y is WaitForSeconds w) co.m_ResumeAt = Time.time + w.m_Seconds;
                return;
            }
        }

        enum Phase { Fixed, Update }

        static bool Ready(Coroutine co, Phase phase)
        {
            object w = co.m_Wait;
            if (w is WaitForFixedUpdate) return phase == Phase.Fixed;
            if (phase != Phase.Update || Time.frameCount <= co.m_Frame) return false;
            if (w is WaitForSeconds) return Time.time >= co.m_ResumeAt;
            if (w is Coroutine c) return c.m_Done;
            if (w is AsyncOperation op) return op.isDone;
            // A yielded value of any other type resumes in the Update phase of a later frame.
            // Unity instead resumes a WaitForEndOfFrame at the end of the same frame, after
            // rendering, which this stub does not do.
            return true;
        }

        static void ResumeCoroutines(Phase phase)
        {
            foreach (Coroutine co in s_Coroutines.ToArray())
            {
                if (co.m_Done) continue;
                if (Object.IsNull(co.m_Owner) || !co.m_Owner.m_GameObject.activeInHierarchy) co.m_Done = true;
                else if (Ready(co, phase)) Step(co);
            }
            s_Coroutines.RemoveAll(co => co.m_Done);
        }
        #endregion

        #region Frame
        internal static void RunOnMainThread(Action action) => RunOnMainThread(action, s_Generation);

        // Work that began before a reset (an older generation) is dropped, not run against the fresh engine.
        internal static void RunOnMainThread(Action action, int generation) => s_MainQueue.Enqueue(new KeyValuePair<int, Action>(generation, action));

        internal static void Frame(float deltaTime)
        {
            s_MainThread = Thread.CurrentThread;
            Time.Advance(deltaTime);
            for (int n = s_MainQueue.Count; n > 0 && s_MainQueue.TryDequeue(out KeyValuePair<int, Action> a); n--)
            {
                if (a.Key != s_Generation) continue;
                try
                {
                    a.Value();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
            Input.NextFrame();
            ProcessSceneLoads();
            RunStarts();
            Time.s_FixedAccumulator += Time.deltaTime;
            while (Time.s_FixedAccumulator >= Time.fixedDeltaTime)
            {
                Time.s_FixedAccumulator -= Time.fixedDeltaTime;
                RunUpdate("FixedUpdate");
                ResumeCoroutines(Phase.Fixed);
            }
            RunUpdate("Update");
            ResumeCoroutines(Phase.Update);
            RunUpdate("LateUpdate");
            while (s_DestroyQueue.Count > 0)
            {
                Object[] batch = s_DestroyQueue.ToArray();
                s_DestroyQueue.Clear();
                foreach (Object obj in batch) DestroyNow(obj);
            }
            s_Behaviours.RemoveAll(b => b.m_Destroyed);
            if (s_QuitRequested && !s_QuitSent)
            {
                s_QuitSent = true;
                Broadcast("OnApplicationQuit");
            }
        }

        static void RunUpdate(string name)
        {
            foreach (Behaviour b in s_Behaviours.ToArray())
                if (b.m_OnEnableCalled && b.m_Started && !b.m_Destroyed) Invoke(b, name);
        }

        static void RunStarts()
        {
            for (bool again = true; again;)
            {
                again = false;
                foreach (Behaviour b in s_Behaviours.ToArray())
                {
                    if (!b.m_OnEnableCalled || b.m_Started || b.m_Destroyed) continue;
                    b.m_Started = true;
                    again = true;
                    if (Invoke(b, "Start") is IEnumerator routine && b is MonoBehaviour mb) StartCoroutine(mb, routine);
                }
            }
        }
        #endregion

        #region Scenes
        internal static AsyncOperation RequestLoad(string sceneName, bool async)
        {
            if (!s_SceneBuilders.ContainsKey(sceneName))
            {
                Debug.LogError($"Scene '{sceneName}' couldn't be loaded because it has not been added to the build settings or the AssetBundle has not been loaded.");
                return null;
            }
            AsyncOperation op = async ? new AsyncOperation() : null;
            s_PendingLoads.Add(new KeyValuePair<string, AsyncOperation>(sceneName, op));
            return op;
        }

        static void ProcessSceneLoads()
        {
            for (int n = s_PendingLoads.Count; n > 0; n--)
            {
                var load = s_PendingLoads[0];
                s_PendingLoads.RemoveAt(0);
                LoadNow(load.Key);
                load.Value?.Finish();
            }
        }

        static void LoadNow(string sceneName)
        {
            foreach (GameObject go in LiveObjects())
                if (go.transform.m_Parent == null && go.m_Scene > 0) DestroyNow(go);
            Scene previous = SceneManager.GetActiveScene();
            ActiveScene = ++s_LastScene;
            s_SceneNames[ActiveScene] = sceneName;
            Time.s_LevelLoadTime = Time.time;
            s_Deferred++;
            try
            {
                s_SceneBuilders[sceneName]();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
            finally
            {
                s_Deferred--;
            }
            foreach (GameObject go in LiveObjects())
                if (go.transform.m_Parent == null && go.m_Scene == ActiveScene) SyncTree(go);
            SceneManager.RaiseLoaded(previous, SceneManager.GetActiveScene());
        }
        #endregion

        internal static void Reset()
        {
            foreach (GameObject go in s_Objects)
            {
                foreach (Component c in go.m_Components) c.m_Destroyed = true;
                go.m_Destroyed = true;
            }
            s_Objects.Clear();
            s_Behaviours.Clear();
            s_Coroutines.Clear();
            s_DestroyQueue.Clear();
            s_PendingLoads.Clear();
            s_MainQueue.Clear();
            s_Generation++;
            s_RequestsInFlight = 0;
            s_SceneBuilders.Clear();
            s_SceneNames.Clear();
            s_Resources.Clear();
            ActiveScene = ++s_LastScene;
            s_QuitRequested = s_QuitSent = false;
            s_MainThread = Thread.CurrentThread;
            Time.Reset();
            Input.Reset();
            Application.Reset();
            SceneManager.Reset();
            onReset?.Invoke();
        }
    }

    public static class Host
    {
        public static string persistentDataPath { get => Application.s_PersistentDataPath; set => Application.s_PersistentDataPath = value; }
        public static bool isQuitRequested => Engine.s_QuitRequested;
        public static bool isWaitingForNetwork => Engine.s_RequestsInFlight > 0;

        public static void RegisterScene(string name, Action build) => Engine.s_SceneBuilders[name] = build;

        public static void RegisterResource(string path, Object asset) => Engine.s_Resources[path] = asset;

        public static GameObject CreatePrefab(string name) => new GameObject(name, true);

        public static void Frame(float deltaTime) => Engine.Frame(deltaTime);

        public static void RunOnMainThread(Action action) => Engine.RunOnMainThread(action);

        public static void Reset() => Engine.Reset();

        public static void SetKey(KeyCode key, bool down) => Input.SetKey(key, down);

        public static void SetMouse(Vector3 position, bool button0) => Input.SetMouse(position, button0);

        public static void SetFocus(bool focus)
        {
            Application.s_Focused = focus;
            Engine.Broadcast("OnApplicationFocus", focus);
        }

        public static void SetPause(bool pause) => Engine.Broadcast("OnApplicationPause", pause);
    }
}
