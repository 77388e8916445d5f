// Stand-in for UnityEngine (engine runtime): layer names and masks.
using System.Collections.Generic;

namespace UnityEngine
{
    public struct LayerMask
    {
        public int value;
        // The engine's built-in layers; other names get the next free user layer (8..31) the first time they are asked for,
        // standing in for the project's layer settings.
        static readonly List<string> Names = new List<string> { "Default", "TransparentFX", "Ignore Raycast", null, "Water", "UI", null, null };
        public static int NameToLayer(string name)
        {
            lock (Names)
            {
                int i = Names.IndexOf(name);
                if (i >= 0 || string.IsNullOrEmpty(name)) return i;
                if (Names.Count >= 32) return -1;
                Names.Add(name);
                return Names.Count - 1;
            }
        }
        public static string LayerToName(int layer) { lock (Names) return layer >= 0 && layer < Names.Count ? Names[layer] ?? "" : ""; }
        public static implicit operator int(LayerMask m) => m.value;
        public static implicit operator LayerMask(int v) => new LayerMask { value = v };
    }
}
