/*
 * Poses the bones of one skinned model from keyframed clips and can cross-fade from the clip it
 * was playing. Callers start a clip with StartClip or BlendIntoClip, then each frame call
 * UpdateBoneTransforms, then UpdateWorldTransforms with the bone transforms and a root matrix,
 * then UpdateSkinTransforms. That order matters because each step reads the array the one before
 * it filled. Advance keeps time inside a clip, ApplyKeyframes turns a time into local bone
 * matrices, and Blend interpolates two matrices by their scale, rotation and translation.
 */
using System;
using Microsoft.Xna.Framework;

namespace SkinnedModel
{
    /// <summary>
    /// Plays one clip of a skinned model, and can blend from the pose it was in into another.
    /// Time advances with UpdateBoneTransforms; a looping clip wraps at its end, another stops there
    /// and reports that it has finished. The local bone transforms are composed through the
    /// hierarchy into world transforms, and those through the inverse bind pose into skin
    /// transforms.
    /// </summary>
    public class AnimationPlayer
    {
        /// <summary>
        /// Supplies the bind pose, the parent of each bone and the inverse bind pose;
        /// BindPose.Count sets the size of all four matrix arrays.
        /// </summary>
        private SkinningData m_SkinningData;

        private AnimationClip m_CurrentClip;
        private float m_CurrentTime;
        private bool m_Looping;
        /// <summary>
        /// Set by StopClip and cleared by StartClip and BlendIntoClip; while set,
        /// UpdateBoneTransforms does nothing and HasClipFinished is true.
        /// </summary>
        private bool m_Stopped;

        // Blending from the pose the previous clip was in.
        private AnimationClip m_BlendFromClip;
        /// <summary>
        /// Keeps advancing during a blend, so the outgoing clip goes on moving while it fades.
        /// </summary>
        private float m_BlendFromTime;
        private bool m_BlendFromLooping;
        private float m_BlendTime;
        /// <summary>
        /// The blend weight is m_BlendElapsed / m_BlendTime.
        /// </summary>
        private float m_BlendElapsed;
        private bool m_WaitForBlendFinish;

        /// <summary>
        /// These arrays are reused every frame, and the getters return the same arrays, so a caller
        /// holding one sees later updates.
        /// </summary>
        private Matrix[] m_BoneTransforms;
        private Matrix[] m_BlendFromTransforms;
        private Matrix[] m_WorldTransforms;
        private Matrix[] m_SkinTransforms;

        public AnimationPlayer(SkinningData skinning_data)
        {
            if (skinning_data == null)
                throw new ArgumentNullException("skinning_data");

            m_SkinningData = skinning_data;
            int bones = skinning_data.BindPose.Count;
            m_BoneTransforms = new Matrix[bones];
            m_BlendFromTransforms = new Matrix[bones];
            m_WorldTransforms = new Matrix[bones];
            m_SkinTransforms = new Matrix[bones];
            // Bones rest in the bind pose until a clip poses them; world and skin transforms stay
            // zero until their update methods run.
            skinning_data.BindPose.CopyTo(m_BoneTransforms, 0);
        }

        public void StartClip(AnimationClip clip, bool loop)
        {
            if (clip == null)
                throw new ArgumentNullException("clip");

            m_CurrentClip = clip;
            m_Looping = loop;
            m_CurrentTime = 0.0f;
            m_Stopped = false;
            m_BlendFromClip = null;
            // The bones are reset to the bind pose first because ApplyKeyframes leaves a bone with
            // no keyframes untouched.
            m_SkinningData.BindPose.CopyTo(m_BoneTransforms, 0);
            ApplyKeyframes(clip, 0.0f, m_BoneTransforms);
        }

