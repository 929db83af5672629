// Stand-in for the Unity engine: Animator, animator controllers and clips (no clip plays; state is only recorded).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>A named clip with a length; the host sets both.</summary>
    public class AnimationClip : Object
    {
        [SerializeField] private float m_Length;

        /// <summary>Seconds; settable by the host (Unity derives it from the keys).</summary>
        public float length { get => m_Length; set => m_Length = value; }
    }

    /// <summary>The clips a state machine uses; the host builds it from its clips.</summary>
    public class RuntimeAnimatorController : Object
    {
        [SerializeField] private AnimationClip[] m_Clips;

        protected RuntimeAnimatorController()
        {
            m_Clips = new AnimationClip[0];
        }

        public RuntimeAnimatorController(AnimationClip[] clips)
        {
            m_Clips = clips ?? new AnimationClip[0];
        }

        public virtual AnimationClip[] animationClips => (AnimationClip[])m_Clips.Clone();
    }

    /// <summary>A controller that swaps some of another controller's clips for others.</summary>
    public class AnimatorOverrideController : RuntimeAnimatorController
    {
        [SerializeField] private RuntimeAnimatorController m_Controller;
        [SerializeField] private List<AnimationClip> m_OriginalClips = new List<AnimationClip>();
        [SerializeField] private List<AnimationClip> m_OverrideClips = new List<AnimationClip>();

        public AnimatorOverrideController(RuntimeAnimatorController controller)
        {
            runtimeAnimatorController = controller;
        }

        public RuntimeAnimatorController runtimeAnimatorController
        {
            get => m_Controller;
            set
            {
                m_Controller = value;
                m_OriginalClips.Clear();
                m_OverrideClips.Clear();
                if (value == null) return;
                foreach (AnimationClip clip in value.animationClips)
                {
                    if (clip == null || m_OriginalClips.Contains(clip)) continue;
                    m_OriginalClips.Add(clip);
                    m_OverrideClips.Add(null);
                }
            }
        }

        public AnimationClip this[AnimationClip original]
        {
            get
            {
                int index = m_OriginalClips.IndexOf(original);
                return index >= 0 ? m_OverrideClips[index] : null;
            }
            set
            {
                int index = m_OriginalClips.IndexOf(original);
                if (index >= 0) m_OverrideClips[index] = value;
            }
        }

        /// <summary>Effective clips: each original replaced by its override when there is one.</summary>
        public override AnimationClip[] animationClips
        {
            get
            {
                AnimationClip[] clips = new AnimationClip[m_OriginalClips.Count];
                for (int i = 0; i < clips.Length; i++) clips[i] = m_OverrideClips[i] != null ? m_OverrideClips[i] : m_OriginalClips[i];
                return clips;
            }
        }

        /// <summary>Fills the list with (original, override or null) for every clip of the base controller.</summary>
        public void GetOverrides(List<KeyValuePair<AnimationClip, AnimationClip>> overrides)
        {
            if (overrides == null) throw new ArgumentNullException(nameof(overrides));
            overrides.Clear();
            for (int i = 0; i < m_OriginalClips.Count; i++)
            {
                overrides.Add(new KeyValuePair<AnimationClip, AnimationClip>(m_OriginalClips[i], m_OverrideClips[i]));
            }
        }

        public void ApplyOverrides(IList<KeyValuePair<AnimationClip, AnimationClip>> overrides)
        {
            if (overrides == null) throw new ArgumentNullException(nameof(overrides));
            foreach (KeyValuePair<AnimationClip, AnimationClip> pair in overrides)
            {
                if (pair.Key != null) this[pair.Key] = pair.Value;
            }
        }
    }

    public struct AnimatorStateInfo
    {
        private readonly int stateHash;

        internal AnimatorStateInfo(int shortNameHash)
        {
            stateHash = shortNameHash;
        }

        public bool IsName(string name) =>
            Animator.StringToHash(name) == stateHash || Animator.StringToHash("Base Layer." + name) == stateHash;
    }

    /// <summary>Records what it is asked to play and which triggers are set; nothing animates.</summary>
    public class Animator : Behaviour
    {
        [SerializeField] private RuntimeAnimatorController m_Controller;

        // Run-time state: a fresh copy starts in its default state.
        private float playbackSpeed = 1f;
        private int currentStateHash;
        private readonly HashSet<int> setTriggers = new HashSet<int>();

        public float speed { get => playbackSpeed; set => playbackSpeed = value; }

        public RuntimeAnimatorController runtimeAnimatorController
        {
            get => m_Controller;
            set
            {
                m_Controller = value;
                Rebind();
            }
        }

        /// <summary>Unity's state hash: CRC-32 of the name.</summary>
        public static int StringToHash(string name)
        {
            uint crc = 0xFFFFFFFFu;
            foreach (byte b in System.Text.Encoding.UTF8.GetBytes(name ?? string.Empty))
            {
                crc ^= b;
                for (int k = 0; k < 8; k++) crc = (crc & 1u) != 0 ? (crc >> 1) ^ 0xEDB88320u : crc >> 1;
            }
            return unchecked((int)~crc);
        }

        public void Play(string stateName, int layer = -1, float normalizedTime = float.NegativeInfinity) =>
            Play(StringToHash(stateName), layer, normalizedTime);

        public void Play(int stateNameHash, int layer = -1, float normalizedTime = float.NegativeInfinity) =>
            currentStateHash = stateNameHash;

        /// <summary>Evaluates the animator by deltaTime; nothing to evaluate here.</summary>
        public void Update(float deltaTime)
        {
        }

        /// <summary>Back to the default state with no triggers set.</summary>
        public void Rebind()
        {
            currentStateHash = 0;
            setTriggers.Clear();
        }

        public void SetTrigger(string name) => setTriggers.Add(StringToHash(name));
        public void SetTrigger(int id) => setTriggers.Add(id);
        public void ResetTrigger(string name) => setTriggers.Remove(StringToHash(name));
        public void ResetTrigger(int id) => setTriggers.Remove(id);

        /// <summary>Readers (tests, host): is the trigger set and not reset since.</summary>
        public bool IsTriggerSet(string name) => setTriggers.Contains(StringToHash(name));

        /// <summary>The state of the last Play.</summary>
        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex) =>
            new AnimatorStateInfo(currentStateHash);
    }
}
