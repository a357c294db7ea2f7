// Stand-in for UnityEngine Resources and AssetBundle: blank placeholders for prefabs and art, settings assets and shipped prefabs from JSON files.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;

namespace UnityEngine
{
    public static class Resources
    {
        static readonly Dictionary<string, Object> s_cache = new Dictionary<string, Object>();
        static readonly Dictionary<string, Type> s_componentTypes = new Dictionary<string, Type>();

        internal static string Folder { get { return Path.Combine(AppContext.BaseDirectory, "Resources"); } }

        public static Object Load(string path) { return Load(path, typeof(Object)); }

        public static T Load<T>(string path) where T : Object { return Load(path, typeof(T)) as T; }

        /// <summary>
        /// In this stub Load does not report a missing asset. For most types, a path with no file
        /// still returns a blank object or template object named after the last path segment. Unity
        /// returns null when nothing is at the path.
        /// </summary>
        public static Object Load(string path, Type systemTypeInstance) { return Placeholder("res:", path, systemTypeInstance, true); }

        // What a Resources folder holds: the prefabs shipped under src/Resources/<path>/ (<name>.prefab.json), each loaded as Load does.
        public static T[] LoadAll<T>(string path) where T : Object
        {
            string folder = Path.Combine(Folder, path);
            if (!Directory.Exists(folder))
                return new T[0];
            return Directory.GetFiles(folder, "*.prefab.json").OrderBy(f => f, StringComparer.Ordinal)
                .Select(f => Load<T>(path + "/" + Path.GetFileName(f).Replace(".prefab.json", ""))).Where(o => o != null).ToArray();
        }

        /// <summary>
        /// Nothing is unloaded in this stub, and the returned operation is already done. Unity
        /// frees unreferenced assets asynchronously.
        /// </summary>
        public static AsyncOperation UnloadUnusedAssets()
        {
            var op = new AsyncOperation();
            op.Complete();
            return op;
        }

        internal static void ResetCache() { s_cache.Clear(); }

        // The placeholder for an asset: a settings object read from JSON, a blank art object, or an inactive template GameObject.
        internal static Object Placeholder(string cachePrefix, string path, Type type, bool fromResources)
        {
            string last = path.Replace('\\', '/');
            last = last.Substring(last.LastIndexOf('/') + 1);
            if (type == typeof(Object))
            {
                Type so = FindType(last, typeof(ScriptableObject));
                if (so != null)
                    type = so;
                else if (fromResources && TextFile(path) != null)
                    type = typeof(TextAsset);
            }
            bool prefab = type == typeof(Object) || type == typeof(GameObject) || typeof(Component).IsAssignableFrom(type);
            string key = cachePrefix + path + "|" + (prefab ? "prefab" : type.FullName);
            if (!s_cache.TryGetValue(key, out Object result) || !result)
            {
                if (prefab)
                    result = Template(last, fromResources ? Path.Combine(Folder, path + ".prefab.json") : null);
                else if (typeof(ScriptableObject).IsAssignableFrom(type))
                    result = LoadSettings(path, type, fromResources);
                else if (type == typeof(TextAsset))
                {
                    string file = fromResources ? TextFile(path) : null;
                    result = new TextAsset(file != null ? File.ReadAllText(file) : "");
                }
                else
                    result = Blank(type);
                if (result == null)
                    return null;
                result.name = last;
                s_cache[key] = result;
            }
            // When a Component type is asked for, the stub adds that component to the cached
            // template if the template lacks one, so the call succeeds. Unity returns null when
            // the prefab's root lacks the component.
            if (prefab && typeof(Component).IsAssignableFrom(type))
            {
                var go = (GameObject)result;
                if (go.GetComponent(type) == null && !type.IsAbstract && !type.IsInterface)
                    go.AddComponent(type);
                return go.GetComponent(type);
            }
            return result;
        }

        static string TextFile(string path)
        {
            foreach (string ext in new[] { ".txt", ".json", ".bytes", ".xml", ".csv" })
            {
                string file = Path.Combine(Folder, path + ext);
                if (File.Exists(file))
                    return file;
            }
            return null;
        }

        static Object Template(string name, string file)
        {
            var go = new GameObject(name);
            go.m_isAsset = true;
            Type comp = FindType(name, typeof(Component));
            if (comp != null && !comp.IsAbstract && comp != typeof(Transform))
                go.AddComponent(comp);
            if (file != null && File.Exists(file))
                Build(go, JObject.Parse(File.ReadAllText(file)));
            return go;
        }

        // A prefab shipped as <name>.prefab.json: a key naming a component class gives the object that component with its serialized values,
        // any other key is a child object of that name with an entry of its own.
        static void Build(GameObject go, JObject entry)
        {
            foreach (JProperty p in entry.Properties())
            {
                Type comp = FindType(p.Name, typeof(Component));
                if (comp == null)
                {
                    var child = new GameObject(p.Name);
                    child.transform.SetParent(go.transform, false);
                    Build(child, (JObject)p.Value);
                }
                else
                    JsonConvert.PopulateObject(p.Value.ToString(), go.GetComponent(comp) ?? go.AddComponent(comp), UnitySerialization.Settings);
            }
        }

