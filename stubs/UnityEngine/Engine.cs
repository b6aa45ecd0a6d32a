// Stand-in for Unity's player loop: the world of objects, the messages (Awake, OnEnable, Start,
// FixedUpdate, Update, LateUpdate, OnAnimatorIK, OnDisable, OnDestroy), coroutines, Invoke,
// Instantiate as a deep clone, end-of-frame Destroy and scene loading. Time advances by the
// simulated step only. The host drives it through UnityEngine.Host.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    /// <summary>
    /// Frame runs one simulated frame in a fixed order: input and time advance, pending scene work,
    /// Start for behaviours not yet started, as many fixed steps as the accumulated time allows
    /// (FixedUpdate, physics, then coroutines waiting on WaitForFixedUpdate), Update, due Invoke
    /// calls, most coroutine waits, OnAnimatorIK, LateUpdate, end-of-frame coroutines, and finally
    /// queued destroys and the pruning of destroyed entries. Static lists shared by every method
    /// hold the objects, components, coroutines, invocations and pending destroys. The loading flag
    /// holds back Awake and OnEnable while a scene is built or a prefab is cloned, so Activate runs
    /// only once the whole tree exists. Message methods are looked up by reflection once per type
    /// and then cached.
    /// </summary>
    internal static class Engine
    {
        internal static List<GameObject> objects = new List<GameObject>();
        internal static List<Component> components = new List<Component>();
        static List<Routine> routines = new List<Routine>();
        static List<Invocation> invocations = new List<Invocation>();
        static List<(Object obj, float time)> destroyQueue = new List<(Object, float)>();
        internal static bool loading;
        internal static bool inFixedStep;

        internal static void Clear()
        {
            foreach (var go in objects.ToArray())
                if (!go.m_Destroyed && go.transform.m_Parent == null) DestroyNow(go);
            objects.Clear();
            components.Clear();
            changed = true;
            routines.Clear();
            invocations.Clear();
            destroyQueue.Clear();
            loading = false;
        }

        internal static void Register(GameObject go) => objects.Add(go);

        internal static void RegisterComponent(Component c)
        {
            components.Add(c);
            changed = true;
        }

        // The components the loop calls (scripts with loop messages, built-ins with engine work),
        // the colliders and the bodies, kept until a component comes or goes.
        static bool changed = true;
        static Component[] looping, colliders, bodies;

        static void Refresh()
        {
            if (!changed) return;
            changed = false;
            looping = components.Where(c => c.EngineLoop || GetMessages(c.GetType()).loop).ToArray();
            colliders = components.Where(c => c is Collider).ToArray();
            bodies = components.Where(c => c is Rigidbody).ToArray();
        }

        internal static Component[] Colliders()
        {
            Refresh();
            return colliders;
        }

        internal static Component[] Bodies()
        {
            Refresh();
            return bodies;
        }

        internal static bool IsPrefab(GameObject go) => go.transform.root.gameObject.m_IsPrefab;

        internal static IEnumerable<GameObject> SceneObjects()
        {
            foreach (var go in objects.ToArray())
                if (!go.m_Destroyed && !IsPrefab(go)) yield return go;
        }

        internal static IEnumerable<Object> FindObjects(Type type, bool includeInactive)
        {
            if (type == typeof(GameObject))
            {
                foreach (var go in SceneObjects())
                    if (includeInactive || go.activeInHierarchy) yield return go;
                yield break;
            }
            foreach (var c in components.ToArray())
            {
                if (c.m_Destroyed || !type.IsInstanceOfType(c)) continue;
                var go = c.m_GameObject;
                if (IsPrefab(go) || (!includeInactive && !go.activeInHierarchy)) continue;
                yield return c;
            }
        }

        // ---- messages ----

        sealed class Messages
        {
            public MethodInfo awake, onEnable, start, fixedUpdate, update, lateUpdate, onDisable, onDestroy, onAnimatorIK;
            public MethodInfo onTriggerEnter, onTriggerStay, onTriggerExit, onCollisionEnter, onApplicationFocus;
            public bool loop;
        }

        static readonly Dictionary<Type, Messages> messageCache = new Dictionary<Type, Messages>();

        static Messages GetMessages(Type t)
        {
            if (messageCache.TryGetValue(t, out var m)) return m;
            m = new Messages();
            if (typeof(MonoBehaviour).IsAssignableFrom(t))
            {
                m.awake = Find(t, "Awake");
                m.onEnable = Find(t, "OnEnable");
                m.start = Find(t, "Start");
                m.fixedUpdate = Find(t, "FixedUpdate");
                m.update = Find(t, "Update");
                m.lateUpdate = Find(t, "LateUpdate");
                m.onDisable = Find(t, "OnDisable");
                m.onDestroy = Find(t, "OnDestroy");
                m.onAnimatorIK = Find(t, "OnAnimatorIK", typeof(int));
                m.onTriggerEnter = Find(t, "OnTriggerEnter", typeof(Collider));
                m.onTriggerStay = Find(t, "OnTriggerStay", typeof(Collider));
                m.onTriggerExit = Find(t, "OnTriggerExit", typeof(Collider));
                m.onCollisionEnter = Find(t, "OnCollisionEnter", typeof(Collision));
                m.onApplicationFocus = Find(t, "OnApplicationFocus", typeof(bool));
                m.loop = m.start != null || m.fixedUpdate != null || m.update != null || m.lateUpdate != null || m.onAnimatorIK != null;
            }
            messageCache[t] = m;
            return m;
        }

        static MethodInfo Find(Type t, string name, params Type[] args)
        {
            for (Type s = t; s != null && s != typeof(MonoBehaviour); s = s.BaseType)
            {
                var mi = s.GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, args, null);
                if (mi != null) return mi;
            }
            return null;
        }

        static void Call(Component c, MethodInfo m, params object[] args)
        {
            if (m == null) return;
            try
            {
                object r = m.Invoke(c, args.Length == 0 ? null : args);
                if (r is IEnumerator e && c is MonoBehaviour mb) StartCoroutine(mb, e);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException);
            }
        }

        internal static void SendTrigger(Component c, int kind, object arg)
        {
            var m = GetMessages(c.GetType());
            Call(c, kind == 0 ? m.onTriggerEnter : kind == 1 ? m.onTriggerStay : kind == 2 ? m.onTriggerExit : m.onCollisionEnter, arg);
        }

        internal static void SendApplicationFocus(bool focus)
        {
            foreach (var c in components.ToArray())
                if (Live(c)) Call(c, GetMessages(c.GetType()).onApplicationFocus, focus);
        }

        // Awake (once) and OnEnable for a component of an object that is active in the world.
        internal static void Activate(Component c)
        {
            if (loading || c.m_Destroyed || IsPrefab(c.m_GameObject) || !c.m_GameObject.activeInHierarchy) return;
            var m = GetMessages(c.GetType());
            if (!c.m_Awoken)
            {
                c.m_Awoken = true;
                c.EngineAwake();
                Call(c, m.awake);
                if (c.m_Destroyed || !c.m_GameObject.activeInHierarchy) return;
            }
            if (c is Behaviour b && b.m_Enabled && !b.m_OnEnableCalled)
            {
                b.m_OnEnableCalled = true;
                Call(c, m.onEnable);
            }
        }

        internal static void Deactivate(Component c, bool objectInactive)
        {
            if (c is Behaviour b && b.m_OnEnableCalled)
            {
                b.m_OnEnableCalled = false;
                Call(c, GetMessages(c.GetType()).onDisable);
            }
            if (objectInactive && c is MonoBehaviour mb) StopAllCoroutines(mb);
        }

        internal static void OnActiveChanged(GameObject go, bool active)
        {
            if (loading || IsPrefab(go)) return;
            foreach (var d in go.Descendants(true).ToArray())
            {
                if (active && !d.activeInHierarchy) continue;
                foreach (var c in d.m_Components.ToArray())
                {
                    if (active) Activate(c);
                    else Deactivate(c, true);
                }
            }
        }

        // ---- instantiate ----

        internal static Object Instantiate(Object original, Transform parent, bool worldStays, Vector3? position, Quaternion? rotation)
        {
            if (Object.IsNull(original)) throw new ArgumentException("The Object you want to instantiate is null.");
            GameObject src = original as GameObject ?? (original as Component)?.gameObject;
            if (src == null)
            {
                var copy = (Object)Activator.CreateInstance(original.GetType(), true);
                CopyFields(original, copy, new Dictionary<object, object>(ReferenceEqualityComparer.Instance));
                copy.name = original.name + "(Clone)";
                return copy;
            }

            var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            bool wasLoading = loading;
            loading = true;
            GameObject clone;
            try
            {
                clone = CloneTree(src, map);
                foreach (var pair in map.ToArray())
                    if (pair.Key is Component sc && !(sc is Transform))
                    {
                        CopyFields(sc, pair.Value, map);
                        ApplyDefaults(pair.Value);
                    }
                clone.name = src.name + "(Clone)";
                if (parent != null) clone.transform.SetParent(parent, worldStays);
                if (position.HasValue) clone.transform.position = position.Value;
                if (rotation.HasValue) clone.transform.rotation = rotation.Value;
            }
            finally
            {
                loading = wasLoading;
            }
            if (clone.activeInHierarchy) OnActiveChanged(clone, true);
            return (Object)map[original];
        }

        static GameObject CloneTree(GameObject src, Dictionary<object, object> map)
        {
            var go = new GameObject(src.name);
            go.m_ActiveSelf = src.m_ActiveSelf;
            go.m_Tag = src.m_Tag;
            go.m_Layer = src.m_Layer;
            go.isStatic = src.isStatic;
            if (src.transform is RectTransform) go.AddComponent<RectTransform>();
            var t = go.transform;
            t.m_LocalPosition = src.transform.m_LocalPosition;
            t.m_LocalRotation = src.transform.m_LocalRotation;
            t.m_LocalScale = src.transform.m_LocalScale;
            map[src] = go;
            map[src.transform] = t;
            if (src.transform is RectTransform) CopyFields(src.transform, t, map);
            foreach (var c in src.m_Components)
            {
                if (c is Transform || c.m_Destroyed) continue;
                var nc = (Component)Activator.CreateInstance(c.GetType(), true);
                nc.m_GameObject = go;
                go.m_Components.Add(nc);
                RegisterComponent(nc);
                map[c] = nc;
            }
            foreach (var child in src.transform.m_Children)
            {
                if (child.m_GameObject.m_Destroyed) continue;
                var cc = CloneTree(child.m_GameObject, map);
                cc.transform.m_Parent = t;
                t.m_Children.Add(cc.transform);
            }
            return go;
        }

        static readonly Dictionary<Type, FieldInfo[]> fieldCache = new Dictionary<Type, FieldInfo[]>();

        // The fields Unity would serialize: public or [SerializeField], not [NonSerialized], not static,
        // const or readonly. The engine's own types keep all their non-[NonSerialized] state.
        static FieldInfo[] SerializedFields(Type type)
        {
            if (fieldCache.TryGetValue(type, out var fs)) return fs;
            var list = new List<FieldInfo>();
            for (Type t = type; t != null && t != typeof(object); t = t.BaseType)
            {
                bool engineType = t.Assembly == typeof(Engine).Assembly;
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.IsNotSerialized || f.IsInitOnly || f.IsLiteral) continue;
                    if (!engineType && !f.IsPublic && f.GetCustomAttribute<SerializeField>() == null) continue;
                    list.Add(f);
                }
            }
            fs = list.ToArray();
            fieldCache[type] = fs;
            return fs;
        }

        static readonly object Skip = new object();

        static void CopyFields(object src, object dst, Dictionary<object, object> map, int depth = 0)
        {
            foreach (var f in SerializedFields(src.GetType()))
            {
                object v = CloneValue(f.GetValue(src), f.FieldType, map, depth);
                if (v != Skip) f.SetValue(dst, v);
            }
        }

        static bool Serializable(Type t)
        {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string)) return true;
            if (typeof(Object).IsAssignableFrom(t)) return true;
            if (t.IsArray) return t.GetArrayRank() == 1 && Serializable(t.GetElementType());
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return Serializable(t.GetGenericArguments()[0]);
            if (t.Assembly == typeof(object).Assembly) return t == typeof(decimal);
            if (typeof(Delegate).IsAssignableFrom(t) || t.IsInterface || t.IsAbstract || t.IsPointer) return false;
            if (t.Assembly == typeof(Engine).Assembly) return t.IsValueType || t.IsSerializable;
            return t.IsSerializable;
        }

        static object CloneValue(object v, Type declared, Dictionary<object, object> map, int depth)
        {
            if (!Serializable(declared)) return Skip;
            if (v == null) return null;
            if (v is Object o) return map.TryGetValue(o, out var m) ? m : o;
            Type t = v.GetType();
            if (t.IsPrimitive || t.IsEnum || v is string || v is decimal) return v;
            if (t.IsValueType && t.Assembly == typeof(Engine).Assembly) return v;
            if (depth > 10) return null;
            if (t.IsArray)
            {
                var a = (Array)v;
                var na = Array.CreateInstance(t.GetElementType(), a.Length);
                for (int i = 0; i < a.Length; i++) na.SetValue(CloneValue(a.GetValue(i), t.GetElementType(), map, depth + 1), i);
                return na;
            }
            if (v is IList list && t.IsGenericType)
            {
                var nl = (IList)Activator.CreateInstance(t);
                Type et = t.GetGenericArguments()[0];
                foreach (var e in list) nl.Add(CloneValue(e, et, map, depth + 1));
                return nl;
            }
            object copy = t.IsValueType ? v
                : t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null
                    ? Activator.CreateInstance(t, true)
                    : System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(t);
            CopyFields(v, copy, map, depth + 1);
            return copy;
        }

        // What deserializing gives a serialized field that holds nothing: an empty string, array or
        // list, and a new instance of a serializable class (filled the same way).
        internal static void ApplyDefaults(object obj, int depth = 0)
        {
            if (depth > 7) return;
            foreach (var f in SerializedFields(obj.GetType()))
            {
                if (f.DeclaringType.Assembly == typeof(Engine).Assembly && depth == 0) continue;
                Type t = f.FieldType;
                if (!Serializable(t) || typeof(Object).IsAssignableFrom(t) || t.IsPrimitive || t.IsEnum) continue;
                object v = f.GetValue(obj);
                if (v == null)
                {
                    if (t == typeof(string)) v = "";
                    else if (t.IsArray) v = Array.CreateInstance(t.GetElementType(), 0);
                    else if (!t.IsValueType) v = t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null
                        ? Activator.CreateInstance(t, true) : System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(t);
                    else continue;
                    f.SetValue(obj, v);
                }
                if (v is IList list)
                {
                    foreach (var e in list)
                        if (e != null && !(e is Object) && !(e is string) && !e.GetType().IsPrimitive && !e.GetType().IsEnum && !e.GetType().IsValueType) ApplyDefaults(e, depth + 1);
                }
                else if (!(v is string) && !t.IsValueType) ApplyDefaults(v, depth + 1);
            }
        }

        // ---- destroy ----

        internal static void QueueDestroy(Object obj, float t)
        {
            destroyQueue.Add((obj, Time.time + t));
        }

        internal static void DestroyNow(Object obj)
        {
            if (Object.IsNull(obj)) return;
            if (obj is GameObject go)
            {
                bool live = !IsPrefab(go);
                if (live && go.activeInHierarchy) OnActiveChanged(go, false);
                foreach (var d in go.Descendants(true).ToArray())
                {
                    foreach (var c in d.m_Components.ToArray())
                    {
                        if (live && c.m_Awoken) Call(c, GetMessages(c.GetType()).onDestroy);
                        c.m_Destroyed = true;
                        if (c is MonoBehaviour mb) StopAllCoroutines(mb);
                    }
                    d.m_Destroyed = true;
                }
                go.transform.m_Parent?.m_Children.Remove(go.transform);
                go.transform.m_Parent = null;
            }
            else if (obj is Component c)
            {
                // Destroying a Transform returns silently in this stub, unlike Unity, which logs
                // an error and keeps the component.
                if (c is Transform) return;
                if (c.m_GameObject.activeInHierarchy) Deactivate(c, false);
                if (c.m_Awoken) Call(c, GetMessages(c.GetType()).onDestroy);
                if (c is MonoBehaviour mb) StopAllCoroutines(mb);
                c.m_Destroyed = true;
                c.m_GameObject.m_Components.Remove(c);
            }
            else obj.m_Destroyed = true;
        }

        static void Compact()
        {
            objects.RemoveAll(o => o.m_Destroyed);
            if (components.RemoveAll(c => c.m_Destroyed) > 0) changed = true;
        }

        // ---- coroutines and invoke ----

        enum Wait { NextFrame, Seconds, Realtime, EndOfFrame, FixedUpdate, Custom, Routine, Async }

        sealed class Routine
        {
            public MonoBehaviour owner;
            public IEnumerator root;
            public Stack<IEnumerator> stack = new Stack<IEnumerator>();
            public Coroutine handle;
            public Wait wait;
            public int frame;
            public float until;
            public object waitOn;
        }

        sealed class Invocation
        {
            public MonoBehaviour owner;
            public string method;
            public float time;
            public float repeat;
        }

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator e)
        {
            if (e == null) throw new NullReferenceException("routine is null");
            if (!owner.m_GameObject.activeInHierarchy || IsPrefab(owner.m_GameObject))
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + owner.name + "' is inactive!");
                return null;
            }
            var r = new Routine { owner = owner, root = e, handle = new Coroutine() };
            r.stack.Push(e);
            routines.Add(r);
            Step(r);
            return r.handle;
        }

        // Runs the routine until its next wait; false once it has finished.
        static void Step(Routine r)
        {
            while (true)
            {
                if (r.handle.m_Done) return;
                var top = r.stack.Peek();
                bool more;
                try
                {
                    more = top.MoveNext();
                }
                catch (Exception ex)
                {
                    Debug.LogException(ex);
                    Finish(r);
                    return;
                }
                if (r.handle.m_Done) return;
                if (!more)
                {
                    r.stack.Pop();
                    if (r.stack.Count == 0)
                    {
                        Finish(r);
                        return;
                    }
                    continue;
                }
                object cur = top.Current;
                switch (cur)
                {
                    case null:
                        r.wait = Wait.NextFrame;
                        r.frame = Time.frameCount;
                        return;
                    case WaitForSeconds w:
                        r.wait = Wait.Seconds;
                        r.until = Time.time + w.m_Seconds;
                        r.frame = Time.frameCount;
                        return;
                    case WaitForEndOfFrame _:
                        r.wait = Wait.EndOfFrame;
                        r.frame = Time.frameCount;
                        return;
                    case WaitForFixedUpdate _:
                        r.wait = Wait.FixedUpdate;
                        return;
                    case CustomYieldInstruction c:
                        if (!c.keepWaiting) continue;
                        r.wait = Wait.Custom;
                        r.waitOn = c;
                        r.frame = Time.frameCount;
                        return;
                    case Coroutine co:
                        if (co.m_Done) continue;
                        r.wait = Wait.Routine;
                        r.waitOn = co;
                        return;
                    case AsyncOperation op:
                        r.wait = Wait.Async;
                        r.waitOn = op;
                        return;
                    case IEnumerator nested:
                        r.stack.Push(nested);
                        continue;
                    default:
                        r.wait = Wait.NextFrame;
                        r.frame = Time.frameCount;
                        return;
                }
            }
        }

        static void Finish(Routine r)
        {
            r.handle.m_Done = true;
            routines.Remove(r);
        }

        static void Resume(Func<Routine, bool> ready)
        {
            foreach (var r in routines.ToArray())
            {
                if (r.handle.m_Done) continue;
                if (r.owner.m_Destroyed) { Finish(r); continue; }
                if (ready(r)) Step(r);
            }
        }

        internal static void StopCoroutine(MonoBehaviour owner, Coroutine c)
        {
            if (c == null) return;
            foreach (var r in routines.ToArray())
                if (r.owner == owner && r.handle == c) Finish(r);
        }

        internal static void StopCoroutine(MonoBehaviour owner, IEnumerator e)
        {
            foreach (var r in routines.ToArray())
                if (r.owner == owner && r.root == e) Finish(r);
        }

        internal static void StopCoroutine(MonoBehaviour owner, string methodName)
        {
            foreach (var r in routines.ToArray())
                if (r.owner == owner && r.root.GetType().Name.StartsWith("<" + methodName + ">")) Finish(r);
        }

        internal static void StopAllCoroutines(MonoBehaviour owner)
        {
            foreach (var r in routines.ToArray())
                if (ReferenceEquals(r.owner, owner)) Finish(r);
        }

        internal static void Invoke(MonoBehaviour owner, string method, float time, float repeat)
        {
            invocations.Add(new Invocation { owner = owner, method = method, time = Time.time + time, repeat = repeat });
        }

        internal static void CancelInvoke(MonoBehaviour owner, string method) =>
            invocations.RemoveAll(i => ReferenceEquals(i.owner, owner) && (method == null || i.method == method));

        internal static bool IsInvoking(MonoBehaviour owner, string method) =>
            invocations.Any(i => ReferenceEquals(i.owner, owner) && (method == null || i.method == method));

        static void RunInvocations()
        {
            foreach (var inv in invocations.ToArray())
            {
                if (!invocations.Contains(inv)) continue;
                if (inv.owner.m_Destroyed) { invocations.Remove(inv); continue; }
                if (Time.time < inv.time) continue;
                if (inv.repeat > 0) inv.time += inv.repeat;
                else invocations.Remove(inv);
                if (!inv.owner.m_GameObject.activeInHierarchy) continue;
                var mi = inv.owner.GetType().GetMethod(inv.method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
                if (mi != null) Call(inv.owner, mi);
            }
        }

        // ---- the frame ----

        static bool Live(Component c)
        {
            if (c.m_Destroyed || !c.m_Awoken) return false;
            if (c is Behaviour b && !b.m_Enabled) return false;
            return c.m_GameObject.activeInHierarchy && !IsPrefab(c.m_GameObject);
        }

        static IEnumerable<Component> LiveBehaviours()
        {
            Refresh();
            foreach (var c in looping)
                if (Live(c)) yield return c;
        }

        static float fixedAccumulator;

        internal static void Frame(float dt)
        {
            Input.BeginFrame();
            Time.Advance(dt);
            SceneManagement.SceneManager.ProcessPending();

            foreach (var c in LiveBehaviours())
            {
                if (!(c is MonoBehaviour mb) || mb.m_Started) continue;
                mb.m_Started = true;
                Call(c, GetMessages(c.GetType()).start);
            }

            fixedAccumulator += Time.deltaTime;
            // Fixed steps repeat until the accumulator falls below fixedDeltaTime, with no limit
            // per frame, unlike Unity, which caps the time fed to them by Time.maximumDeltaTime.
            while (Time.timeScale > 0 && fixedAccumulator >= Time.fixedDeltaTime)
            {
                fixedAccumulator -= Time.fixedDeltaTime;
                Time.fixedTime += Time.fixedDeltaTime;
                inFixedStep = true;
                foreach (var c in LiveBehaviours())
                {
                    if (c is MonoBehaviour mb && !mb.m_Started) continue;
                    c.EngineFixedUpdate();
                    Call(c, GetMessages(c.GetType()).fixedUpdate);
                }
                Physics.Step(Time.fixedDeltaTime);
                inFixedStep = false;
                Resume(r => r.wait == Wait.FixedUpdate);
            }

            foreach (var c in LiveBehaviours())
            {
                if (c is MonoBehaviour mb && !mb.m_Started) continue;
                Call(c, GetMessages(c.GetType()).update);
                if (!c.m_Destroyed) c.EngineUpdate();
            }

            RunInvocations();
            int frame = Time.frameCount;
            Resume(r =>
            {
                switch (r.wait)
                {
                    case Wait.NextFrame: return r.frame < frame;
                    case Wait.Seconds: return r.frame < frame && Time.time >= r.until;
                    case Wait.Custom: return r.frame < frame && !((CustomYieldInstruction)r.waitOn).keepWaiting;
                    case Wait.Routine: return ((Coroutine)r.waitOn).m_Done;
                    case Wait.Async: return ((AsyncOperation)r.waitOn).isDone;
                    default: return false;
                }
            });

            foreach (var c in LiveBehaviours())
            {
                if (c is MonoBehaviour mb && !mb.m_Started) continue;
                var m = GetMessages(c.GetType());
                // OnAnimatorIK is called once per frame with layer 0 whenever the object has an
                // Animator, whereas Unity calls it only for Animator layers that have IK Pass
                // enabled.
                if (m.onAnimatorIK != null && c.GetComponent<Animator>() != null) Call(c, m.onAnimatorIK, 0);
            }

            foreach (var c in LiveBehaviours())
            {
                if (c is MonoBehaviour mb && !mb.m_Started) continue;
                Call(c, GetMessages(c.GetType()).lateUpdate);
            }

            Resume(r => r.wait == Wait.EndOfFrame && r.frame <= frame);

            foreach (var d in destroyQueue.ToArray())
            {
                if (Time.time + 1e-5f < d.time) continue;
                destroyQueue.Remove(d);
                DestroyNow(d.obj);
            }
            Compact();
            SceneManagement.SceneManager.AfterFrame();
        }

        // ---- scenes ----

        internal static void UnloadScene()
        {
            foreach (var go in objects.ToArray())
                if (!go.m_Destroyed && go.transform.m_Parent == null && !go.m_DontDestroyOnLoad) DestroyNow(go);
            routines.RemoveAll(r => r.owner.m_Destroyed);
            invocations.RemoveAll(i => i.owner.m_Destroyed);
            destroyQueue.RemoveAll(d => Object.IsNull(d.obj));
            Compact();
        }

        internal static void BuildScene(Action build)
        {
            int first = objects.Count;
            loading = true;
            try
            {
                build();
            }
            finally
            {
                loading = false;
            }
            foreach (var go in objects.Skip(first).ToArray())
                foreach (var c in go.m_Components)
                    if (!(c is Transform)) ApplyDefaults(c);
            foreach (var go in objects.Skip(first).ToArray())
            {
                if (go.m_Destroyed || IsPrefab(go) || !go.activeInHierarchy) continue;
                foreach (var c in go.m_Components.ToArray()) Activate(c);
            }
        }
    }

    public class YieldInstruction { }

    public sealed class Coroutine : YieldInstruction
    {
        internal bool m_Done;
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal float m_Seconds;
        public WaitForSeconds(float seconds) { m_Seconds = seconds; }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction { }

    public sealed class WaitForFixedUpdate : YieldInstruction { }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current => null;
        public bool MoveNext() => keepWaiting;
        public virtual void Reset() { }
    }

    public class WaitForSecondsRealtime : CustomYieldInstruction
    {
        float until;
        public WaitForSecondsRealtime(float time) { until = Time.realtimeSinceStartup + time; }
        public override bool keepWaiting => Time.realtimeSinceStartup < until;
    }

    public sealed class WaitUntil : CustomYieldInstruction
    {
        readonly Func<bool> predicate;
        public WaitUntil(Func<bool> predicate) { this.predicate = predicate; }
        public override bool keepWaiting => !predicate();
    }

    public sealed class WaitWhile : CustomYieldInstruction
    {
        readonly Func<bool> predicate;
        public WaitWhile(Func<bool> predicate) { this.predicate = predicate; }
        public override bool keepWaiting => predicate();
    }

    public class AsyncOperation : YieldInstruction
    {
        internal bool m_Done;
        internal float m_Progress;

        public bool isDone => m_Done;
        public float progress => m_Progress;
        public bool allowSceneActivation { get; set; } = true;
        public event Action<AsyncOperation> completed;

        internal void Complete()
        {
            m_Progress = 1;
            m_Done = true;
            completed?.Invoke(this);
        }
    }
}
