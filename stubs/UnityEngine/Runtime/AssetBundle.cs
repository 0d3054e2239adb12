// Stand-in for Unity's AssetBundle and AssetBundleRequest (UnityEngine): no real bundles; only bundles the host registered for a URL or path, holding what it put in. Each load of a registered bundle is a new bundle holding the registered objects, which stand for the file's content: unloading it leaves them for the next load.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class AssetBundle : Object
    {
        static readonly Dictionary<string, AssetBundle> byLocation = new Dictionary<string, AssetBundle>(StringComparer.Ordinal);

        readonly List<KeyValuePair<string, Object>> assets = new List<KeyValuePair<string, Object>>();

        public Object mainAsset { get; private set; }

        // Loaded from a registered location: its objects are the registered ones.
        bool loadedFromRegistration;

        /// <summary>Stand-in only: WWW(url).assetBundle and AssetBundle.CreateFromFile(path) return this bundle for that URL or path.</summary>
        public static void Register(string urlOrPath, AssetBundle bundle)
        {
            byLocation[urlOrPath] = bundle;
        }

        /// <summary>Stand-in only: forgets every registered bundle.</summary>
        public static void ClearRegistered()
        {
            byLocation.Clear();
        }

        /// <summary>Stand-in only: puts an object in the bundle under this name (the first one, or one added with isMain, is mainAsset).</summary>
        public void Add(string name, Object asset, bool isMain = false)
        {
            assets.Add(new KeyValuePair<string, Object>(name, asset));
            if (isMain || mainAsset == null)
            {
                mainAsset = asset;
            }
        }

        internal static bool IsRegistered(string urlOrPath)
        {
            AssetBundle b;
            return urlOrPath != null && byLocation.TryGetValue(urlOrPath, out b) && b;
        }

        // A new load of the bundle registered for this URL or path.
        internal static AssetBundle Registered(string urlOrPath)
        {
            if (!IsRegistered(urlOrPath))
            {
                return null;
            }
            AssetBundle registered = byLocation[urlOrPath];
            AssetBundle loaded = new AssetBundle { loadedFromRegistration = true, mainAsset = registered.mainAsset };
            loaded.assets.AddRange(registered.assets);
            return loaded;
        }

        public Object Load(string name)
        {
            return Load(name, typeof(Object));
        }

        public Object Load(string name, Type type)
        {
            return assets.Where(a => a.Key == name && a.Value && type.IsInstanceOfType(a.Value)).Select(a => a.Value).FirstOrDefault();
        }

        // Completes at the next frame.
        public AssetBundleRequest LoadAsync(string name, Type type)
        {
            AssetBundleRequest request = new AssetBundleRequest();
            NextFrame.Post(() =>
            {
                request.asset = this ? Load(name, type) : null;
                request.Complete();
            });
            return request;
        }

        public Object[] LoadAll()
        {
            return LoadAll(typeof(Object));
        }

        public Object[] LoadAll(Type type)
        {
            Object[] found = assets.Where(a => a.Value && type.IsInstanceOfType(a.Value)).Select(a => a.Value).ToArray();
            if (!typeof(Object).IsAssignableFrom(type))
            {
                return found;
            }
            Array typed = Array.CreateInstance(type, found.Length);
            Array.Copy(found, typed, found.Length);
            return (Object[])typed;
        }

        // The bundle is gone afterwards; with unloadAllLoadedObjects its objects are destroyed too.
        public void Unload(bool unloadAllLoadedObjects)
        {
            if (unloadAllLoadedObjects && !loadedFromRegistration)
            {
                foreach (KeyValuePair<string, Object> a in assets)
                {
                    DestroyImmediate(a.Value, true);
                }
            }
            assets.Clear();
            mainAsset = null;
            DestroyImmediate(this, true);
        }
    }

    public class AssetBundleRequest : AsyncOperation
    {
        public Object asset { get; internal set; }
    }
}
