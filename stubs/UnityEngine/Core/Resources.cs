// Stand-in for UnityEngine (engine runtime): Resources (text assets from files, registered prefabs, art placeholders) and TextAsset.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace UnityEngine
{
    public class TextAsset : Object
    {
        readonly byte[] mBytes;

        public TextAsset() : this("") { }

        public TextAsset(string text) { mBytes = Encoding.UTF8.GetBytes(text ?? ""); }

        internal TextAsset(byte[] bytes) { mBytes = bytes; }

        public string text
        {
            get
            {
                var s = Encoding.UTF8.GetString(mBytes);
                return s.Length > 0 && s[0] == '\uFEFF' ? s.Substring(1) : s;
            }
        }

        public byte[] bytes { get { return mBytes; } }

        public override string ToString() { return text; }
    }

    public static class Resources
    {
        static readonly string[] TextExtensions = { ".json", ".txt", ".bytes", "" };

        // Art the stand-ins do not draw: loading one gives a blank object of that type.
        static readonly HashSet<string> ArtTypes = new HashSet<string>
        {
            "UnityEngine.Sprite", "UnityEngine.Texture", "UnityEngine.Texture2D", "UnityEngine.AudioClip", "UnityEngine.Material",
            "UnityEngine.AnimationClip", "UnityEngine.Mesh", "UnityEngine.Font", "UnityEngine.Shader",
            "UnityEngine.RuntimeAnimatorController", "TMPro.TMP_FontAsset", "TMPro.TMP_SpriteAsset"
        };

        static readonly Dictionary<(string, Type), Object> sPlaceholders = new Dictionary<(string, Type), Object>();

        public static Object Load(string path) { return Load(path, typeof(Object)); }

        public static T Load<T>(string path) where T : Object { return Load(path, typeof(T)) as T; }

        public static Object Load(string path, Type systemTypeInstance)
        {
            if (EngineHost.sPrefabs.TryGetValue(path, out var registered) && registered && systemTypeInstance.IsInstanceOfType(registered))
            {
                return registered;
            }
            if (systemTypeInstance.IsAssignableFrom(typeof(TextAsset)))
            {
                foreach (var ext in TextExtensions)
                {
                    var file = Path.Combine(EngineHost.ResourcesPath, path + ext);
                    if (File.Exists(file)) return new TextAsset(File.ReadAllBytes(file)) { name = Path.GetFileName(path) };
                }
            }
            // Unity's Resources.Load returns null when nothing exists at the path, but this stub
            // always gives art types a blank object, named after the path's last segment. The same
            // object comes back for the same path and type until it is destroyed.
            if (!systemTypeInstance.IsAbstract && IsArt(systemTypeInstance))
            {
                var key = (path, systemTypeInstance);
                if (!sPlaceholders.TryGetValue(key, out var art) || !art)
                {
                    art = (Object)Cloner.NewInstance(systemTypeInstance);
                    art.name = Path.GetFileName(path);
                    sPlaceholders[key] = art;
                }
                return art;
            }
            return null;
        }

        static bool IsArt(Type type)
        {
            for (var t = type; t != null; t = t.BaseType)
            {
                if (ArtTypes.Contains(t.FullName)) return true;
            }
            return false;
        }

        public static T[] FindObjectsOfTypeAll<T>() where T : Object { return EngineHost.EveryObject().OfType<T>().ToArray(); }

        public static Object[] FindObjectsOfTypeAll(Type type) { return EngineHost.EveryObject().Where(type.IsInstanceOfType).ToArray(); }
    }
}
