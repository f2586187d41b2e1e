// Engine stand-in: the scene's objects, components and transforms (see Engine.cs).
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Object
    {
        private string objectName;

        public virtual string name { get => objectName; set => objectName = value; }

        /// <summary>Copies the hierarchy, each component memberwise, and wakes the copy.</summary>
        public static GameObject Instantiate(GameObject original)
        {
            // The copy keeps the original's name, whereas Unity's Instantiate names the new root
            // "name(Clone)"; only the copy's active behaviours are woken here.
            GameObject copy = Copy(original, null);
            foreach (MonoBehaviour b in copy.GetComponentsInChildren<MonoBehaviour>())
            {
                Engine.Wake(b);
            }
            return copy;
        }

        private static GameObject Copy(GameObject original, Transform parent)
        {
            GameObject go = new GameObject(original.name);
            go.activeSelf = original.activeSelf;
            go.transform.localPosition = original.transform.localPosition;
            go.transform.localScale = original.transform.localScale;
            go.transform.Attach(parent);
            foreach (Component c in original.components.Skip(1))
            {
                Component clone = (Component)c.MemberwiseClone();
                if (clone is MonoBehaviour b) { b.awoken = b.started = false; }
                go.Attach(clone);
            }
            foreach (Transform child in original.transform)
            {
                Copy(child.gameObject, go.transform);
            }
            return go;
        }

        /// <summary>Destroys the object at the end of the frame.</summary>
        public static void Destroy(GameObject obj)
        {
            Engine.Destroy(obj);
        }

        public override string ToString()
        {
            // This gives the bare name, whereas Unity's Object.ToString appends the type in
            // brackets, such as "name (UnityEngine.GameObject)".
            return name;
        }
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool destroyed;

        public GameObject(string name)
        {
            this.name = name;
            Attach(new Transform());
            Engine.objects.Add(this);
        }

        public Transform transform => (Transform)components[0];

        public bool activeSelf { get; internal set; } = true;

        public bool activeInHierarchy => activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        public void SetActive(bool value)
        {
            if (activeSelf == value) { return; }
            activeSelf = value;
            if (value)
            {
                foreach (MonoBehaviour b in GetComponentsInChildren<MonoBehaviour>())
                {
                    Engine.Wake(b);
                }
            }
            else
            {
                Engine.EndInactive();
            }
        }

        public T AddComponent<T>() where T : Component, new()
        {
            T c = new T();
            // The new component is registered but not woken, whereas Unity runs Awake inside
            // AddComponent when the object is active.
            Attach(c);
            return c;
        }

        internal void Attach(Component c)
        {
            c.gameObject = this;
            components.Add(c);
            if (c is MonoBehaviour b) { Engine.behaviours.Add(b); }
        }

        public T GetComponent<T>()
        {
            return components.OfType<T>().FirstOrDefault();
        }

        public T[] GetComponents<T>()
        {
            return components.OfType<T>().ToArray();
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            List<T> found = new List<T>();
            Collect(found, includeInactive);
            return found.ToArray();
        }

        private void Collect<T>(List<T> found, bool includeInactive)
        {
            if (!includeInactive && !activeInHierarchy) { return; }
            found.AddRange(components.OfType<T>());
            foreach (Transform child in transform)
            {
                child.gameObject.Collect(found, includeInactive);
            }
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }

        public Transform transform => gameObject.transform;

        public override string name { get => gameObject.name; set => gameObject.name = value; }

        public T GetComponent<T>()
        {
            return gameObject.GetComponent<T>();
        }

        public T[] GetComponents<T>()
        {
            return gameObject.GetComponents<T>();
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            return gameObject.GetComponentsInChildren<T>(includeInactive);
        }
    }

    public class Behaviour : Component
    {
        public bool enabled { get; set; } = true;
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool awoken;
        internal bool started;

        /// <summary>Runs the routine's first step at once; the rest follows frame by frame.</summary>
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            return Engine.Start(this, routine, null);
        }

        public Coroutine StartCoroutine(string methodName, object value = null)
        {
            System.Reflection.MethodInfo m = Engine.Method(GetType(), methodName);
            object[] args = m.GetParameters().Length == 0 ? null : new[] { value };
            return Engine.Start(this, (IEnumerator)m.Invoke(this, args), methodName);
        }

        /// <summary>Stops every coroutine this behaviour started under that name.</summary>
        public void StopCoroutine(string methodName)
        {
            Engine.Stop(this, methodName);
        }

        public void Invoke(string methodName, float time)
        {
            Engine.Invoke(this, methodName, time);
        }

        public void CancelInvoke(string methodName)
        {
            Engine.CancelInvoke(this, methodName);
        }
    }

    public class Transform : Component, IEnumerable
    {
        private readonly List<Transform> children = new List<Transform>();

        public Vector3 localPosition;
        public Vector3 localScale = Vector3.one;

        private Transform parentTransform;

        /// <summary>Setting the parent keeps the world position.</summary>
        public Transform parent
        {
            get => parentTransform;
            set
            {
                Vector3 world = position;
                Detach();
                Attach(value);
                // Only the world position is kept, and localScale stays unchanged, so the world
                // scale can change; Unity's parent setter also keeps world rotation and scale.
                position = world;
            }
        }

        internal void Attach(Transform value)
        {
            parentTransform = value;
            value?.children.Add(this);
        }

        internal void Detach()
        {
            parentTransform?.children.Remove(this);
            parentTransform = null;
        }

        public Vector3 lossyScale => parent == null ? localScale : Vector3.Scale(parent.lossyScale, localScale);

        public Vector3 position
        {
            get => parent == null ? localPosition : parent.position + Vector3.Scale(parent.lossyScale, localPosition);
            set
            {
                if (parent == null) { localPosition = value; return; }
                Vector3 s = parent.lossyScale;
                Vector3 d = value - parent.position;
                localPosition = new Vector3(d.x / s.x, d.y / s.y, d.z / s.z);
            }
        }

        public int childCount => children.Count;

        public Transform GetChild(int index)
        {
            return children[index];
        }

        public int GetSiblingIndex()
        {
            // A root always gives 0 here, whereas Unity gives the root's index among the scene's
            // root objects.
            return parent == null ? 0 : parent.children.IndexOf(this);
        }

        /// <summary>Finds a descendant by a path of names such as "Circle/Number", inactive ones included.</summary>
        public Transform Find(string path)
        {
            Transform t = this;
            foreach (string n in path.Split('/'))
            {
                t = t.children.Find(c => c.name == n);
                if (t == null) { return null; }
            }
            return t;
        }

        public Transform FindChild(string path)
        {
            return Find(path);
        }

        public IEnumerator GetEnumerator()
        {
            return children.ToList().GetEnumerator();
        }
    }
}
