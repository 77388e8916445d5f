// Stand-in for UnityEngine (engine runtime): asset bundles and their download cache.
// Real bundles can't be read here: a download is taken as a bundle when it starts with the "UnityFS" signature,
// and the text lines after it may name the placeholder assets it holds ("Sprite <texture>@<name>", "AudioClip <name>")
// and the prefabs it was built from ("GameObject <name>": a prefab the host registered under that name).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace UnityEngine
{
    public class AssetBundle : Object
    {
        readonly List<Object> assets = new List<Object>();

        internal static bool IsBundle(byte[] data) => data != null && data.Length >= 7 && Encoding.ASCII.GetString(data, 0, 7) == "UnityFS";

        internal static AssetBundle FromBytes(byte[] data, string url)
        {
            if (!IsBundle(data)) return null;
            var bundle = new AssetBundle { name = Path.GetFileName((url ?? "").Split('?')[0]) };
            foreach (var line in Encoding.UTF8.GetString(data).Split('\n').Skip(1).Select(l => l.Trim()))
            {
                var parts = line.Split(' ', 2);
                if (parts.Length < 2) continue;
                if (parts[0] == "Sprite")
                {
                    var names = parts[1].Split('@', 2);
                    var tex = new Texture2D(8, 8) { name = names[0] };
                    var sprite = Sprite.Create(tex, new Rect(0, 0, 8, 8), new Vector2(0.5f, 0.5f));
                    sprite.name = names.Length > 1 ? names[1] : names[0];
                    bundle.assets.Add(sprite);
                }
                else if (parts[0] == "AudioClip") bundle.assets.Add(new AudioClip { name = parts[1] });
                else if (parts[0] == "GameObject" && EngineHost.sPrefabs.TryGetValue(parts[1], out var prefab) && prefab is GameObject) bundle.assets.Add(prefab);
            }
            return bundle;
        }

        public T[] LoadAllAssets<T>() where T : Object => assets.OfType<T>().ToArray();
        public AssetBundleRequest LoadAllAssetsAsync<T>() where T : Object => new AssetBundleRequest(LoadAllAssets<T>());
        public void Unload(bool unloadAllLoadedObjects) { if (unloadAllLoadedObjects) assets.ForEach(a => Destroy(a)); assets.Clear(); }
    }

    // Loading finishes at the end of the next frame.
    public class AssetBundleRequest : AsyncOperation
    {
        readonly Object[] assets;
        internal AssetBundleRequest(Object[] assets) { this.assets = assets; EngineHost.OnFrame += Tick; }
        void Tick() { EngineHost.OnFrame -= Tick; Finish(); }
        public Object[] allAssets => isDone ? assets : new Object[0];
        public Object asset => allAssets.FirstOrDefault();
    }

    // Bundles downloaded through WWW.LoadFromCacheOrDownload, kept per address and version under persistentDataPath
    // (in memory when no persistentDataPath is set).
    public static class Caching
    {
        static readonly Dictionary<string, byte[]> memory = new Dictionary<string, byte[]>();

        static string Key(string url, Hash128 hash) =>
            Convert.ToHexString(SHA1.HashData(Encoding.UTF8.GetBytes(url ?? ""))).ToLowerInvariant() + "_" + hash;
        static string FileOf(string key) =>
            string.IsNullOrEmpty(Application.persistentDataPath) ? null : Path.Combine(Application.persistentDataPath, "UnityCache", key);

        public static bool IsVersionCached(string url, Hash128 hash) { var f = FileOf(Key(url, hash)); lock (memory) return memory.ContainsKey(Key(url, hash)) || (f != null && File.Exists(f)); }
        public static bool IsVersionCached(string url, int version) => IsVersionCached(url, new Hash128(0, (ulong)version));

        internal static bool TryLoad(string url, Hash128 hash, out byte[] data)
        {
            var key = Key(url, hash); var f = FileOf(key);
            lock (memory) if (memory.TryGetValue(key, out data)) return true;
            data = f != null && File.Exists(f) ? File.ReadAllBytes(f) : null;
            return data != null;
        }

        /// <summary>Keeps a bundle as downloaded from url at that version (the host: bundles the device already holds).</summary>
        public static void Store(string url, Hash128 hash, byte[] data)
        {
            var key = Key(url, hash); var f = FileOf(key);
            if (f == null) { lock (memory) memory[key] = data; return; }
            Directory.CreateDirectory(Path.GetDirectoryName(f));
            File.WriteAllBytes(f, data);
        }

        public static bool ClearCache()
        {
            lock (memory) memory.Clear();
            var f = FileOf("x");
            if (f != null && Directory.Exists(Path.GetDirectoryName(f))) Directory.Delete(Path.GetDirectoryName(f), true);
            return true;
        }
    }
}
