// Stand-in for the Unity engine: layer bit mask and layer names.
using System;

namespace UnityEngine
{
    /// <summary>A bit per layer (the game's obstacles use layer 8 by number).</summary>
    [Serializable]
    public struct LayerMask
    {
        [SerializeField] private int m_Mask;

        public int value => m_Mask;

        public static implicit operator int(LayerMask mask) => mask.m_Mask;
        public static implicit operator LayerMask(int intVal) => new LayerMask { m_Mask = intVal };
    }
}
