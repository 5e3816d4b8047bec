// Stand-in for the Unity engine (UnityEngine with its AddressableAssets, Rendering, UI and Serialization
// namespaces), which no registry serves: a plain object model with no scenes, frames or rendering, holding
// only what the plug-in, the example and the tests call.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        internal bool destroyed;

        public virtual string name { get; set; }

        /// <summary>
        /// Unlike Unity, == is not overloaded here, so a destroyed object still compares unequal to
        /// null, and only this bool conversion reports it gone.
        /// </summary>
        public static implicit operator bool(Object obj) => obj != null && !obj.destroyed;

        /// <summary>
        /// Copies the hierarchy with new components whose public fields point at the copies of what lies
        /// inside it, and awakes the copy when it lands in an active hierarchy.
        /// </summary>
        public static GameObject Instantiate(GameObject original, Transform parent)
        {
            var copies = new Dictionary<Object, Object>();
            var copy = Copy(original, copies, false);
            foreach (var pair in copies)
            {
                if (pair.Key is Component component)
                {
                    // Only public instance fields are copied here, while Unity also copies private
                    // fields marked SerializeField.
                    foreach (var field in component.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public))
                    {
                        field.SetValue(pair.Value, Remap(field.GetValue(component), copies));
                    }
                }
            }
            copy.name += "(Clone)";
            copy.transform.parent = parent;
            copy.SetActive(original.activeSelf);
            return copy;
        }

        private static GameObject Copy(GameObject original, Dictionary<Object, Object> copies, bool active)
        {
            var copy = new GameObject(original.name) { activeSelf = active };
            copies[original] = copy;
            copies[original.transform] = copy.transform;
            foreach (var component in original.components.Skip(1))
            {
                copies[component] = copy.Attach((Component)Activator.CreateInstance(component.GetType()));
            }
            foreach (var child in original.transform.children)
            {
                Copy(child.gameObject, copies, child.gameObject.activeSelf).transform.parent = copy.transform;
            }
            return copy;
        }

        private static object Remap(object value, Dictionary<Object, Object> copies)
        {
            switch (value)
            {
                case Object obj:
                    return copies.TryGetValue(obj, out var copy) ? copy : obj;
                case Array array:
                    var newArray = (Array)array.Clone();
                    for (var i = 0; i < array.Length; i++)
                    {
                        newArray.SetValue(Remap(array.GetValue(i), copies), i);
                    }
                    return newArray;
                case IList list:
                    var newList = (IList)Activator.CreateInstance(list.GetType());
                    foreach (var item in list)
                    {
                        newList.Add(Remap(item, copies));
                    }
                    return newList;
                default:
                    return value;
            }
        }

        /// <summary>
        /// At once, as no frames pass here: calls OnDestroy of each awoken component, marks them destroyed
        /// and detaches a destroyed GameObject from its parent.
        /// </summary>
        public static void Destroy(Object obj)
        {
            if (obj is Component component)
            {
                component.Kill();
                component.gameObject.components.Remove(component);
            }
            else if (obj is GameObject gameObject)
            {
                foreach (var transform in gameObject.GetComponentsInChildren<Transform>(true))
                {
                    transform.gameObject.components.ForEach(c => c.Kill());
                    transform.gameObject.destroyed = true;
                }
                gameObject.transform.parent = null;
            }
        }

        /// <summary>
        /// There are no scenes here, so nothing is unloaded.
        /// </summary>
        public static void DontDestroyOnLoad(Object target) { }
    }

    public class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();

        public GameObject(string name)
        {
            this.name = name;
            transform = (Transform)Attach(new Transform());
        }

        public Transform transform { get; }

        public bool activeSelf { get; internal set; } = true;

        public bool activeInHierarchy => activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        internal Component Attach(Component component)
        {
            component.gameObject = this;
            components.Add(component);
            return component;
        }

        internal Component AddComponent(Type type)
        {
            var component = Attach((Component)Activator.CreateInstance(type));
            if (activeInHierarchy)
            {
                (component as MonoBehaviour)?.Wake();
            }
            return component;
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        /// <summary>
        /// Unity calls OnEnable and OnDisable when activity changes; this version never does, and
        /// deactivating calls nothing.
        /// </summary>
        public void SetActive(bool value)
        {
            activeSelf = value;
            Wake();
        }

        private void Wake()
        {
            if (activeInHierarchy)
            {
                components.OfType<MonoBehaviour>().ToList().ForEach(b => b.Wake());
                transform.children.ToList().ForEach(c => c.gameObject.Wake());
            }
        }

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();

        public bool TryGetComponent<T>(out T component) => (component = GetComponent<T>()) != null;

        public T GetComponentInChildren<T>() => GetComponentsInChildren<T>(false).FirstOrDefault();

        public T[] GetComponentsInChildren<T>(bool includeInactive) => SelfAndBelow(includeInactive).SelectMany(o => o.components.OfType<T>()).ToArray();

        private IEnumerable<GameObject> SelfAndBelow(bool includeInactive)
        {
            if (includeInactive || activeInHierarchy)
            {
                yield return this;
                foreach (var each in transform.children.SelectMany(c => c.gameObject.SelfAndBelow(includeInactive)))
                {
                    yield return each;
                }
            }
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }

        public Transform transform => gameObject.transform;

        public override string name { get => gameObject.name; set => gameObject.name = value; }

        public T GetComponent<T>() => gameObject.GetComponent<T>();

        public bool TryGetComponent<T>(out T component) => gameObject.TryGetComponent(out component);

        public T[] GetComponentsInChildren<T>(bool includeInactive) => gameObject.GetComponentsInChildren<T>(includeInactive);

        public T GetComponentInParent<T>()
        {
            for (var each = transform; each != null; each = each.parent)
            {
                if (each.TryGetComponent(out T component))
                {
                    return component;
                }
            }
            return default;
        }

        internal virtual void Kill() => destroyed = true;
    }

    public class Transform : Component
    {
        internal readonly List<Transform> children = new List<Transform>();
        private Transform parentTransform;

        public Vector3 localPosition;
        public Vector3 localEulerAngles;
        public Vector3 localScale = Vector3.one;

        public Transform parent
        {
            get => parentTransform;
            set
            {
                parentTransform?.children.Remove(this);
                parentTransform = value;
                value?.children.Add(this);
            }
        }

        public Transform GetChild(int index) => children[index];

        /// <summary>
        /// Follows '/'-separated names of direct children; null when any is missing.
        /// </summary>
        public Transform Find(string path)
        {
            var found = this;
            foreach (var name in path.Split('/'))
            {
                if ((found = found.children.FirstOrDefault(c => c.name == name)) == null)
                {
                    return null;
                }
            }
            return found;
        }
    }

    /// <summary>
    /// Awake and then Start, public or private, run when the behaviour first is active in the hierarchy;
    /// OnDestroy runs when an awoken behaviour is destroyed.
    /// </summary>
    public class MonoBehaviour : Component
    {
        private bool awoken;

        /// <summary>
        /// Unity calls OnEnable between Awake and Start and runs Start just before the first frame
        /// update; here Start follows Awake at once.
        /// </summary>
        internal void Wake()
        {
            if (!awoken)
            {
                awoken = true;
                Call("Awake");
                Call("Start");
            }
        }

        internal override void Kill()
        {
            if (awoken && !destroyed)
            {
                Call("OnDestroy");
            }
            base.Kill();
        }

        private void Call(string method) =>
            GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.Invoke(this, BindingFlags.DoNotWrapExceptions, null, null, null);
    }

    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject => (T)Activator.CreateInstance(typeof(T));
    }

    public class Renderer : Component
    {
        public Material sharedMaterial;
    }

    public class SkinnedMeshRenderer : Renderer
    {
        public Transform[] bones;
        public Mesh sharedMesh;
    }

    public class Light : Component { }

    public class Material : Object
    {
        public Shader shader;
    }

    public class Shader : Object { }

    public class Mesh : Object { }

    public class Sprite : Object { }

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

        public static Vector3 operator *(Vector3 a, float d) => new Vector3(a.x * d, a.y * d, a.z * d);

        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);

        public static Vector3 Scale(Vector3 a, Vector3 b) => new Vector3(a.x * b.x, a.y * b.y, a.z * b.z);

        public override string ToString() => string.Format(CultureInfo.InvariantCulture, "({0:F2}, {1:F2}, {2:F2})", x, y, z);
    }

    public class AssetBundle : Object
    {
        private readonly Dictionary<string, Object> assets = new Dictionary<string, Object>();

        /// <summary>
        /// Reads the stand-in's plain text bundle: each asset line is "Type name", and a GameObject's
        /// hierarchy follows its line, two spaces a level, each object "name" or "name : Component, ...".
        /// </summary>
        public static AssetBundle LoadFromStream(Stream stream)
        {
            var bundle = new AssetBundle();
            var assetName = "";
            var parents = new Dictionary<int, Transform>();
            using (var reader = new StreamReader(stream))
            {
                for (string line; (line = reader.ReadLine()) != null;)
                {
                    var level = (line.Length - line.TrimStart(' ').Length) / 2;
                    var words = line.Trim().Split(new[] { level == 0 ? " " : " : " }, 2, StringSplitOptions.None);
                    if (words[0].Length == 0 || words[0].StartsWith("#"))
                    {
                        continue;
                    }
                    if (level == 0)
                    {
                        assetName = words[1];
                        if (words[0] != nameof(GameObject))
                        {
                            var asset = (Object)Activator.CreateInstance(typeof(Object).Assembly.GetType("UnityEngine." + words[0]));
                            asset.name = Path.GetFileNameWithoutExtension(assetName.Replace('\\', '/'));
                            bundle.assets[assetName] = asset;
                        }
                        continue;
                    }
                    var gameObject = new GameObject(words[0]);
                    if (level == 1)
                    {
                        bundle.assets[assetName] = gameObject;
                    }
                    else
                    {
                        gameObject.transform.parent = parents[level - 1];
                    }
                    parents[level] = gameObject.transform;
                    foreach (var type in words.Skip(1).SelectMany(w => w.Split(',')))
                    {
                        gameObject.AddComponent(typeof(Object).Assembly.GetType(type.Trim()));
                    }
                }
            }
            return bundle;
        }

        public T LoadAsset<T>(string name) where T : Object => assets.TryGetValue(name, out var asset) ? asset as T : null;
    }
}

