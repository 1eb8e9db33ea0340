using System.Collections.Generic;
using System.Xml.Serialization;
using Microsoft.Xna.Framework;

namespace SkinnedModel
{
    /// <summary>
    /// The Tag of a skinned model: its skeleton, its animation clips and the timings the game reads
    /// from them. It is a ModelTag too, since every model's Tag is read as one. The lists are what
    /// is stored; the lookups by name are built from them.
    /// </summary>
    public class SkinningData : ModelTag
    {
        /// <summary>Each bone's transform relative to its parent, in the bind pose.</summary>
        public List<Matrix> BindPose = new List<Matrix>();

        /// <summary>Each bone's inverse model-space transform in the bind pose.</summary>
        public List<Matrix> InverseBindPose = new List<Matrix>();

        /// <summary>Each bone's parent index; -1 for the root. A parent comes before its children.</summary>
        public List<int> SkeletonHierarchy = new List<int>();

        /// <summary>Each bone's name, in bone order.</summary>
        public List<string> BoneNames = new List<string>();

        public List<AnimationClip> Clips = new List<AnimationClip>();

        /// <summary>The times in the shoot clip at which a shot is fired.</summary>
        public List<float> FiringTimes = new List<float>();

        public float FootstepPeriod;
        public float RunSpeed;
        public string SpecialAttack = "";

        private Dictionary<string, AnimationClip> m_AnimationClips;
        private Dictionary<string, int> m_BoneIndices;

        [XmlIgnore]
        public Dictionary<string, AnimationClip> AnimationClips
        {
            get
            {
                if (m_AnimationClips == null)
                {
                    m_AnimationClips = new Dictionary<string, AnimationClip>();
                    foreach (AnimationClip clip in Clips)
                    {
                        m_AnimationClips[clip.Name] = clip;
                    }
                }
                return m_AnimationClips;
            }
        }

        [XmlIgnore]
        public Dictionary<string, int> BoneIndices
        {
            get
            {
                if (m_BoneIndices == null)
                {
                    m_BoneIndices = new Dictionary<string, int>();
                    for (int bone = 0; bone < BoneNames.Count; ++bone)
                    {
                        m_BoneIndices[BoneNames[bone]] = bone;
                    }
                }
                return m_BoneIndices;
            }
        }
    }

    /// <summary>
    /// A named animation: its length in seconds and its keyframes, sorted by time.
    /// </summary>
    public class AnimationClip
    {
        public string Name = "";
        public float Duration;
        public List<Keyframe> Keyframes = new List<Keyframe>();
    }

    /// <summary>
    /// One bone's transform, relative to its parent, from a time in a clip.
    /// </summary>
    public class Keyframe
    {
        public int Bone;
        public float Time;
        public Matrix Transform = Matrix.Identity;
    }
}
