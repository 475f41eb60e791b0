// Stand-in for the Unity engine (UnityEngine): the player loop that a host drives, one frame per call.
// It loads a scene built in code, calls the scripts' messages as the engine does, runs coroutines,
// copies prefabs and destroys objects. Not part of Unity's API: this is the host's door into the stand-in.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.ExceptionServices;

namespace UnityEngine
{
    public static class Engine
    {
        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        internal static readonly List<Coroutine> routines = new List<Coroutine>();
        static readonly List<KeyValuePair<Object, double>> destroyQueue = new List<KeyValuePair<Object, double>>();
        static readonly Dictionary<string, MethodInfo[]> methodCache = new Dictionary<string, MethodInfo[]>();
        internal static bool loading;

        // Builds a scene: Awake is held back until the whole scene exists, then runs on every active behaviour.
        public static void Load(Action build)
        {
            loading = true;
            try { build(); }
            finally { loading = false; }
            foreach (MonoBehaviour mb in behaviours.ToArray())
                if (mb.gameObject.activeInHierarchy) Awake(mb);
        }

        // Takes a hierarchy out of the scene as an asset that Instantiate copies.
        public static void MakePrefab(GameObject root)
        {
            root.isAsset = true;
            objects.Remove(root);
            foreach (Component c in root.components)
                if (c is MonoBehaviour) behaviours.Remove((MonoBehaviour)c);
            foreach (Transform child in root.transform.children) MakePrefab(child.gameObject);
        }

        // Destroys the whole scene and resets time, input and the random generator.
        public static void Reset()
        {
            foreach (GameObject go in objects.ToArray())
                if (go.transform.parent == null) DestroyNow(go);
            objects.Clear();
            behaviours.Clear();
            routines.Clear();
            destroyQueue.Clear();
            Time.Reset();
            Input.Reset();
            Random.seed = 0;
        }

        // Runs one frame that lasts the given real seconds.
        public static void Frame(float realSeconds)
        {
            Time.frameCount++;
            Time.realT += realSeconds;
            float dt = Mathf.Min(realSeconds, Time.maximumDeltaTime) * Time.timeScale;
            Time.t += dt;
            foreach (MonoBehaviour mb in behaviours.ToArray())
            {
                if (!mb.started && mb.awoken && IsLive(mb))
                {
                    mb.started = true;
                    Call(mb, "Start");
                }
            }
            while (Time.fixedT + Time.fixedDeltaTime <= Time.t + 1e-6)
            {
                Time.fixedT += Time.fixedDeltaTime;
                Time.inFixed = true;
                try { CallAll("FixedUpdate"); }
                finally { Time.inFixed = false; }
            }
            Time.dt = dt;
            CallAll("Update");
            foreach (Coroutine co in routines.ToArray())
            {
                if (co.StartFrame == Time.frameCount) continue;
                // Every coroutine here moves on one step each frame, whatever it yielded, because
                // the yielded value is never read; Unity instead holds a coroutine that yields a
                // WaitForSeconds until that time has passed.
                if (co.Owner.destroyed || !co.Owner.gameObject.activeInHierarchy || !co.Routine.MoveNext())
                    routines.Remove(co);
            }
            CallAll("LateUpdate");
            for (int i = 0; i < destroyQueue.Count; i++)
            {
                if (destroyQueue[i].Value > Time.t) continue;
                Object obj = destroyQueue[i].Key;
                destroyQueue.RemoveAt(i--);
                DestroyNow(obj);
            }
            foreach (Camera cam in Camera.allCameras)
            {
                foreach (Component c in cam.gameObject.components.ToArray())
                    if (c is MonoBehaviour && IsLive((MonoBehaviour)c) && ((MonoBehaviour)c).started) Call(c, "OnPreCull");
                cam.lastPosition = cam.transform.position;
            }
            Input.EndFrame();
        }

        static bool IsLive(MonoBehaviour mb) { return !mb.destroyed && mb.enabled && mb.gameObject.activeInHierarchy; }

        static void CallAll(string method)
        {
            foreach (MonoBehaviour mb in behaviours.ToArray())
                if (mb.started && IsLive(mb)) Call(mb, method);
        }

        internal static void Awake(MonoBehaviour mb)
        {
            if (mb.awoken) return;
            mb.awoken = true;
            Call(mb, "Awake");
        }

        internal static void OnActivated(GameObject go)
        {
            if (loading || go.isAsset) return;
            foreach (MonoBehaviour mb in go.GetComponentsInChildren<MonoBehaviour>(false)) Awake(mb);
        }

        internal static void OnDeactivated(GameObject go)
        {
            routines.RemoveAll(co => !co.Owner.gameObject.activeInHierarchy);
        }

        internal static Component Attach(GameObject go, Type type)
        {
            var c = (Component)Activator.CreateInstance(type, true);
            c.gameObject = go;
            go.components.Add(c);
            if (c is MonoBehaviour && !go.isAsset) behaviours.Add((MonoBehaviour)c);
            return c;
        }

        internal static void ScheduleDestroy(Object obj, float delay)
        {
            destroyQueue.Add(new KeyValuePair<Object, double>(obj, Time.t + delay));
        }

        static void DestroyNow(Object obj)
        {
            if (obj.destroyed) return;
            var go = obj as GameObject;
            if (go != null)
            {
                foreach (Transform child in go.transform.children.ToArray()) DestroyNow(child.gameObject);
                foreach (Component c in go.components.ToArray()) DestroyNow(c);
                go.transform.SetParentRaw(null);
                objects.Remove(go);
                go.destroyed = true;
                return;
            }
            var comp = obj as Component;
            if (comp != null)
            {
                var mb = comp as MonoBehaviour;
                if (mb != null)
                {
                    if (mb.awoken) Call(mb, "OnDestroy");
                    behaviours.Remove(mb);
                    routines.RemoveAll(co => co.Owner == mb);
                }
                if (!(comp is Transform)) comp.gameObject.components.Remove(comp);
            }
            obj.destroyed = true;
        }

