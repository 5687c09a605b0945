// Plain stand-in for the Unity engine's object model and frame loop: objects, the GameObject/Component/Transform
// hierarchy, MonoBehaviour messages and coroutines, Destroy, Find, Instantiate and time. It draws nothing.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.EventSystems;

namespace UnityEngine
{
    public class Object
    {
        static int nextInstanceId;
        readonly int instanceId = ++nextInstanceId;
        string objectName = "";
        internal bool destroyed;

        public string name
        {
            get { return this is Component c ? c.gameObject.name : objectName; }
            set { if (this is Component c) c.gameObject.name = value; else objectName = value; }
        }

        public int GetInstanceID() { return instanceId; }
        public override int GetHashCode() { return instanceId; }
        public override bool Equals(object other)
        {
            if (other == null) return destroyed;
            return ReferenceEquals(this, other);
        }
        /// <summary>
        /// The parentheses hold only the short type name in this stub, whereas Unity's text gives
        /// the namespace-qualified type, such as UnityEngine.GameObject.
        /// </summary>
        public override string ToString() { return name + " (" + GetType().Name + ")"; }

        static bool IsNull(Object o) { return ReferenceEquals(o, null) || o.destroyed; }
        public static bool operator ==(Object a, Object b)
        {
            bool an = IsNull(a), bn = IsNull(b);
            if (an || bn) return an && bn;
            return ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) { return !(a == b); }
        public static implicit operator bool(Object o) { return !IsNull(o); }

        protected internal virtual void OnInstanceDestroyed() { }

        public static void Destroy(Object obj, float t = 0f)
        {
            if (IsNull(obj)) return;
            EngineLoop.pendingDestroy.Add(new KeyValuePair<Object, float>(obj, Time.time + t));
        }
        public static void DestroyObject(Object obj) { Destroy(obj); }
        public static void DestroyImmediate(Object obj) { EngineLoop.DestroyNow(obj); }
        /// <summary>
        /// Empty in this stub, so the object is not marked in any way; in Unity it keeps the root
        /// object alive when a new scene replaces the current one.
        /// </summary>
        public static void DontDestroyOnLoad(Object obj) { }

        public static Object Instantiate(Object original)
        {
            // Only a GameObject or a Component can be copied in this stub: any other Object, such
            // as a Material, fails this cast, whereas Unity clones those too.
            GameObject source = original is Component comp ? comp.gameObject : (GameObject)original;
            GameObject copy = Cloner.Clone(source);
            return original is Component c ? copy.GetComponent(c.GetType()) : copy;
        }
        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation)
        {
            Object copy = Instantiate(original);
            Transform t = copy is Component c ? c.transform : ((GameObject)copy).transform;
            t.position = position;
            t.rotation = rotation;
            return copy;
        }
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
        {
            return (T)Instantiate((Object)original, position, rotation);
        }

        public static T FindObjectOfType<T>() where T : Object { return (T)FindObjectOfType(typeof(T)); }
        /// <summary>
        /// Only components are gathered, so asking for the GameObject type gives null in this stub,
        /// though Unity finds GameObjects as well.
        /// </summary>
        public static Object FindObjectOfType(Type type) { return FindAll(type).FirstOrDefault(); }
        public static T[] FindObjectsOfType<T>() where T : Object { return FindAll(typeof(T)).Cast<T>().ToArray(); }