        static Object Blank(Type type)
        {
            if (type.IsAbstract || !typeof(Object).IsAssignableFrom(type))
                return null;
            if (type.GetConstructor(Type.EmptyTypes) != null)
                return (Object)Activator.CreateInstance(type);
            foreach (ConstructorInfo ctor in type.GetConstructors())
                if (ctor.GetParameters().Length == 1)
                    return (Object)ctor.Invoke(new object[] { null });
            return null;
        }

        static Object LoadSettings(string path, Type type, bool fromResources)
        {
            if (type.IsAbstract)
                return null;
            var so = (ScriptableObject)Activator.CreateInstance(type, true);
            string file = Path.Combine(Folder, path + ".json");
            if (fromResources && File.Exists(file))
            {
                try
                {
                    JsonConvert.PopulateObject(File.ReadAllText(file), so, UnitySerialization.Settings);
                    (so as ISerializationCallbackReceiver)?.OnAfterDeserialize();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
            EngineLoop.SendTo(so, "Awake");
            EngineLoop.SendTo(so, "OnEnable");
            return so;
        }

        // The class of that simple name deriving from baseType in the loaded assemblies (the Assets.Scripts.* one first).
        internal static Type FindType(string name, Type baseType)
        {
            string key = baseType.Name + ":" + name;
            if (s_componentTypes.TryGetValue(key, out Type found))
                return found;
            foreach (Assembly asm in AppDomain.CurrentDomain.GetAssemblies())
            {
                Type[] types;
                try
                {
                    types = asm.GetTypes();
                }
                catch (ReflectionTypeLoadException e)
                {
                    types = e.Types;
                }
                foreach (Type t in types)
                    if (t != null && t.Name == name && baseType.IsAssignableFrom(t) && !t.IsGenericTypeDefinition
                        && (found == null || (t.FullName.StartsWith("Assets.Scripts.") && !found.FullName.StartsWith("Assets.Scripts."))))
                        found = t;
            }
            return s_componentTypes[key] = found;
        }
    }

    public class AssetBundle : Object
    {
        readonly string m_path;

        AssetBundle(string path) { m_path = path; }

        public static AssetBundle LoadFromFile(string path)
        {
            if (!File.Exists(path))
            {
                Debug.LogError("Unable to open archive file: " + path);
                return null;
            }
            return new AssetBundle(path) { name = Path.GetFileName(path) };
        }

        public T LoadAsset<T>(string name) where T : Object { return LoadAsset(name, typeof(T)) as T; }

        /// <summary>
        /// In this stub, a name the bundle does not hold still gives a placeholder, and nothing is
        /// read from files for it. Unity returns null for an asset that is not in the bundle.
        /// </summary>
        public Object LoadAsset(string name, Type type) { return Resources.Placeholder("bundle:" + m_path + ":", name, type, false); }

        /// <summary>
        /// Always returns an empty array in this stub, whereas Unity returns every asset of type T
        /// in the bundle.
        /// </summary>
        public T[] LoadAllAssets<T>() where T : Object { return new T[0]; }

        /// <summary>
        /// Does nothing in this stub; Unity unloads the bundle and, when given true, also the
        /// objects loaded from it.
        /// </summary>
        public void Unload(bool unloadAllLoadedObjects) { }
    }

    // Unity's serialisation rules: public or [SerializeField] instance fields, no properties.
    static class UnitySerialization
    {
        internal static readonly JsonSerializerSettings Settings = new JsonSerializerSettings
        {
            ContractResolver = new FieldResolver(),
            ObjectCreationHandling = ObjectCreationHandling.Replace,
        };

        internal static bool IsSerializedField(FieldInfo f)
        {
            return !f.IsStatic && !f.IsInitOnly && !f.IsLiteral && !f.IsNotSerialized
                && (f.IsPublic || f.IsDefined(typeof(SerializeField), true));
        }

        internal static bool IsSerializableType(Type t)
        {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || t.IsValueType || typeof(Object).IsAssignableFrom(t))
                return true;
            if (t.IsArray)
                return t.GetArrayRank() == 1 && IsSerializableType(t.GetElementType());
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
                return IsSerializableType(t.GetGenericArguments()[0]);
            return t.IsClass && !t.IsAbstract && t.IsSerializable && t.Assembly != typeof(object).Assembly && !typeof(Delegate).IsAssignableFrom(t);
        }

        sealed class FieldResolver : DefaultContractResolver
        {
            protected override List<MemberInfo> GetSerializableMembers(Type objectType)
            {
                var members = new List<MemberInfo>();
                for (Type t = objectType; t != null && t != typeof(Object) && t != typeof(object); t = t.BaseType)
                    foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                        if (IsSerializedField(f) && IsSerializableType(f.FieldType) && !typeof(Object).IsAssignableFrom(f.FieldType))
                            members.Add(f);
                return members;
            }

            protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
            {
                JsonProperty p = base.CreateProperty(member, memberSerialization);
                p.Readable = p.Writable = true;
                return p;
            }
        }
    }
}
