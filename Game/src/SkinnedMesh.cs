/*
 * Extends Mesh with skeletal animation. Load requires a SkinningData tag on the first model and
 * builds an AnimationPlayer and a per-bone transform array from it. Update only adds up elapsed
 * time, possibly over several calls. UpdateAnimation then advances the player by that total,
 * refreshes the bone and skin transforms and resets the total. Each draw method uploads the skin
 * transforms as "Bones" to every effect the mesh uses, then renders the mesh parts its MeshPartTag
 * selects for that pass. Bone queries read the transforms captured by the last visible
 * UpdateAnimation.
 */
using System.Collections.Generic;
using SkinnedModel;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;

public class SkinnedMesh : Mesh
{
    public SkinnedMesh(float scale) : base(scale) 
    {
        m_ElapsedAnimationTime = 0.0f;
    }

    public override void Load(ContentManager content_manager, string[] files)
    {
        base.Load(content_manager, files);

        // Skeleton, clips and bind pose are all read from the first entry of m_Model.
        m_SkinningData = m_Model[0].Tag as SkinningData;
        if (m_SkinningData == null)
            throw new System.InvalidOperationException("This model does not contain a SkinningData tag.");

        // One matrix per bind-pose bone, starting at identity, so bone queries made before the
        // first UpdateAnimation return identity-based results.
        m_SkinnedBoneTransforms = new Matrix[m_SkinningData.BindPose.Count];
        for (int b = 0; b < m_SkinningData.BindPose.Count; ++b)
            m_SkinnedBoneTransforms[b] = Matrix.Identity;

        m_AnimationPlayer = new AnimationPlayer(m_SkinningData);
    }

    public override void Reload(ContentManager content_manager)
    {
        string clip_to_restart = "";
        // Requires Load to have run, since m_AnimationPlayer is read here. The clip is found by
        // reference in AnimationClips because only the clip object is stored, not its name.
        bool looping = m_AnimationPlayer.IsLooping();
        if (m_Clip != null)
        {
            foreach (KeyValuePair<string, AnimationClip> clip in m_SkinningData.AnimationClips)
            {
                if (clip.Value == m_Clip)
                {
                    clip_to_restart = clip.Key;
                    break;
                }
            }
        }

        base.Reload(content_manager);
        // Bounding volumes are rebuilt after base.Reload, before any draw method culls against
        // them.
        UpdateTransformedBoundingVolumes();

        // Apparently the models get wiped from the GPU on device lost, and these animation clips need to be
        // recalculated again. So just restart the clip that was playing before on reload.
        if (clip_to_restart.Length > 0)
        {
            // Only the clip name and the looping flag carry over; the playback time from before
            // the reload is not reapplied.
            StartClip(clip_to_restart, looping);
        }
    }

    // Has a clip
    public virtual bool HasClip(string name)
    {
        return m_SkinningData.AnimationClips.ContainsKey(name);
    }

    public virtual bool StartClip(string name, bool loop)
    {
        // Unknown names return false and leave m_Clip and the player untouched, so callers can try
        // a clip and fall back to another.
        if (!m_SkinningData.AnimationClips.ContainsKey(name))
            return false;

        m_Clip = m_SkinningData.AnimationClips[name];
        m_AnimationPlayer.StartClip(m_Clip, loop);

        return true;
    }

    public virtual void BlendIntoClip(string name, bool loop, float blend_time, bool wait_for_blend_finish)
    {
        m_Clip = m_SkinningData.AnimationClips[name];
        if (m_Clip == null)
            throw new System.InvalidOperationException(string.Format("Could not find animation clip {0}", name));

        m_AnimationPlayer.BlendIntoClip(m_Clip, loop, blend_time, wait_for_blend_finish);
    }

    public virtual bool IsBlendingIntoClip() 
    {
        return m_AnimationPlayer.IsBlendingIntoClip();
    }

    public virtual void StopClip()
    {
        m_AnimationPlayer.StopClip();
    }

    public virtual bool HasClipFinished()
    {
        return m_AnimationPlayer.HasClipFinished();
    }

