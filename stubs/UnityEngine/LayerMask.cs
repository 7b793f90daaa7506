// Stand-in for Unity's LayerMask: only what the game's scripts call; Unity's built-in layer names.
using System;

namespace UnityEngine
{
    [Serializable]
    public struct LayerMask
    {
        public int value;
        public static implicit operator int(LayerMask m) => m.value;
        public static implicit operator LayerMask(int v) => new LayerMask { value = v };

        static readonly string[] builtIn = { "Default", "TransparentFX", "Ignore Raycast", null, "Water", "UI" };

        static int NameToLayer(string name) => name == null ? -1 : Array.IndexOf(builtIn, name);
        public static int GetMask(params string[] names)
        {
            int m = 0;
            // Only built-in names resolve; custom layer names add no bit, unlike Unity.
            foreach (string n in names) { int l = NameToLayer(n); if (l >= 0) m |= 1 << l; }
            return m;
        }
    }
}
