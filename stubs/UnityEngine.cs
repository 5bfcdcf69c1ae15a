// Stand-in for the Unity engine (namespaces UnityEngine and UnityEngine.SceneManagement), so that the game's
// scripts run on plain .NET: objects and components, messages found by name, scenes, Instantiate/Destroy,
// coroutines and Invoke on a simulated clock, 2D trigger overlaps and the device's services, with no drawing.
// It is a small replacement written for this project, not Unity's code; the host (example/, tests) plays the
// Unity player's part through the Player class below.

using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    /// <summary>
    /// The Unity player's part: the host drives frames and scenes through it. It also holds the engine's state
    /// (live objects, scripts, coroutines, Invokes, trigger pairs) that the other classes of this file use.
    /// </summary>
    public static class Player
    {
        /// <summary>Simulated seconds a frame advances Time.time.</summary>
        internal static float frameTime = 0.02f;

        const double Epsilon = 1e-5;                // slack for comparing the float-stepped clock with due times

        internal static double now;                 // Time.time
        internal static int frameCount;
        internal static string activeScene = "";

        static readonly List<GameObject> objects = new List<GameObject>();         // live objects (prefabs too), in creation order
        static readonly List<MonoBehaviour> scripts = new List<MonoBehaviour>();   // live scripts, in creation order
        static readonly Dictionary<string, Action> scenes = new Dictionary<string, Action>();
        static string pendingScene;

        static readonly List<Object> pendingDestroys = new List<Object>();
        static bool holdingAwake;                                                  // true while a scene builder runs
        static readonly List<Component> built = new List<Component>();             // components made while building a scene
        static readonly List<Coroutine> coroutines = new List<Coroutine>();
        static readonly List<Invocation> invokes = new List<Invocation>();
        static readonly Dictionary<(int, int), (Collider2D, Collider2D)> touching = new Dictionary<(int, int), (Collider2D, Collider2D)>();
        static readonly Dictionary<(Type, string, int), MethodInfo> methods = new Dictionary<(Type, string, int), MethodInfo>();
        static readonly Dictionary<Type, FieldInfo[]> serializedFields = new Dictionary<Type, FieldInfo[]>();

        sealed class Invocation
        {
            public MonoBehaviour owner;
            public string method;
            public double due;
        }

        // ---------------------------------------------------------------- host-facing API

        /// <summary>Destroys every object at once (OnDisable/OnDestroy sent), forgets scenes and prefabs, Time.time = 0, frame count 0.</summary>
        public static void Reset()
        {
            foreach (GameObject go in objects.ToArray())
                if (go.transform.parent is null)
                    DestroyNow(go);
            objects.Clear();
            scripts.Clear();
            pendingDestroys.Clear();
            coroutines.Clear();
            invokes.Clear();
            touching.Clear();
            scenes.Clear();
            pendingScene = null;
            activeScene = "";
            now = 0;
            frameCount = 0;
            Application.hasQuit = false;
            Social.Forget();
        }

        /// <summary>Registers the builder that SceneManager.LoadScene(name) runs.</summary>
        public static void RegisterScene(string name, Action build) => scenes[name] = build;

        /// <summary>
        /// Runs one frame: clock, 2D triggers, Start, Update, due Invokes, coroutines, then at the end of the frame
        /// the pending Destroys and a pending scene load.
        /// </summary>
        public static void Frame()
        {
            frameCount++;
            now += frameTime;

            // This stub checks trigger overlaps once per frame, at the start of the frame. Unity
            // steps 2D physics on its own fixed timestep, which can run zero, one or several times
            // in a rendered frame.
            UpdateTriggers();

            foreach (MonoBehaviour mb in scripts.ToArray())
            {
                if (!mb.isDestroyed && !mb.started && mb.onEnableSent)
                {
                    mb.started = true;
                    Send(mb, "Start");
                }
            }

            foreach (MonoBehaviour mb in scripts.ToArray())
                if (!mb.isDestroyed && mb.started && mb.onEnableSent)
                    Send(mb, "Update");

            RunDueInvokes();
            ResumeCoroutines();

            ProcessDestroys();
            if (pendingScene != null)
                LoadPendingScene();
        }

        /// <summary>Runs frames until that much simulated time has passed.</summary>
        public static void Run(float seconds)
        {
            double end = now + seconds;
            while (now + Epsilon < end)
                Frame();
        }

        /// <summary>A live, non-prefab object (active or not) by name; the last created if several; null if none.</summary>
        public static GameObject Find(string name)
        {
            for (int i = objects.Count - 1; i >= 0; i--)
                if (!objects[i].isPrefab && objects[i].name == name)
                    return objects[i];
            return null;
        }

        /// <summary>Every live non-prefab object, in creation order.</summary>
        internal static List<GameObject> Objects() => objects.Where(go => !go.isPrefab).ToList();

        /// <summary>Marks go and its children as a prefab (an asset): no messages, not found by tag, Find or picking.</summary>
        public static GameObject MakePrefab(GameObject go)
        {
            foreach (GameObject g in Subtree(go))
                g.isPrefab = true;
            SyncTree(go);
            return go;
        }

        /// <summary>Sends a message, e.g. ("OnApplicationPause", true), to every live script that has it.</summary>
        public static void SendToAll(string message, params object[] args)
        {
            foreach (MonoBehaviour mb in scripts.ToArray())
                if (!mb.isDestroyed && mb.awoken && !mb.gameObject.isPrefab)
                    Send(mb, message, args);
        }

        /// <summary>True while a coroutine, an Invoke or a pending scene load is waiting.</summary>
        public static bool IsBusy() => coroutines.Count > 0 || invokes.Count > 0 || pendingScene != null;

        // ---------------------------------------------------------------- objects and messages

        internal static void Register(GameObject go) => objects.Add(go);

        /// <summary>Makes a component of the type on go, without messages (field initializers run).</summary>
        internal static Component CreateComponent(GameObject go, Type type)
        {
            Component c = (Component)Activator.CreateInstance(type, true);
            c.m_GameObject = go;
            go.components.Add(c);
            if (c is MonoBehaviour mb)
                scripts.Add(mb);
            if (holdingAwake)
                built.Add(c);
            return c;
        }

        static bool Live(Behaviour b)
        {
            GameObject go = b.gameObject;
            return !b.isDestroying && !go.isDestroying && !go.isPrefab && go.activeInHierarchy;
        }

        /// <summary>Sends Awake (once, when first active), OnEnable or OnDisable as the behaviour's state requires.</summary>
        internal static void Sync(Behaviour b)
        {
            if (holdingAwake || b.isDestroyed)
                return;
            if (!b.awoken && Live(b))
            {
                b.awoken = true;
                Send(b, "Awake");
            }
            bool on = b.awoken && b.enabled && Live(b);
            if (on != b.onEnableSent)
            {
                b.onEnableSent = on;
                Send(b, on ? "OnEnable" : "OnDisable");
            }
            if (!Live(b) && b is MonoBehaviour mb)
                StopCoroutines(mb, null);
        }

        internal static void SyncTree(GameObject go)
        {
            foreach (Component c in go.components.ToArray())
                if (c is Behaviour b)
                    Sync(b);
            foreach (Transform child in go.transform.children.ToArray())
                SyncTree(child.gameObject);
        }

        static List<GameObject> Subtree(GameObject root)
        {
            var list = new List<GameObject> { root };
            for (int i = 0; i < list.Count; i++)
                foreach (Transform child in list[i].transform.children)
                    list.Add(child.gameObject);
            return list;
        }

        /// <summary>A method by name on the script's type or its bases, public or private; cached per type.</summary>
        internal static MethodInfo FindMethod(Type type, string name, int argCount)
        {
            if (methods.TryGetValue((type, name, argCount), out MethodInfo found))
                return found;
            const BindingFlags flags = BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
            for (Type t = type; found == null && t != null && t != typeof(MonoBehaviour); t = t.BaseType)
            {
                MethodInfo[] named = t.GetMethods(flags).Where(m => m.Name == name).ToArray();
                found = named.FirstOrDefault(m => m.GetParameters().Length == argCount)
                    ?? named.FirstOrDefault(m => m.GetParameters().Length == 0);
            }
            methods[(type, name, argCount)] = found;
            return found;
        }

        internal static object Call(MonoBehaviour target, MethodInfo method, object[] args)
        {
            object[] callArgs = method.GetParameters().Length == 0 ? null : args;
            // An exception thrown by the called script method passes straight out of this call, so
            // it ends the whole Frame, Send or host call. Unity instead logs an exception thrown
            // in a message such as Update and goes on with the other scripts.
            return method.Invoke(target, BindingFlags.DoNotWrapExceptions, null, callArgs, null);
        }

        /// <summary>Calls the message on a script if its type has it; a message returning IEnumerator (Start) runs as a coroutine.</summary>
        internal static void Send(Behaviour b, string message, params object[] args)
        {
            if (!(b is MonoBehaviour mb))
                return;
            MethodInfo method = FindMethod(mb.GetType(), message, args.Length);
            if (method == null)
                return;
            if (Call(mb, method, args) is IEnumerator routine)
                StartRoutine(mb, routine, null);
        }

        // ---------------------------------------------------------------- Destroy and scenes

        internal static void RequestDestroy(Object obj)
        {
            if (!pendingDestroys.Contains(obj))
                pendingDestroys.Add(obj);
        }

        static void ProcessDestroys()
        {
            while (pendingDestroys.Count > 0)
            {
                Object[] batch = pendingDestroys.ToArray();
                pendingDestroys.Clear();
                foreach (Object obj in batch)
                {
                    if (obj is GameObject go)
                        DestroyNow(go);
                    else if (obj is Component c)
                        DestroyNow(c);
                    else
                        obj.isDestroyed = true;
                }
            }
        }

        static void DestroyNow(GameObject root)
        {
            if (root.isDestroyed || root.isDestroying)
                return;
            List<GameObject> tree = Subtree(root);
            foreach (GameObject go in tree)
                go.isDestroying = true;
            foreach (GameObject go in tree)
                foreach (Component c in go.components.ToArray())
                    SendDisable(c);
            foreach (GameObject go in tree)
                foreach (Component c in go.components.ToArray())
                    SendDestroy(c);
            foreach (GameObject go in tree)
            {
                foreach (Component c in go.components)
                    Forget(c);
                go.isDestroyed = true;
                objects.Remove(go);
            }
            Transform parent = root.transform.m_Parent;
            if (!(parent is null))
            {
                parent.children.Remove(root.transform);
                root.transform.m_Parent = null;
            }
        }

        static void DestroyNow(Component c)
        {
            // Destroying a Transform is skipped silently in this stub. Unity does not destroy it
            // either, but it logs an error.
            if (c is Transform || c.isDestroyed || c.isDestroying)
                return;
            c.isDestroying = true;
            // Unlike Unity, which removes a component destroyed by Destroy after the current
            // Update loop, this stub removes a component destroyed here only at the end of the
            // frame, after the Invokes and coroutines have run.
            SendDisable(c);
            SendDestroy(c);
            Forget(c);
            c.gameObject.components.Remove(c);
        }

        static void SendDisable(Component c)
        {
            if (c is Behaviour b && b.onEnableSent)
            {
                b.onEnableSent = false;
                Send(b, "OnDisable");
            }
        }

        /// <summary>OnDestroy goes only to scripts that got Awake.</summary>
        static void SendDestroy(Component c)
        {
            if (c is MonoBehaviour mb && mb.awoken)
                Send(mb, "OnDestroy");
        }

        static void Forget(Component c)
        {
            c.isDestroyed = true;
            if (c is MonoBehaviour mb)
            {
                scripts.Remove(mb);
                StopCoroutines(mb, null);
                invokes.RemoveAll(i => ReferenceEquals(i.owner, mb));
            }
        }

        internal static void RequestScene(string name)
        {
            if (!scenes.ContainsKey(name))
                throw new InvalidOperationException("Scene '" + name + "' couldn't be loaded: no builder is registered for it (Player.RegisterScene).");
            pendingScene = name;
        }

        static bool KeptOnLoad(GameObject go)
        {
            for (Transform t = go.transform; !(t is null); t = t.m_Parent)
                if (t.gameObject.dontDestroyOnLoad)
                    return true;
            return false;
        }

        /// <summary>
        /// Destroys every object not kept by DontDestroyOnLoad (prefabs too), runs the builder with Awake held back,
        /// gives null serializable lists and arrays an empty value, then sends Awake and OnEnable in creation order
        /// and plays the scene's AudioSources set to playOnAwake, but those whose object destroyed itself in Awake.
        /// </summary>
        static void LoadPendingScene()
        {
            string name = pendingScene;
            pendingScene = null;
            foreach (GameObject go in objects.ToArray())
                if (go.transform.parent is null && (go.isPrefab || !KeptOnLoad(go)))
                    DestroyNow(go);
            ProcessDestroys();

            activeScene = name;
            holdingAwake = true;
            built.Clear();
            try
            {
                scenes[name]();
            }
            finally
            {
                holdingAwake = false;
            }
            foreach (Component c in built)
                FillNullCollections(c);

            foreach (MonoBehaviour mb in scripts.ToArray())
                Sync(mb);
            ProcessDestroys();
            // Only sources built by a scene builder are played here, and only once the scene's
            // Awakes have run. Unity also plays a playOnAwake source when an object is
            // instantiated or first activated later, which this stub never does.
            foreach (Component c in built)
                if (c is AudioSource source && source.playOnAwake && !source.isDestroyed)
                    source.Play();
            built.Clear();
        }

        // ---------------------------------------------------------------- Instantiate and serialized fields

        /// <summary>Clones the original's object with its children and components, as Object.Instantiate does.</summary>
        internal static Object Clone(Object original, Vector3 position, Quaternion rotation)
        {
            GameObject source = original is Component comp ? comp.gameObject : original as GameObject;
            if (source is null)
                throw new ArgumentException("Instantiate: only a GameObject or a component can be cloned.");

            var map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
            var pairs = new List<(Component, Component)>();
            GameObject copy = CloneTree(source, null, map, pairs);
            copy.name = source.name + "(Clone)";
            copy.transform.localPosition = position;
            copy.transform.rotation = rotation;

            foreach ((Component from, Component to) in pairs)
                foreach (FieldInfo f in SerializedFields(from.GetType()))
                    f.SetValue(to, CopyValue(f.GetValue(from), f.FieldType, map));

            SyncTree(copy);
            return map[original];
        }

        static GameObject CloneTree(GameObject source, Transform parent, Dictionary<Object, Object> map, List<(Component, Component)> pairs)
        {
            var go = new GameObject(source.name) { tag = source.tag };
            go.activeSelfField = source.activeSelf;
            Transform t = go.transform;
            Transform s = source.transform;
            t.localPosition = s.localPosition;
            t.localScale = s.localScale;
            t.rotation = s.rotation;
            if (!(parent is null))
            {
                t.m_Parent = parent;
                parent.children.Add(t);
            }
            map[source] = go;
            map[s] = t;
            foreach (Component c in source.components.ToArray())
            {
                if (c is Transform)
                    continue;
                Component made = CreateComponent(go, c.GetType());
                map[c] = made;
                pairs.Add((c, made));
            }
            foreach (Transform child in s.children.ToArray())
                CloneTree(child.gameObject, t, map, pairs);
            return go;
        }

        /// <summary>Fields Unity serializes: public non-static or [SerializeField], not readonly, of a serializable type.</summary>
        static FieldInfo[] SerializedFields(Type type)
        {
            if (serializedFields.TryGetValue(type, out FieldInfo[] fields))
                return fields;
            var list = new List<FieldInfo>();
            const BindingFlags flags = BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
            for (Type t = type; t != null && t != typeof(Component) && t != typeof(object); t = t.BaseType)
                foreach (FieldInfo f in t.GetFields(flags))
                    if ((f.IsPublic || f.IsDefined(typeof(SerializeField), false)) && !f.IsInitOnly && !f.IsDefined(typeof(NonSerializedAttribute), false) && IsSerializable(f.FieldType, true))
                        list.Add(f);
            fields = list.ToArray();
            serializedFields[type] = fields;
            return fields;
        }

        static bool IsSerializable(Type t, bool collectionAllowed)
        {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t))
                return true;
            if (t.IsArray)
                return collectionAllowed && t.GetArrayRank() == 1 && IsSerializable(t.GetElementType(), false);
            if (t.IsGenericType)
                return collectionAllowed && t.GetGenericTypeDefinition() == typeof(List<>) && IsSerializable(t.GetGenericArguments()[0], false);
            return t.IsDefined(typeof(SerializableAttribute), false) && !t.IsAbstract
                && !typeof(Delegate).IsAssignableFrom(t) && t.Assembly != typeof(object).Assembly;
        }

        static bool IsCollection(Type t) => t.IsArray || (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>));
        static object EmptyCollection(Type t) => t.IsArray ? Array.CreateInstance(t.GetElementType(), 0) : Activator.CreateInstance(t);

        /// <summary>Unity's serializer never leaves a serialized list or array null.</summary>
        static void FillNullCollections(Component c)
        {
            if (c.isDestroyed)
                return;
            foreach (FieldInfo f in SerializedFields(c.GetType()))
                if (IsCollection(f.FieldType) && f.GetValue(c) == null)
                    f.SetValue(c, EmptyCollection(f.FieldType));
        }

        /// <summary>A serialized value as the clone gets it: references into the original's hierarchy point to the clones.</summary>
        static object CopyValue(object value, Type type, Dictionary<Object, Object> map)
        {
            if (value == null)
                return IsCollection(type) ? EmptyCollection(type) : null;
            if (value is Object obj)
                return map.TryGetValue(obj, out Object mapped) ? mapped : obj;
            if (value is string || type.IsValueType)
                return value;
            if (value is Array array)
            {
                Type element = type.GetElementType();
                Array copy = Array.CreateInstance(element, array.Length);
                for (int i = 0; i < array.Length; i++)
                    copy.SetValue(CopyValue(array.GetValue(i), element, map), i);
                return copy;
            }
            if (value is IList list)
            {
                Type element = type.GetGenericArguments()[0];
                IList copy = (IList)Activator.CreateInstance(type);
                foreach (object item in list)
                    copy.Add(CopyValue(item, element, map));
                return copy;
            }
            object instance = Activator.CreateInstance(value.GetType(), true);
            foreach (FieldInfo f in SerializedFields(value.GetType()))
                f.SetValue(instance, CopyValue(f.GetValue(value), f.FieldType, map));
            return instance;
        }

        // ---------------------------------------------------------------- Invoke and coroutines

        internal static void AddInvoke(MonoBehaviour owner, string method, float delay) => invokes.Add(new Invocation { owner = owner, method = method, due = now + delay });

        static void RunDueInvokes()
        {
            List<Invocation> due = invokes.Where(i => i.due <= now + Epsilon).OrderBy(i => i.due).ToList();
            foreach (Invocation inv in due)
            {
                if (!invokes.Remove(inv))
                    continue;
                MethodInfo method = FindMethod(inv.owner.GetType(), inv.method, 0);
                if (method == null)
                    Console.Error.WriteLine("Trying to Invoke method: " + inv.owner.GetType().Name + "." + inv.method + " couldn't be called.");
                else
                    Call(inv.owner, method, null);
            }
        }

        /// <summary>Starts a coroutine: it runs at once until its first yield.</summary>
        internal static Coroutine StartRoutine(MonoBehaviour owner, IEnumerator routine, string methodName)
        {
            if (owner.isDestroyed || !owner.gameObject.activeInHierarchy)
            {
                Console.Error.WriteLine("Coroutine couldn't be started because the game object '" + owner.name + "' is inactive!");
                return null;
            }
            var co = new Coroutine(owner, methodName);
            co.stack.Push(routine);
            coroutines.Add(co);
            Step(co);
            return co;
        }

        /// <summary>Stops the script's coroutines started by that method name (all of them when name is null).</summary>
        internal static void StopCoroutines(MonoBehaviour owner, string methodName)
        {
            foreach (Coroutine co in coroutines.ToArray())
            {
                if (ReferenceEquals(co.owner, owner) && (methodName == null || co.methodName == methodName))
                {
                    co.done = true;
                    coroutines.Remove(co);
                }
            }
        }

        static void ResumeCoroutines()
        {
            foreach (Coroutine co in coroutines.ToArray())
            {
                bool ready = !co.done && frameCount > co.yieldFrame && now + Epsilon >= co.resumeAt
                    && (co.waitFor == null || co.waitFor.done);
                if (ready)
                    Step(co);
            }
        }

        /// <summary>Runs the coroutine to its next yield: null waits a frame, WaitForSeconds simulated time, an IEnumerator runs nested.</summary>
        static void Step(Coroutine co)
        {
            try
            {
                while (!co.done)
                {
                    IEnumerator top = co.stack.Peek();
                    if (!top.MoveNext())
                    {
                        co.stack.Pop();
                        if (co.stack.Count == 0)
                            Finish(co);
                        continue;
                    }
                    if (co.done)
                        return;
                    object yielded = top.Current;
                    if (yielded is IEnumerator nested)
                    {
                        co.stack.Push(nested);
                        continue;
                    }
                    co.yieldFrame = frameCount;
                    co.resumeAt = yielded is WaitForSeconds wait ? now + wait.seconds : 0;
                    co.waitFor = yielded as Coroutine;
                    return;
                }
            }
            catch
            {
                Finish(co);
                // The coroutine ends and its exception reaches Frame or the caller of
                // StartCoroutine. Unity logs an exception from a coroutine and stops only that
                // coroutine, without passing it to other code.
                throw;
            }
        }

        static void Finish(Coroutine co)
        {
            co.done = true;
            coroutines.Remove(co);
        }

        // ---------------------------------------------------------------- 2D triggers

        /// <summary>Enabled colliders on active, live, non-prefab objects, in creation order.</summary>
        internal static List<Collider2D> ActiveColliders()
        {
            var list = new List<Collider2D>();
            foreach (GameObject go in objects)
                if (!go.isPrefab && go.activeInHierarchy)
                    foreach (Component c in go.components)
                        if (c is Collider2D col && col.enabled)
                            list.Add(col);
            return list;
        }

        static void UpdateTriggers()
        {
            List<Collider2D> colliders = ActiveColliders();
            var overlapping = new Dictionary<(int, int), (Collider2D, Collider2D)>();
            for (int i = 0; i < colliders.Count; i++)
            {
                for (int j = i + 1; j < colliders.Count; j++)
                {
                    Collider2D a = colliders[i];
                    Collider2D b = colliders[j];
                    // Any two enabled colliders on different objects that overlap send the trigger
                    // messages here. Unity sends OnTriggerEnter2D and OnTriggerExit2D only when
                    // one collider is marked as a trigger and a Rigidbody2D is involved, and this
                    // stub has neither setting.
                    if (!ReferenceEquals(a.gameObject, b.gameObject) && Collider2D.Overlap(a, b))
                        overlapping[(a.id, b.id)] = (a, b);
                }
            }
            foreach (var pair in touching.ToArray())
            {
                if (!overlapping.ContainsKey(pair.Key))
                {
                    touching.Remove(pair.Key);
                    SendTrigger("OnTriggerExit2D", pair.Value.Item1, pair.Value.Item2);
                }
            }
            foreach (var pair in overlapping)
            {
                if (!touching.ContainsKey(pair.Key))
                {
                    touching.Add(pair.Key, pair.Value);
                    SendTrigger("OnTriggerEnter2D", pair.Value.Item1, pair.Value.Item2);
                }
            }
        }

        static void SendTrigger(string message, Collider2D a, Collider2D b)
        {
            SendToScripts(a.gameObject, message, b);
            SendToScripts(b.gameObject, message, a);
        }

        /// <summary>Trigger messages go to every script of the object, enabled or not, as in Unity.</summary>
        static void SendToScripts(GameObject go, string message, Collider2D other)
        {
            if (go.isDestroyed || go.isPrefab)
                return;
            foreach (Component c in go.components.ToArray())
                if (c is MonoBehaviour mb && !mb.isDestroyed)
                    Send(mb, message, other);
        }
    }

    /// <summary>Base of everything the engine keeps: a destroyed object compares equal to null, as in Unity.</summary>
    public class Object
    {
        static int lastId;
        internal readonly int id = ++lastId;
        internal bool isDestroyed;
        internal bool isDestroying;

        public virtual string name { get; set; }

        public static bool operator ==(Object x, Object y) => Same(x, y);
        public static bool operator !=(Object x, Object y) => !Same(x, y);
        public override bool Equals(object other) => other is Object obj ? Same(this, obj) : other == null && isDestroyed;
        public override int GetHashCode() => id;
        static bool IsNull(Object o) => o is null || o.isDestroyed;

        static bool Same(Object x, Object y)
        {
            if (x is null)
                return IsNull(y);
            if (y is null)
                return x.isDestroyed;
            return ReferenceEquals(x, y);
        }

        /// <summary>Clones the object (or the component's object) with its children; the clone gets Awake/OnEnable at once if active.</summary>
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object => (T)Player.Clone(original, position, rotation);

        /// <summary>Destroys the object at the end of the frame.</summary>
        public static void Destroy(Object obj)
        {
            if (!IsNull(obj))
                Player.RequestDestroy(obj);
        }

        /// <summary>Keeps the object (with its children) when another scene loads.</summary>
        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target is Component c ? c.gameObject : target as GameObject;
            if (!(go is null))
                go.dontDestroyOnLoad = true;
        }
    }

    /// <summary>Marks a private field as serialized (copied by Instantiate).</summary>
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute { }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool activeSelfField = true;
        internal bool isPrefab;
        internal bool dontDestroyOnLoad;

        public GameObject(string name)
        {
            this.name = name;
            transform = new Transform();
            transform.m_GameObject = this;
            components.Add(transform);
            Player.Register(this);
        }

        public Transform transform { get; }

        public string tag { get; set; } = "Untagged";
        public bool activeSelf => activeSelfField;

        public bool activeInHierarchy => activeSelfField && (transform.m_Parent is null || transform.m_Parent.gameObject.activeInHierarchy);

        /// <summary>Activates or deactivates the object; its scripts get Awake/OnEnable or OnDisable (and lose their coroutines).</summary>
        public void SetActive(bool value)
        {
            if (activeSelfField == value)
                return;
            activeSelfField = value;
            Player.SyncTree(this);
        }

        public bool CompareTag(string tag) => this.tag == tag;

        public T GetComponent<T>()
        {
            foreach (Component c in components)
                if (c is T found)
                    return found;
            return default;
        }

        /// <summary>The first T on this object or its children (depth first); inactive objects only when includeInactive.</summary>
        public T GetComponentInChildren<T>(bool includeInactive = false)
        {
            if (includeInactive || activeInHierarchy)
            {
                T own = GetComponent<T>();
                if (own != null)
                    return own;
            }
            foreach (Transform child in transform.children)
            {
                T found = child.gameObject.GetComponentInChildren<T>(includeInactive);
                if (found != null)
                    return found;
            }
            return default;
        }

        public T AddComponent<T>() where T : Component
        {
            Component c = Player.CreateComponent(this, typeof(T));
            if (c is Behaviour b)
                Player.Sync(b);
            return (T)c;
        }

        /// <summary>A live, active, non-prefab object with the tag; null if none.</summary>
        public static GameObject FindWithTag(string tag) => Player.Objects().FirstOrDefault(go => go.tag == tag && go.activeInHierarchy);
    }

    public class Component : Object
    {
        internal GameObject m_GameObject;
        public GameObject gameObject => m_GameObject;
        public Transform transform => m_GameObject.transform;

        public override string name
        {
            get => m_GameObject.name;
            set => m_GameObject.name = value;
        }

        public bool CompareTag(string tag) => m_GameObject.tag == tag;
        public T GetComponentInChildren<T>(bool includeInactive = false) => m_GameObject.GetComponentInChildren<T>(includeInactive);
    }

    /// <summary>
    /// Position, scale and rotation in a hierarchy. A child's world position is its parent's position plus the
    /// parent's lossy scale times its local position (rotation does not move children here).
    /// </summary>
    public sealed class Transform : Component
    {
        internal Transform m_Parent;

        internal readonly List<Transform> children = new List<Transform>();
        internal Transform() { }

        public Vector3 localPosition { get; set; }

        public Vector3 localScale { get; set; } = Vector3.one;
        public Quaternion rotation { get; set; } = Quaternion.identity;

        internal Vector3 lossyScale => m_Parent is null ? localScale : Scale(m_Parent.lossyScale, localScale);

        public Vector3 position
        {
            get => m_Parent is null ? localPosition : m_Parent.position + Scale(m_Parent.lossyScale, localPosition);
            set
            {
                if (m_Parent is null)
                {
                    localPosition = value;
                    return;
                }
                Vector3 offset = value - m_Parent.position;
                Vector3 scale = m_Parent.lossyScale;
                localPosition = new Vector3(Divide(offset.x, scale.x), Divide(offset.y, scale.y), Divide(offset.z, scale.z));
            }
        }

        /// <summary>The parent; setting it keeps the world position.</summary>
        public Transform parent
        {
            get => m_Parent;
            set
            {
                if (ReferenceEquals(value, m_Parent))
                    return;
                for (Transform t = value; !(t is null); t = t.m_Parent)
                    if (ReferenceEquals(t, this))
                        return;
                Vector3 world = position;
                m_Parent?.children.Remove(this);
                m_Parent = value;
                value?.children.Add(this);
                position = world;
                Player.SyncTree(gameObject);
            }
        }

        static Vector3 Scale(Vector3 a, Vector3 b) => new Vector3(a.x * b.x, a.y * b.y, a.z * b.z);
        static float Divide(float value, float scale) => scale == 0 ? 0 : value / scale;
    }

    /// <summary>A component that can be enabled; scripts get OnEnable/OnDisable when that changes.</summary>
    public class Behaviour : Component
    {
        [SerializeField] bool m_Enabled = true;
        internal bool awoken;
        internal bool onEnableSent;

        public bool enabled
        {
            get => m_Enabled;
            set
            {
                if (m_Enabled == value)
                    return;
                m_Enabled = value;
                Player.Sync(this);
            }
        }

        internal bool isActiveAndEnabled => m_Enabled && gameObject.activeInHierarchy;
    }

    /// <summary>Base of the game's scripts: messages are found by name, public or private.</summary>
    public class MonoBehaviour : Behaviour
    {
        internal bool started;

        /// <summary>Calls the method by name after time simulated seconds.</summary>
        public void Invoke(string methodName, float time) => Player.AddInvoke(this, methodName, time);
        public Coroutine StartCoroutine(IEnumerator routine) => Player.StartRoutine(this, routine, null);

        /// <summary>Starts the coroutine method by name; StopCoroutine(name) stops it.</summary>
        public Coroutine StartCoroutine(string methodName)
        {
            MethodInfo method = Player.FindMethod(GetType(), methodName, 0);
            if (method == null || !typeof(IEnumerator).IsAssignableFrom(method.ReturnType))
            {
                Console.Error.WriteLine("Coroutine '" + methodName + "' couldn't be started!");
                return null;
            }
            return Player.StartRoutine(this, (IEnumerator)Player.Call(this, method, null), methodName);
        }

        public void StopCoroutine(string methodName) => Player.StopCoroutines(this, methodName);
    }

    /// <summary>A running coroutine.</summary>
    public sealed class Coroutine
    {
        internal readonly MonoBehaviour owner;
        internal readonly string methodName;

        internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal bool done;
        internal int yieldFrame;
        internal double resumeAt;
        internal Coroutine waitFor;

        internal Coroutine(MonoBehaviour owner, string methodName) { this.owner = owner; this.methodName = methodName; }
    }

    /// <summary>Yielded by a coroutine to wait that many simulated seconds.</summary>
    public sealed class WaitForSeconds
    {
        internal readonly float seconds;

        public WaitForSeconds(float seconds) => this.seconds = seconds;
    }

    // -------------------------------------------------------------------- 2D colliders

    /// <summary>A 2D collider; overlapping colliders send OnTriggerEnter2D/OnTriggerExit2D, and EasyTouch picks by them.</summary>
    public class Collider2D : Behaviour
    {
        internal virtual bool OverlapPoint(Vector2 point) => false;

        internal static bool Overlap(Collider2D a, Collider2D b)
        {
            if (a is CircleCollider2D ca && b is CircleCollider2D cb)
            {
                float reach = ca.WorldRadius + cb.WorldRadius;
                return SquaredDistance(ca.transform.position, cb.transform.position) < reach * reach;
            }
            if (a is BoxCollider2D ba && b is BoxCollider2D bb)
            {
                Vector3 pa = ba.transform.position, pb = bb.transform.position;
                Vector2 ha = ba.HalfSize, hb = bb.HalfSize;
                return Math.Abs(pa.x - pb.x) < ha.x + hb.x && Math.Abs(pa.y - pb.y) < ha.y + hb.y;
            }
            if (a is CircleCollider2D circle && b is BoxCollider2D box)
                return CircleOverlapsBox(circle, box);
            if (b is CircleCollider2D circle2 && a is BoxCollider2D box2)
                return CircleOverlapsBox(circle2, box2);
            return false;
        }

        static bool CircleOverlapsBox(CircleCollider2D circle, BoxCollider2D box)
        {
            Vector3 c = circle.transform.position, p = box.transform.position;
            Vector2 half = box.HalfSize;
            var nearest = new Vector2(Math.Clamp(c.x, p.x - half.x, p.x + half.x), Math.Clamp(c.y, p.y - half.y, p.y + half.y));
            float r = circle.WorldRadius;
            return SquaredDistance(c, nearest) < r * r;
        }

        internal static float SquaredDistance(Vector2 a, Vector2 b)
        {
            float dx = a.x - b.x, dy = a.y - b.y;
            return dx * dx + dy * dy;
        }
    }

    public sealed class BoxCollider2D : Collider2D
    {
        public Vector2 size = new Vector2(1, 1);

        internal Vector2 HalfSize
        {
            get
            {
                // The box is sized from size and scale alone. It stays axis-aligned whatever the
                // rotation and has no offset, so overlap and picking ignore both. Unity's
                // BoxCollider2D turns with its transform and is shifted by its offset.
                Vector3 s = transform.lossyScale;
                return new Vector2(Math.Abs(size.x * s.x) / 2, Math.Abs(size.y * s.y) / 2);
            }
        }

        internal override bool OverlapPoint(Vector2 point)
        {
            Vector3 p = transform.position;
            Vector2 half = HalfSize;
            return Math.Abs(point.x - p.x) <= half.x && Math.Abs(point.y - p.y) <= half.y;
        }
    }

    public sealed class CircleCollider2D : Collider2D
    {
        public float radius = 0.5f;

        internal float WorldRadius
        {
            get
            {
                Vector3 s = transform.lossyScale;
                return radius * Math.Max(Math.Abs(s.x), Math.Abs(s.y));
            }
        }

        internal override bool OverlapPoint(Vector2 point)
        {
            float r = WorldRadius;
            return SquaredDistance(transform.position, point) <= r * r;
        }
    }

    // -------------------------------------------------------------------- components that keep state (no drawing)

    public class Renderer : Component { public bool enabled = true; }

    public sealed class SpriteRenderer : Renderer
    {
        public Color color = Color.white;

        /// <summary>The sprite's size before scaling.</summary>
        public Vector2 size = new Vector2(1, 1);

        /// <summary>Size = sprite size x the object's lossy scale.</summary>
        public Bounds bounds
        {
            get
            {
                Vector3 s = transform.lossyScale;
                // Only the size is filled in, so the center stays at the origin. Unity's
                // SpriteRenderer.bounds is centered on the sprite's place in the world.
                return new Bounds { size = new Vector3(Math.Abs(size.x * s.x), Math.Abs(size.y * s.y), 0) };
            }
        }
    }

    [Serializable]
    public struct Bounds
    {
        public Vector3 size;
    }

    public sealed class Animator : Behaviour
    {
        /// <summary>Stand-in only: the state last given to Play (null before any).</summary>
        public string playedState { get; private set; }

        /// <summary>
        /// This stub only records the name. Unity's Animator.Play switches the controller to that
        /// state and animates it.
        /// </summary>
        public void Play(string stateName) => playedState = stateName;
        /// <summary>
        /// The parameter is ignored here. Unity stores it in the animator controller, where it can
        /// drive transitions.
        /// </summary>
        public void SetBool(string name, bool value) { }
    }

    public sealed class ParticleSystem : Component
    {
        public Color startColor = Color.white;

        /// <summary>
        /// Does nothing in this stub. Unity's ParticleSystem.Play starts emitting particles.
        /// </summary>
        public void Play() { }
    }

    /// <summary>Plays clips: the loudspeaker's part is a printed line "[sound] clip name".</summary>
    public sealed class AudioSource : Behaviour
    {
        public AudioClip clip;
        public float pitch = 1;
        public bool mute;

        /// <summary>Played when its scene has loaded, after the Awakes.</summary>
        public bool playOnAwake = true;

        public void Play()
        {
            // A muted source prints nothing here, which stands for silence. Unity plays a muted
            // source without sound.
            if (!(clip is null) && isActiveAndEnabled && !mute)
                Console.WriteLine("[sound] " + clip.name);
        }

        /// <summary>
        /// Does nothing here, because Play only prints a line and leaves nothing playing. Unity's
        /// Stop halts the clip the source is playing.
        /// </summary>
        public void Stop() { }
    }

    /// <summary>A sound asset; only its name is kept.</summary>
    public sealed class AudioClip : Object { }

    public sealed class Camera : Behaviour
    {
        public float orthographicSize = 5;

        /// <summary>The enabled camera on the live, active object tagged "MainCamera"; null if none.</summary>
        public static Camera main
        {
            get
            {
                foreach (GameObject go in Player.Objects())
                {
                    Camera cam = go.CompareTag("MainCamera") && go.activeInHierarchy ? go.GetComponent<Camera>() : null;
                    if (!(cam is null) && cam.enabled)
                        return cam;
                }
                return null;
            }
        }
    }

    // -------------------------------------------------------------------- values

    [Serializable]
    public struct Vector2 : IEquatable<Vector2>
    {
        public float x, y;

        public Vector2(float x, float y) { this.x = x; this.y = y; }

        public static implicit operator Vector2(Vector3 v) => new Vector2(v.x, v.y);
        public bool Equals(Vector2 other) => x.Equals(other.x) && y.Equals(other.y);
        public override bool Equals(object other) => other is Vector2 v && Equals(v);
        public override int GetHashCode() => HashCode.Combine(x, y);
    }

    [Serializable]
    public struct Vector3
    {
        public float x, y, z;

        public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }

        public static Vector3 zero => new Vector3(0, 0, 0);
        public static Vector3 one => new Vector3(1, 1, 1);
        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
        public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
        public static Vector3 operator *(Vector3 a, float d) => new Vector3(a.x * d, a.y * d, a.z * d);
        public static Vector3 operator *(float d, Vector3 a) => a * d;
        public static Vector3 operator /(Vector3 a, float d) => new Vector3(a.x / d, a.y / d, a.z / d);

        /// <summary>a + (b - a) * t, with t clamped to [0, 1].</summary>
        public static Vector3 Lerp(Vector3 a, Vector3 b, float t)
        {
            t = Math.Clamp(t, 0f, 1f);
            return new Vector3(a.x + (b.x - a.x) * t, a.y + (b.y - a.y) * t, a.z + (b.z - a.z) * t);
        }

        public static float Distance(Vector3 a, Vector3 b)
        {
            Vector3 d = a - b;
            return (float)Math.Sqrt(d.x * d.x + d.y * d.y + d.z * d.z);
        }
    }

    [Serializable]
    public struct Quaternion
    {
        public float x, y, z, w;

        Quaternion(float x, float y, float z, float w) { this.x = x; this.y = y; this.z = z; this.w = w; }

        public static Quaternion identity => new Quaternion(0, 0, 0, 1);

        /// <summary>Rotation by z, then x, then y degrees, as Unity composes Euler angles.</summary>
        public static Quaternion Euler(Vector3 euler)
        {
            double hx = euler.x * Math.PI / 360, hy = euler.y * Math.PI / 360, hz = euler.z * Math.PI / 360;
            var qx = new Quaternion((float)Math.Sin(hx), 0, 0, (float)Math.Cos(hx));
            var qy = new Quaternion(0, (float)Math.Sin(hy), 0, (float)Math.Cos(hy));
            var qz = new Quaternion(0, 0, (float)Math.Sin(hz), (float)Math.Cos(hz));
            return Multiply(Multiply(qy, qx), qz);
        }

        static Quaternion Multiply(Quaternion a, Quaternion b)
        {
            return new Quaternion(
                a.w * b.x + a.x * b.w + a.y * b.z - a.z * b.y,
                a.w * b.y - a.x * b.z + a.y * b.w + a.z * b.x,
                a.w * b.z + a.x * b.y - a.y * b.x + a.z * b.w,
                a.w * b.w - a.x * b.x - a.y * b.y - a.z * b.z);
        }
    }

    [Serializable]
    public struct Color
    {
        public float r, g, b, a;

        public Color(float r, float g, float b, float a) { this.r = r; this.g = g; this.b = b; this.a = a; }

        internal static Color white => new Color(1, 1, 1, 1);
    }

    public static class Mathf
    {
        public static float Sqrt(float f) => (float)Math.Sqrt(f);
        public static float Pow(float f, float p) => (float)Math.Pow(f, p);
        public static float Floor(float f) => (float)Math.Floor(f);
    }

    /// <summary>Unity's Random on System.Random; InitState(seed) makes it repeatable.</summary>
    public static class Random
    {
        static System.Random generator = new System.Random();
        public static void InitState(int seed) => generator = new System.Random(seed);

        /// <summary>An int in [minInclusive, maxExclusive); minInclusive when the range is empty.</summary>
        public static int Range(int minInclusive, int maxExclusive) => maxExclusive <= minInclusive ? minInclusive : generator.Next(minInclusive, maxExclusive);

        /// <summary>A float in [minInclusive, maxInclusive].</summary>
        public static float Range(float minInclusive, float maxInclusive)
        {
            const int steps = 1 << 24;
            float t = generator.Next(0, steps + 1) / (float)steps;
            return minInclusive + (maxInclusive - minInclusive) * t;
        }
    }

    /// <summary>The simulated clock that Player.Frame advances.</summary>
    public static class Time
    {
        public static float time => (float)Player.now;
        /// <summary>
        /// This stub always returns the same step, frameTime, which Frame also adds to Time.time.
        /// In Unity, deltaTime is the measured length of the last frame and varies from frame to
        /// frame.
        /// </summary>
        public static float deltaTime => Player.frameTime;
    }

    // -------------------------------------------------------------------- the device, set by the host

    public static class Screen
    {
        /// <summary>
        /// Width, height and dpi are fixed values that the host may overwrite. Unity reads them
        /// from the device's display.
        /// </summary>
        public static int width = 1080;
        public static int height = 1920;
        public static float dpi = 420;
    }

    public enum RuntimePlatform { Android = 11 }

    public static class Application
    {
        static string dataPath = Path.Combine(Path.GetTempPath(), "unity-player-data");

        /// <summary>Folder for save files and PlayerPrefs; made when read.</summary>
        public static string persistentDataPath
        {
            get
            {
                Directory.CreateDirectory(dataPath);
                return dataPath;
            }
            // Unity's persistentDataPath has no setter and points to a per-application folder on
            // the device. This stub lets the host point it at any folder.
            set => dataPath = value;
        }

        /// <summary>
        /// Fixed to Android unless the host changes it. Unity reports the platform the player
        /// actually runs on.
        /// </summary>
        public static RuntimePlatform platform = RuntimePlatform.Android;

        /// <summary>Set by Quit; the host stops running frames when it sees it.</summary>
        public static bool hasQuit;

        /// <summary>Sends OnApplicationQuit to the scripts, saves PlayerPrefs and sets hasQuit.</summary>
        public static void Quit()
        {
            Player.SendToAll("OnApplicationQuit");
            PlayerPrefs.Save();
            hasQuit = true;
        }
    }

    public enum KeyCode { Escape = 27 }

    public static class Input
    {
        /// <summary>Keys the host holds down.</summary>
        public static HashSet<KeyCode> heldKeys = new HashSet<KeyCode>();
        public static bool GetKey(KeyCode key) => heldKeys.Contains(key);
    }

    /// <summary>Kept in a plain key=value text file, PlayerPrefs.txt, under Application.persistentDataPath.</summary>
    public static class PlayerPrefs
    {
        static Dictionary<string, string> values;
        static string loadedFrom;

        static Dictionary<string, string> Values
        {
            get
            {
                string folder = Application.persistentDataPath;
                if (values == null || loadedFrom != folder)
                {
                    values = new Dictionary<string, string>();
                    loadedFrom = folder;
                    string file = Path.Combine(folder, "PlayerPrefs.txt");
                    if (File.Exists(file))
                    {
                        foreach (string line in File.ReadAllLines(file))
                        {
                            int cut = line.IndexOf('=');
                            if (cut > 0)
                                values[line.Substring(0, cut)] = line.Substring(cut + 1);
                        }
                    }
                }
                return values;
            }
        }

        public static bool HasKey(string key) => Values.ContainsKey(key);

        public static int GetInt(string key, int defaultValue = 0)
        {
            return Values.TryGetValue(key, out string text) && int.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out int value)
                ? value : defaultValue;
        }

        public static void SetInt(string key, int value) => Values[key] = value.ToString(CultureInfo.InvariantCulture);

        /// <summary>Writes the values to the file.</summary>
        public static void Save()
        {
            Dictionary<string, string> current = Values;
            File.WriteAllLines(Path.Combine(loadedFrom, "PlayerPrefs.txt"), current.Select(pair => pair.Key + "=" + pair.Value));
        }
    }

    /// <summary>
    /// The game services' achievements and leaderboards: the sign-in service is not rebuilt, signing in always
    /// succeeds; what is reported once signed in is kept, and ShowLeaderboardUI prints it as one "[leaderboard] ..." line.
    /// </summary>
    public static class Social
    {
        static readonly Dictionary<string, long> bestScores = new Dictionary<string, long>();
        static readonly Dictionary<string, double> achievements = new Dictionary<string, double>();

        public static readonly LocalUser localUser = new LocalUser();

        public static void ReportProgress(string achievementID, double progress, Action<bool> callback)
        {
            if (!localUser.authenticated)
            {
                callback?.Invoke(false);
                return;
            }
            achievements[achievementID] = achievements.TryGetValue(achievementID, out double old) ? Math.Max(old, progress) : progress;
            callback?.Invoke(true);
        }

        public static void ReportScore(long score, string board, Action<bool> callback)
        {
            if (!localUser.authenticated)
            {
                callback?.Invoke(false);
                return;
            }
            if (!bestScores.TryGetValue(board, out long best) || score > best)
                bestScores[board] = score;
            callback?.Invoke(true);
        }

        public static void ShowLeaderboardUI()
        {
            string scores = bestScores.Count == 0 ? "none" : string.Join(", ", bestScores.Select(p => p.Key + " " + p.Value));
            string unlocked = achievements.Count == 0 ? "none"
                : string.Join(", ", achievements.Select(p => p.Key + " " + p.Value.ToString("0.#", CultureInfo.InvariantCulture) + "%"));
            Console.WriteLine("[leaderboard] scores: " + scores + "; achievements: " + unlocked);
        }

        internal static void Forget()
        {
            bestScores.Clear();
            achievements.Clear();
            localUser.authenticated = false;
        }
    }

    /// <summary>The player of the game services.</summary>
    public sealed class LocalUser
    {
        public bool authenticated { get; internal set; }

        public void Authenticate(Action<bool> callback)
        {
            authenticated = true;
            callback?.Invoke(true);
        }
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
        /// <summary>Loads the scene (its registered builder) at the end of the frame.</summary>
        public static void LoadScene(string sceneName) => Player.RequestScene(sceneName);
        public static Scene GetActiveScene() => new Scene { name = Player.activeScene };
    }
}