namespace UnityEngine.AddressableAssets
{
    using UnityEngine.ResourceManagement.AsyncOperations;

    /// <summary>
    /// The game's content: each key is one blank asset of the asked type, named after the key.
    /// </summary>
    public static class Addressables
    {
        private static readonly Dictionary<object, Object> loaded = new Dictionary<object, Object>();

        public static AsyncOperationHandle<T> LoadAssetAsync<T>(object key) where T : Object
        {
            if (!loaded.TryGetValue(key, out var asset))
            {
                asset = typeof(T) == typeof(GameObject) ? new GameObject(key.ToString()) : (Object)Activator.CreateInstance(typeof(T));
                asset.name = key.ToString();
                loaded[key] = asset;
            }
            return new AsyncOperationHandle<T>(asset as T);
        }
    }
}

namespace UnityEngine.ResourceManagement.AsyncOperations
{
    public struct AsyncOperationHandle<T>
    {
        private readonly T result;

        internal AsyncOperationHandle(T result) => this.result = result;

        public T WaitForCompletion() => result;
    }
}

namespace UnityEngine.Rendering
{
    /// <summary>
    /// Unity's enum also has TwoSided and ShadowsOnly.
    /// </summary>
    public enum ShadowCastingMode { Off, On }
}

namespace UnityEngine.UI
{
    /// <summary>
    /// Unity's Image is a UI component on a GameObject; this one is a plain class with no members.
    /// </summary>
    public class Image { }
}

namespace UnityEngine.Serialization
{
    /// <summary>
    /// Unity's attribute takes the old field name in its constructor; this one takes no argument.
    /// </summary>
    public class FormerlySerializedAsAttribute : Attribute { }
}