    public virtual float GetCurrentClipDuration()
    {
        return m_AnimationPlayer.GetCurrentClipDuration();
    }

    public virtual float GetAnimationTime()
    {
        return m_AnimationPlayer.GetCurrentTime();
    }

    public virtual void SetAnimationTime(float time)
    {
        m_AnimationPlayer.SetCurrentTime(time);
    }

    public virtual void RandomiseCurrentAnimationPoint()
    {
        // Randomise our start time
        float end_time = GetCurrentClipDuration();
        // Random point from 0 to the duration of the clip currently in the player.
        float time = RandomNG.GetFloat(0, end_time);
        SetAnimationTime(time);
    }

    public override void Update()
    {
        // Update the amount of time that this animation has been running for
        m_ElapsedAnimationTime += Time.GetElapsedTime();
    }

    // Update can get called multiple times before a draw call finally goes out,
    // so accumulate all the elapsed animation times that we're given. At the end
    // of the frame Submit needs to be called to clear everything down.
    public virtual void UpdateAnimation()
    {
        Profiler.Start("UpdateAnimation");

        // When hidden, the player is not advanced, yet the total is still cleared below, so time
        // that passes while invisible is dropped rather than applied later. Updates adding 0.016
        // and 0.017 give one advance of 0.033, then the total is reset to zero.
        if (Visible == true)
        {
            m_AnimationPlayer.UpdateBoneTransforms(m_ElapsedAnimationTime, true);
            // The copy keeps the bone transforms that GetBoneModelMatrix reads; m_Transform serves
            // as the root for the world transforms.
            m_AnimationPlayer.GetBoneTransforms().CopyTo(m_SkinnedBoneTransforms, 0);
            m_AnimationPlayer.UpdateWorldTransforms(m_Transform, m_SkinnedBoneTransforms);
            m_AnimationPlayer.UpdateSkinTransforms();
        }

        ClearElapsedAnimationTime();

        Profiler.End();
    }

    public virtual void ClearElapsedAnimationTime()
    {
        m_ElapsedAnimationTime = 0.0f;
    }

    public virtual Matrix GetBoneModelMatrix(int bone_index)
    {
        Matrix anim_transform = m_SkinnedBoneTransforms[bone_index];

        // SkeletonHierarchy gives each bone's parent index, with -1 for the root. The recursion
        // multiplies the bone's own transform by its parent's model matrix, so a chain 2 → 1 → 0
        // gives T2 * T1 * T0. Each call walks the whole chain without caching.
        int parent_index = m_SkinningData.SkeletonHierarchy[bone_index];
        if (parent_index != -1)
        {
            Matrix parent = GetBoneModelMatrix(parent_index);
            return anim_transform * parent;
        }
        else
        {
            return anim_transform;
        }
    }

    public virtual Matrix GetBoneModelMatrix(string bone_name)
    {
        // Unknown names throw, so call HasBone first when a model may lack the bone.
        if (!m_SkinningData.BoneIndices.ContainsKey(bone_name))
            throw new System.InvalidOperationException(string.Format("Could not find bone {0}", bone_name));

        int bone_index = m_SkinningData.BoneIndices[bone_name];

        return GetBoneModelMatrix(bone_index);
    }

    public virtual Matrix GetBoneWorldMatrix(string bone_name)
    {
        Matrix bone = GetBoneModelMatrix(bone_name);
        // The model-space bone matrix times the mesh transform gives the bone's world matrix.
        return bone * m_Transform;
    }

    public virtual bool HasBone(string bone_name)
    {
        return m_SkinningData.BoneIndices.ContainsKey(bone_name);
    }

    public override void DrawOpaque()
    {
        DrawOpaque(1.0f);
    }

