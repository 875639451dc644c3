// Stand-in for the Unity engine's core runtime (UnityEngine): objects, game objects, components, the transform
// hierarchy, the MonoBehaviour life cycle with coroutines and Invoke, time, resources (prefab description files),
// debug log, player prefs and application; plus the stand-in's own frame loop (Engine). Written from the calls in src/.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    /// <summary>
    /// The stand-in's own frame loop (not Unity API). Step runs one frame: pending scene load, Start, FixedUpdate,
    /// Update, coroutines, Invoke timers, LateUpdate, the Frame event, end-of-frame coroutines, then pending destroys.
    /// </summary>
    public static class Engine
    {
        /// <summary>Game time of one frame in seconds (Time.deltaTime at time scale 1).</summary>
        public static float FrameTime { get; set; } = 1f / 30f;

        /// <summary>Set by Application.Quit.</summary>
        public static bool QuitRequested { get; set; }

        /// <summary>Raised once per frame after LateUpdate.</summary>
        public static event Action Frame;

        internal static readonly List<GameObject> Objects = new List<GameObject>();
        internal static readonly List<MonoBehaviour> Behaviours = new List<MonoBehaviour>();
        internal static readonly List<Coroutine> Coroutines = new List<Coroutine>();
        internal static readonly List<InvokeEntry> Invokes = new List<InvokeEntry>();
        private static readonly List<Object> PendingDestroys = new List<Object>();
        private static readonly List<KeyValuePair<Object, float>> DelayedDestroys = new List<KeyValuePair<Object, float>>();
        private static readonly List<GameObject> Deferred = new List<GameObject>();
        private static int _deferDepth;
        private static bool _anyDestroyed;
        private static string _pendingScene;
        private static AsyncOperation _pendingSceneOperation;
        private static readonly Dictionary<Type, LifeCycle> LifeCycles = new Dictionary<Type, LifeCycle>();
        private static readonly Dictionary<(Type, string), MethodInfo> InvokeTargets = new Dictionary<(Type, string), MethodInfo>();

        internal enum Phase
        {
            Normal,
            FixedUpdate,
            EndOfFrame
        }

        internal sealed class LifeCycle
        {
            public MethodInfo Awake;
            public MethodInfo OnEnable;
            public MethodInfo Start;
            public MethodInfo FixedUpdate;
            public MethodInfo Update;
            public MethodInfo LateUpdate;
            public MethodInfo OnDisable;
            public MethodInfo OnDestroy;
        }

        internal sealed class InvokeEntry
        {
            public MonoBehaviour Owner;
            public string Method;
            public float Time;
            public float Repeat;
            public bool Cancelled;
        }

        /// <summary>Runs one frame.</summary>
        public static void Step()
        {
            Time.frameCount++;
            Time.unscaledDeltaTime = FrameTime;
            // deltaTime is the fixed FrameTime times timeScale, so at the default 1/30 s and a
            // scale of 0.5 every frame gets about 0.0167 s. Unity measures the real time since the
            // last frame instead.
            Time.deltaTime = FrameTime * Time.timeScale;
            Time.Advance(Time.deltaTime, FrameTime);

            if (_pendingScene != null)
            {
                LoadPendingScene();
            }
            RunStarts();
            // FixedUpdate runs exactly once per Step, after the clock has moved. In Unity it runs
            // zero or more times per frame, in steps of Time.fixedDeltaTime, and Time.deltaTime
            // read inside it gives fixedDeltaTime. Here deltaTime keeps the frame's value.
            RunPhase(l => l.FixedUpdate);
            ResumeCoroutines(Phase.FixedUpdate);
            RunStarts();
            RunPhase(l => l.Update);
            ResumeCoroutines(Phase.Normal);
            RunInvokes();
            RunPhase(l => l.LateUpdate);
            RaiseFrame();
            ResumeCoroutines(Phase.EndOfFrame);
            ProcessDestroys();
        }

        /// <summary>Destroys every object (calling OnDisable/OnDestroy), drops pending work and resets time.</summary>
        public static void Reset()
        {
            foreach (GameObject go in Objects.ToArray())
            {
                if (!go.m_Destroyed && go.m_Transform.m_Parent == null)
                {
                    DestroyGameObject(go);
                }
            }
            Objects.Clear();
            Behaviours.Clear();
            Coroutines.Clear();
            Invokes.Clear();
            PendingDestroys.Clear();
            DelayedDestroys.Clear();
            Deferred.Clear();
            _deferDepth = 0;
            _pendingScene = null;
            _pendingSceneOperation = null;
            SceneManager.s_Active = new Scene(string.Empty);
            Resources.ClearCache();
            Time.ResetClock();
            Time.deltaTime = 0f;
            Time.unscaledDeltaTime = 0f;
            Time.timeScale = 1f;
            Time.frameCount = 0;
            QuitRequested = false;
        }

        private static void RaiseFrame()
        {
            Action frame = Frame;
            if (frame == null)
            {
                return;
            }
            foreach (Action handler in frame.GetInvocationList())
            {
                try
                {
                    handler();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
        }

        // ---- life cycle ----

        internal static LifeCycle GetLifeCycle(Type type)
        {
            if (!LifeCycles.TryGetValue(type, out LifeCycle l))
            {
                l = new LifeCycle
                {
                    Awake = FindMessage(type, "Awake"),
                    OnEnable = FindMessage(type, "OnEnable"),
                    Start = FindMessage(type, "Start"),
                    FixedUpdate = FindMessage(type, "FixedUpdate"),
                    Update = FindMessage(type, "Update"),
                    LateUpdate = FindMessage(type, "LateUpdate"),
                    OnDisable = FindMessage(type, "OnDisable"),
                    OnDestroy = FindMessage(type, "OnDestroy")
                };
                LifeCycles[type] = l;
            }
            return l;
        }

        /// <summary>A parameterless instance method of that name, private or public, in the class or its bases.</summary>
        internal static MethodInfo FindMessage(Type type, string name)
        {
            for (Type t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
            {
                MethodInfo m = t.GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly,
                    null, Type.EmptyTypes, null);
                if (m != null)
                {
                    return m;
                }
            }
            return null;
        }

        /// <summary>Calls a message; an IEnumerator result is started as a coroutine. Exceptions are logged.</summary>
        internal static void Call(MonoBehaviour target, MethodInfo method, object[] args = null)
        {
            try
            {
                object result = method.Invoke(target, args);
                if (result is IEnumerator routine && method.Name == "Start")
                {
                    target.StartCoroutine(routine);
                }
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException ?? e);
            }
        }

        internal static void Register(GameObject go)
        {
            Objects.Add(go);
            if (_deferDepth > 0)
            {
                go.m_Deferred = true;
                Deferred.Add(go);
            }
        }

        /// <summary>Brings one behaviour's state in line: Awake once active, OnEnable/OnDisable as it is shown or hidden.</summary>
        internal static void Refresh(MonoBehaviour mb)
        {
            GameObject go = mb.m_GameObject;
            if (mb.m_Destroyed || go == null || go.m_Template || go.m_Deferred || go.m_Destroyed)
            {
                return;
            }
            bool active = go.activeInHierarchy;
            if (active && !mb.m_Awoken)
            {
                mb.m_Awoken = true;
                if (mb.m_Life.Awake != null)
                {
                    Call(mb, mb.m_Life.Awake);
                }
                if (mb.m_Destroyed)
                {
                    return;
                }
                active = go.activeInHierarchy;
            }
            bool want = active && mb.m_Enabled;
            if (want && !mb.m_EnableCalled)
            {
                mb.m_EnableCalled = true;
                if (mb.m_Life.OnEnable != null)
                {
                    Call(mb, mb.m_Life.OnEnable);
                }
            }
            else if (!want && mb.m_EnableCalled)
            {
                mb.m_EnableCalled = false;
                if (mb.m_Life.OnDisable != null)
                {
                    Call(mb, mb.m_Life.OnDisable);
                }
            }
            if (!active)
            {
                // Unity stops the coroutines of a behaviour whose game object is deactivated.
                mb.StopAllCoroutines();
            }
        }

        internal static void RefreshComponents(GameObject go)
        {
            foreach (Component c in go.m_Components.ToArray())
            {
                if (c is MonoBehaviour mb)
                {
                    Refresh(mb);
                }
            }
        }

        internal static void RefreshTree(GameObject go)
        {
            if (go.m_Template || go.m_Destroyed)
            {
                return;
            }
            RefreshComponents(go);
            foreach (Transform child in go.m_Transform.m_Children.ToArray())
            {
                RefreshTree(child.m_GameObject);
            }
        }

        private static void RunStarts()
        {
            foreach (MonoBehaviour mb in Behaviours.ToArray())
            {
                if (!mb.m_Started && mb.m_EnableCalled && !mb.m_Destroyed && !mb.m_DestroyQueued)
                {
                    mb.m_Started = true;
                    if (mb.m_Life.Start != null)
                    {
                        Call(mb, mb.m_Life.Start);
                    }
                }
            }
        }

        private static void RunPhase(Func<LifeCycle, MethodInfo> pick)
        {
            foreach (MonoBehaviour mb in Behaviours.ToArray())
            {
                if (mb.m_Started && mb.m_EnableCalled && !mb.m_Destroyed)
                {
                    MethodInfo m = pick(mb.m_Life);
                    if (m != null)
                    {
                        Call(mb, m);
                    }
                }
            }
        }

        // ---- coroutines ----

        internal static void Advance(Coroutine co)
        {
            while (!co.m_Done)
            {
                IEnumerator top = co.m_Stack.Peek();
                bool moved;
                try
                {
                    moved = top.MoveNext();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    co.m_Done = true;
                    return;
                }
                if (co.m_Done)
                {
                    return;
                }
                if (!moved)
                {
                    co.m_Stack.Pop();
                    if (co.m_Stack.Count == 0)
                    {
                        co.m_Done = true;
                        return;
                    }
                    continue;
                }
                object y = top.Current;
                if (y is IEnumerator nested && !(y is CustomYieldInstruction))
                {
                    co.m_Stack.Push(nested);
                    continue;
                }
                co.m_Wait = y;
                co.m_WaitFrame = Time.frameCount;
                if (y is WaitForSeconds w)
                {
                    co.m_WaitUntil = Time.time + w.m_Seconds;
                }
                return;
            }
        }

        private static bool Ready(Coroutine co, Phase phase)
        {
            object y = co.m_Wait;
            switch (y)
            {
                case WaitForEndOfFrame _:
                    return phase == Phase.EndOfFrame;
                case WaitForFixedUpdate _:
                    return phase == Phase.FixedUpdate;
            }
            if (phase != Phase.Normal)
            {
                return false;
            }
            switch (y)
            {
                case Coroutine other:
                    return other.m_Done;
                case AsyncOperation op:
                    return op.isDone;
                case WaitForSeconds _:
                    return Time.frameCount > co.m_WaitFrame && Time.time + 1e-5f >= co.m_WaitUntil;
                case CustomYieldInstruction custom:
                    return Time.frameCount > co.m_WaitFrame && !custom.keepWaiting;
                default:
                    return Time.frameCount > co.m_WaitFrame;
            }
        }

        private static void ResumeCoroutines(Phase phase)
        {
            bool anyDone = false;
            foreach (Coroutine co in Coroutines.ToArray())
            {
                if (co.m_Done || co.m_Owner.m_Destroyed)
                {
                    co.m_Done = true;
                    anyDone = true;
                    continue;
                }
                if (Ready(co, phase))
                {
                    Advance(co);
                }
                anyDone |= co.m_Done;
            }
            if (anyDone)
            {
                Coroutines.RemoveAll(c => c.m_Done);
            }
        }

        // ---- Invoke ----

        private static void RunInvokes()
        {
            bool anyGone = false;
            foreach (InvokeEntry e in Invokes.ToArray())
            {
                if (e.Cancelled || e.Owner.m_Destroyed)
                {
                    e.Cancelled = true;
                    anyGone = true;
                    continue;
                }
                if (Time.time + 1e-5f < e.Time)
                {
                    continue;
                }
                if (e.Repeat > 0f)
                {
                    e.Time += e.Repeat;
                }
                else
                {
                    e.Cancelled = true;
                    anyGone = true;
                }
                MethodInfo m = FindInvoked(e.Owner.GetType(), e.Method);
                if (m == null)
                {
                    Debug.LogError("Trying to Invoke method: " + e.Owner.GetType().Name + "." + e.Method + " couldn't be called.");
                    continue;
                }
                Call(e.Owner, m);
            }
            if (anyGone)
            {
                Invokes.RemoveAll(i => i.Cancelled);
            }
        }

        private static MethodInfo FindInvoked(Type type, string name)
        {
            var key = (type, name);
            if (!InvokeTargets.TryGetValue(key, out MethodInfo m))
            {
                m = FindMessage(type, name);
                InvokeTargets[key] = m;
            }
            return m;
        }

        // ---- destroy ----

        internal static void QueueDestroy(Object obj, float delay)
        {
            if (delay > 0f)
            {
                DelayedDestroys.Add(new KeyValuePair<Object, float>(obj, Time.time + delay));
                return;
            }
            if (!obj.m_DestroyQueued)
            {
                obj.m_DestroyQueued = true;
                PendingDestroys.Add(obj);
            }
        }

        private static void ProcessDestroys()
        {
            if (DelayedDestroys.Count > 0)
            {
                foreach (KeyValuePair<Object, float> d in DelayedDestroys.ToArray())
                {
                    if (Time.time + 1e-5f >= d.Value)
                    {
                        DelayedDestroys.Remove(d);
                        QueueDestroy(d.Key, 0f);
                    }
                }
            }
            while (PendingDestroys.Count > 0)
            {
                Object[] batch = PendingDestroys.ToArray();
                PendingDestroys.Clear();
                foreach (Object obj in batch)
                {
                    DestroyNow(obj);
                }
            }
            Compact();
        }

        private static void Compact()
        {
            if (!_anyDestroyed)
            {
                return;
            }
            _anyDestroyed = false;
            Objects.RemoveAll(o => o.m_Destroyed);
            Behaviours.RemoveAll(b => b.m_Destroyed);
            Coroutines.RemoveAll(c => c.m_Done || c.m_Owner.m_Destroyed);
            Invokes.RemoveAll(i => i.Cancelled || i.Owner.m_Destroyed);
        }

        internal static void DestroyNow(Object obj)
        {
            if (obj.m_Destroyed)
            {
                return;
            }
            switch (obj)
            {
                case GameObject go:
                    DestroyGameObject(go);
                    break;
                case Transform t:
                    obj.m_DestroyQueued = false;
                    Debug.LogError("Destroying the transform component is not allowed (" + t.name + ").");
                    break;
                case Component c:
                    DestroyComponent(c);
                    break;
                default:
                    obj.m_Destroyed = true;
                    break;
            }
        }

        internal static void DestroyGameObject(GameObject go)
        {
            if (go.m_Destroyed)
            {
                return;
            }
            Transform parent = go.m_Transform.m_Parent;
            DestroyTree(go);
            if (parent != null)
            {
                parent.m_Children.Remove(go.m_Transform);
                go.m_Transform.m_Parent = null;
            }
        }

        private static void DestroyTree(GameObject go)
        {
            if (go.m_Destroyed)
            {
                return;
            }
            go.m_Destroyed = true;
            _anyDestroyed = true;
            Component[] components = go.m_Components.ToArray();
            foreach (Component c in components)
            {
                if (c is MonoBehaviour mb && mb.m_EnableCalled)
                {
                    mb.m_EnableCalled = false;
                    if (mb.m_Life.OnDisable != null)
                    {
                        Call(mb, mb.m_Life.OnDisable);
                    }
                }
            }
            foreach (Component c in components)
            {
                c.m_Destroyed = true;
                if (c is MonoBehaviour mb && mb.m_Awoken && mb.m_Life.OnDestroy != null)
                {
                    Call(mb, mb.m_Life.OnDestroy);
                }
            }
            foreach (Transform child in go.m_Transform.m_Children.ToArray())
            {
                DestroyTree(child.m_GameObject);
            }
        }

        private static void DestroyComponent(Component c)
        {
            if (c is MonoBehaviour mb)
            {
                if (mb.m_EnableCalled)
                {
                    mb.m_EnableCalled = false;
                    if (mb.m_Life.OnDisable != null)
                    {
                        Call(mb, mb.m_Life.OnDisable);
                    }
                }
                c.m_Destroyed = true;
                if (mb.m_Awoken && mb.m_Life.OnDestroy != null)
                {
                    Call(mb, mb.m_Life.OnDestroy);
                }
            }
            c.m_Destroyed = true;
            _anyDestroyed = true;
            c.m_GameObject?.m_Components.Remove(c);
        }

        // ---- scenes ----

        internal static void RequestScene(string name, AsyncOperation op)
        {
            _pendingScene = name;
            _pendingSceneOperation = op;
        }

        private static void LoadPendingScene()
        {
            string name = _pendingScene;
            AsyncOperation op = _pendingSceneOperation;
            _pendingScene = null;
            _pendingSceneOperation = null;

            foreach (GameObject go in Objects.ToArray())
            {
                if (!go.m_Destroyed && go.m_Transform.m_Parent == null && !go.m_DontDestroy)
                {
                    DestroyGameObject(go);
                }
            }
            Compact();

            SceneManager.s_Active = new Scene(name);
            _deferDepth++;
            try
            {
                SceneManager.s_Scenes[name]();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
            finally
            {
                _deferDepth--;
            }
            if (_deferDepth == 0)
            {
                GameObject[] built = Deferred.ToArray();
                Deferred.Clear();
                foreach (GameObject go in built)
                {
                    go.m_Deferred = false;
                }
                foreach (GameObject go in built)
                {
                    if (!go.m_Destroyed)
                    {
                        RefreshComponents(go);
                    }
                }
            }
            if (op != null)
            {
                op.progress = 1f;
                op.isDone = true;
            }
        }
    }

    /// <summary>Base of everything the engine manages; a destroyed object compares equal to null.</summary>
    public class Object
    {
        private static int s_NextId;

        internal bool m_Destroyed;
        internal bool m_DestroyQueued;
        internal string m_Name = string.Empty;
        private int m_InstanceId = System.Threading.Interlocked.Increment(ref s_NextId);

        public string name
        {
            get => GetName();
            set => SetName(value);
        }

        internal virtual string GetName() => m_Name;

        internal virtual void SetName(string value) => m_Name = value;

        public int GetInstanceID() => m_InstanceId;

        private static bool IsNull(Object o) => ReferenceEquals(o, null) || o.m_Destroyed;

        public static bool operator ==(Object a, Object b)
        {
            bool an = IsNull(a);
            bool bn = IsNull(b);
            if (an || bn)
            {
                return an && bn;
            }
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) => !(a == b);

        public static implicit operator bool(Object o) => !IsNull(o);

        public override bool Equals(object other)
        {
            if (other is Object o)
            {
                return this == o;
            }
            return other == null && IsNull(this);
        }

        public override int GetHashCode() => m_InstanceId;

        public override string ToString() => m_Destroyed ? "null" : name + " (" + GetType().FullName + ")";

        // ---- Instantiate ----

        public static T Instantiate<T>(T original) where T : Object => (T)Clone(original, null, true, null, null);

        public static T Instantiate<T>(T original, Transform parent) where T : Object => (T)Clone(original, parent, false, null, null);

        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object
            => (T)Clone(original, parent, worldPositionStays, null, null);

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
            => (T)Clone(original, null, true, position, rotation);

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object
            => (T)Clone(original, parent, true, position, rotation);

        private static Object Clone(Object original, Transform parent, bool worldPositionStays, Vector3? position, Quaternion? rotation)
        {
            if (IsNull(original))
            {
                throw new ArgumentException("The Object you want to instantiate is null.");
            }
            GameObject source = original as GameObject ?? (original as Component)?.m_GameObject;
            if (source == null)
            {
                // A non-GameObject original, such as a ScriptableObject, is copied shallowly with
                // MemberwiseClone, so its arrays, lists and nested class instances stay shared
                // with the original. Unity's Instantiate makes a serialized copy that gets its own
                // such values.
                Object copy = (Object)original.MemberwiseClone();
                copy.m_InstanceId = System.Threading.Interlocked.Increment(ref s_NextId);
                copy.m_DestroyQueued = false;
                copy.m_Name = original.m_Name + "(Clone)";
                return copy;
            }

            var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            GameObject root = Cloner.CopyTree(source, map);
            foreach (KeyValuePair<object, object> pair in map.ToArray())
            {
                if (pair.Key is Component from && !(from is Transform))
                {
                    Cloner.CopyFields(from, (Component)pair.Value, map);
                }
            }
            root.m_Name = source.m_Name + "(Clone)";

            Transform src = source.m_Transform;
            Transform t = root.m_Transform;
            if (position.HasValue)
            {
                t.SetParent(parent, false);
                t.position = position.Value;
                t.rotation = rotation.Value;
            }
            else if (parent != null && !worldPositionStays)
            {
                t.SetParent(parent, false);
            }
            else
            {
                t.m_LocalPosition = src.position;
                t.m_LocalRotation = src.rotation;
                if (parent != null)
                {
                    t.SetParent(parent, true);
                }
            }

            if (parent == null || !parent.m_GameObject.m_Template)
            {
                Cloner.MakeLive(root);
                Engine.RefreshTree(root);
            }
            return original is GameObject ? root : (Object)map[original];
        }

        // ---- Destroy ----

        public static void Destroy(Object obj, float t = 0f)
        {
            if (IsNull(obj))
            {
                return;
            }
            Engine.QueueDestroy(obj, t);
        }

        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject ?? (target as Component)?.m_GameObject;
            if (go != null)
            {
                // Marking a component or child object here marks its whole root hierarchy. Unity
                // accepts only root objects or components on them, and for any other object it
                // logs a warning and leaves it unmarked.
                go.m_Transform.root.m_GameObject.m_DontDestroy = true;
            }
        }

        // ---- Find ----

        public static T FindObjectOfType<T>() where T : Object
        {
            // As Unity orders objects made at run time (by instance id): the newest first.
            for (int i = Engine.Objects.Count - 1; i >= 0; i--)
            {
                GameObject go = Engine.Objects[i];
                if (go.m_Destroyed || !go.activeInHierarchy)
                {
                    continue;
                }
                if (go is T g)
                {
                    return g;
                }
                foreach (Component c in go.m_Components)
                {
                    if (c is T found && !c.m_Destroyed)
                    {
                        return found;
                    }
                }
            }
            return null;
        }

        public static T[] FindObjectsOfType<T>() where T : Object => FindAll(typeof(T)).Cast<T>().ToArray();

        public static Object[] FindObjectsOfType(Type type) => FindAll(type).ToArray();

        private static List<Object> FindAll(Type type)
        {
            var result = new List<Object>();
            for (int i = Engine.Objects.Count - 1; i >= 0; i--)
            {
                GameObject go = Engine.Objects[i];
                if (go.m_Destroyed || !go.activeInHierarchy)
                {
                    continue;
                }
                if (type.IsInstanceOfType(go))
                {
                    result.Add(go);
                    continue;
                }
                foreach (Component c in go.m_Components)
                {
                    if (!c.m_Destroyed && type.IsInstanceOfType(c))
                    {
                        result.Add(c);
                    }
                }
            }
            return result;
        }
    }

    /// <summary>Copies a game object hierarchy for Instantiate, as Unity's serialization would.</summary>
    internal static class Cloner
    {
        private static readonly Dictionary<Type, FieldInfo[]> FieldCache = new Dictionary<Type, FieldInfo[]>();

        public static GameObject CopyTree(GameObject source, Dictionary<object, object> map)
        {
            var go = new GameObject(source.m_Name, true);
            map[source] = go;
            go.m_Tag = source.m_Tag;
            go.m_Layer = source.m_Layer;
            go.m_ActiveSelf = source.m_ActiveSelf;

            Transform st = source.m_Transform;
            if (st is RectTransform)
            {
                go.AddComponentInternal(typeof(RectTransform));
            }
            Transform t = go.m_Transform;
            t.m_LocalPosition = st.m_LocalPosition;
            t.m_LocalRotation = st.m_LocalRotation;
            t.m_LocalScale = st.m_LocalScale;
            map[st] = t;

            foreach (Component c in source.m_Components)
            {
                if (c is Transform || c.m_Destroyed)
                {
                    continue;
                }
                var copy = (Component)Activator.CreateInstance(c.GetType(), true);
                copy.m_GameObject = go;
                if (c is Behaviour b)
                {
                    ((Behaviour)copy).m_Enabled = b.m_Enabled;
                }
                go.m_Components.Add(copy);
                map[c] = copy;
            }
            foreach (Transform child in st.m_Children)
            {
                if (child.m_GameObject.m_Destroyed)
                {
                    continue;
                }
                GameObject childCopy = CopyTree(child.m_GameObject, map);
                childCopy.m_Transform.m_Parent = t;
                t.m_Children.Add(childCopy.m_Transform);
            }
            return go;
        }

        /// <summary>Turns a template copy into live scene objects (registered, life cycle runs).</summary>
        public static void MakeLive(GameObject go)
        {
            go.m_Template = false;
            Engine.Register(go);
            foreach (Component c in go.m_Components)
            {
                if (c is MonoBehaviour mb)
                {
                    Engine.Behaviours.Add(mb);
                }
            }
            foreach (Transform child in go.m_Transform.m_Children)
            {
                MakeLive(child.m_GameObject);
            }
        }

        public static void CopyFields(object from, object to, Dictionary<object, object> map, int depth = 0)
        {
            foreach (FieldInfo f in GetFields(from.GetType()))
            {
                if (TryCopyValue(f.GetValue(from), map, depth, out object value))
                {
                    f.SetValue(to, value);
                }
            }
        }

        /// <summary>
        /// The fields Unity would serialize: public or [SerializeField], not readonly or [NonSerialized]. Fields of the
        /// stand-ins (this assembly) are all copied, as their hidden state stands for Unity's serialized state.
        /// </summary>
        private static FieldInfo[] GetFields(Type type)
        {
            if (FieldCache.TryGetValue(type, out FieldInfo[] fields))
            {
                return fields;
            }
            var list = new List<FieldInfo>();
            for (Type t = type; t != null && t != typeof(object) && t != typeof(Object) && t != typeof(Component)
                && t != typeof(Behaviour) && t != typeof(MonoBehaviour); t = t.BaseType)
            {
                bool standIn = t.Assembly == typeof(Object).Assembly;
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.IsInitOnly || f.IsNotSerialized || typeof(Delegate).IsAssignableFrom(f.FieldType))
                    {
                        continue;
                    }
                    if (standIn || f.IsPublic || f.IsDefined(typeof(SerializeField), true))
                    {
                        list.Add(f);
                    }
                }
            }
            fields = list.ToArray();
            FieldCache[type] = fields;
            return fields;
        }

        private static bool TryCopyValue(object value, Dictionary<object, object> map, int depth, out object copy)
        {
            copy = value;
            // A null field holding a serializable class stays null in the copy. Unity's serializer
            // does not keep null for such classes and gives the copy a new default instance.
            if (value == null || value is string)
            {
                return true;
            }
            if (value is Object o)
            {
                if (map.TryGetValue(o, out object mapped))
                {
                    copy = mapped;
                }
                return true;
            }
            Type t = value.GetType();
            if (t.IsValueType)
            {
                return true;
            }
            if (depth > 10 || value is Delegate)
            {
                return false;
            }
            if (value is Array array)
            {
                Array na = Array.CreateInstance(t.GetElementType(), array.Length);
                for (int i = 0; i < array.Length; i++)
                {
                    if (TryCopyValue(array.GetValue(i), map, depth + 1, out object e))
                    {
                        na.SetValue(e, i);
                    }
                }
                copy = na;
                return true;
            }
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                var nl = (IList)Activator.CreateInstance(t);
                foreach (object item in (IList)value)
                {
                    TryCopyValue(item, map, depth + 1, out object e);
                    nl.Add(e);
                }
                copy = nl;
                return true;
            }
            bool systemType = t.Namespace != null && t.Namespace.StartsWith("System", StringComparison.Ordinal);
            // The copy is built from the value's runtime type, so a subclass stored in a field
            // declared as its base stays that subclass. Unity, without SerializeReference,
            // serializes by the declared field type and drops the subclass's own data.
            if (t.IsSerializable && !systemType && !t.IsAbstract)
            {
                object n = t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null
                    ? Activator.CreateInstance(t, true)
                    : System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(t);
                CopyFields(value, n, map, depth + 1);
                copy = n;
                return true;
            }
            // Not serializable in Unity: the copy keeps its own initial value.
            return false;
        }
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> m_Components = new List<Component>();
        internal Transform m_Transform;
        internal bool m_ActiveSelf = true;
        internal string m_Tag = "Untagged";
        internal int m_Layer;
        internal bool m_Template;
        internal bool m_Deferred;
        internal bool m_DontDestroy;

        public GameObject() : this("New Game Object")
        {
        }

        public GameObject(string name)
        {
            m_Name = name;
            CreateTransform(new Transform());
            Engine.Register(this);
        }

        public GameObject(string name, params Type[] components) : this(name)
        {
            foreach (Type t in components)
            {
                AddComponent(t);
            }
        }

        /// <summary>A template object: not in any scene, its life cycle does not run (prefabs, Instantiate copies).</summary>
        internal GameObject(string name, bool template)
        {
            m_Name = name;
            m_Template = template;
            CreateTransform(new Transform());
        }

        private void CreateTransform(Transform t)
        {
            t.m_GameObject = this;
            m_Transform = t;
            m_Components.Add(t);
        }

        public Transform transform => m_Transform;

        public GameObject gameObject => this;

        public string tag
        {
            get => m_Tag;
            // Any string is stored as the tag. Unity throws for a tag that is not defined in the
            // project's tag list.
            set => m_Tag = value;
        }

        public int layer
        {
            get => m_Layer;
            // Any int is stored as the layer. Unity accepts only layers 0 to 31 and logs an error
            // for other values.
            set => m_Layer = value;
        }

        public bool activeSelf => m_ActiveSelf;

        public bool activeInHierarchy
        {
            get
            {
                for (Transform t = m_Transform; t != null; t = t.m_Parent)
                {
                    if (!t.m_GameObject.m_ActiveSelf)
                    {
                        return false;
                    }
                }
                return true;
            }
        }

        public void SetActive(bool value)
        {
            if (m_ActiveSelf == value)
            {
                return;
            }
            m_ActiveSelf = value;
            Engine.RefreshTree(this);
        }

        public bool CompareTag(string tag) => m_Tag == tag;

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type componentType)
        {
            Component c = AddComponentInternal(componentType);
            if (c is MonoBehaviour mb)
            {
                Engine.Refresh(mb);
            }
            return c;
        }

        /// <summary>Adds a component (and those it requires) without running its life cycle.</summary>
        internal Component AddComponentInternal(Type type)
        {
            if (type == typeof(Transform))
            {
                return m_Transform;
            }
            if (type == typeof(RectTransform))
            {
                return MakeRectTransform();
            }
            foreach (RequireComponent req in type.GetCustomAttributes(typeof(RequireComponent), true))
            {
                foreach (Type needed in new[] { req.m_Type0, req.m_Type1, req.m_Type2 })
                {
                    if (needed != null && !needed.IsAbstract && needed != type && GetComponent(needed) == null)
                    {
                        AddComponentInternal(needed);
                    }
                }
            }
            var c = (Component)Activator.CreateInstance(type, true);
            c.m_GameObject = this;
            m_Components.Add(c);
            if (c is MonoBehaviour mb && !m_Template)
            {
                Engine.Behaviours.Add(mb);
            }
            return c;
        }

        /// <summary>Unity's UI objects carry a RectTransform in place of the Transform.</summary>
        private RectTransform MakeRectTransform()
        {
            if (m_Transform is RectTransform existing)
            {
                return existing;
            }
            Transform old = m_Transform;
            var rt = new RectTransform
            {
                m_GameObject = this,
                m_LocalPosition = old.m_LocalPosition,
                m_LocalRotation = old.m_LocalRotation,
                m_LocalScale = old.m_LocalScale,
                m_Parent = old.m_Parent
            };
            rt.m_Children.AddRange(old.m_Children);
            foreach (Transform child in rt.m_Children)
            {
                child.m_Parent = rt;
            }
            if (old.m_Parent != null)
            {
                int index = old.m_Parent.m_Children.IndexOf(old);
                old.m_Parent.m_Children[index] = rt;
            }
            m_Components[m_Components.IndexOf(old)] = rt;
            m_Transform = rt;
            old.m_Destroyed = true;
            return rt;
        }

        public T GetComponent<T>()
        {
            foreach (Component c in m_Components)
            {
                if (c is T t)
                {
                    return t;
                }
            }
            return default;
        }

        public Component GetComponent(Type type)
        {
            foreach (Component c in m_Components)
            {
                if (type.IsInstanceOfType(c))
                {
                    return c;
                }
            }
            return null;
        }

        public bool TryGetComponent<T>(out T component)
        {
            component = GetComponent<T>();
            return component != null;
        }

        public T[] GetComponents<T>() => m_Components.OfType<T>().ToArray();

        public T GetComponentInChildren<T>(bool includeInactive = false)
        {
            if (!includeInactive && !activeInHierarchy)
            {
                return default;
            }
            T found = GetComponent<T>();
            if (found != null)
            {
                return found;
            }
            foreach (Transform child in m_Transform.m_Children)
            {
                if (!includeInactive && !child.m_GameObject.m_ActiveSelf)
                {
                    continue;
                }
                found = child.m_GameObject.GetComponentInChildren<T>(includeInactive);
                if (found != null)
                {
                    return found;
                }
            }
            return default;
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            var result = new List<T>();
            if (includeInactive || activeInHierarchy)
            {
                CollectInChildren(result, includeInactive);
            }
            return result.ToArray();
        }

        private void CollectInChildren<T>(List<T> result, bool includeInactive)
        {
            result.AddRange(m_Components.OfType<T>());
            foreach (Transform child in m_Transform.m_Children)
            {
                if (includeInactive || child.m_GameObject.m_ActiveSelf)
                {
                    child.m_GameObject.CollectInChildren(result, includeInactive);
                }
            }
        }

        public T GetComponentInParent<T>(bool includeInactive = false)
        {
            for (Transform t = m_Transform; t != null; t = t.m_Parent)
            {
                GameObject go = t.m_GameObject;
                if (!includeInactive && !go.activeInHierarchy)
                {
                    continue;
                }
                T found = go.GetComponent<T>();
                if (found != null)
                {
                    return found;
                }
            }
            return default;
        }

        public T[] GetComponentsInParent<T>(bool includeInactive = false)
        {
            var result = new List<T>();
            for (Transform t = m_Transform; t != null; t = t.m_Parent)
            {
                if (includeInactive || t.m_GameObject.activeInHierarchy)
                {
                    result.AddRange(t.m_GameObject.m_Components.OfType<T>());
                }
            }
            return result.ToArray();
        }

        /// <summary>An active object by name; a name with '/' is a path from a root object.</summary>
        public static GameObject Find(string name)
        {
            if (name.Contains('/'))
            {
                string path = name.TrimStart('/');
                int slash = path.IndexOf('/');
                string first = slash < 0 ? path : path.Substring(0, slash);
                foreach (GameObject go in Engine.Objects)
                {
                    if (go.m_Destroyed || go.m_Transform.m_Parent != null || go.m_Name != first || !go.m_ActiveSelf)
                    {
                        continue;
                    }
                    Transform found = slash < 0 ? go.m_Transform : go.m_Transform.Find(path.Substring(slash + 1));
                    if (found != null && found.m_GameObject.activeInHierarchy)
                    {
                        return found.m_GameObject;
                    }
                }
                return null;
            }
            foreach (GameObject go in Engine.Objects)
            {
                if (!go.m_Destroyed && go.m_Name == name && go.activeInHierarchy)
                {
                    return go;
                }
            }
            return null;
        }

        public static GameObject FindGameObjectWithTag(string tag)
        {
            // A tag that no object carries gives null here. Unity throws for a tag that is not
            // defined, and gives null only for a defined tag with no active object.
            foreach (GameObject go in Engine.Objects)
            {
                if (!go.m_Destroyed && go.m_Tag == tag && go.activeInHierarchy)
                {
                    return go;
                }
            }
            return null;
        }

        /// <summary>
        /// An unknown tag gives an empty array here, where Unity throws for a tag that is not
        /// defined.
        /// </summary>
        public static GameObject[] FindGameObjectsWithTag(string tag)
            => Engine.Objects.Where(go => !go.m_Destroyed && go.m_Tag == tag && go.activeInHierarchy).ToArray();
    }

    public class Component : Object
    {
        internal GameObject m_GameObject;

        public GameObject gameObject => m_GameObject;

        public Transform transform => m_GameObject?.m_Transform;

        internal override string GetName() => m_GameObject != null ? m_GameObject.m_Name : m_Name;

        internal override void SetName(string value)
        {
            if (m_GameObject != null)
            {
                m_GameObject.m_Name = value;
            }
            else
            {
                m_Name = value;
            }
        }

        public string tag
        {
            get => m_GameObject.tag;
            set => m_GameObject.tag = value;
        }

        public bool CompareTag(string tag) => m_GameObject.CompareTag(tag);

        public T GetComponent<T>() => m_GameObject.GetComponent<T>();

        public Component GetComponent(Type type) => m_GameObject.GetComponent(type);

        public bool TryGetComponent<T>(out T component) => m_GameObject.TryGetComponent(out component);

        public T[] GetComponents<T>() => m_GameObject.GetComponents<T>();

        public T GetComponentInChildren<T>(bool includeInactive = false) => m_GameObject.GetComponentInChildren<T>(includeInactive);

        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => m_GameObject.GetComponentsInChildren<T>(includeInactive);

        public T GetComponentInParent<T>(bool includeInactive = false) => m_GameObject.GetComponentInParent<T>(includeInactive);

        public T[] GetComponentsInParent<T>(bool includeInactive = false) => m_GameObject.GetComponentsInParent<T>(includeInactive);
    }

    /// <summary>Position, rotation and scale in a hierarchy; world values are worked out through the parents.</summary>
    public class Transform : Component, IEnumerable
    {
        internal Vector3 m_LocalPosition = Vector3.zero;
        internal Quaternion m_LocalRotation = Quaternion.identity;
        internal Vector3 m_LocalScale = Vector3.one;
        internal Transform m_Parent;
        internal readonly List<Transform> m_Children = new List<Transform>();

        internal Transform()
        {
        }

        public Vector3 localPosition
        {
            get => m_LocalPosition;
            set => m_LocalPosition = value;
        }

        public Quaternion localRotation
        {
            get => m_LocalRotation;
            set => m_LocalRotation = value;
        }

        public Vector3 localScale
        {
            get => m_LocalScale;
            set => m_LocalScale = value;
        }

        public Vector3 position
        {
            get => m_Parent == null ? m_LocalPosition : m_Parent.TransformPoint(m_LocalPosition);
            set => m_LocalPosition = m_Parent == null ? value : m_Parent.InverseTransformPoint(value);
        }

        public Quaternion rotation
        {
            get => m_Parent == null ? m_LocalRotation : m_Parent.rotation * m_LocalRotation;
            set => m_LocalRotation = m_Parent == null ? value : Quaternion.Inverse(m_Parent.rotation) * value;
        }

        public Vector3 eulerAngles
        {
            get => rotation.eulerAngles;
            set => rotation = Quaternion.Euler(value);
        }

        public Vector3 lossyScale
        {
            get
            {
                Vector3 s = m_LocalScale;
                for (Transform p = m_Parent; p != null; p = p.m_Parent)
                {
                    s = Vector3.Scale(s, p.m_LocalScale);
                }
                return s;
            }
        }

        public Vector3 forward
        {
            get => rotation * Vector3.forward;
            set => rotation = Quaternion.LookRotation(value);
        }

        public Transform parent
        {
            get => m_Parent;
            set => SetParent(value, true);
        }

        public Transform root
        {
            get
            {
                Transform t = this;
                while (t.m_Parent != null)
                {
                    t = t.m_Parent;
                }
                return t;
            }
        }

        public Transform GetChild(int index) => m_Children[index];

        /// <summary>
        /// A root transform always reports index 0 here. Unity gives its position among the scene's
        /// root objects.
        /// </summary>
        public int GetSiblingIndex() => m_Parent == null ? 0 : m_Parent.m_Children.IndexOf(this);

        public void SetSiblingIndex(int index)
        {
            // Reordering a root transform does nothing here. Unity moves it among the scene's root
            // objects.
            if (m_Parent == null)
            {
                return;
            }
            List<Transform> siblings = m_Parent.m_Children;
            siblings.Remove(this);
            siblings.Insert(Math.Clamp(index, 0, siblings.Count), this);
        }

        /// <summary>A descendant by path of child names ("A/B"), inactive ones included.</summary>
        public Transform Find(string n)
        {
            Transform current = this;
            foreach (string part in n.Split('/'))
            {
                if (part.Length == 0)
                {
                    continue;
                }
                Transform next = null;
                foreach (Transform child in current.m_Children)
                {
                    if (child.m_GameObject.m_Name == part)
                    {
                        next = child;
                        break;
                    }
                }
                if (next == null)
                {
                    return null;
                }
                current = next;
            }
            return current;
        }

        public void SetParent(Transform p) => SetParent(p, true);

        public void SetParent(Transform p, bool worldPositionStays)
        {
            if (p == m_Parent)
            {
                return;
            }
            for (Transform a = p; a != null; a = a.m_Parent)
            {
                if (a == this)
                {
                    Debug.LogError("Cannot make a transform a child of itself.");
                    return;
                }
            }
            GameObject go = m_GameObject;
            bool wasActive = go.activeInHierarchy;
            bool keptScene = root.m_GameObject.m_DontDestroy;
            Vector3 worldPos = position;
            Quaternion worldRot = rotation;
            Vector3 worldScale = lossyScale;

            m_Parent?.m_Children.Remove(this);
            m_Parent = p;
            p?.m_Children.Add(this);

            if (worldPositionStays)
            {
                position = worldPos;
                rotation = worldRot;
                Vector3 ps = p == null ? Vector3.one : p.lossyScale;
                m_LocalScale = new Vector3(Div(worldScale.x, ps.x), Div(worldScale.y, ps.y), Div(worldScale.z, ps.z));
            }
            // An object takes the scene of its new parent; one made a root stays in the scene it was in.
            go.m_DontDestroy = p == null && keptScene;
            if (wasActive != go.activeInHierarchy && !go.m_Template)
            {
                Engine.RefreshTree(go);
            }
        }

        private static float Div(float a, float b) => Math.Abs(b) < 1e-8f ? a : a / b;

        public Vector3 TransformPoint(Vector3 p)
        {
            Vector3 local = m_LocalPosition + m_LocalRotation * Vector3.Scale(m_LocalScale, p);
            return m_Parent == null ? local : m_Parent.TransformPoint(local);
        }

        public Vector3 InverseTransformPoint(Vector3 p)
        {
            Vector3 local = m_Parent == null ? p : m_Parent.InverseTransformPoint(p);
            Vector3 v = Quaternion.Inverse(m_LocalRotation) * (local - m_LocalPosition);
            return new Vector3(Div(v.x, m_LocalScale.x), Div(v.y, m_LocalScale.y), Div(v.z, m_LocalScale.z));
        }

        public void LookAt(Transform target) => LookAt(target, Vector3.up);

        /// <summary>As the engine does, a missing target leaves the rotation as it is.</summary>
        public void LookAt(Transform target, Vector3 worldUp)
        {
            if (target != null)
            {
                LookAt(target.position, worldUp);
            }
        }

        public void LookAt(Vector3 worldPosition) => LookAt(worldPosition, Vector3.up);

        public void LookAt(Vector3 worldPosition, Vector3 worldUp)
        {
            Vector3 dir = worldPosition - position;
            if (dir.sqrMagnitude > 1e-10f)
            {
                rotation = Quaternion.LookRotation(dir, worldUp);
            }
        }

        public void Rotate(Vector3 eulers) => m_LocalRotation = m_LocalRotation * Quaternion.Euler(eulers);

        public void Rotate(float xAngle, float yAngle, float zAngle) => Rotate(new Vector3(xAngle, yAngle, zAngle));

        public IEnumerator GetEnumerator() => m_Children.ToArray().GetEnumerator();
    }

    /// <summary>The transform of a UI object (AddComponent&lt;RectTransform&gt; or [RequireComponent] swaps it in).</summary>
    public class RectTransform : Transform
    {
    }

    public class Behaviour : Component
    {
        internal bool m_Enabled = true;

        public bool enabled
        {
            get => m_Enabled;
            set
            {
                if (m_Enabled == value)
                {
                    return;
                }
                m_Enabled = value;
                if (this is MonoBehaviour mb)
                {
                    Engine.Refresh(mb);
                }
            }
        }

        public bool isActiveAndEnabled => m_Enabled && m_GameObject != null && !m_GameObject.m_Template && m_GameObject.activeInHierarchy;
    }

    public class YieldInstruction
    {
    }

    /// <summary>A wait that holds a coroutine while keepWaiting is true (checked once a frame).</summary>
    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }

        public object Current => null;

        public bool MoveNext() => keepWaiting;

        public virtual void Reset()
        {
        }
    }

    /// <summary>A running coroutine: a stack of iterators (nested ones on top) and what the top one waits for.</summary>
    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour m_Owner;
        internal string m_MethodName;
        internal IEnumerator m_Root;
        internal readonly Stack<IEnumerator> m_Stack = new Stack<IEnumerator>();
        internal object m_Wait;
        internal int m_WaitFrame;
        internal float m_WaitUntil;
        internal bool m_Done;

        internal Coroutine()
        {
        }
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool m_Awoken;
        internal bool m_EnableCalled;
        internal bool m_Started;
        private Engine.LifeCycle _life;

        internal Engine.LifeCycle m_Life => _life ??= Engine.GetLifeCycle(GetType());

        public Coroutine StartCoroutine(IEnumerator routine) => Begin(routine, null);

        public Coroutine StartCoroutine(string methodName, object value = null)
        {
            MethodInfo m = null;
            for (Type t = GetType(); t != null && m == null; t = t.BaseType)
            {
                m = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .FirstOrDefault(x => x.Name == methodName && x.GetParameters().Length <= 1 && typeof(IEnumerator).IsAssignableFrom(x.ReturnType));
            }
            if (m == null)
            {
                Debug.LogError("Coroutine '" + methodName + "' couldn't be started!");
                return null;
            }
            if (!CanStart())
            {
                return null;
            }
            object[] args = m.GetParameters().Length == 1 ? new[] { value } : null;
            IEnumerator routine;
            try
            {
                routine = (IEnumerator)m.Invoke(this, args);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException ?? e);
                return null;
            }
            return Begin(routine, methodName);
        }

        private bool CanStart()
        {
            if (m_GameObject == null || m_GameObject.m_Template || !m_GameObject.activeInHierarchy || m_Destroyed)
            {
                Debug.LogError("Coroutine couldn't be started because the game object '" + name + "' is inactive!");
                return false;
            }
            return true;
        }

        private Coroutine Begin(IEnumerator routine, string methodName)
        {
            if (routine == null)
            {
                throw new NullReferenceException("routine is null");
            }
            if (!CanStart())
            {
                return null;
            }
            var co = new Coroutine { m_Owner = this, m_MethodName = methodName, m_Root = routine };
            co.m_Stack.Push(routine);
            Engine.Coroutines.Add(co);
            Engine.Advance(co);
            return co;
        }

        public void StopCoroutine(string methodName)
        {
            foreach (Coroutine co in Engine.Coroutines)
            {
                if (co.m_Owner == (object)this && co.m_MethodName == methodName)
                {
                    co.m_Done = true;
                }
            }
        }

        public void StopCoroutine(IEnumerator routine)
        {
            foreach (Coroutine co in Engine.Coroutines)
            {
                if (co.m_Owner == (object)this && ReferenceEquals(co.m_Root, routine))
                {
                    co.m_Done = true;
                }
            }
        }

        public void StopCoroutine(Coroutine routine)
        {
            if (routine != null && routine.m_Owner == (object)this)
            {
                routine.m_Done = true;
            }
        }

        public void StopAllCoroutines()
        {
            foreach (Coroutine co in Engine.Coroutines)
            {
                if (co.m_Owner == (object)this)
                {
                    co.m_Done = true;
                }
            }
        }

        public void Invoke(string methodName, float time) => InvokeRepeating(methodName, time, 0f);

        public void InvokeRepeating(string methodName, float time, float repeatRate)
        {
            Engine.Invokes.Add(new Engine.InvokeEntry { Owner = this, Method = methodName, Time = Time.time + time, Repeat = repeatRate });
        }

        public void CancelInvoke()
        {
            foreach (Engine.InvokeEntry e in Engine.Invokes)
            {
                if (e.Owner == (object)this)
                {
                    e.Cancelled = true;
                }
            }
        }

        public void CancelInvoke(string methodName)
        {
            foreach (Engine.InvokeEntry e in Engine.Invokes)
            {
                if (e.Owner == (object)this && e.Method == methodName)
                {
                    e.Cancelled = true;
                }
            }
        }
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float m_Seconds;

        public WaitForSeconds(float seconds)
        {
            m_Seconds = seconds;
        }
    }

    /// <summary>Waits unscaled game time (Time.timeScale does not stretch it).</summary>
    public class WaitForSecondsRealtime : CustomYieldInstruction
    {
        private readonly float _until;

        public WaitForSecondsRealtime(float time)
        {
            _until = Time.unscaledTime + time;
        }

        public override bool keepWaiting => Time.unscaledTime + 1e-5f < _until;
    }

    public sealed class WaitUntil : CustomYieldInstruction
    {
        private readonly Func<bool> _predicate;

        public WaitUntil(Func<bool> predicate)
        {
            _predicate = predicate;
        }

        public override bool keepWaiting => !_predicate();
    }

    public sealed class WaitForEndOfFrame : YieldInstruction
    {
    }

    public sealed class WaitForFixedUpdate : YieldInstruction
    {
    }

    /// <summary>A scene load in progress; done once the scene is built (at the start of the next frame).</summary>
    public class AsyncOperation : YieldInstruction
    {
        public bool isDone { get; internal set; }

        public float progress { get; internal set; }
    }

    public class ScriptableObject : Object
    {
    }

    /// <summary>Game time, advanced by Engine.Step by Engine.FrameTime times timeScale.</summary>
    public static class Time
    {
        // Kept in double so that long runs do not drift.
        private static double _time;
        private static double _unscaledTime;

        public static float time => (float)_time;

        public static float deltaTime { get; internal set; }

        /// <summary>
        /// Grows by Engine.FrameTime each Step, apart from the wall clock. In Unity it is real
        /// elapsed time.
        /// </summary>
        public static float unscaledTime => (float)_unscaledTime;

        public static float unscaledDeltaTime { get; internal set; }

        public static float timeScale { get; set; } = 1f;

        public static int frameCount { get; internal set; }

        internal static void Advance(double scaled, double unscaled)
        {
            _time += scaled;
            _unscaledTime += unscaled;
        }

        internal static void ResetClock()
        {
            _time = 0;
            _unscaledTime = 0;
        }
    }

    public class TextAsset : Object
    {
        private readonly string _text;

        public TextAsset(string text)
        {
            _text = text ?? string.Empty;
        }

        public string text => _text;

        public override string ToString() => _text;
    }

    /// <summary>
    /// Loads from Resources.Root: a prefab is a description file &lt;path&gt;.json (an inactive template, cached per
    /// path), a TextAsset is a text file, any other asset type (art) is a blank placeholder. Paths match regardless of case.
    /// </summary>
    public static class Resources
    {
        private static string _root;
        private static readonly Dictionary<string, Object> Cache = new Dictionary<string, Object>(StringComparer.OrdinalIgnoreCase);
        private static Dictionary<string, string> _index;
        private static readonly Dictionary<string, Type> TypeCache = new Dictionary<string, Type>();
        private static readonly string[] TextExtensions = { ".json", ".txt", ".bytes", ".csv", ".xml" };

        public static string Root
        {
            get => _root ??= Path.Combine(AppContext.BaseDirectory, "Resources");
            set
            {
                _root = value;
                ClearCache();
            }
        }

        internal static void ClearCache()
        {
            Cache.Clear();
            _index = null;
        }

        public static T Load<T>(string path) where T : Object => Load(path, typeof(T)) as T;

        public static Object Load(string path) => Load(path, typeof(Object));

        public static Object Load(string path, Type type)
        {
            path = Normalize(path);
            // Load(path) and Load(path, typeof(Object)) look only for a prefab description, so a
            // text file at that path is not found this way. Unity returns whatever asset sits at
            // the path.
            bool wantsPrefab = type == typeof(Object) || type == typeof(GameObject) || typeof(Component).IsAssignableFrom(type);
            string kind = wantsPrefab ? "prefab" : type.FullName;
            if (!Cache.TryGetValue(kind + ":" + path, out Object asset))
            {
                asset = LoadAsset(path, type, wantsPrefab, kind);
            }
            if (asset is GameObject go && typeof(Component).IsAssignableFrom(type))
            {
                return go.GetComponent(type);
            }
            return asset != null && type.IsInstanceOfType(asset) ? asset : null;
        }

        public static T[] LoadAll<T>(string path) where T : Object
        {
            string folder = FindFolder(Normalize(path));
            if (folder == null)
            {
                return new T[0];
            }
            var result = new List<T>();
            foreach (string file in Directory.GetFiles(folder, "*", SearchOption.AllDirectories).OrderBy(f => f, StringComparer.Ordinal))
            {
                string rel = Path.GetRelativePath(Root, file).Replace('\\', '/');
                string assetPath = rel.Substring(0, rel.Length - Path.GetExtension(rel).Length);
                T asset = Load<T>(assetPath);
                if (asset != null && !result.Contains(asset))
                {
                    result.Add(asset);
                }
            }
            return result.ToArray();
        }

        private static string Normalize(string path) => path.Replace('\\', '/').Trim().Trim('/');

        private static Object LoadAsset(string path, Type type, bool wantsPrefab, string kind)
        {
            string key = kind + ":" + path;
            if (wantsPrefab)
            {
                string file = FindFile(path, ".json");
                if (file == null)
                {
                    Console.Error.WriteLine("Resources.Load: no prefab description at " + path);
                    Cache[key] = null;
                    return null;
                }
                return LoadPrefab(file, key);
            }
            Object asset;
            if (type == typeof(TextAsset))
            {
                string file = TextExtensions.Select(e => FindFile(path, e)).FirstOrDefault(f => f != null);
                if (file == null)
                {
                    Cache[key] = null;
                    return null;
                }
                asset = new TextAsset(File.ReadAllText(file));
            }
            else if (!type.IsAbstract && typeof(Object).IsAssignableFrom(type))
            {
                // Any other concrete Object type gives a fresh blank instance, cached under the
                // path, even when no file exists there. Unity returns null for a missing asset.
                asset = (Object)Activator.CreateInstance(type, true);
            }
            else
            {
                return null;
            }
            asset.m_Name = path.Substring(path.LastIndexOf('/') + 1);
            Cache[key] = asset;
            return asset;
        }

        private static string FindFile(string path, string extension)
        {
            string direct = Path.Combine(Root, path + extension);
            if (File.Exists(direct))
            {
                return direct;
            }
            BuildIndex();
            return _index.TryGetValue(path + extension, out string file) ? file : null;
        }

        private static string FindFolder(string path)
        {
            string direct = Path.Combine(Root, path);
            if (Directory.Exists(direct))
            {
                return direct;
            }
            BuildIndex();
            return _index.TryGetValue(path + "/", out string dir) ? dir : null;
        }

        private static void BuildIndex()
        {
            if (_index != null)
            {
                return;
            }
            _index = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            if (!Directory.Exists(Root))
            {
                return;
            }
            foreach (string file in Directory.GetFiles(Root, "*", SearchOption.AllDirectories))
            {
                _index[Path.GetRelativePath(Root, file).Replace('\\', '/')] = file;
            }
            foreach (string dir in Directory.GetDirectories(Root, "*", SearchOption.AllDirectories))
            {
                _index[Path.GetRelativePath(Root, dir).Replace('\\', '/') + "/"] = dir;
            }
        }

        // ---- prefab descriptions ----

        private static GameObject LoadPrefab(string file, string key)
        {
            JObject description = JObject.Parse(File.ReadAllText(file));
            var late = new List<Action>();
            var root = new GameObject(description.Value<string>("name") ?? Path.GetFileNameWithoutExtension(file), true);
            Cache[key] = root;
            Fill(root, description, root, late);
            foreach (Action a in late)
            {
                a();
            }
            return root;
        }

        private static void Fill(GameObject go, JObject d, GameObject root, List<Action> late)
        {
            go.m_Tag = d.Value<string>("tag") ?? "Untagged";
            go.m_Layer = d.Value<int?>("layer") ?? 0;
            go.m_ActiveSelf = d.Value<bool?>("active") ?? true;
            var autoAdded = new List<Component>();
            if (d["components"] is JArray components)
            {
                foreach (JObject c in components.OfType<JObject>())
                {
                    string typeName = c.Value<string>("type");
                    Type type = FindType(typeName);
                    if (type == null || !typeof(Component).IsAssignableFrom(type))
                    {
                        Console.Error.WriteLine("Resources: unknown component type '" + typeName + "' in " + root.m_Name);
                        continue;
                    }
                    Component comp = autoAdded.FirstOrDefault(a => a.GetType() == type);
                    if (comp != null)
                    {
                        autoAdded.Remove(comp);
                    }
                    else
                    {
                        int before = go.m_Components.Count;
                        comp = go.AddComponentInternal(type);
                        autoAdded.AddRange(go.m_Components.Skip(before).Where(x => x != comp));
                    }
                    if (c["fields"] is JObject fields)
                    {
                        foreach (JProperty p in fields.Properties())
                        {
                            SetMember(comp, p.Name, p.Value, root, late);
                        }
                    }
                    if (c.Value<string>("onClick") is string call && comp is UI.Button button)
                    {
                        // "Type.Method": the button calls that method of the prefab's component of that type.
                        string[] parts = call.Split('.');
                        late.Add(() => button.onClick.AddPersistentListener(root.GetComponentsInChildren<Component>(true).First(x => x.GetType() == FindType(parts[0])), parts[1]));
                    }
                }
            }
            if (d["children"] is JArray children)
            {
                foreach (JObject child in children.OfType<JObject>())
                {
                    var childGo = new GameObject(child.Value<string>("name") ?? "GameObject", true);
                    childGo.m_Transform.m_Parent = go.m_Transform;
                    go.m_Transform.m_Children.Add(childGo.m_Transform);
                    Fill(childGo, child, root, late);
                }
            }
        }

        private static Type FindType(string name)
        {
            if (name == null)
            {
                return null;
            }
            if (TypeCache.TryGetValue(name, out Type type))
            {
                return type;
            }
            Assembly[] assemblies = AppDomain.CurrentDomain.GetAssemblies();
            type = assemblies.Select(a => a.GetType(name, false)).FirstOrDefault(t => t != null)
                ?? assemblies.SelectMany(SafeTypes).FirstOrDefault(t => t.Name == name && typeof(Component).IsAssignableFrom(t));
            TypeCache[name] = type;
            return type;
        }

        private static IEnumerable<Type> SafeTypes(Assembly a)
        {
            try
            {
                return a.GetTypes();
            }
            catch (ReflectionTypeLoadException e)
            {
                return e.Types.Where(t => t != null);
            }
        }

        /// <summary>
        /// Sets a field or property by name. A string for an object reference is "path:Child/Sub" (within the prefab,
        /// "path:" for its root) or a Resources path (another prefab, or art).
        /// </summary>
        private static void SetMember(Component comp, string name, JToken value, GameObject root, List<Action> late)
        {
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
            FieldInfo field = null;
            PropertyInfo property = null;
            for (Type t = comp.GetType(); t != null && field == null && property == null; t = t.BaseType)
            {
                field = t.GetField(name, flags | BindingFlags.DeclaredOnly);
                if (field == null)
                {
                    property = t.GetProperty(name, flags | BindingFlags.DeclaredOnly);
                    if (property != null && property.GetSetMethod(true) == null)
                    {
                        property = null;
                    }
                }
            }
            if (field == null && property == null)
            {
                Console.Error.WriteLine("Resources: " + comp.GetType().Name + " has no member '" + name + "' (" + root.m_Name + ")");
                return;
            }
            Type memberType = field?.FieldType ?? property.PropertyType;
            Action<object> set = v =>
            {
                if (field != null)
                {
                    field.SetValue(comp, v);
                }
                else
                {
                    property.SetValue(comp, v);
                }
            };
            if (HoldsObjects(memberType))
            {
                late.Add(() => set(Convert(value, memberType, root)));
            }
            else
            {
                set(value.ToObject(memberType));
            }
        }

        private static bool HoldsObjects(Type type)
        {
            Type element = type.IsArray ? type.GetElementType()
                : type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>) ? type.GetGenericArguments()[0]
                : type;
            return typeof(Object).IsAssignableFrom(element);
        }

        private static object Convert(JToken value, Type type, GameObject root)
        {
            if (value == null || value.Type == JTokenType.Null)
            {
                return null;
            }
            if (type.IsArray)
            {
                Type element = type.GetElementType();
                object[] items = value.Select(v => Convert(v, element, root)).ToArray();
                Array array = Array.CreateInstance(element, items.Length);
                Array.Copy(items, array, items.Length);
                return array;
            }
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                var list = (IList)Activator.CreateInstance(type);
                foreach (JToken v in value)
                {
                    list.Add(Convert(v, type.GetGenericArguments()[0], root));
                }
                return list;
            }
            string reference = value.Value<string>();
            Object target;
            if (reference.StartsWith("path:", StringComparison.Ordinal))
            {
                Transform t = root.m_Transform.Find(reference.Substring(5));
                target = t == null ? null : (Object)t.m_GameObject;
            }
            else
            {
                target = Load(reference, typeof(GameObject) == type || typeof(Component).IsAssignableFrom(type) ? typeof(GameObject) : type);
            }
            if (target is GameObject go && type != typeof(GameObject) && type != typeof(Object))
            {
                return go.GetComponent(type);
            }
            return target;
        }
    }

    /// <summary>Writes each message as a line on standard output.</summary>
    public static class Debug
    {
        public static void Log(object message) => Write(message, LogType.Log);

        public static void LogWarning(object message) => Write(message, LogType.Warning);

        public static void LogError(object message) => Write(message, LogType.Error);

        public static void LogException(Exception exception)
        {
            Console.Error.WriteLine(exception);
            Write(exception.GetType().Name + ": " + exception.Message, LogType.Exception, exception.StackTrace);
        }

        /// <summary>
        /// Listeners get an empty stack trace for Log, LogWarning and LogError, and only
        /// LogException passes one. Unity normally passes the caller's stack trace for these
        /// messages too.
        /// </summary>
        private static void Write(object message, LogType type, string stackTrace = "")
        {
            string text = message?.ToString() ?? "Null";
            Console.Out.WriteLine(text);
            Application.RaiseLog(text, stackTrace ?? string.Empty, type);
        }
    }

    /// <summary>Preferences kept in a JSON file (FilePath: env PLAYERPREFS_FILE, else playerprefs.json in the current dir).</summary>
    public static class PlayerPrefs
    {
        private static string _filePath;
        private static Dictionary<string, JToken> _values;

        public static string FilePath
        {
            get => _filePath ??= Environment.GetEnvironmentVariable("PLAYERPREFS_FILE") is string env && env.Length > 0
                ? env
                : Path.Combine(Directory.GetCurrentDirectory(), "playerprefs.json");
            set
            {
                _filePath = value;
                _values = null;
            }
        }

        private static Dictionary<string, JToken> Values
        {
            get
            {
                if (_values == null)
                {
                    _values = File.Exists(FilePath)
                        ? JsonConvert.DeserializeObject<Dictionary<string, JToken>>(File.ReadAllText(FilePath)) ?? new Dictionary<string, JToken>()
                        : new Dictionary<string, JToken>();
                }
                return _values;
            }
        }

        public static int GetInt(string key, int defaultValue = 0)
            => Values.TryGetValue(key, out JToken v) && v.Type == JTokenType.Integer ? v.Value<int>() : defaultValue;

        public static float GetFloat(string key, float defaultValue = 0f)
            => Values.TryGetValue(key, out JToken v) && v.Type == JTokenType.Float ? v.Value<float>() : defaultValue;

        public static string GetString(string key, string defaultValue = "")
            => Values.TryGetValue(key, out JToken v) && v.Type == JTokenType.String ? v.Value<string>() : defaultValue;

        public static void SetInt(string key, int value) => Set(key, new JValue(value));

        public static void SetFloat(string key, float value) => Set(key, new JValue((double)value));

        public static void SetString(string key, string value) => Set(key, new JValue(value ?? string.Empty));

        public static bool HasKey(string key) => Values.ContainsKey(key);

        public static void DeleteKey(string key)
        {
            if (Values.Remove(key))
            {
                Save();
            }
        }

        public static void Save()
        {
            string dir = Path.GetDirectoryName(Path.GetFullPath(FilePath));
            Directory.CreateDirectory(dir);
            File.WriteAllText(FilePath, JsonConvert.SerializeObject(Values, Formatting.Indented));
        }

        private static void Set(string key, JToken value)
        {
            Values[key] = value;
            // Every Set, and every DeleteKey that removes a key, writes the whole file at once.
            // Unity keeps changes in memory until Save is called or the player quits normally.
            Save();
        }
    }

    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);

        public static event LogCallback logMessageReceived;

        /// <summary>
        /// The value is only stored: Engine.Step moves the clock by FrameTime whatever it holds,
        /// while Unity paces its frames by it.
        /// </summary>
        public static int targetFrameRate { get; set; } = -1;

        /// <summary>
        /// The value is only stored, while in Unity it decides whether the player keeps running
        /// without focus.
        /// </summary>
        public static bool runInBackground { get; set; }

        /// <summary>The version of the running program (its entry assembly).</summary>
        public static string version
            => (Assembly.GetEntryAssembly() ?? typeof(Application).Assembly).GetName().Version?.ToString(3) ?? "1.0.0";

        /// <summary>The data files shipped with the program, read as plain files: the Resources folder of its output.</summary>
        public static string streamingAssetsPath => Resources.Root;

        /// <summary>Asks the host to end: sets Engine.QuitRequested.</summary>
        public static void Quit()
        {
            Engine.QuitRequested = true;
        }

        /// <summary>Prints the address that would be opened in the browser.</summary>
        public static void OpenURL(string url)
        {
            Console.Out.WriteLine("OpenURL: " + url);
        }

        [ThreadStatic]
        private static bool _raising;

        /// <summary>Tells the log listeners; a message logged by a listener itself is not passed on again.</summary>
        internal static void RaiseLog(string text, string stackTrace, LogType type)
        {
            if (_raising)
            {
                return;
            }
            _raising = true;
            try
            {
                logMessageReceived?.Invoke(text, stackTrace, type);
            }
            finally
            {
                _raising = false;
            }
        }
    }
}