        /// <summary>
        /// Starts a clip and blends into it from the current one over blend_time seconds. When
        /// wait_for_blend_finish is set, the new clip holds its first pose until the blend ends.
        /// </summary>
        public void BlendIntoClip(AnimationClip clip, bool loop, float blend_time, bool wait_for_blend_finish)
        {
            // With no current clip there is nothing to blend from, and a blend time of zero or
            // less would divide by zero in the weight.
            if (m_CurrentClip == null || blend_time <= 0.0f)
            {
                StartClip(clip, loop);
                return;
            }

            m_BlendFromClip = m_CurrentClip;
            m_BlendFromTime = m_CurrentTime;
            m_BlendFromLooping = m_Looping;
            m_BlendTime = blend_time;
            m_BlendElapsed = 0.0f;
            m_WaitForBlendFinish = wait_for_blend_finish;

            // Unlike StartClip, this does not pose the bones; the new clip shows from the next
            // UpdateBoneTransforms.
            m_CurrentClip = clip;
            m_Looping = loop;
            m_CurrentTime = 0.0f;
            m_Stopped = false;
        }

        public bool IsBlendingIntoClip()
        {
            return m_BlendFromClip != null;
        }

        public void StopClip()
        {
            m_Stopped = true;
            m_BlendFromClip = null;
        }

        public bool IsLooping()
        {
            return m_Looping;
        }

        /// <summary>
        /// True once a clip that does not loop has played to its end, or the clip was stopped.
        /// </summary>
        public bool HasClipFinished()
        {
            if (m_CurrentClip == null || m_Stopped)
                return true;

            // During a blend, a clip that does not loop is not reported finished, even at its end.
            return !m_Looping && !IsBlendingIntoClip() && m_CurrentTime >= m_CurrentClip.Duration;
        }

        public float GetCurrentTime()
        {
            return m_CurrentTime;
        }

        public void SetCurrentTime(float time)
        {
            // Wraps or clamps through Advance: for a 2 s clip, setting 5 gives 1 when looping and
            // 2 otherwise. The bones are posed on the next update.
            m_CurrentTime = Advance(m_CurrentClip, time, m_Looping);
        }

        public float GetCurrentClipDuration()
        {
            return m_CurrentClip == null ? 0.0f : m_CurrentClip.Duration;
        }

        public AnimationClip GetCurrentClip()
        {
            return m_CurrentClip;
        }

        /// <summary>
        /// Moves time on by elapsed seconds (or to it, when not relative) and poses the bones.
        /// </summary>
        public void UpdateBoneTransforms(float elapsed, bool relative_to_current_time)
        {
            if (m_CurrentClip == null || m_Stopped)
                return;

            if (m_BlendFromClip != null)
            {
                m_BlendElapsed += elapsed;
                // The outgoing clip always advances relative to its own time, whatever the flag
                // says.
                m_BlendFromTime = Advance(m_BlendFromClip, m_BlendFromTime + elapsed, m_BlendFromLooping);
                if (!m_WaitForBlendFinish)
                {
                    // When not relative, elapsed is taken as the new clip's absolute time. With
                    // the wait flag set, time stays at 0, so the first pose holds.
                    m_CurrentTime = Advance(m_CurrentClip, relative_to_current_time ? m_CurrentTime + elapsed : elapsed, m_Looping);
                }

                // With a 0.25 s blend and 0.1 s frames, the third frame reaches 0.3 and drops the
                // blend, so that frame shows the new clip alone.
                if (m_BlendElapsed >= m_BlendTime)
                {
                    m_BlendFromClip = null;
                }
            }
            else
            {
                m_CurrentTime = Advance(m_CurrentClip, relative_to_current_time ? m_CurrentTime + elapsed : elapsed, m_Looping);
            }

            m_SkinningData.BindPose.CopyTo(m_BoneTransforms, 0);
            ApplyKeyframes(m_CurrentClip, m_CurrentTime, m_BoneTransforms);

            if (m_BlendFromClip != null)
            {
                m_SkinningData.BindPose.CopyTo(m_BlendFromTransforms, 0);
                ApplyKeyframes(m_BlendFromClip, m_BlendFromTime, m_BlendFromTransforms);
                // A weight of 0 gives the old pose and 1 the new one; 0.1 s into a 0.25 s blend
                // gives 0.4.
                float weight = MathHelper.Clamp(m_BlendElapsed / m_BlendTime, 0.0f, 1.0f);
                for (int bone = 0; bone < m_BoneTransforms.Length; ++bone)
                {
                    m_BoneTransforms[bone] = Blend(m_BlendFromTransforms[bone], m_BoneTransforms[bone], weight);
                }
            }
        }