    public override void DrawOpaque(float alpha)
    {
        if (Visible == false)
            return;

        Camera camera = CameraManager.GetCurrentCamera();
        // Tests the whole mesh against the frustum first; each mesh is tested again below against
        // its own transformed box for the current LOD.
        if (camera.GetFrustum().Contains(GetTransformedBoundingBox()) == ContainmentType.Disjoint)
            return;

        if (alpha < 1.0f)
            return; // End early for transparency - doesn't get called for shadow (alpha = 0.0f)

        int num_triangles_drawn = 0;

        int lod_index = GetLodModelIndex(camera);
        Model model = GetLodModel(camera);

        Matrix[] bones = m_AnimationPlayer.GetSkinTransforms();
        // Bones go to every effect in m_EffectsUsed before drawing, because each part picks its
        // effect from its tag below.
        foreach (CommonEffect common_effect in m_EffectsUsed)
        {
            EffectWrapper effect = EffectManager.GetEffect(common_effect);
            effect.SetParam("Bones", bones);
        }

        // These render states stay set after the method returns; nothing restores them.
        GraphicsManager.GetDevice().RenderState.AlphaBlendEnable = true;
        GraphicsManager.GetDevice().RenderState.AlphaTestEnable = false;

        // Convert and render all meshes and all parts
        for (int mesh_index = 0; mesh_index < model.Meshes.Count; ++mesh_index)
        {
            ModelMesh mesh = model.Meshes[mesh_index];

            if (camera.GetFrustum().Contains(m_TransformedMeshBoundingBoxes[lod_index][mesh_index]) == ContainmentType.Disjoint)
                continue;

            GraphicsManager.GetDevice().Indices = mesh.IndexBuffer;

            for (int mesh_part_index = 0; mesh_part_index < mesh.MeshParts.Count; ++mesh_part_index)
            {
                ModelMeshPart mesh_part = mesh.MeshParts[mesh_part_index];
                // Counts every part of each visible mesh, transparent ones included, matching the
                // OpaqueAndTransparent stats pass.
                num_triangles_drawn += mesh_part.PrimitiveCount;

                GraphicsManager.GetDevice().Vertices[0].SetSource(mesh.VertexBuffer, mesh_part.StreamOffset, mesh_part.VertexStride);
                GraphicsManager.GetDevice().VertexDeclaration = mesh_part.VertexDeclaration;

                MeshPartTag tag = mesh_part.Tag as MeshPartTag;
                // Only Opaque-tagged parts are drawn here; Transparent parts are left to
                // DrawTransparent.
                if (tag.m_RenderingType == MeshPartTag.RenderingType.Opaque)
                {
                    EffectWrapper effect = EffectManager.GetEffect(tag.m_EffectType);

                    Profiler.Start("SkinnedOpaquePartSetParams");

                    m_TextureWrapper[lod_index].SetTexturesInEffect(mesh_index, mesh_part_index, effect);

                    Profiler.End();

                    effect.BeginEffect();
                    for (int count = 0; count < effect.GetNumPasses(); ++count)
                    {
                        effect.BeginPass(count);
                        GraphicsManager.GetDevice().DrawIndexedPrimitives(PrimitiveType.TriangleList,
                                                                          mesh_part.BaseVertex,
                                                                          0,
                                                                          mesh_part.NumVertices,
                                                                          mesh_part.StartIndex,
                                                                          mesh_part.PrimitiveCount);
                        effect.EndPass(count);
                    }
                    effect.EndEffect();
                }
            }
        }

        if (GraphicsManager.s_PrintMeshStats)
            GraphicsManager.TrackMeshStats(m_Filename[GetLodModelIndex(camera)], num_triangles_drawn, TrackingMeshStats.Pass.OpaqueAndTransparent);
    }

    public override void DrawTransparent()
    {
        DrawTransparent(1.0f);
    }