        static IEnumerable<Object> FindAll(Type type)
        {
            foreach (GameObject go in GameObject.SceneObjects())
                if (go.activeInHierarchy)
                    foreach (Component c in go.GetComponents(type)) yield return c;
        }
    }

    public sealed class GameObject : Object
    {
        // The scene's objects that are not destroyed, in the order they were made (prefab assets are not in it).
        static readonly List<GameObject> all = new List<GameObject>();
        internal readonly List<Component> components = new List<Component>();
        internal bool isAsset;
        bool active = true;
        Transform ownTransform;

        public GameObject() : this("New Game Object") { }
        public GameObject(string name) : this(name, false) { }
        GameObject(string name, bool asset)
        {
            this.name = name;
            isAsset = asset;
            ownTransform = new Transform();
            Attach(ownTransform);
            if (!asset) all.Add(this);
        }

        internal static GameObject CreateAsset(string name) { return new GameObject(name, true); }
        // The list itself: a caller that may make or destroy objects while going through it copies it first.
        internal static IReadOnlyList<GameObject> SceneObjects() { return all; }
        internal static void ClearAll() { all.Clear(); }
        internal void RemoveFromScene() { all.Remove(this); }

        public GameObject gameObject { get { return this; } }
        public Transform transform { get { return ownTransform; } }
        /// <summary>
        /// Any string is accepted as a tag in this stub; Unity throws when a tag that is not
        /// defined in its tag list is assigned.
        /// </summary>
        public string tag { get; set; } = "Untagged";
        public int layer { get; set; }
        public bool activeSelf { get { return active; } }
        public bool activeInHierarchy
        {
            get { return active && (ownTransform.parent == null || ownTransform.parent.gameObject.activeInHierarchy); }
        }

        public void SetActive(bool value)
        {
            if (active == value) return;
            if (isAsset) { active = value; return; }
            if (value)
            {
                active = true;
                foreach (MonoBehaviour m in GetComponentsInChildren<MonoBehaviour>(true))
                    if (m.gameObject.activeInHierarchy) EngineLoop.Awaken(m);
            }
            else
            {
                // The behaviours that were active, told once the object is off.
                MonoBehaviour[] wereActive = GetComponentsInChildren<MonoBehaviour>();
                active = false;
                foreach (MonoBehaviour m in wereActive)
                {
                    EngineLoop.StopCoroutines(m, null);
                    if (m.enabled && m.awoken) EngineLoop.Send(m, "OnDisable", null);
                }
            }
        }

        public bool CompareTag(string t) { return tag == t; }

        void Attach(Component c)
        {
            c.owner = this;
            components.Add(c);
        }

        public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }
        public Component AddComponent(Type type) { return AddComponent(type, true); }

        // Instantiate adds all the components of a copy before any of them wakes.
        internal Component AddComponent(Type type, bool awaken)
        {
            if (type == typeof(Transform)) return ownTransform;
            if (type == typeof(RectTransform))
            {
                if (ownTransform is RectTransform rt) return rt;
                var rect = new RectTransform();
                ownTransform.ReplaceWith(rect);
                components[components.IndexOf(ownTransform)] = rect;
                rect.owner = this;
                ownTransform = rect;
                return rect;
            }
            var c = (Component)Activator.CreateInstance(type, true);
            Attach(c);
            if (typeof(UI.Graphic).IsAssignableFrom(type) || typeof(Canvas).IsAssignableFrom(type)) AddComponent(typeof(RectTransform));
            if (awaken && c is MonoBehaviour m && !isAsset && activeInHierarchy) EngineLoop.Awaken(m);
            return c;
        }

        internal void RemoveComponent(Component c) { components.Remove(c); }

        public T GetComponent<T>() { return (T)(object)GetComponent(typeof(T)); }
        public Component GetComponent(Type type)
        {
            foreach (Component c in components)
                if (!c.destroyed && type.IsInstanceOfType(c)) return c;
            return null;
        }
        public Component GetComponent(string type)
        {
            foreach (Component c in components)
                if (!c.destroyed && c.GetType().Name == type) return c;
            return null;
        }
        public T[] GetComponents<T>() { return components.Where(c => !c.destroyed && c is T).Cast<T>().ToArray(); }
        public Component[] GetComponents(Type type) { return components.Where(c => !c.destroyed && type.IsInstanceOfType(c)).ToArray(); }

        public T GetComponentInChildren<T>(bool includeInactive = false)
        {
            return GetComponentsInChildren<T>(includeInactive).FirstOrDefault();
        }
        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            var list = new List<T>();
            Collect(this, includeInactive, list);
            return list.ToArray();
        }
        static void Collect<T>(GameObject go, bool includeInactive, List<T> list)
        {
            if (!includeInactive && !go.activeInHierarchy) return;
            list.AddRange(go.GetComponents<T>());
            foreach (Transform child in go.transform.Children()) Collect(child.gameObject, includeInactive, list);
        }
        public T GetComponentInParent<T>()
        {
            for (Transform t = ownTransform; t != null; t = t.parent)
            {
                T c = t.gameObject.GetComponent<T>();
                if (c != null) return c;
            }
            return default(T);
        }

        public static GameObject Find(string name)
        {
            // A leading '/' leaves an empty first part here, which matches no root object, so
            // "/Name" gives null; in Unity a leading '/' means the search starts at the root
            // objects.
            if (name.Contains("/"))
            {
                string[] parts = name.Split('/');
                foreach (GameObject go in SceneObjects())
                    if (go.activeInHierarchy && go.transform.parent == null && go.name == parts[0])
                    {
                        Transform t = go.transform.Find(string.Join("/", parts.Skip(1)));
                        if (t != null) return t.gameObject;
                    }
                return null;
            }
            return SceneObjects().FirstOrDefault(g => g.activeInHierarchy && g.name == name);
        }
        /// <summary>
        /// A tag that is not defined just gives null in this stub, unlike Unity, which throws for
        /// it.
        /// </summary>
        public static GameObject FindGameObjectWithTag(string tag)
        {
            return SceneObjects().FirstOrDefault(g => g.activeInHierarchy && g.tag == tag);
        }

        internal void SendMessageToAll(string method, object arg)
        {
            foreach (Component c in components.ToArray())
                if (c is MonoBehaviour m && !m.destroyed && m.enabled && m.awoken) EngineLoop.Send(m, method, arg);
        }
    }

    public class Component : Object
    {
        internal GameObject owner;
        public GameObject gameObject { get { return owner; } }
        public Transform transform { get { return owner.transform; } }
        public string tag { get { return owner.tag; } set { owner.tag = value; } }
        public bool CompareTag(string t) { return owner.CompareTag(t); }
        public T GetComponent<T>() { return owner.GetComponent<T>(); }
        public Component GetComponent(Type type) { return owner.GetComponent(type); }
        public Component GetComponent(string type) { return owner.GetComponent(type); }
        public T[] GetComponents<T>() { return owner.GetComponents<T>(); }
        public Component[] GetComponents(Type type) { return owner.GetComponents(type); }
        public T GetComponentInChildren<T>(bool includeInactive = false) { return owner.GetComponentInChildren<T>(includeInactive); }
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) { return owner.GetComponentsInChildren<T>(includeInactive); }
        public T GetComponentInParent<T>() { return owner.GetComponentInParent<T>(); }
    }

    public class Behaviour : Component
    {
        bool isEnabled = true;
        public bool enabled
        {
            get { return isEnabled; }
            set
            {
                if (isEnabled == value) return;
                isEnabled = value;
                if (!value && this is MonoBehaviour m && m.awoken && gameObject.activeInHierarchy) EngineLoop.Send(m, "OnDisable", null);
            }
        }
        internal bool isActiveAndEnabled { get { return isEnabled && gameObject.activeInHierarchy; } }
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool awoken, started, destroying;

        public Coroutine StartCoroutine(IEnumerator routine) { return EngineLoop.StartCoroutine(this, routine, null); }
        public Coroutine StartCoroutine(string methodName) { return StartCoroutine(methodName, null); }
        public Coroutine StartCoroutine(string methodName, object value)
        {
            MethodInfo m = EngineLoop.FindMessage(GetType(), methodName, value == null ? 0 : 1);
            var routine = (IEnumerator)m.Invoke(this, value == null ? null : new[] { value });
            return EngineLoop.StartCoroutine(this, routine, methodName);
        }
        public void StopCoroutine(string methodName) { EngineLoop.StopCoroutines(this, methodName); }
        public void StopAllCoroutines() { EngineLoop.StopCoroutines(this, null); }
        public void Invoke(string methodName, float time) { EngineLoop.invokes.Add(new EngineLoop.Timer { owner = this, method = methodName, due = Time.time + time }); }
        public static void print(object message) { Console.WriteLine(message); }
    }

    public class Transform : Component, IEnumerable
    {
        Vector3 localPos;
        Quaternion localRot = Quaternion.identity;
        Vector3 localScl = Vector3.one;
        Transform parentTransform;
        internal readonly List<Transform> children = new List<Transform>();

        internal IEnumerable<Transform> Children() { return children.Where(c => !c.gameObject.destroyed).ToArray(); }

        internal void ReplaceWith(Transform other)
        {
            other.localPos = localPos; other.localRot = localRot; other.localScl = localScl;
            other.parentTransform = parentTransform;
            if (parentTransform != null) parentTransform.children[parentTransform.children.IndexOf(this)] = other;
            other.children.AddRange(children);
            foreach (Transform c in children) c.parentTransform = other;
            children.Clear();
            parentTransform = null;
        }

        static Vector3 Scale(Vector3 a, Vector3 b) { return new Vector3(a.x * b.x, a.y * b.y, a.z * b.z); }
        static float Div(float a, float b) { return b == 0f ? 0f : a / b; }
        static Vector3 Unscale(Vector3 a, Vector3 b) { return new Vector3(Div(a.x, b.x), Div(a.y, b.y), Div(a.z, b.z)); }

        // A position that is not a finite number is refused with an error message, and the old one kept.
        public Vector3 localPosition
        {
            get { return localPos; }
            set
            {
                if (float.IsFinite(value.x) && float.IsFinite(value.y) && float.IsFinite(value.z)) localPos = value;
                else Console.Error.WriteLine("Error: localPosition assign attempt for '" + gameObject.name + "' is not valid: " + value);
            }
        }
        public Quaternion localRotation { get { return localRot; } set { localRot = value; } }
        public Vector3 localScale { get { return localScl; } set { localScl = value; } }
        public Vector3 localEulerAngles { get { return localRot.eulerAngles; } set { localRot = Quaternion.Euler(value.x, value.y, value.z); } }

        public Vector3 position
        {
            get { return parentTransform == null ? localPos : parentTransform.TransformPoint(localPos); }
            set { localPos = parentTransform == null ? value : parentTransform.InverseTransformPoint(value); }
        }
        public Quaternion rotation
        {
            get { return parentTransform == null ? localRot : parentTransform.rotation * localRot; }
            set { localRot = parentTransform == null ? value : Quaternion.Inverse(parentTransform.rotation) * value; }
        }
        public Vector3 eulerAngles { get { return rotation.eulerAngles; } set { rotation = Quaternion.Euler(value.x, value.y, value.z); } }
        internal Vector3 lossyScale { get { return parentTransform == null ? localScl : Scale(parentTransform.lossyScale, localScl); } }

        public Vector3 TransformPoint(Vector3 p)
        {
            Vector3 inParent = localPos + localRot * Scale(localScl, p);
            return parentTransform == null ? inParent : parentTransform.TransformPoint(inParent);
        }
        public Vector3 InverseTransformPoint(Vector3 p)
        {
            Vector3 inParent = parentTransform == null ? p : parentTransform.InverseTransformPoint(p);
            return Unscale(Quaternion.Inverse(localRot) * (inParent - localPos), localScl);
        }
        public void Translate(Vector3 translation) { position = position + rotation * translation; }
        public void Rotate(Vector3 eulers) { localRot = localRot * Quaternion.Euler(eulers.x, eulers.y, eulers.z); }

        public Transform parent { get { return parentTransform; } set { SetParent(value, true); } }
        public void SetParent(Transform p) { SetParent(p, true); }
        public void SetParent(Transform p, bool worldPositionStays)
        {
            Vector3 pos = position, scale = lossyScale;
            Quaternion rot = rotation;
            if (parentTransform != null) parentTransform.children.Remove(this);
            parentTransform = p;
            if (p != null) p.children.Add(this);
            if (!worldPositionStays) return;
            position = pos;
            rotation = rot;
            localScl = p == null ? scale : Unscale(scale, p.lossyScale);
        }

        public int childCount { get { return Children().Count(); } }
        public Transform GetChild(int index) { return Children().ElementAt(index); }
        public Transform Find(string n)
        {
            Transform t = this;
            foreach (string part in n.Split('/'))
            {
                t = t.Children().FirstOrDefault(c => c.gameObject.name == part);
                if (t == null) return null;
            }
            return t;
        }
        public IEnumerator GetEnumerator() { return Children().GetEnumerator(); }
    }

    public sealed partial class RectTransform : Transform { }

    public class HideInInspector : Attribute { }
    public class SerializeField : Attribute { }

    public static class Time
    {
        /// <summary>
        /// Every frame counts as exactly 1/30 s in this stub, so Time.time moves on by that step on
        /// each Frame call; Unity measures the real time between frames.
        /// </summary>
        internal static float frameDelta = 1f / 30f;
        internal static bool inFixedStep;
        public static float deltaTime { get { return inFixedStep ? fixedDeltaTime : frameDelta; } }
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static float time { get; internal set; }
        internal static int frameCount { get; set; }
    }

    public class YieldInstruction { }
    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour owner;
        internal IEnumerator routine;
        internal string methodName;
        internal object waitFor;
        internal float resumeAt;
        internal int readyFrame;
        internal bool done;
    }
    public sealed class WaitForSeconds : YieldInstruction
    {
        internal float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }
    public sealed class WaitForFixedUpdate : YieldInstruction { }
    public sealed class WaitForEndOfFrame : YieldInstruction { }

    /// <summary>The host's frame driver: what the engine's player loop does, in its order.</summary>
    public static class EngineLoop
    {
        internal class Timer { public MonoBehaviour owner; public string method; public float due; }

        static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        static readonly List<Coroutine> coroutines = new List<Coroutine>();
        internal static readonly List<Timer> invokes = new List<Timer>();
        internal static readonly List<KeyValuePair<Object, float>> pendingDestroy = new List<KeyValuePair<Object, float>>();
        static readonly Dictionary<(Type, string, int), MethodInfo> messageCache = new Dictionary<(Type, string, int), MethodInfo>();
        static List<MonoBehaviour> deferredAwake;
        static float fixedAccumulator;

        /// <summary>Exceptions thrown by scripts; the engine logs them and goes on.</summary>
        public static readonly List<Exception> Errors = new List<Exception>();

        /// <summary>Builds a scene as a scene load does: every object exists before any Awake runs;
        /// Awake then runs for the listed types first, in that order (the script execution order), then for the rest.</summary>
        public static void LoadScene(Action build, params Type[] executionOrder)
        {
            deferredAwake = new List<MonoBehaviour>();
            try { build(); }
            finally
            {
                var pending = deferredAwake;
                deferredAwake = null;
                foreach (Type t in executionOrder)
                    foreach (MonoBehaviour m in pending.ToArray())
                        if (t.IsInstanceOfType(m)) { pending.Remove(m); Awaken(m); }
                foreach (MonoBehaviour m in pending) Awaken(m);
            }
        }

        public static void Frame()
        {
            Time.frameCount++;
            foreach (MonoBehaviour m in Live()) if (!m.started && m.enabled) StartBehaviour(m);
            fixedAccumulator += Time.frameDelta;
            while (fixedAccumulator >= Time.fixedDeltaTime - 1e-6f)
            {
                fixedAccumulator -= Time.fixedDeltaTime;
                Time.inFixedStep = true;
                SendToStarted("FixedUpdate");
                Physics2D.Step(Time.fixedDeltaTime);
                Time.inFixedStep = false;
                ResumeCoroutines(c => c.waitFor is WaitForFixedUpdate);
            }
            EventSystem.Process();
            SendToStarted("Update");
            Time.time += Time.frameDelta;
            ResumeCoroutines(c => (c.waitFor == null && c.readyFrame <= Time.frameCount) || (c.waitFor is WaitForSeconds && Time.time >= c.resumeAt - 1e-5f));
            foreach (Timer t in invokes.ToArray())
            {
                if (Time.time < t.due - 1e-5f) continue;
                invokes.Remove(t);
                if (t.owner) Call(t.owner, FindMessage(t.owner.GetType(), t.method, 0), null);
            }
            SendToStarted("LateUpdate");
            Renderer.UpdateVisibility();
            ResumeCoroutines(c => c.waitFor is WaitForEndOfFrame);
            foreach (var pair in pendingDestroy.ToArray())
                if (Time.time >= pair.Value - 1e-5f) { pendingDestroy.Remove(pair); DestroyNow(pair.Key); }
            Input.EndFrame();
        }

        /// <summary>Destroys every scene object and clears the engine's static state.</summary>
        public static void Reset()
        {
            foreach (GameObject go in GameObject.SceneObjects().ToArray()) if (go.transform.parent == null) DestroyNow(go);
            GameObject.ClearAll();
            behaviours.Clear(); coroutines.Clear(); invokes.Clear(); pendingDestroy.Clear(); Errors.Clear();
            Time.time = 0; Time.frameCount = 0; fixedAccumulator = 0;
            EventSystem.ResetState();
            Physics2D.ResetState();
            Resources.ResetState();
            Application.ResetState();
            Screen.ResetState();
            PlayerPrefs.ResetState();
            Input.ResetState();
        }

        static List<MonoBehaviour> Live()
        {
            behaviours.RemoveAll(m => m.destroyed);
            return behaviours.Where(m => m.gameObject.activeInHierarchy).ToList();
        }

        static void SendToStarted(string message)
        {
            foreach (MonoBehaviour m in Live()) if (m.enabled && m.started && !m.destroyed) Send(m, message, null);
        }

        /// <summary>
        /// Only Awake is sent here; OnEnable is not sent anywhere in this stub, whereas Unity calls
        /// it right after Awake and again whenever the behaviour or its object is enabled.
        /// </summary>
        internal static void Awaken(MonoBehaviour m)
        {
            if (m.awoken || m.destroyed) return;
            if (deferredAwake != null) { if (!deferredAwake.Contains(m)) deferredAwake.Add(m); return; }
            m.awoken = true;
            behaviours.Add(m);
            Send(m, "Awake", null);
        }

        static void StartBehaviour(MonoBehaviour m)
        {
            m.started = true;
            MethodInfo start = FindMessage(m.GetType(), "Start", 0);
            if (start == null) return;
            if (Call(m, start, null) is IEnumerator routine) StartCoroutine(m, routine, null);
        }

        internal static MethodInfo FindMessage(Type type, string name, int argCount)
        {
            var key = (type, name, argCount);
            if (messageCache.TryGetValue(key, out MethodInfo found)) return found;
            for (Type t = type; t != null && t != typeof(Object); t = t.BaseType)
            {
                found = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .FirstOrDefault(mi => mi.Name == name && mi.GetParameters().Length == argCount);
                if (found != null) break;
            }
            messageCache[key] = found;
            return found;
        }

        internal static void Send(MonoBehaviour m, string message, object arg)
        {
            MethodInfo mi = FindMessage(m.GetType(), message, arg == null ? 0 : 1);
            if (mi != null) Call(m, mi, arg == null ? null : new[] { arg });
        }

        static object Call(MonoBehaviour m, MethodInfo mi, object[] args)
        {
            try { return mi.Invoke(m, args); }
            catch (TargetInvocationException e) { Log(e.InnerException); return null; }
        }

        internal static void Log(Exception e)
        {
            Errors.Add(e);
            Console.Error.WriteLine("Exception: " + e.GetType().Name + ": " + e.Message + "\n" + e.StackTrace);
        }

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine, string methodName)
        {
            var c = new Coroutine { owner = owner, routine = routine, methodName = methodName };
            coroutines.Add(c);
            Advance(c);
            return c;
        }

        internal static void StopCoroutines(MonoBehaviour owner, string methodName)
        {
            foreach (Coroutine c in coroutines.ToArray())
                if (c.owner == owner && (methodName == null || c.methodName == methodName)) { c.done = true; coroutines.Remove(c); }
        }

        static void Advance(Coroutine c)
        {
            bool more;
            try { more = c.routine.MoveNext(); }
            catch (Exception e) { Log(e); more = false; }
            if (!more || c.done) { c.done = true; coroutines.Remove(c); return; }
            c.waitFor = c.routine.Current;
            c.readyFrame = Time.frameCount + 1;
            if (c.waitFor is WaitForSeconds w) c.resumeAt = Time.time + w.seconds;
        }

        static void ResumeCoroutines(Func<Coroutine, bool> ready)
        {
            foreach (Coroutine c in coroutines.ToArray())
            {
                if (c.done || !ready(c)) continue;
                if (!c.owner || !c.owner.gameObject.activeInHierarchy) { coroutines.Remove(c); continue; }
                Advance(c);
            }
        }

        /// <summary>
        /// A Transform passed here takes its whole GameObject with it in this stub; Unity refuses
        /// to destroy a Transform component and logs an error instead.
        /// </summary>
        internal static void DestroyNow(Object obj)
        {
            if (ReferenceEquals(obj, null) || obj.destroyed) return;
            if (obj is GameObject go)
            {
                foreach (Transform child in go.transform.children.ToArray()) DestroyNow(child.gameObject);
                // Every script hears OnDestroy while its siblings are still there; then all are gone.
                Component[] components = go.components.ToArray();
                foreach (Component c in components) SendDestroy(c);
                foreach (Component c in components) DestroyComponent(c);
                if (go.transform.parent != null) go.transform.parent.children.Remove(go.transform);
                go.RemoveFromScene();
                go.destroyed = true;
                go.OnInstanceDestroyed();
            }
            else if (obj is Transform t) DestroyNow(t.gameObject);
            else if (obj is Component comp) { DestroyComponent(comp); comp.gameObject.RemoveComponent(comp); }
            else { obj.destroyed = true; obj.OnInstanceDestroyed(); }
        }

        static void SendDestroy(Component c)
        {
            if (c.destroyed || !(c is MonoBehaviour m) || !m.awoken || m.destroying) return;
            m.destroying = true;
            StopCoroutines(m, null);
            if (m.enabled && m.gameObject.activeInHierarchy) Send(m, "OnDisable", null);
            Send(m, "OnDestroy", null);
        }

        static void DestroyComponent(Component c)
        {
            if (c.destroyed) return;
            SendDestroy(c);
            c.destroyed = true;
            c.OnInstanceDestroyed();
        }
    }

    /// <summary>Instantiate: a copy of a hierarchy and of its components' serialized fields.</summary>
    static class Cloner
    {
        internal static GameObject Clone(GameObject source)
        {
            var map = new Dictionary<Object, Object>();
            GameObject copy = CopyTree(source, map);
            foreach (var pair in map)
                if (pair.Key is Component from && !(from is Transform))
                {
                    CopyFields(from, (Component)pair.Value, map);
                    if (from is Behaviour b) ((Behaviour)pair.Value).enabled = b.enabled;
                }
            if (!copy.activeInHierarchy) return copy;
            foreach (MonoBehaviour m in copy.GetComponentsInChildren<MonoBehaviour>()) EngineLoop.Awaken(m);
            return copy;
        }

        static GameObject CopyTree(GameObject source, Dictionary<Object, Object> map)
        {
            // The copy keeps the source's name here, whereas Unity's Instantiate appends "(Clone)"
            // to it.
            var copy = new GameObject(source.name) { tag = source.tag, layer = source.layer };
            map[source] = copy;
            if (source.transform is RectTransform srt) ((RectTransform)copy.AddComponent<RectTransform>()).CopyRectFrom(srt);
            map[source.transform] = copy.transform;
            copy.transform.localPosition = source.transform.localPosition;
            copy.transform.localRotation = source.transform.localRotation;
            copy.transform.localScale = source.transform.localScale;
            foreach (Component c in source.components)
                if (!(c is Transform) && !c.destroyed) map[c] = copy.AddComponent(c.GetType(), false);
            foreach (Transform child in source.transform.Children())
                CopyTree(child.gameObject, map).transform.SetParent(copy.transform, false);
            if (!source.activeSelf) copy.SetActive(false);
            return copy;
        }

        static void CopyFields(Component from, Component to, Dictionary<Object, Object> map)
        {
            for (Type t = from.GetType(); t != typeof(MonoBehaviour) && t != typeof(Component) && t != null; t = t.BaseType)
            {
                // The engine's own components copy all their state; a script's only its serialized fields.
                string ns = t.Namespace ?? "";
                bool engine = ns.StartsWith("UnityEngine") || ns.StartsWith("TMPro");
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    // Unity also leaves out public fields marked [System.NonSerialized] when it
                    // clones a script; this test copies them.
                    bool serialized = (f.IsPublic || f.IsDefined(typeof(SerializeField))) && !f.IsInitOnly;
                    if (!serialized && !engine) continue;
                    object v = f.GetValue(from);
                    if (v is Object o) v = map.TryGetValue(o, out Object mapped) ? mapped : o;
                    else if (v is IList list && !(v is Array) && f.FieldType.IsGenericType && !f.IsInitOnly)
                    {
                        var copy = (IList)Activator.CreateInstance(f.FieldType);
                        foreach (object item in list) copy.Add(item is Object io && map.TryGetValue(io, out Object m2) ? m2 : item);
                        v = copy;
                    }
                    else if (v != null && !IsPlain(v.GetType())) continue;
                    f.SetValue(to, v);
                }
            }
        }

        /// <summary>
        /// A field holding an instance of any other class is skipped and keeps whatever the new
        /// component set up, and an array is shared by reference with its elements left unmapped;
        /// Unity copies serializable classes and arrays by value and points their object references
        /// at the copies.
        /// </summary>
        static bool IsPlain(Type t)
        {
            return t.IsValueType || t == typeof(string) || t.IsArray;
        }
    }
}

namespace UnityEngine.Events
{
    public delegate void UnityAction<T0>(T0 arg0);
    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);

    /// <summary>
    /// Listeners can only be added or all cleared in this stub; Unity's class also has
    /// RemoveListener and listeners set up in the Inspector.
    /// </summary>
    public abstract class UnityEvent<T0>
    {
        readonly System.Collections.Generic.List<UnityAction<T0>> listeners = new System.Collections.Generic.List<UnityAction<T0>>();
        public void AddListener(UnityAction<T0> call) { listeners.Add(call); }
        public void RemoveAllListeners() { listeners.Clear(); }
        public void Invoke(T0 arg0) { foreach (var l in listeners.ToArray()) l(arg0); }
    }
}

namespace UnityEngine.SceneManagement
{
    public struct Scene { }
    public enum LoadSceneMode { Single, Additive }
    public static class SceneManager
    {
        /// <summary>
        /// This event is never raised in this stub, whereas Unity raises it after each scene load;
        /// the Scene struct carries no data here either.
        /// </summary>
        public static event UnityEngine.Events.UnityAction<Scene, LoadSceneMode> sceneLoaded;
    }
}
