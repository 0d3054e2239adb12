// Stand-in for Unity's Material and Shader (UnityEngine): a property bag per material, shaders by name, global shader properties; nothing is drawn.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Shader : Object
    {
        static readonly Dictionary<string, Shader> byName = new Dictionary<string, Shader>();
        static readonly Dictionary<string, int> propertyIds = new Dictionary<string, int>();
        static readonly List<string> propertyNames = new List<string>();
        static readonly Dictionary<string, Vector4> globalVectors = new Dictionary<string, Vector4>();
        static readonly Dictionary<string, float> globalFloats = new Dictionary<string, float>();

        Shader(string shaderName)
        {
            name = shaderName;
        }

        public static int globalMaximumLOD { get; set; } = int.MaxValue;

        /// <summary>
        /// Always true in this stub, while Unity reports false for a shader that cannot run on the
        /// current hardware.
        /// </summary>
        public bool isSupported
        {
            get { return true; }
        }

        // No shader sources exist here, so every name is "found": the same Shader object per name.
        public static Shader Find(string shaderName)
        {
            if (shaderName == null)
            {
                return null;
            }
            Shader s;
            // Unity returns null for a name that matches no shader; here an unknown name gets a
            // new Shader that is kept for later calls.
            if (!byName.TryGetValue(shaderName, out s) || s == null)
            {
                s = new Shader(shaderName);
                byName[shaderName] = s;
            }
            return s;
        }

        public static int PropertyToID(string propertyName)
        {
            int id;
            if (!propertyIds.TryGetValue(propertyName ?? "", out id))
            {
                id = propertyNames.Count;
                propertyNames.Add(propertyName ?? "");
                propertyIds[propertyName ?? ""] = id;
            }
            return id;
        }

        internal static string IdToName(int id)
        {
            return id >= 0 && id < propertyNames.Count ? propertyNames[id] : null;
        }

        public static void SetGlobalFloat(string propertyName, float value) { globalFloats[propertyName] = value; }
        public static void SetGlobalColor(string propertyName, Color color) { globalVectors[propertyName] = color; }
        public static void SetGlobalVector(string propertyName, Vector4 vec) { globalVectors[propertyName] = vec; }

        /// <summary>
        /// Empty here, while Unity compiles and prewarms the shader variants in use.
        /// </summary>
        public static void WarmupAllShaders()
        {
        }
    }

    // HasProperty is true for a property that was set on the material, and for the common _Color and _MainTex
    // (no shader source declares properties here). Colors and vectors share one store, as in Unity; SetInt stores a float.
    public class Material : Object
    {
        Shader shaderValue;
        Dictionary<string, float> floats = new Dictionary<string, float>();
        Dictionary<string, Vector4> vectors = new Dictionary<string, Vector4>();
        Dictionary<string, Texture> textures = new Dictionary<string, Texture>();
        Dictionary<string, Vector2> offsets = new Dictionary<string, Vector2>();
        Dictionary<string, Vector2> scales = new Dictionary<string, Vector2>();
        string[] keywords = new string[0];
        int queue = -1;
        // The renderer that made this material as its own instance (renderer.material), so it is not copied again.
        internal Renderer instanceOf;

        public Material(Shader shader)
        {
            shaderValue = shader;
            name = "";
        }

        public Material(Material source)
        {
            if (source == null)
            {
                throw new ArgumentNullException("source");
            }
            name = source.name;
            shaderValue = source.shaderValue;
            queue = source.queue;
            CopyPropertiesFromMaterial(source);
        }

        internal override void AfterShallowClone()
        {
            floats = new Dictionary<string, float>(floats);
            vectors = new Dictionary<string, Vector4>(vectors);
            textures = new Dictionary<string, Texture>(textures);
            offsets = new Dictionary<string, Vector2>(offsets);
            scales = new Dictionary<string, Vector2>(scales);
            keywords = (string[])keywords.Clone();
            instanceOf = null;
        }

        public Shader shader
        {
            get { return shaderValue; }
            set { shaderValue = value; }
        }

        // -1 means "the shader's queue"; shaders here have no queue tag, so that is Geometry (2000).
        public int renderQueue
        {
            get { return queue >= 0 ? queue : 2000; }
            set { queue = value; }
        }

        public string[] shaderKeywords
        {
            get { return (string[])keywords.Clone(); }
            set { keywords = value != null ? (string[])value.Clone() : new string[0]; }
        }

        public Color color
        {
            get { return GetColor("_Color"); }
            set { SetColor("_Color", value); }
        }

        public Texture mainTexture
        {
            get { return GetTexture("_MainTex"); }
            set { SetTexture("_MainTex", value); }
        }

        public Vector2 mainTextureOffset
        {
            get { return GetTextureOffset("_MainTex"); }
            set { SetTextureOffset("_MainTex", value); }
        }

        public bool HasProperty(string propertyName)
        {
            if (propertyName == null)
            {
                return false;
            }
            return propertyName == "_Color" || propertyName == "_MainTex" || floats.ContainsKey(propertyName) || vectors.ContainsKey(propertyName)
                || textures.ContainsKey(propertyName) || offsets.ContainsKey(propertyName) || scales.ContainsKey(propertyName);
        }

        public bool HasProperty(int nameID) { return HasProperty(Shader.IdToName(nameID)); }

        public void SetFloat(string propertyName, float value) { floats[propertyName] = value; }
        public void SetInt(string propertyName, int value) { SetFloat(propertyName, value); }

        public float GetFloat(string propertyName)
        {
            float f;
            return propertyName != null && floats.TryGetValue(propertyName, out f) ? f : 0f;
        }

        public float GetFloat(int nameID) { return GetFloat(Shader.IdToName(nameID)); }

        public void SetColor(string propertyName, Color color) { vectors[propertyName] = color; }

        // An unset _Color reads white, the default of Unity's built-in shaders; other unset colors read (0,0,0,0).
        public Color GetColor(string propertyName)
        {
            Vector4 v;
            if (propertyName != null && vectors.TryGetValue(propertyName, out v))
            {
                return v;
            }
            return propertyName == "_Color" ? Color.white : new Color(0f, 0f, 0f, 0f);
        }

        public Color GetColor(int nameID) { return GetColor(Shader.IdToName(nameID)); }

        public void SetVector(string propertyName, Vector4 vector) { vectors[propertyName] = vector; }
        public Vector4 GetVector(string propertyName) { return GetColor(propertyName); }

        public void SetTexture(string propertyName, Texture texture) { textures[propertyName] = texture; }

        public Texture GetTexture(string propertyName)
        {
            Texture t;
            return propertyName != null && textures.TryGetValue(propertyName, out t) ? t : null;
        }

        public void SetTextureOffset(string propertyName, Vector2 offset) { offsets[propertyName] = offset; }

        public Vector2 GetTextureOffset(string propertyName)
        {
            Vector2 v;
            return propertyName != null && offsets.TryGetValue(propertyName, out v) ? v : Vector2.zero;
        }

        public void SetTextureScale(string propertyName, Vector2 scale) { scales[propertyName] = scale; }

        public Vector2 GetTextureScale(string propertyName)
        {
            Vector2 v;
            return propertyName != null && scales.TryGetValue(propertyName, out v) ? v : Vector2.one;
        }

        // Copies every property value and the keywords; the shader and the render queue stay.
        public void CopyPropertiesFromMaterial(Material mat)
        {
            if (mat == null)
            {
                throw new ArgumentNullException("mat");
            }
            floats = new Dictionary<string, float>(mat.floats);
            vectors = new Dictionary<string, Vector4>(mat.vectors);
            textures = new Dictionary<string, Texture>(mat.textures);
            offsets = new Dictionary<string, Vector2>(mat.offsets);
            scales = new Dictionary<string, Vector2>(mat.scales);
            keywords = (string[])mat.keywords.Clone();
        }
    }
}