    public override void DrawTransparent(float alpha)
    {
        if (Visible == false)
            return;

        Camera camera = CameraManager.GetCurrentCamera();
        if (camera.GetFrustum().Contains(GetTransformedBoundingBox()) == ContainmentType.Disjoint)
            return;

        // Defaults for ordinary transparent parts: no depth writes and source-alpha blending. The
        // two branches below override these.
        GraphicsManager.GetDevice().RenderState.DepthBufferWriteEnable = false;

        GraphicsManager.GetDevice().RenderState.AlphaBlendEnable = true;
        GraphicsManager.GetDevice().RenderState.SourceBlend = Blend.SourceAlpha;
        GraphicsManager.GetDevice().RenderState.DestinationBlend = Blend.InverseSourceAlpha;

        bool alpha_pass_alpha_stuff = false;

        // KILLZONE
        // -1 for alpha means kill-zone...
        if (alpha == -1.0f)
        {
            // Kill-zone mode turns depth writes back on, disables culling and passes only pixels
            // with alpha of at least 10 out of 255. Only Transparent-tagged parts are drawn, since
            // alpha_pass_alpha_stuff stays false.
            GraphicsManager.GetDevice().RenderState.DepthBufferWriteEnable = true;
            GraphicsManager.GetDevice().RenderState.CullMode = CullMode.None;
            GraphicsManager.GetDevice().RenderState.AlphaTestEnable = true;
            GraphicsManager.GetDevice().RenderState.AlphaFunction = CompareFunction.GreaterEqual;
            GraphicsManager.GetDevice().RenderState.ReferenceAlpha = 10;
            alpha = 0.03f; // Standing men don't have alpha, his value doesn't matter...
        }
        else if (alpha < 1.0f)
        {
            // TRANSPARENCY, JUST BODY!
            GraphicsManager.GetDevice().RenderState.DepthBufferWriteEnable = true;
            // For a partial alpha such as 0.5, depth writes stay on and every part is drawn
            // whatever its tag, with 0.5 sent as Alpha. DrawOpaque(0.5) returned early, so the
            // whole body is drawn once, here.
            alpha_pass_alpha_stuff = true;
        }

        int lod_index = GetLodModelIndex(camera);
        Model model = GetLodModel(camera);

        Matrix[] bones = m_AnimationPlayer.GetSkinTransforms();
        foreach (CommonEffect common_effect in m_EffectsUsed)
        {
            EffectWrapper effect = EffectManager.GetEffect(common_effect);
            effect.SetParam("Bones", bones);
            // Alpha gets the value left by the branches above: as passed, or 0.03 in kill-zone
            // mode.
            effect.SetParam("Alpha", alpha);
        }

        // Convert and render all meshes and all parts
        for (int mesh_index = 0; mesh_index < model.Meshes.Count; ++mesh_index)
        {
            ModelMesh mesh = model.Meshes[mesh_index];

            if (camera.GetFrustum().Contains(m_TransformedMeshBoundingBoxes[lod_index][mesh_index]) == ContainmentType.Disjoint)
                continue;

            GraphicsManager.GetDevice().Indices = mesh.IndexBuffer;

            for (int mesh_part_index = 0; mesh_part_index < mesh.MeshParts.Count; ++mesh_part_index)
            {
                ModelMeshPart mesh_part = mesh.MeshParts[mesh_part_index];

                GraphicsManager.GetDevice().Vertices[0].SetSource(mesh.VertexBuffer, mesh_part.StreamOffset, mesh_part.VertexStride);
                GraphicsManager.GetDevice().VertexDeclaration = mesh_part.VertexDeclaration;

                MeshPartTag tag = mesh_part.Tag as MeshPartTag;
                if (tag.m_RenderingType == MeshPartTag.RenderingType.Transparent || alpha_pass_alpha_stuff)
                {
                    EffectWrapper effect = EffectManager.GetEffect(tag.m_EffectType);

                    m_TextureWrapper[lod_index].SetTexturesInEffect(mesh_index, mesh_part_index, effect);

                    effect.BeginEffect();
                    for (int count = 0; count < effect.GetNumPasses(); ++count)
                    {
                        effect.BeginPass(count);
                        GraphicsManager.GetDevice().DrawIndexedPrimitives(PrimitiveType.TriangleList,
                                                                          mesh_part.BaseVertex,
                                                                          0,
                                                                          mesh_part.NumVertices,
                                                                          mesh_part.StartIndex,
                                                                          mesh_part.PrimitiveCount);
                        effect.EndPass(count);
                    }
                    effect.EndEffect();
                }
            }
        }

        // Restores depth writes, alpha testing and culling; alpha blending and the blend factors
        // stay as set above.
        GraphicsManager.GetDevice().RenderState.DepthBufferWriteEnable = true;
        GraphicsManager.GetDevice().RenderState.AlphaTestEnable = false;
        GraphicsManager.GetDevice().RenderState.CullMode = CullMode.CullCounterClockwiseFace;
    }

