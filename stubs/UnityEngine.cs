// Stand-in for Unity, the engine: the objects, components, materials, physics step and asset
// bundles that the plug-in and its hosts touch, with no rendering and no physics world.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        public virtual string name { get; set; }

        /// <summary>
        /// Copies the object, its children and its components, then wakes each copied
        /// MonoBehaviour, as Unity does.
        /// </summary>
        public static GameObject Instantiate(GameObject original, Transform parent = null)
        {
            List<MonoBehaviour> copied = new List<MonoBehaviour>();
            GameObject copy = Copy(original, copied);
            copy.name = original.name + "(Clone)";
            copy.transform.SetParent(parent);
            // Unlike Unity, which wakes only behaviours on active objects, this stub sends Awake
            // to every copied behaviour, even on an inactive copy.
            foreach (MonoBehaviour behaviour in copied)
                Send(behaviour, "Awake");
            return copy;
        }

        public static void Destroy(GameObject obj)
        {
            // This stub only sends OnDestroy at once and unparents the object, which stays usable;
            // Unity destroys it at the end of the frame, after which it compares equal to null.
            foreach (MonoBehaviour behaviour in obj.GetComponentsInChildren<MonoBehaviour>(true))
                Send(behaviour, "OnDestroy");
            obj.transform.SetParent(null);
        }

        private static GameObject Copy(GameObject original, List<MonoBehaviour> copied)
        {
            GameObject copy = new GameObject(original.name) { layer = original.layer };
            copy.SetActive(original.activeSelf);
            copy.transform.localPosition = original.transform.localPosition;
            copy.transform.localRotation = original.transform.localRotation;
            copy.transform.localScale = original.transform.localScale;
            foreach (Component component in original.m_components.Where(c => !(c is Transform)))
            {
                // MemberwiseClone copies fields shallowly, so lists and arrays stay shared and
                // references to other components still point into the original; Unity copies
                // serialized fields and remaps references within the copied hierarchy.
                Component clone = (Component)component.MemberwiseClone();
                clone.gameObject = copy;
                copy.m_components.Add(clone);
                if (clone is MonoBehaviour behaviour)
                    copied.Add(behaviour);
            }
            foreach (Transform child in original.transform)
                Copy(child.gameObject, copied).transform.SetParent(copy.transform);
            return copy;
        }

        /// <summary>Runs one of Unity's messages (Awake, FixedUpdate, OnDestroy) where the type has it.</summary>
        internal static void Send(object target, string methodName)
        {
            target.GetType()
                .GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null)
                ?.Invoke(target, null);
        }
    }

    public class GameObject : Object
    {
        internal readonly List<Component> m_components = new List<Component>();

        public GameObject(string name)
        {
            this.name = name;
            transform = new Transform { gameObject = this };
            m_components.Add(transform);
        }

        public Transform transform { get; }
        public int layer { get; set; }
        public bool activeSelf { get; private set; } = true;

        public void SetActive(bool value) => activeSelf = value;

        public T AddComponent<T>() where T : Component, new()
        {
            T component = new T { gameObject = this };
            m_components.Add(component);
            Send(component, "Awake");
            return component;
        }

        public T GetComponent<T>() => m_components.OfType<T>().FirstOrDefault();

        /// <summary>The object itself first, then depth first; inactive objects are left out with all below them unless includeInactive.</summary>
        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            List<T> found = new List<T>();
            Collect(found, includeInactive);
            return found.ToArray();
        }

        private void Collect<T>(List<T> found, bool includeInactive)
        {
            if (!activeSelf && !includeInactive)
                return;
            found.AddRange(m_components.OfType<T>());
            foreach (Transform child in transform)
                child.gameObject.Collect(found, includeInactive);
        }

        public void SendMessage(string methodName)
        {
            foreach (MonoBehaviour behaviour in m_components.OfType<MonoBehaviour>().ToList())
                Send(behaviour, methodName);
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public override string name { get => gameObject.name; set => gameObject.name = value; }
        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => gameObject.GetComponentsInChildren<T>(includeInactive);
    }

    public class MonoBehaviour : Component
    {
    }

    public class Transform : Component, IEnumerable
    {
        private readonly List<Transform> m_children = new List<Transform>();

        public Transform parent { get; private set; }
        public Vector3 localPosition { get; set; }
        public Quaternion localRotation { get; set; } = Quaternion.identity;
        public Vector3 localScale { get; set; } = Vector3.one;
        public Quaternion rotation => parent == null ? localRotation : parent.rotation * localRotation;
        public Vector3 forward => rotation * new Vector3(0f, 0f, 1f);

        public void SetParent(Transform newParent)
        {
            parent?.m_children.Remove(this);
            parent = newParent;
            newParent?.m_children.Add(this);
        }

        /// <summary>
        /// Matches direct children by exact name only; Unity's Find also takes a path such as
        /// "ship/hull".
        /// </summary>
        public Transform Find(string childName) => m_children.FirstOrDefault(child => child.name == childName);

        public IEnumerator GetEnumerator() => m_children.ToList().GetEnumerator();
    }

    public class Collider : Component
    {
        public bool isTrigger { get; set; }
    }

    public class BoxCollider : Collider
    {
        public Vector3 size { get; set; } = Vector3.one;
        public Vector3 center { get; set; }
    }

    public class Rigidbody : Component
    {
        /// <summary>
        /// Only AddForce changes velocity here: there is no gravity, drag or collision, and the
        /// force takes effect at once, not at the next physics step as in Unity.
        /// </summary>
        public Vector3 velocity { get; set; }
        public float mass { get; set; } = 1f;

        /// <summary>A continuous force over one physics step, as ForceMode.Force.</summary>
        public void AddForce(Vector3 force) => velocity = velocity + force * (Time.fixedDeltaTime / mass);
    }

    public static class Time
    {
        public static float fixedDeltaTime { get; set; } = 0.02f;
    }

    public class MeshRenderer : Component
    {
        private Material[] m_materials = new Material[0];

        public bool enabled { get; set; } = true;

        public Material sharedMaterial
        {
            get => m_materials.FirstOrDefault();
            set => m_materials = new[] { value };
        }

        /// <summary>Reading gives this renderer its own copies, so edits never reach the shared materials.</summary>
        public Material[] materials
        {
            get
            {
                // Copies on every read, so two reads give different instances; Unity copies only
                // on the first read and then returns the renderer's own instances.
                m_materials = m_materials.Select(m => m == null ? null : new Material(m)).ToArray();
                return (Material[])m_materials.Clone();
            }
            set => m_materials = value;
        }
    }

    public class Shader : Object
    {
        private static readonly Dictionary<string, Shader> s_shaders = new Dictionary<string, Shader>();

        public static Shader Find(string name)
        {
            // Any name yields a shader, made on first ask and reused after; Unity returns null for
            // a shader it does not have.
            if (!s_shaders.TryGetValue(name, out Shader shader))
                s_shaders[name] = shader = new Shader { name = name };
            return shader;
        }
    }

    public class Texture : Object
    {
    }

    /// <summary>A material holds the properties that are set on it; HasProperty asks for those.</summary>
    public class Material : Object
    {
        private readonly Dictionary<string, object> m_properties;

        public Material(Shader shader)
        {
            this.shader = shader;
            m_properties = new Dictionary<string, object>();
        }

        public Material(Material source)
        {
            name = source.name;
            shader = source.shader;
            m_properties = new Dictionary<string, object>(source.m_properties);
        }

        public Shader shader { get; set; }
        public Color color { get => GetColor("_Color"); set => m_properties["_Color"] = value; }

        /// <summary>
        /// Unlike Unity, where HasProperty asks the shader, only properties set on this material
        /// count.
        /// </summary>
        public bool HasProperty(string propertyName) => m_properties.ContainsKey(propertyName);
        public Texture GetTexture(string propertyName) => Get<Texture>(propertyName);
        public Color GetColor(string propertyName) => Get<Color>(propertyName);
        public void SetTexture(string propertyName, Texture value) => m_properties[propertyName] = value;
        public void SetFloat(string propertyName, float value) => m_properties[propertyName] = value;

        private T Get<T>(string propertyName) => m_properties.TryGetValue(propertyName, out object value) && value is T found ? found : default(T);
    }

    /// <summary>
    /// Unity's own bundle format can't be read here, so this reads a plain text placeholder: each
    /// line is the path of one object from its root, and after a space, where given, the name of
    /// the material that its MeshRenderer gets. The roots are the bundle's assets.
    /// </summary>
    public class AssetBundle : Object
    {
        private readonly Dictionary<string, GameObject> m_assets = new Dictionary<string, GameObject>();

        public static AssetBundle LoadFromStream(Stream stream)
        {
            AssetBundle bundle = new AssetBundle();
            Dictionary<string, GameObject> objects = new Dictionary<string, GameObject>();
            using (StreamReader reader = new StreamReader(stream))
            {
                for (string line = reader.ReadLine(); line != null; line = reader.ReadLine())
                {
                    string[] parts = line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                    if (parts.Length == 0)
                        continue;
                    int slash = parts[0].LastIndexOf('/');
                    GameObject obj = new GameObject(parts[0].Substring(slash + 1));
                    if (slash < 0)
                        bundle.m_assets[obj.name] = obj;
                    else
                        obj.transform.SetParent(objects[parts[0].Substring(0, slash)].transform);
                    objects[parts[0]] = obj;
                    if (parts.Length > 1)
                        obj.AddComponent<MeshRenderer>().sharedMaterial = new Material(Shader.Find("Standard")) { name = parts[1] };
                }
            }
            return bundle;
        }

        public T LoadAsset<T>(string name) where T : Object => m_assets.TryGetValue(name, out GameObject asset) ? asset as T : null;

        public string[] GetAllAssetNames() => m_assets.Keys.ToArray();

        /// <summary>The bundle gives no more assets; with false, what it gave stays.</summary>
        public void Unload(bool unloadAllLoadedObjects) => m_assets.Clear();
    }

    public struct Vector3
    {
        public float x, y, z;

        public Vector3(float x, float y, float z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public static Vector3 zero => new Vector3(0f, 0f, 0f);
        public static Vector3 one => new Vector3(1f, 1f, 1f);

        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
        public static Vector3 operator *(Vector3 a, float d) => new Vector3(a.x * d, a.y * d, a.z * d);
        internal static Vector3 Cross(Vector3 a, Vector3 b) => new Vector3(a.y * b.z - a.z * b.y, a.z * b.x - a.x * b.z, a.x * b.y - a.y * b.x);

        public override string ToString() => $"({x:F2}, {y:F2}, {z:F2})";
    }

    public struct Quaternion
    {
        public float x, y, z, w;

        public Quaternion(float x, float y, float z, float w)
        {
            this.x = x;
            this.y = y;
            this.z = z;
            this.w = w;
        }

        public static Quaternion identity => new Quaternion(0f, 0f, 0f, 1f);

        public static Quaternion operator *(Quaternion a, Quaternion b) => new Quaternion(
            a.w * b.x + a.x * b.w + a.y * b.z - a.z * b.y,
            a.w * b.y + a.y * b.w + a.z * b.x - a.x * b.z,
            a.w * b.z + a.z * b.w + a.x * b.y - a.y * b.x,
            a.w * b.w - a.x * b.x - a.y * b.y - a.z * b.z);

        public static Vector3 operator *(Quaternion q, Vector3 v)
        {
            Vector3 axis = new Vector3(q.x, q.y, q.z);
            Vector3 t = Vector3.Cross(axis, v) * 2f;
            return v + t * q.w + Vector3.Cross(axis, t);
        }
    }

    public struct Color
    {
        public float r, g, b, a;

        public Color(float r, float g, float b, float a = 1f)
        {
            this.r = r;
            this.g = g;
            this.b = b;
            this.a = a;
        }

        public static Color white => new Color(1f, 1f, 1f);
        public static Color magenta => new Color(1f, 0f, 1f);

        public static bool operator ==(Color lhs, Color rhs) => lhs.Equals(rhs);
        public static bool operator !=(Color lhs, Color rhs) => !lhs.Equals(rhs);
        public override bool Equals(object other) => other is Color c && r == c.r && g == c.g && b == c.b && a == c.a;
        public override int GetHashCode() => (r, g, b, a).GetHashCode();
    }
}