        /// <summary>
        /// Composes each bone with its parent's world transform; the root with root_transform.
        /// </summary>
        public void UpdateWorldTransforms(Matrix root_transform, Matrix[] bone_transforms)
        {
            for (int bone = 0; bone < m_WorldTransforms.Length; ++bone)
            {
                // A parent's world transform must already be computed in this pass, so each parent
                // index must be lower than its child's; a negative entry marks a root.
                int parent = m_SkinningData.SkeletonHierarchy[bone];
                m_WorldTransforms[bone] = parent < 0
                    ? bone_transforms[bone] * root_transform
                    : bone_transforms[bone] * m_WorldTransforms[parent];
            }
        }

        public void UpdateSkinTransforms()
        {
            for (int bone = 0; bone < m_SkinTransforms.Length; ++bone)
            {
                Matrix inverse_bind = bone < m_SkinningData.InverseBindPose.Count ? m_SkinningData.InverseBindPose[bone] : Matrix.Identity;
                // Maps a vertex from its bind-pose place to where the bone now puts it, so this
                // needs UpdateWorldTransforms to have run first.
                m_SkinTransforms[bone] = inverse_bind * m_WorldTransforms[bone];
            }
        }

        public Matrix[] GetBoneTransforms()
        {
            return m_BoneTransforms;
        }

        public Matrix[] GetWorldTransforms()
        {
            return m_WorldTransforms;
        }

        public Matrix[] GetSkinTransforms()
        {
            return m_SkinTransforms;
        }

        private static float Advance(AnimationClip clip, float time, bool loop)
        {
            if (clip == null)
                return 0.0f;

            if (time < 0.0f)
                time = 0.0f;

            if (time >= clip.Duration)
            {
                // For a 1.5 s looping clip, 3.7 wraps to 0.7; a clip that does not loop stays on
                // its last frame.
                if (loop && clip.Duration > 0.0f)
                    time %= clip.Duration;
                else
                    time = clip.Duration;
            }
            return time;
        }

        /// <summary>
        /// Sets each bone to the pose of its last keyframe at or before time, blended towards the
        /// next keyframe of that bone.
        /// </summary>
        private static void ApplyKeyframes(AnimationClip clip, float time, Matrix[] transforms)
        {
            int bones = transforms.Length;
            Keyframe[] before = new Keyframe[bones];
            Keyframe[] after = new Keyframe[bones];
            foreach (Keyframe keyframe in clip.Keyframes)
            {
                if (keyframe.Bone < 0 || keyframe.Bone >= bones)
                    continue;

                // Keyframes are taken in list order, so the last one at or before the time wins
                // and the first one after it is kept. For keys at 0 and 1, a time of 0.25 blends
                // 25% of the way.
                if (keyframe.Time <= time)
                    before[keyframe.Bone] = keyframe;
                else if (after[keyframe.Bone] == null)
                    after[keyframe.Bone] = keyframe;
            }

            for (int bone = 0; bone < bones; ++bone)
            {
                Keyframe a = before[bone], b = after[bone];
                // Equal key times would divide by zero, so that case falls back to the earlier
                // key.
                if (a != null && b != null && b.Time > a.Time)
                    transforms[bone] = Blend(a.Transform, b.Transform, (time - a.Time) / (b.Time - a.Time));
                else if (a != null)
                    transforms[bone] = a.Transform;
                else if (b != null)
                    transforms[bone] = b.Transform;
            }
        }

        private static Matrix Blend(Matrix from, Matrix to, float amount)
        {
            Vector3 from_scale, to_scale, from_translation, to_translation;
            Quaternion from_rotation, to_rotation;
            // Interpolating the parts keeps the rotation rigid. If either matrix cannot be
            // decomposed, an element-wise lerp is used instead.
            if (!from.Decompose(out from_scale, out from_rotation, out from_translation) ||
                !to.Decompose(out to_scale, out to_rotation, out to_translation))
            {
                return Matrix.Lerp(from, to, amount);
            }

            return Matrix.CreateScale(Vector3.Lerp(from_scale, to_scale, amount)) *
                   Matrix.CreateFromQuaternion(Quaternion.Slerp(from_rotation, to_rotation, amount)) *
                   Matrix.CreateTranslation(Vector3.Lerp(from_translation, to_translation, amount));
        }
    }
}
