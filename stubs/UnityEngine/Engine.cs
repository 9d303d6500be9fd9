/*
 * Stand-in for the Unity player loop (not Unity itself). The host builds its scene and assets, then
 * calls Frame once a frame: pending Starts, FixedUpdate, the physics step, Update, the coroutines,
 * then the destroys at the end of the frame. Messages are found by name, private ones included, as
 * Unity finds them. Clone is Unity's Instantiate; Reset stands for a new start of the program.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using GoogleMobileAds.Api;

namespace UnityEngine
{
    public static class Engine
    {
        static readonly List<GameObject> scene = new List<GameObject>();
        static readonly List<Object> destroyQueue = new List<Object>();
        static readonly List<Routine> routines = new List<Routine>();
        static readonly Dictionary<(Type, string), MethodInfo> messages = new Dictionary<(Type, string), MethodInfo>();

        /// <summary>While true, new game objects are assets (prefabs): they get no messages.</summary>
        public static bool buildingAssets;

        /// <summary>Forgets every object and every stand-in's state, as a new start of the program
        /// would.</summary>
        public static void Reset()
        {
            scene.Clear();
            destroyQueue.Clear();
            routines.Clear();
            buildingAssets = false;
            Time.time = 0;
            Input.Clear();
            Physics2D.Clear();
            RewardBasedVideoAd.instance = null;
            MoPubManager.Clear();
            AudioCenter.Clear();
        }

        public static void Frame()
        {
            foreach (MonoBehaviour mb in Behaviours())
            {
                if (mb.awoken && !mb.started)
                {
                    mb.started = true;
                    Send(mb, "Start");
                }
            }
            foreach (MonoBehaviour mb in Behaviours())
                if (mb.started) Send(mb, "FixedUpdate");
            // Exactly one FixedUpdate pass and one physics step run in each frame, whatever
            // Time.deltaTime is; Unity runs as many fixed steps as the elapsed time calls for,
            // which may be none or several.
            Physics2D.Step(Time.fixedDeltaTime);
            foreach (MonoBehaviour mb in Behaviours())
                if (mb.started) Send(mb, "Update");
            RunRoutines();
            EndOfFrame();
            Input.EndFrame();
            Time.time += Time.deltaTime;
        }

        /// <summary>Sends a message such as OnApplicationPause to every active script.</summary>
        public static void SendToAll(string message, params object[] args)
        {
            foreach (MonoBehaviour mb in Behaviours())
                Send(mb, message, args);
        }

        public static void Press(float x, float y) { Input.Set(x, y); Input.down = true; }

        public static void Move(float x, float y) { Input.Set(x, y); }

        public static void Release(float x, float y) { Input.Set(x, y); Input.up = true; }

        internal static IEnumerable<GameObject> SceneObjects()
        {
            foreach (GameObject go in scene.ToArray())
                if (Live(go)) yield return go;
        }

        static IEnumerable<MonoBehaviour> Behaviours()
        {
            foreach (GameObject go in SceneObjects())
            {
                foreach (Component c in go.components.ToArray())
                {
                    if (c is MonoBehaviour mb && !mb.destroyed && mb.enabled && Live(go) && go.activeInHierarchy)
                        yield return mb;
                }
            }
        }

        /// <summary>False once the object or one of its parents waits to be destroyed.</summary>
        internal static bool Live(GameObject go)
        {
            for (Transform t = go.transform; t != null; t = t.parent)
                if (t.gameObject.destroyed || t.gameObject.pendingDestroy) return false;
            return true;
        }

        internal static void Register(GameObject go)
        {
            if (!go.asset) scene.Add(go);
        }

        /// <summary>Runs Awake on the scripts of an active scene object and its children that have
        /// not had it.</summary>
        internal static void Wake(GameObject go)
        {
            if (go.asset || !go.activeInHierarchy) return;
            foreach (Component c in go.components.ToArray())
            {
                if (c is MonoBehaviour mb && !mb.awoken)
                {
                    mb.awoken = true;
                    Send(mb, "Awake");
                }
            }
            foreach (Transform child in go.transform.children.ToArray())
                Wake(child.gameObject);
        }

        internal static void Send(Component target, string message, params object[] args)
        {
            MethodInfo m = Find(target.GetType(), message, args.Length);
            if (m == null) return;
            try
            {
                m.Invoke(target, args);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogError("Exception in " + target.GetType().Name + "." + message + ": " + e.InnerException);
            }
        }

        static MethodInfo Find(Type type, string message, int argCount)
        {
            if (messages.TryGetValue((type, message), out MethodInfo found)) return found;
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
            for (Type t = type; t != null && found == null; t = t.BaseType)
            {
                foreach (MethodInfo m in t.GetMethods(flags))
                    if (m.Name == message && m.GetParameters().Length == argCount) found = m;
            }
            messages[(type, message)] = found;
            return found;
        }

        // Instantiate

        /// <summary>Clones the object, its children and their components. Public fields of
        /// serialisable kinds are copied, references into the cloned hierarchy pointing at the
        /// clones; other fields keep what their initialisers give. Awake runs before it returns.</summary>
        internal static T Clone<T>(T original) where T : Object
        {
            GameObject root = original is GameObject g ? g : ((Component)(Object)original).gameObject;
            var map = new Dictionary<Object, Object>();
            GameObject copy = CloneTree(root, map);
            foreach (KeyValuePair<Object, Object> pair in map)
                if (pair.Key is Component) CopyFields(pair.Key, pair.Value, map);
            copy.name = root.name + "(Clone)";
            copy.transform.localPosition = root.transform.position;
            copy.transform.localRotation = root.transform.rotation;
            Wake(copy);
            return (T)map[original];
        }

        static GameObject CloneTree(GameObject source, Dictionary<Object, Object> map)
        {
            var copy = new GameObject(source.name, false);
            copy.layer = source.layer;
            copy.isActive = source.isActive;
            map[source] = copy;
            map[source.transform] = copy.transform;
            foreach (Component c in source.components)
            {
                if (c is Transform) continue;
                var cc = (Component)Activator.CreateInstance(c.GetType());
                copy.Attach(cc);
                map[c] = cc;
            }
            foreach (Transform child in source.transform.children)
                CloneTree(child.gameObject, map).transform.SetParentOnly(copy.transform);
            return copy;
        }

        static void CopyFields(Object source, Object target, Dictionary<Object, Object> map)
        {
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
            for (Type t = source.GetType(); t != typeof(Object); t = t.BaseType)
            {
                bool engineType = t.Assembly == typeof(Object).Assembly;
                foreach (FieldInfo f in t.GetFields(flags))
                {
                    if (f.IsNotSerialized || f.IsInitOnly) continue;
                    // From scripts only public fields of the kinds Serialisable accepts are
                    // copied; Unity also copies private fields marked SerializeField and fields
                    // holding classes or structs marked Serializable, which here keep their
                    // initialiser values.
                    if (!engineType && !(f.IsPublic && Serialisable(f.FieldType))) continue;
                    f.SetValue(target, CopyValue(f.GetValue(source), f.FieldType, map));
                }
            }
        }

        static bool Serialisable(Type t)
        {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || t == typeof(Vector2) || t == typeof(Vector3)
                || t == typeof(Color) || t == typeof(Quaternion) || typeof(Object).IsAssignableFrom(t))
                return true;
            if (t.IsArray) return t.GetArrayRank() == 1 && Serialisable(t.GetElementType());
            return t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>) && Serialisable(t.GetGenericArguments()[0]);
        }

        static object CopyValue(object value, Type type, Dictionary<Object, Object> map)
        {
            if (value is Object o) return map.TryGetValue(o, out Object mapped) ? mapped : o;
            if (type.IsArray && type.GetElementType() is Type et && Serialisable(et))
            {
                var source = (Array)value ?? Array.CreateInstance(et, 0);
                Array copy = Array.CreateInstance(et, source.Length);
                for (int i = 0; i < source.Length; i++) copy.SetValue(CopyValue(source.GetValue(i), et, map), i);
                return copy;
            }
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                Type lt = type.GetGenericArguments()[0];
                var list = (IList)Activator.CreateInstance(type);
                if (value != null)
                    foreach (object item in (IList)value) list.Add(CopyValue(item, lt, map));
                return list;
            }
            return value;
        }

        // Destroy

        internal static void Destroy(Object obj)
        {
            if (obj == null || obj.destroyed) return;
            obj.pendingDestroy = true;
            destroyQueue.Add(obj);
        }

        /// <summary>
        /// Destroyed scripts get no OnDisable or OnDestroy message here, unlike Unity.
        /// </summary>
        static void EndOfFrame()
        {
            while (destroyQueue.Count > 0)
            {
                Object obj = destroyQueue[0];
                destroyQueue.RemoveAt(0);
                if (obj is GameObject go) DestroyTree(go, true);
                else if (obj is Component c && !c.destroyed)
                {
                    c.destroyed = true;
                    c.gameObject.components.Remove(c);
                }
            }
        }

        static void DestroyTree(GameObject go, bool detach)
        {
            if (go.destroyed) return;
            go.destroyed = true;
            foreach (Component c in go.components) c.destroyed = true;
            foreach (Transform child in go.transform.children.ToArray()) DestroyTree(child.gameObject, false);
            if (detach) go.transform.SetParentOnly(null);
            scene.Remove(go);
        }

        // Coroutines

        class Routine
        {
            public MonoBehaviour owner;
            public IEnumerator steps;
            public float until;
        }

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator steps)
        {
            var r = new Routine { owner = owner, steps = steps };
            if (Advance(r)) routines.Add(r);
            return new Coroutine();
        }

        static bool Advance(Routine r)
        {
            if (!r.steps.MoveNext()) return false;
            if (r.steps.Current is WaitForSeconds w) r.until = Time.time + w.seconds;
            return true;
        }

        static void RunRoutines()
        {
            foreach (Routine r in routines.ToArray())
            {
                // Only destruction stops a coroutine here; Unity also stops the coroutines of a
                // script whose game object is deactivated, while these go on running.
                if (r.owner.destroyed || !Live(r.owner.gameObject))
                {
                    routines.Remove(r);
                    continue;
                }
                object wait = r.steps.Current;
                // A yielded WWW waits until done and a WaitForSeconds until its time; anything
                // else, a Coroutine or WaitForEndOfFrame included, resumes on the next frame, so
                // unlike Unity a yielded Coroutine does not wait for that routine to finish.
                bool ready = wait is WWW www ? www.isDone : wait is WaitForSeconds ? Time.time >= r.until : true;
                if (ready && !Advance(r)) routines.Remove(r);
            }
        }
    }
}
