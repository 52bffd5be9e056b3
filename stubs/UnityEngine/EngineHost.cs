// Stand-in for the Unity engine (not rebuilt here): the host side that the start drives (frame loop, scenes, prefabs, cloning, log).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    public static class EngineHost
    {
        internal static List<GameObject> objects = new List<GameObject>();
        static List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        static List<Rigidbody> bodies = new List<Rigidbody>();
        static List<Coroutine> coroutines = new List<Coroutine>();
        static List<KeyValuePair<Object, double>> destroyQueue = new List<KeyValuePair<Object, double>>();
        static Dictionary<string, Action> scenes = new Dictionary<string, Action>();
        static Dictionary<(Type, string), MethodInfo> messages = new Dictionary<(Type, string), MethodInfo>();
        internal static string pendingScene;

        public static bool quitRequested;
        public static event Action<string> Logged;

        // ---------- host API ----------

        public static void Frame()
        {
            Time.frameCount++;
            Time.m_Time += Time.FrameStep;
            MonoBehaviour[] list = behaviours.ToArray();

            foreach (MonoBehaviour b in list)
                if (!b.started && Eligible(b)) { b.started = true; CallMessage(b, "Start"); }

            while (Time.m_FixedTime + Time.fixedDeltaTime <= Time.m_Time + 1e-7)
            {
                Time.m_FixedTime += Time.fixedDeltaTime;
                Time.inFixedStep = true;
                foreach (MonoBehaviour b in list) if (b.started && Eligible(b)) CallMessage(b, "FixedUpdate");
                foreach (Rigidbody rb in bodies.ToArray()) if (!rb.destroyed && rb.gameObject.inScene) rb.FixedStep();
                Time.inFixedStep = false;
            }

            foreach (MonoBehaviour b in list) if (b.started && Eligible(b)) CallMessage(b, "Update");
            RunCoroutines();
            foreach (MonoBehaviour b in list) if (b.started && Eligible(b)) CallMessage(b, "LateUpdate");

            ProcessDestroys();
            if (pendingScene != null) { string s = pendingScene; pendingScene = null; LoadScene(s); }
            Input.EndFrame();
        }

        public static void Reset()
        {
            foreach (GameObject go in objects)
            {
                go.destroyed = true;
                foreach (Component c in go.components) c.destroyed = true;
            }
            objects.Clear(); behaviours.Clear(); bodies.Clear(); coroutines.Clear(); destroyQueue.Clear();
            scenes.Clear(); pendingScene = null; quitRequested = false; Logged = null;
            Resources.Clear(); Input.Reset(); Time.Reset(); Screen.Reset(); PlayerPrefs.Forget();
        }

        public static void RegisterScene(string name, Action build) { scenes[name] = build; }

        public static void LoadScene(string name)
        {
            Action build;
            if (!scenes.TryGetValue(name, out build))
            {
                Debug.LogError("Scene '" + name + "' couldn't be loaded because it has not been registered.");
                return;
            }
            foreach (GameObject go in objects.ToArray())
                if (!go.destroyed && go.transform.parent == null && !go.isPrefab) DestroyGameObject(go);
            Cleanup();
            build();
        }

        public static void MakePrefab(GameObject go)
        {
            Transform t = go.transform;
            if (t.m_Parent != null) { t.m_Parent.children.Remove(t); t.m_Parent = null; }
            go.isPrefab = true;
        }

        // ---------- engine side ----------

        internal static void Log(string line)
        {
            Console.Error.WriteLine(line);
            Action<string> l = Logged;
            if (l != null) l(line);
        }

        internal static void Register(GameObject go) { objects.Add(go); }

        internal static void Track(Component c)
        {
            if (c is MonoBehaviour mb) behaviours.Add(mb);
            else if (c is Rigidbody rb) bodies.Add(rb);
        }

        static bool Eligible(MonoBehaviour b)
        {
            return !b.destroyed && b.awoken && b.m_Enabled && b.joinFrame <= Time.frameCount
                && b.m_GameObject.activeInHierarchy && b.m_GameObject.inScene;
        }

        static MethodInfo FindMessage(Type type, string name)
        {
            MethodInfo m;
            if (messages.TryGetValue((type, name), out m)) return m;
            for (Type t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(ScriptableObject); t = t.BaseType)
            {
                m = t.GetMethod(name, BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
                if (m != null) break;
            }
            messages[(type, name)] = m;
            return m;
        }

        internal static void CallMessage(Object target, string name)
        {
            MethodInfo m = FindMessage(target.GetType(), name);
            if (m == null) return;
            try
            {
                object r = m.Invoke(target, null);
                if (r is IEnumerator e && target is MonoBehaviour mb) StartCoroutine(mb, e);
            }
            catch (TargetInvocationException ex) { Debug.LogError(ex.InnerException); }
        }

        internal static void RunAwake(Component c)
        {
            // Only Awake is sent to a behaviour here, and this stub sends no OnEnable anywhere in
            // this method, while Unity sends OnEnable right after Awake to a behaviour that is
            // enabled on an active object.
            if (c.awoken || c.destroyed) return;
            c.awoken = true;
            if (c is MonoBehaviour) CallMessage(c, "Awake");
        }

        internal static void AwakeHierarchy(GameObject go)
        {
            if (go.destroyed || !go.activeSelf) return;
            foreach (Component c in go.components.ToArray()) RunAwake(c);
            foreach (Transform ch in go.transform.children.ToArray()) AwakeHierarchy(ch.gameObject);
        }

        internal static List<Object> FindAll(Type type)
        {
            List<Object> found = new List<Object>();
            foreach (GameObject go in objects.ToArray())
            {
                if (go.destroyed || !go.inScene || !go.activeInHierarchy) continue;
                if (type.IsInstanceOfType(go)) found.Add(go);
                foreach (Component c in go.components) if (!c.destroyed && type.IsInstanceOfType(c)) found.Add(c);
            }
            return found;
        }

        // ---------- coroutines ----------

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            Coroutine co = new Coroutine { owner = owner };
            co.stack.Push(routine);
            Step(co);
            if (!co.done) coroutines.Add(co);
            return co;
        }

        internal static void StopCoroutines(MonoBehaviour owner)
        {
            foreach (Coroutine co in coroutines) if (co.owner == (object)owner) co.done = true;
        }

        static void Step(Coroutine co)
        {
            while (co.stack.Count > 0)
            {
                IEnumerator e = co.stack.Peek();
                bool moved;
                try { moved = e.MoveNext(); }
                catch (Exception ex) { Debug.LogError(ex); co.done = true; return; }
                if (!moved) { co.stack.Pop(); continue; }
                if (e.Current is IEnumerator sub) { co.stack.Push(sub); continue; }
                co.waitingOn = e.Current;
                co.resumeFrame = Time.frameCount + 1;
                return;
            }
            co.done = true;
        }

        static void RunCoroutines()
        {
            foreach (Coroutine co in coroutines.ToArray())
            {
                if (co.done || co.owner.destroyed || !co.owner.gameObject.activeInHierarchy) { co.done = true; continue; }
                if (co.resumeFrame > Time.frameCount) continue;
                if (co.waitingOn is AsyncOperation op && !op.isDone) continue;
                if (co.waitingOn is Coroutine c && !c.done) continue;
                Step(co);
            }
            coroutines.RemoveAll(c => c.done);
        }

        // ---------- destroying ----------

        internal static void QueueDestroy(Object obj, float t) { destroyQueue.Add(new KeyValuePair<Object, double>(obj, Time.m_Time + t)); }

        static void ProcessDestroys()
        {
            while (true)
            {
                List<KeyValuePair<Object, double>> due = destroyQueue.FindAll(p => p.Value <= Time.m_Time + 1e-7);
                if (due.Count == 0) break;
                destroyQueue.RemoveAll(p => p.Value <= Time.m_Time + 1e-7);
                foreach (KeyValuePair<Object, double> p in due) DestroyNow(p.Key);
            }
            Cleanup();
        }

        static void Cleanup()
        {
            objects.RemoveAll(g => g.destroyed);
            behaviours.RemoveAll(b => b.destroyed);
            bodies.RemoveAll(b => b.destroyed);
        }

        internal static void DestroyNow(Object obj)
        {
            if (obj.destroyed) return;
            if (obj is GameObject go) DestroyGameObject(go);
            else if (obj is Transform) Debug.LogError("Destroying the transform component is not permitted.");
            else if (obj is Component c)
            {
                c.m_GameObject.components.Remove(c);
                DestroyComponent(c);
            }
            else obj.destroyed = true;
        }

        static void DestroyComponent(Component c)
        {
            // Only OnDestroy is sent, and only to behaviours whose Awake ran, while Unity first
            // sends OnDisable to a behaviour that is enabled on an active object before OnDestroy.
            c.destroyed = true;
            if (c is MonoBehaviour mb)
            {
                StopCoroutines(mb);
                if (c.awoken) CallMessage(c, "OnDestroy");
            }
        }

        static void DestroyGameObject(GameObject go)
        {
            if (go.destroyed) return;
            Transform t = go.transform;
            if (t.m_Parent != null) { t.m_Parent.children.Remove(t); t.m_Parent = null; }
            foreach (Transform ch in t.children.ToArray()) DestroyGameObject(ch.gameObject);
            go.destroyed = true;
            foreach (Component c in go.components.ToArray()) DestroyComponent(c);
        }

        // ---------- Instantiate ----------

        internal static Object Clone(Object original)
        {
            if (original == null) throw new ArgumentException("The Object you want to instantiate is null.");
            Dictionary<object, object> map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            if (!(original is GameObject) && !(original is Component))
            {
                Object copy = (Object)original.ShallowCopy();
                copy.name = original.name + "(Clone)";
                map[original] = copy;
                CopyFields(original, copy, original.GetType(), typeof(Object), map);
                if (copy is ScriptableObject) CallMessage(copy, "Awake");
                return copy;
            }

            GameObject src = original as GameObject ?? ((Component)original).gameObject;
            GameObject root = CloneObject(src, null, map);
            root.name = src.name + "(Clone)";
            Transform rt = root.transform;
            if (src.transform.parent != null)
            {
                rt.position = src.transform.position;
                rt.rotation = src.transform.rotation;
            }

            foreach (KeyValuePair<object, object> p in new List<KeyValuePair<object, object>>(map))
                if (p.Key is Component c && !(c is Transform))
                {
                    Component d = (Component)p.Value;
                    if (c is Behaviour b) ((Behaviour)d).m_Enabled = b.m_Enabled;
                    CopyFields(c, d, c.GetType(), typeof(Behaviour), map);
                }

            if (root.activeInHierarchy && root.inScene) AwakeHierarchy(root);
            return (Object)map[original];
        }

        static GameObject CloneObject(GameObject src, GameObject parent, Dictionary<object, object> map)
        {
            GameObject go = new GameObject(src.name, src.transform is RectTransform);
            go.layer = src.layer;
            go.m_Active = src.activeSelf;
            map[src] = go;
            map[src.transform] = go.transform;
            if (parent != null) { go.transform.m_Parent = parent.transform; parent.transform.children.Add(go.transform); }
            go.transform.CopyLocal(src.transform);
            foreach (Component c in src.components)
            {
                if (c is Transform || c.destroyed) continue;
                Component n = (Component)Activator.CreateInstance(c.GetType(), true);
                go.Attach(n);
                map[c] = n;
            }
            foreach (Transform ch in src.transform.children) CloneObject(ch.gameObject, go, map);
            return go;
        }

        static readonly Assembly engine = typeof(Object).Assembly;

        // Copies the fields Unity would serialize (all fields of the engine's own types), from type down to stop (exclusive).
        static void CopyFields(object src, object dst, Type type, Type stop, Dictionary<object, object> map)
        {
            for (Type t = type; t != null && t != stop && t != typeof(object) && t != typeof(Object) && t != typeof(Component) && t != typeof(MonoBehaviour); t = t.BaseType)
                foreach (FieldInfo f in t.GetFields(BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                {
                    if (t.Assembly != engine && !IsSerialized(f)) continue;
                    object v;
                    if (TryCopy(f.GetValue(src), map, out v)) f.SetValue(dst, v);
                }
        }

        static bool IsSerialized(FieldInfo f)
        {
            if (f.IsInitOnly || f.IsDefined(typeof(NonSerializedAttribute), false)) return false;
            if (!f.IsPublic && !f.IsDefined(typeof(SerializeField), false)) return false;
            return SerializableType(f.FieldType);
        }

        static bool SerializableType(Type ft)
        {
            if (ft.IsArray) return SerializableType(ft.GetElementType());
            if (ft.IsGenericType && ft.GetGenericTypeDefinition() == typeof(List<>)) return SerializableType(ft.GetGenericArguments()[0]);
            if (ft.IsPrimitive || ft.IsEnum || ft == typeof(string)) return true;
            if (ft.IsInterface || ft.IsPointer || ft.IsGenericType || typeof(Delegate).IsAssignableFrom(ft)) return false;
            // Any class outside the core library counts as serializable here, while Unity
            // serializes a field of a custom class type only when that class carries the
            // Serializable attribute.
            return ft.Assembly != typeof(object).Assembly;
        }

        static bool TryCopy(object v, Dictionary<object, object> map, out object result)
        {
            result = v;
            if (v == null) return true;
            if (v is Object o) { object m; if (map.TryGetValue(o, out m)) result = m; return true; }
            Type tp = v.GetType();
            // A delegate that reaches this point is carried into the copy, with a single-target
            // one re-aimed at the clone when its target was cloned, while Unity's Instantiate
            // keeps no delegates or runtime listeners added with AddListener.
            if (v is Delegate d && d.Target is Object t && map.ContainsKey(t) && d.GetInvocationList().Length == 1)
            {
                result = Delegate.CreateDelegate(tp, map[t], d.Method);
                return true;
            }
            if (tp.IsValueType || v is string || v is Delegate || v is Type) return true;
            object existing;
            // Through map, two fields that share one plain object still share one copy in the
            // clone, while Unity's serializer gives each field its own copy of a plain
            // serializable object.
            if (map.TryGetValue(v, out existing)) { result = existing; return true; }
            if (v is Array arr)
            {
                Array n = Array.CreateInstance(tp.GetElementType(), arr.Length);
                map[v] = n;
                for (int i = 0; i < arr.Length; i++) { object e; if (TryCopy(arr.GetValue(i), map, out e)) n.SetValue(e, i); }
                result = n;
                return true;
            }
            if (tp.IsGenericType && (tp.GetGenericTypeDefinition() == typeof(List<>) || tp.GetGenericTypeDefinition() == typeof(Dictionary<,>)))
            {
                IList list = v as IList;
                object n = list != null ? Activator.CreateInstance(tp) : Activator.CreateInstance(tp, v);
                map[v] = n;
                if (list != null) foreach (object e in list) { object c; TryCopy(e, map, out c); ((IList)n).Add(c); }
                result = n;
                return true;
            }
            if (tp.Assembly == typeof(object).Assembly) return true;
            object copy;
            try { copy = Activator.CreateInstance(tp, true); }
            catch (MissingMethodException) { copy = RuntimeHelpers.GetUninitializedObject(tp); }
            map[v] = copy;
            CopyFields(v, copy, tp, typeof(object), map);
            result = copy;
            return true;
        }
    }
}
