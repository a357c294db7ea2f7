// Stand-in for UnityEngine rendering: Material, Shader, textures, Sprite, renderers, Light, Camera, Projector, Gizmos.
// Nothing is drawn; the values the scripts set are kept so they can be read back.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    [Flags]
    public enum DepthTextureMode
    {
        None = 0,
        Depth = 1,
        DepthNormals = 2,
        MotionVectors = 4,
    }

    public class Shader : Object
    {
        /// <summary>
        /// Any name gives a new shader here, unlike Unity's Shader.Find, which gives null when no
        /// shader of that name exists.
        /// </summary>
        public static Shader Find(string name)
        {
            return new Shader { name = name };
        }
    }

    // A property bag: every SetX is read back by the matching GetX. The stand-in shader has every property.
    public class Material : Object
    {
        // Kept per material; a copy made by Object.Instantiate gets its own on first use.
        private class Store
        {
            public Material owner;
            public Dictionary<string, object> values = new Dictionary<string, object>();
            public HashSet<string> keywords = new HashSet<string>();
        }

        private Store m_store;
        internal Renderer m_instanceOf;

        public Material()
        {
            shader = Shader.Find("Standard");
            Values["_Color"] = Color.white;
        }

        public Material(Shader shader)
            : this()
        {
            this.shader = shader;
        }

        public Material(Material source)
            : this()
        {
            name = source.name;
            CopyPropertiesFromMaterial(source);
            shader = source.shader;
            renderQueue = source.renderQueue;
        }

        public Shader shader { get; set; }
        public int renderQueue { get; set; } = -1;
        public Color color { get { return GetColor("_Color"); } set { SetColor("_Color", value); } }
        public Texture mainTexture { get { return GetTexture("_MainTex"); } set { SetTexture("_MainTex", value); } }
        public Vector2 mainTextureOffset { get { return GetTextureOffset("_MainTex"); } set { SetTextureOffset("_MainTex", value); } }

        private Dictionary<string, object> Values { get { return Own().values; } }
        private HashSet<string> Keywords { get { return Own().keywords; } }

        private Store Own()
        {
            if (m_store == null || !ReferenceEquals(m_store.owner, this))
            {
                Store copy = new Store { owner = this };
                if (m_store != null)
                {
                    copy.values = new Dictionary<string, object>(m_store.values);
                    copy.keywords = new HashSet<string>(m_store.keywords);
                }
                m_store = copy;
            }
            return m_store;
        }

        private T Get<T>(string key, T fallback)
        {
            object value;
            return Values.TryGetValue(key, out value) && value is T ? (T)value : fallback;
        }

        /// <summary>
        /// Always true in this stub, while Unity's HasProperty gives false for a name that the
        /// material's shader does not declare.
        /// </summary>
        public bool HasProperty(string propertyName) { return true; }
        public void SetFloat(string propertyName, float value) { Values[propertyName] = value; }
        public float GetFloat(string propertyName) { return Get(propertyName, 0f); }
        public void SetColor(string propertyName, Color value) { Values[propertyName] = value; }
        public Color GetColor(string propertyName) { return Get(propertyName, new Color(0f, 0f, 0f, 0f)); }
        public void SetTexture(string propertyName, Texture value) { Values[propertyName + "#texture"] = value; }
        public Texture GetTexture(string propertyName) { return Get<Texture>(propertyName + "#texture", null); }
        public void SetTextureOffset(string propertyName, Vector2 value) { Values[propertyName + "#offset"] = value; }
        public Vector2 GetTextureOffset(string propertyName) { return Get(propertyName + "#offset", Vector2.zero); }
        public void SetTextureScale(string propertyName, Vector2 value) { Values[propertyName + "#scale"] = value; }

        public void CopyPropertiesFromMaterial(Material mat)
        {
            Dictionary<string, object> values = Values;
            foreach (KeyValuePair<string, object> pair in mat.Values)
            {
                values[pair.Key] = pair.Value;
            }
            Keywords.Clear();
            Keywords.UnionWith(mat.Keywords);
        }
    }

    public class Texture : Object
    {
        public int width { get; set; }
        public int height { get; set; }

        /// <summary>
        /// Always IntPtr.Zero here, while Unity gives the texture's pointer in the native graphics
        /// API.
        /// </summary>
        public IntPtr GetNativeTexturePtr()
        {
            return IntPtr.Zero;
        }
    }

    public class Texture2D : Texture
    {
        public Texture2D()
        {
        }

        public Texture2D(int width, int height)
        {
            this.width = width;
            this.height = height;
        }
    }

    public class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }
        public Vector2 pivot { get; private set; }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot)
        {
            return new Sprite { texture = texture, rect = rect, pivot = pivot };
        }
    }

    public class Font : Object
    {
    }

    public class TextAsset : Object
    {
        public TextAsset()
            : this(string.Empty)
        {
        }

        public TextAsset(string text)
        {
            this.text = text;
        }

        public string text { get; private set; }

        public override string ToString()
        {
            return text;
        }
    }

    public class Renderer : Component
    {
        private Material[] m_materials = new Material[0];

        public bool enabled { get; set; } = true;

        public Material[] sharedMaterials
        {
            get { return (Material[])m_materials.Clone(); }
            set { m_materials = value != null ? (Material[])value.Clone() : new Material[0]; }
        }

        public Material sharedMaterial
        {
            get { return m_materials.Length > 0 ? m_materials[0] : null; }
            set { SetFirst(value); }
        }

        // The renderer's own copy of its first material, made on first use as Unity does (a blank one if it has none).
        public Material material
        {
            get
            {
                if (m_materials.Length == 0 || m_materials[0] == null)
                {
                    SetFirst(new Material { m_instanceOf = this });
                }
                Instance(0);
                return m_materials[0];
            }
            set
            {
                SetFirst(value);
                if (value != null)
                {
                    value.m_instanceOf = this;
                }
            }
        }

        public Material[] materials
        {
            get
            {
                for (int i = 0; i < m_materials.Length; i++)
                {
                    Instance(i);
                }
                return (Material[])m_materials.Clone();
            }
            set
            {
                sharedMaterials = value;
                foreach (Material m in m_materials)
                {
                    if (m != null)
                    {
                        m.m_instanceOf = this;
                    }
                }
            }
        }

        private void SetFirst(Material value)
        {
            if (m_materials.Length == 0)
            {
                m_materials = new Material[1];
            }
            m_materials[0] = value;
        }

        private void Instance(int index)
        {
            Material shared = m_materials[index];
            if (shared != null && !ReferenceEquals(shared.m_instanceOf, this))
            {
                Material copy = new Material(shared);
                copy.name = shared.name + " (Instance)";
                copy.m_instanceOf = this;
                m_materials[index] = copy;
            }
        }
    }

    public class MeshRenderer : Renderer
    {
    }

    public class SkinnedMeshRenderer : Renderer
    {
    }

    public class SpriteRenderer : Renderer
    {
        public Sprite sprite { get; set; }
    }

    public class LineRenderer : Renderer
    {
        private Vector3[] m_positions = new Vector3[0];

        public float startWidth { get; set; } = 1f;
        public float endWidth { get; set; } = 1f;

        public int positionCount
        {
            get { return m_positions.Length; }
            set { Array.Resize(ref m_positions, Math.Max(0, value)); }
        }

        public void SetVertexCount(int count)
        {
            positionCount = count;
        }

        public void SetPosition(int index, Vector3 position)
        {
            m_positions[index] = position;
        }

        public void SetPositions(Vector3[] positions)
        {
            Array.Copy(positions, m_positions, Math.Min(positions.Length, m_positions.Length));
        }
    }

    public class TextMesh : Component
    {
        public string text { get; set; } = string.Empty;
    }

    public class Light : Behaviour
    {
        public float intensity { get; set; } = 1f;
    }

    public class Projector : Behaviour
    {
        public Material material { get; set; }
    }

    public class Camera : Behaviour
    {
        // Main camera: the first enabled, active camera tagged MainCamera, else the first enabled, active camera.
        public static Camera main
        {
            get
            {
                Camera first = null;
                foreach (Camera camera in FindObjectsOfType<Camera>())
                {
                    if (camera == null || !camera.isActiveAndEnabled)
                    {
                        continue;
                    }
                    if (camera.CompareTag("MainCamera"))
                    {
                        return camera;
                    }
                    // Falling back to an untagged camera is this stub's own behaviour; Unity's
                    // Camera.main gives null when no enabled camera is tagged MainCamera.
                    first = first ?? camera;
                }
                return first;
            }
        }

        public int cullingMask { get; set; } = -1;
        public Rect rect { get; set; } = new Rect(0f, 0f, 1f, 1f);
        public DepthTextureMode depthTextureMode { get; set; }
        public bool useOcclusionCulling { get; set; } = true;
    }

    public static class Gizmos
    {
        public static Color color { get; set; } = Color.white;

        /// <summary>
        /// Draws nothing here, while Unity draws a solid sphere among the Scene view gizmos.
        /// </summary>
        public static void DrawSphere(Vector3 center, float radius)
        {
        }
    }

    public static class QualitySettings
    {
        public static int antiAliasing { get; set; }
    }
}