        // Calls a message on one component; returns false when it has no method of that name.
        internal static bool Call(Component c, string method, object arg = null, bool hasArg = false)
        {
            MethodInfo[] found = Methods(c.GetType(), method);
            if (found.Length == 0) return false;
            MethodInfo mi = null;
            foreach (MethodInfo m in found)
            {
                ParameterInfo[] ps = m.GetParameters();
                if (hasArg && ps.Length == 1 && (arg == null || ps[0].ParameterType.IsInstanceOfType(arg))) { mi = m; break; }
                if (ps.Length == 0 && mi == null) mi = m;
            }
            if (mi == null) mi = found[0];
            ParameterInfo[] pars = mi.GetParameters();
            object[] args = pars.Length == 0 ? null : new[] { arg ?? (pars[0].ParameterType.IsValueType ? Activator.CreateInstance(pars[0].ParameterType) : null) };
            try { mi.Invoke(c, args); }
            catch (TargetInvocationException e) { ExceptionDispatchInfo.Capture(e.InnerException).Throw(); }
            return true;
        }

        static MethodInfo[] Methods(Type type, string method)
        {
            string key = type.FullName + ":" + method;
            MethodInfo[] found;
            if (methodCache.TryGetValue(key, out found)) return found;
            var list = new List<MethodInfo>();
            for (Type t = type; t != null && t != typeof(Component); t = t.BaseType)
                foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (m.Name == method && m.GetParameters().Length <= 1 && !m.ContainsGenericParameters) list.Add(m);
            return methodCache[key] = list.ToArray();
        }

        internal static void Send(GameObject go, string method, object arg, bool hasArg, SendMessageOptions options)
        {
            bool received = false;
            if (go.activeInHierarchy)
                foreach (Component c in go.components.ToArray())
                    if (c is MonoBehaviour && !c.destroyed) received |= Call(c, method, arg, hasArg);
            if (!received && options == SendMessageOptions.RequireReceiver)
                Debug.LogError("SendMessage " + method + " has no receiver!");
        }

        // Copies a prefab (or any object's hierarchy) into the scene, as Instantiate does.
        internal static Object Clone(Object original, Vector3? position, Quaternion? rotation)
        {
            var material = original as Material;
            if (material != null) return new Material(material);
            GameObject src = original as GameObject ?? ((Component)original).gameObject;
            var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            GameObject copy = CloneTree(src, null, map);
            copy.name = src.name + "(Clone)";
            if (position.HasValue) copy.transform.position = position.Value;
            if (rotation.HasValue) copy.transform.rotation = rotation.Value;
            foreach (KeyValuePair<object, object> pair in new List<KeyValuePair<object, object>>(map))
                if (pair.Key is Component && !(pair.Key is Transform)) CopyFields(pair.Key, pair.Value, map);
            if (!loading)
                foreach (MonoBehaviour mb in copy.GetComponentsInChildren<MonoBehaviour>(false)) Awake(mb);
            return (Object)map[original];
        }

        static GameObject CloneTree(GameObject src, Transform parent, Dictionary<object, object> map)
        {
            var go = new GameObject(src.name);
            go.tag = src.tag;
            go.layer = src.layer;
            go.SetActive(src.activeSelf);
            map[src] = go;
            map[src.transform] = go.transform;
            go.transform.SetParentRaw(parent);
            go.transform.localPosition = src.transform.localPosition;
            go.transform.localRotation = src.transform.localRotation;
            go.transform.localScale = src.transform.localScale;
            foreach (Component c in src.components)
                if (!(c is Transform)) map[c] = Attach(go, c.GetType());
            foreach (Transform child in src.transform.children) CloneTree(child.gameObject, go.transform, map);
            return go;
        }

        // Engine components copy all their state; scripts copy what the engine serializes: public
        // or [SerializeField] fields, never delegates or [NonSerialized] ones.
        static void CopyFields(object src, object dst, Dictionary<object, object> map)
        {
            for (Type t = src.GetType(); t != null && t != typeof(Component) && t != typeof(object); t = t.BaseType)
            {
                bool engineType = t.Namespace == "UnityEngine";
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.IsNotSerialized || f.IsInitOnly || typeof(Delegate).IsAssignableFrom(f.FieldType)) continue;
                    if (!engineType && !f.IsPublic && !f.IsDefined(typeof(SerializeField), false)) continue;
                    f.SetValue(dst, CopyValue(f.GetValue(src), map));
                }
            }
        }

        static object CopyValue(object value, Dictionary<object, object> map)
        {
            if (value == null) return null;
            object mapped;
            if (map.TryGetValue(value, out mapped)) return mapped;
            Type type = value.GetType();
            if (value is Object || value is string || type.IsPrimitive || type.IsEnum) return value;
            var array = value as Array;
            if (array != null)
            {
                Array copy = Array.CreateInstance(type.GetElementType(), array.Length);
                for (int i = 0; i < array.Length; i++) copy.SetValue(CopyValue(array.GetValue(i), map), i);
                return copy;
            }
            var list = value as IList;
            if (list != null && type.IsGenericType)
            {
                var copy = (IList)Activator.CreateInstance(type);
                foreach (object item in list) copy.Add(CopyValue(item, map));
                return copy;
            }
            if (type.IsValueType || type.IsSerializable)
            {
                object copy = type.IsValueType ? value : Activator.CreateInstance(type, true);
                CopyFields(value, copy, map);
                return copy;
            }
            return value;
        }
    }
}
