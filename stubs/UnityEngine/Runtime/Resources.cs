// Stand-in for Unity's Resources, ResourceRequest and TextAsset (UnityEngine): files under 002_FTerrain/Resources load as TextAssets; other assets are registered by the host or blank.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace UnityEngine
{
    public static class Resources
    {
        const string ProjectFolder = "002_FTerrain/Resources";
        // Files with these extensions are not text assets in Unity (textures, sounds, models, Unity's own assets).
        static readonly HashSet<string> nonText = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            ".meta", ".png", ".jpg", ".jpeg", ".tga", ".psd", ".gif", ".bmp", ".tif", ".tiff", ".exr", ".hdr", ".dds",
            ".wav", ".mp3", ".ogg", ".aif", ".aiff", ".mod", ".it", ".s3m", ".xm", ".fbx", ".obj", ".blend", ".3ds", ".dae", ".max", ".ma", ".mb",
            ".mat", ".prefab", ".unity", ".asset", ".anim", ".controller", ".shader", ".cginc", ".ttf", ".otf", ".mov", ".mp4", ".physicmaterial", ".cubemap"
        };

        static readonly Dictionary<string, Object> registered = new Dictionary<string, Object>(StringComparer.Ordinal);
        static readonly Dictionary<(string, Type), Object> loaded = new Dictionary<(string, Type), Object>();
        static string root;
        static bool rootSearched;

        /// <summary>Stand-in only: the folder Resources.Load reads files from; null means "search upward from the app folder for 002_FTerrain/Resources".</summary>
        public static string rootPath
        {
            get
            {
                if (root == null && !rootSearched)
                {
                    rootSearched = true;
                    for (DirectoryInfo d = new DirectoryInfo(AppContext.BaseDirectory); d != null; d = d.Parent)
                    {
                        string candidate = Path.Combine(d.FullName, ProjectFolder);
                        if (Directory.Exists(candidate))
                        {
                            root = candidate;
                            break;
                        }
                    }
                }
                return root;
            }
            set
            {
                root = value;
                rootSearched = false;
                loaded.Clear();
            }
        }

        /// <summary>Stand-in only: makes Resources.Load(path) return this object (prefabs, clips, textures the host builds).</summary>
        public static void Register(string path, Object asset)
        {
            registered[Normalize(path)] = asset;
        }

        /// <summary>Stand-in only: forgets every registered object and every loaded asset.</summary>
        public static void ClearRegistered()
        {
            registered.Clear();
            loaded.Clear();
        }

        public static Object Load(string path)
        {
            return Load(path, typeof(Object));
        }

        public static T Load<T>(string path) where T : Object
        {
            return Load(path, typeof(T)) as T;
        }

        public static Object Load(string path, Type systemTypeInstance)
        {
            if (path == null)
            {
                return null;
            }
            Type type = systemTypeInstance ?? typeof(Object);
            string key = Normalize(path);
            Object reg;
            if (registered.TryGetValue(key, out reg) && reg)
            {
                Object fit = Fit(reg, type);
                if (fit != null)
                {
                    return fit;
                }
            }
            bool text = type.IsAssignableFrom(typeof(TextAsset));
            (string, Type) slot = (key, text ? typeof(TextAsset) : type);
            Object cached;
            if (loaded.TryGetValue(slot, out cached) && cached)
            {
                return cached;
            }
            // Unity returns null for a path that holds no asset, while here an unregistered
            // texture, material, clip or light-probe path yields a blank object.
            Object made = text ? LoadTextAsset(key) : Placeholder(type, key);
            if (made != null)
            {
                loaded[slot] = made;
            }
            return made;
        }

        public static ResourceRequest LoadAsync(string path)
        {
            return LoadAsync(path, typeof(Object));
        }

        // Completes at the next frame, like a small asset in Unity.
        public static ResourceRequest LoadAsync(string path, Type type)
        {
            ResourceRequest request = new ResourceRequest();
            NextFrame.Post(() =>
            {
                request.asset = Load(path, type);
                request.Complete();
            });
            return request;
        }

        public static void UnloadAsset(Object assetToUnload)
        {
            foreach (var pair in loaded.Where(p => ReferenceEquals(p.Value, assetToUnload)).ToArray())
            {
                // Only the cache entry is dropped, so the next Load builds a new object; Unity
                // instead frees the asset's memory and reloads it from its data on next use.
                loaded.Remove(pair.Key);
            }
        }

        public static AsyncOperation UnloadUnusedAssets()
        {
            AsyncOperation op = new AsyncOperation();
            // Completes at once without unloading anything, while Unity frees unreferenced assets
            // before the operation completes.
            op.Complete();
            return op;
        }

        // The array has the element type asked for, so "as Texture[]" works as in Unity.
        public static Object[] FindObjectsOfTypeAll(Type type)
        {
            return Object.FindTyped(type, true);
        }

        public static T[] FindObjectsOfTypeAll<T>() where T : Object
        {
            return Object.FindAll(typeof(T), true).Cast<T>().ToArray();
        }

        static string Normalize(string path)
        {
            return path.Replace('\\', '/').Trim().Trim('/');
        }

        // A registered prefab also answers for a component type on its root, as Load<SomeBehaviour>(path) does in Unity.
        static Object Fit(Object asset, Type type)
        {
            if (type.IsInstanceOfType(asset))
            {
                return asset;
            }
            GameObject go = asset as GameObject;
            if (go != null && typeof(Component).IsAssignableFrom(type))
            {
                return go.GetComponent(type);
            }
            return null;
        }

        static TextAsset LoadTextAsset(string key)
        {
            string dir = rootPath;
            if (dir == null)
            {
                return null;
            }
            string full = Path.Combine(dir, key);
            string folder = Path.GetDirectoryName(full);
            string stem = Path.GetFileName(full);
            if (stem.Length == 0 || !Directory.Exists(folder))
            {
                return null;
            }
            // Any extension outside the list counts as text here, which is wider than Unity's
            // fixed set of text-asset extensions such as .txt and .bytes.
            string file = Directory.GetFiles(folder, stem + ".*")
                .Where(f => Path.GetFileNameWithoutExtension(f) == stem && !nonText.Contains(Path.GetExtension(f)))
                .OrderBy(f => f, StringComparer.Ordinal)
                .FirstOrDefault();
            if (file == null)
            {
                return null;
            }
            TextAsset asset = new TextAsset(File.ReadAllBytes(file));
            asset.name = stem;
            return asset;
        }

        // Blank art for a path nobody registered; prefabs and scripts have no blank form, so they stay null.
        static Object Placeholder(Type type, string key)
        {
            Object made = null;
            if (type == typeof(Texture2D) || type == typeof(Texture))
            {
                made = new Texture2D(2, 2);
            }
            else if (type == typeof(Material))
            {
                made = new Material(Shader.Find("Diffuse"));
            }
            else if (type == typeof(AudioClip))
            {
                made = AudioClip.Create(key, 0, 1, 44100, false);
            }
            else if (type == typeof(LightProbes))
            {
                made = new LightProbes();
            }
            if (made != null)
            {
                made.name = Path.GetFileName(key);
            }
            return made;
        }
    }

    public class ResourceRequest : AsyncOperation
    {
        public Object asset { get; internal set; }
    }

    public class TextAsset : Object
    {
        byte[] content;

        public TextAsset()
        {
            content = new byte[0];
        }

        internal TextAsset(byte[] bytes)
        {
            content = bytes;
        }

        public string text
        {
            get
            {
                string s = Encoding.UTF8.GetString(content);
                return s.Length > 0 && s[0] == '\uFEFF' ? s.Substring(1) : s;
            }
        }

        public override string ToString()
        {
            return text;
        }
    }
}
