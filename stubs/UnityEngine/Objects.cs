/*
 * Stand-in for Unity's object model (not Unity itself): Object, GameObject, Component, Behaviour,
 * MonoBehaviour and Transform, with only the members the game and its host call. Engine.cs runs
 * them frame by frame.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Unlike Unity's Object, this class overloads neither == nor the bool conversion, so a
    /// destroyed object still differs from null and tests as true.
    /// </summary>
    public class Object
    {
        [NonSerialized] internal bool pendingDestroy, destroyed;

        public virtual string name { get; set; }

        /// <summary>Clones the object with its children and components; see Engine.Clone.</summary>
        public static T Instantiate<T>(T original) where T : Object => Engine.Clone(original);

        /// <summary>Destroys the object at the end of the frame.</summary>
        public static void Destroy(Object obj) => Engine.Destroy(obj);

        public static void DestroyObject(Object obj) => Engine.Destroy(obj);

        public static T FindObjectOfType<T>() where T : Object
        {
            foreach (T found in Found<T>()) return found;
            return null;
        }

        public static T[] FindObjectsOfType<T>() where T : Object => new List<T>(Found<T>()).ToArray();

        static IEnumerable<T> Found<T>() where T : Object
        {
            foreach (GameObject go in Engine.SceneObjects())
            {
                if (!go.activeInHierarchy) continue;
                if (go is T t) yield return t;
                foreach (Component c in go.components.ToArray())
                    if (c is T tc) yield return tc;
            }
        }

        public override string ToString() => name + " (" + GetType().FullName + ")";
    }

    public sealed class GameObject : Object
    {
        [NonSerialized] internal readonly List<Component> components = new List<Component>();
        [NonSerialized] internal bool asset;
        [NonSerialized] internal bool isActive = true;
        [NonSerialized] string objectName;

        public int layer;

        public GameObject(string name) : this(name, Engine.buildingAssets) { }

        internal GameObject(string name, bool asset)
        {
            objectName = name;
            this.asset = asset;
            Attach(new Transform());
            Engine.Register(this);
        }

        public override string name { get => objectName; set => objectName = value; }

        public Transform transform => (Transform)components[0];

        public GameObject gameObject => this;

        public bool activeSelf => isActive;

        public bool activeInHierarchy => isActive && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        /// <summary>Unity's old name for activeInHierarchy.</summary>
        public bool active => activeInHierarchy;

        /// <summary>
        /// Activation only runs Awake here; Unity also sends OnEnable on activation and OnDisable
        /// on deactivation, which this does not.
        /// </summary>
        public void SetActive(bool value)
        {
            isActive = value;
            if (value) Engine.Wake(this);
        }

        public T GetComponent<T>()
        {
            foreach (Component c in components)
                if (c is T t && !c.destroyed) return t;
            return default;
        }

        public T AddComponent<T>() where T : Component, new()
        {
            T c = new T();
            Attach(c);
            Engine.Wake(this);
            return c;
        }

        internal void Attach(Component c)
        {
            c.gameObject = this;
            components.Add(c);
        }
    }

    public class Component : Object
    {
        [NonSerialized] GameObject owner;

        public GameObject gameObject { get => owner; internal set => owner = value; }

        public Transform transform => owner.transform;

        public override string name { get => owner.name; set => owner.name = value; }

        public T GetComponent<T>() => owner.GetComponent<T>();
    }

    public class Behaviour : Component
    {
        /// <summary>
        /// A plain field here: changing it sends no OnEnable or OnDisable as Unity does, though
        /// Engine.Frame still skips disabled scripts.
        /// </summary>
        public bool enabled = true;
    }

    public class MonoBehaviour : Behaviour
    {
        [NonSerialized] internal bool awoken, started;

        public Coroutine StartCoroutine(IEnumerator routine) => Engine.StartCoroutine(this, routine);

        public static void print(object message) => Debug.Log(message);
    }

    /// <summary>Position, rotation and scale in a parent hierarchy; world values are worked out
    /// through the parents.</summary>
    public sealed class Transform : Component
    {
        [NonSerialized] Transform parentTransform;
        [NonSerialized] internal readonly List<Transform> children = new List<Transform>();

        public Vector3 localPosition;
        public Quaternion localRotation = Quaternion.identity;
        public Vector3 localScale = Vector3.one;

        /// <summary>Setting the parent keeps the world position, rotation and scale.</summary>
        public Transform parent
        {
            get => parentTransform;
            set
            {
                Vector3 p = position, s = lossyScale;
                Quaternion r = rotation;
                SetParentOnly(value);
                position = p;
                rotation = r;
                localScale = value == null ? s : Divide(s, value.lossyScale);
            }
        }

        internal void SetParentOnly(Transform value)
        {
            parentTransform?.children.Remove(this);
            parentTransform = value;
            value?.children.Add(this);
        }

        public Vector3 position
        {
            get => parentTransform == null ? localPosition : parentTransform.TransformPoint(localPosition);
            set => localPosition = parentTransform == null ? value : parentTransform.InverseTransformPoint(value);
        }

        public Quaternion rotation
        {
            get => parentTransform == null ? localRotation : parentTransform.rotation * localRotation;
            set => localRotation = parentTransform == null ? value : Quaternion.Inverse(parentTransform.rotation) * value;
        }

        public Vector3 lossyScale => parentTransform == null ? localScale : Vector3.Scale(parentTransform.lossyScale, localScale);

        public int childCount => children.Count;

        public Transform GetChild(int index) => children[index];

        public void Rotate(float xAngle, float yAngle, float zAngle)
        {
            localRotation = localRotation * Quaternion.Euler(xAngle, yAngle, zAngle);
        }

        public Vector3 TransformPoint(Vector3 p)
        {
            Vector3 q = localPosition + localRotation * Vector3.Scale(localScale, p);
            return parentTransform == null ? q : parentTransform.TransformPoint(q);
        }

        public Vector3 InverseTransformPoint(Vector3 p)
        {
            if (parentTransform != null) p = parentTransform.InverseTransformPoint(p);
            return Divide(Quaternion.Inverse(localRotation) * (p - localPosition), localScale);
        }

        static Vector3 Divide(Vector3 a, Vector3 b)
        {
            return new Vector3(b.x == 0 ? 0 : a.x / b.x, b.y == 0 ? 0 : a.y / b.y, b.z == 0 ? 0 : a.z / b.z);
        }
    }

    public class Coroutine { }

    public class WaitForSeconds
    {
        internal readonly float seconds;

        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }
}