    public override void DrawShadow()
    {
        if (Visible == false)
            return;

        Camera camera = CameraManager.GetCurrentCamera();
        // Culls against the light frustum, here and per mesh, while the LOD is still chosen from
        // the camera.
        if (camera.GetLightFrustum().Contains(GetTransformedBoundingBox()) == ContainmentType.Disjoint)
            return;

        int lod_index = GetLodModelIndex(camera);
        Model model = m_Model[lod_index];

        int num_triangles_drawn = 0;

        Matrix[] bones = m_AnimationPlayer.GetSkinTransforms();
        foreach (CommonEffect common_effect in m_EffectsUsed)
        {
            EffectWrapper effect = EffectManager.GetEffect(common_effect);
            effect.SetParam("Bones", bones);
        }

        // Convert and render all meshes and all parts
        for (int mesh_index = 0; mesh_index < model.Meshes.Count; ++mesh_index)
        {
            ModelMesh mesh = model.Meshes[mesh_index];

            if (camera.GetLightFrustum().Contains(m_TransformedMeshBoundingBoxes[lod_index][mesh_index]) == ContainmentType.Disjoint)
                continue;

            GraphicsManager.GetDevice().Indices = mesh.IndexBuffer;

            for (int mesh_part_index = 0; mesh_part_index < mesh.MeshParts.Count; ++mesh_part_index)
            {
                ModelMeshPart mesh_part = mesh.MeshParts[mesh_part_index];
                num_triangles_drawn += mesh_part.PrimitiveCount;

                GraphicsManager.GetDevice().Vertices[0].SetSource(mesh.VertexBuffer, mesh_part.StreamOffset, mesh_part.VertexStride);
                GraphicsManager.GetDevice().VertexDeclaration = mesh_part.VertexDeclaration;

                // Every part is drawn with its tag's effect whatever its rendering type, and no
                // textures are set.
                MeshPartTag tag = mesh_part.Tag as MeshPartTag;
                {
                    EffectWrapper effect = EffectManager.GetEffect(tag.m_EffectType);
                    effect.BeginEffect();
                    for (int count = 0; count < effect.GetNumPasses(); ++count)
                    {
                        effect.BeginPass(count);
                        GraphicsManager.GetDevice().DrawIndexedPrimitives(PrimitiveType.TriangleList,
                                                                          mesh_part.BaseVertex,
                                                                          0,
                                                                          mesh_part.NumVertices,
                                                                          mesh_part.StartIndex,
                                                                          mesh_part.PrimitiveCount);
                        effect.EndPass(count);
                    }
                    effect.EndEffect();
                }
            }
        }

        if (GraphicsManager.s_PrintMeshStats)
            GraphicsManager.TrackMeshStats(m_Filename[GetLodModelIndex(camera)], num_triangles_drawn, TrackingMeshStats.Pass.Shadow);
    }

    // Streamed FX special attack stuff
    public virtual List<float> GetFiringTimes()
    {
        return m_SkinningData.FiringTimes;
    }

    public virtual float GetFootstepPeriod()
    {
        return m_SkinningData.FootstepPeriod;
    }

    public virtual float GetRunSpeed()
    {
        return m_SkinningData.RunSpeed;
    }

    public virtual string GetSpecialAttack()
    {
        return m_SkinningData.SpecialAttack;
    }

    /// <summary>
    /// Created in Load; most members dereference it or m_SkinningData, so Load must run before
    /// them.
    /// </summary>
    private AnimationPlayer m_AnimationPlayer;
    private SkinningData m_SkinningData;
    /// <summary>
    /// Last clip given to StartClip or BlendIntoClip; Reload uses it to find the clip's name.
    /// </summary>
    private AnimationClip m_Clip;
    private Matrix[] m_SkinnedBoneTransforms;
    /// <summary>
    /// Time added by Update since the last UpdateAnimation or ClearElapsedAnimationTime.
    /// </summary>
    private float m_ElapsedAnimationTime;
}
