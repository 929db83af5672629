// Stand-in for the Unity engine: layer bit mask and layer names.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>A bit per layer; the built-in layer names are Unity's (the game's obstacles use layer 8 by number).</summary>
    [Serializable]
    public struct LayerMask
    {
        [SerializeField] private int m_Mask;

        private static readonly IReadOnlyDictionary<string, int> layerNames = new Dictionary<string, int>
        {
            { "Default", 0 }, { "TransparentFX", 1 }, { "Ignore Raycast", 2 }, { "Water", 4 }, { "UI", 5 },
        };

        public int value { get => m_Mask; set => m_Mask = value; }

        public static implicit operator int(LayerMask mask) => mask.m_Mask;
        public static implicit operator LayerMask(int intVal) => new LayerMask { m_Mask = intVal };

        public static int NameToLayer(string layerName) => layerNames.TryGetValue(layerName, out int layer) ? layer : -1;

        public static int GetMask(params string[] layerNamesToMask)
        {
            int mask = 0;
            foreach (string name in layerNamesToMask)
            {
                int layer = NameToLayer(name);
                if (layer >= 0) mask |= 1 << layer;
            }
            return mask;
        }
    }
}
