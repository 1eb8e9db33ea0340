/*
 * Loads one or more XNA models as distance-based levels of detail, keeps their bounding volumes in
 * world space, culls them against the camera and light frusta, and draws them in opaque,
 * transparent and shadow passes. Load fills the per-LOD arrays, then derives the effect list and a
 * model-space box and sphere from the first model. SetTransform and its helpers combine the stored
 * scale with an instance transform and refresh every world-space box. DrawShadow refreshes the
 * current LOD index and the visibility flags, which DrawOpaque and DrawTransparent only read, so
 * within this class the shadow pass must run first each frame for those to be current. While
 * SetIsOccludingView is set, an occlusion alpha fades the mesh, moving it from the opaque pass to
 * the transparent one.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

public class Mesh
{
    /// <summary>
    /// Fraction of the remaining gap to the target alpha that UpdateVisibility closes on each call.
    /// </summary>
    private const float OCCLUSION_ALPHA_LERP = 0.2f;
    private const int MAX_LOAD_TRIES = 10;

    #region Public Methods
    /// <summary>
    /// Registry of loaded meshes. The first constructor call creates it, Load adds the instance,
    /// and Unload and Reload remove it, so a constructed but unloaded mesh is not listed.
    /// </summary>
    public static List<Mesh> s_Meshes = null;
    #endregion Public Methods

    #region Private Properties & Fields
    /// <summary>
    /// The LOD thresholds are compared with the distance from the camera to the surface of the
    /// world bounding sphere, not to its centre.
    /// </summary>
    private static DebugFloat s_Lod1Dist = new DebugFloat("Mesh/Lod1Dist", 10.0f, 
                                                           0.0f, 10000f, 0.2f);
    private static DebugFloat s_Lod2Dist = new DebugFloat("Mesh/Lod2Dist", 20.0f, 
                                                           0.0f, 10000f, 0.2f);
    private static DebugFloat s_Lod3Dist = new DebugFloat("Mesh/Lod3Dist", 30.0f, 
                                                           0.0f, 10000f, 0.2f);
    /// <summary>
    /// Alpha that the occlusion fade moves toward while the mesh is marked as occluding the view.
    /// </summary>
    private static DebugFloat s_OccludedMeshAlpha = new DebugFloat("Mesh/OccludedAlpha", 0.2f, 
                                                                    0.0f, 1.0f, 0.01f);
    /// <summary>
    /// Any value above zero draws the whole-model world box in the opaque and transparent passes.
    /// </summary>
    private static DebugInt s_DrawBoundingBoxes = new DebugInt("Mesh/BBox", 0, 0, 
                                                                1, 1);
    /// <summary>
    /// Any value above zero draws each mesh's world box in all three draw passes.
    /// </summary>
    private static DebugInt s_DrawMeshBoundingBoxes = new DebugInt("Mesh/MeshBBox", 0, 
                                                                    0, 1, 1);

    /// <summary>
    /// One model per LOD level; index 0 is chosen at the shortest camera distance and is the only
    /// one used for bounds and collision data.
    /// </summary>
    protected Model[] m_Model;
    protected string[] m_Filename;
    /// <summary>
    /// Scale matrix multiplied by the last instance transform, so the scale is applied first to
    /// each vertex.
    /// </summary>
    protected Matrix m_Transform;
    protected ModelTextureWrapper[] m_TextureWrapper;
    protected List<CommonEffect> m_EffectsUsed;
    protected ModelVertexWrapper m_VertexWrapper;

    /// <summary>
    /// Only takes effect when SetTransform runs again, because m_Transform is rebuilt there.
    /// </summary>
    protected Matrix m_Scale;
    /// <summary>
    /// Model-space sphere enclosing m_BoundingBox; GetTransformedBoundingSphere scales and moves a
    /// copy of it.
    /// </summary>
    protected BoundingSphere m_BoundingSphere;
    /// <summary>
    /// Model-space box merged from the first model's mesh tags.
    /// </summary>
    protected BoundingBox m_BoundingBox;
    protected BoundingBox m_TransformedBoundingBox;

    /// <summary>
    /// World-space boxes indexed first by LOD level, then by mesh index within that model.
    /// </summary>
    protected BoundingBox[][] m_TransformedMeshBoundingBoxes;

    protected bool m_ModelVisible;
    protected bool m_ModelVisibleLight;
    /// <summary>
    /// Per-LOD, per-mesh frustum results; they are only written for the current LOD and only when
    /// the model tag asks for per-mesh checks.
    /// </summary>
    protected bool[][] m_ModelMeshVisible;
    protected bool[][] m_ModelMeshVisibleLight;
    protected int m_CurrentLodIndex;

    protected bool m_IsOccludingView;
    /// <summary>
    /// Ranges from s_OccludedMeshAlpha up to 1; any value below 1 keeps the mesh out of the opaque
    /// pass.
    /// </summary>
    protected float m_OcclusionAlpha;
    #endregion Private Properties & Fields

    #region Constructors
    public Mesh(float scale)
    {
        // m_Transform must hold a valid matrix before SetTransform is called on the next lines.
        m_Transform = Matrix.Identity;
        m_Scale = Matrix.CreateScale(scale);
        // No model is loaded yet, so UpdateTransformedBoundingVolumes only updates the whole-model
        // box here, from the default empty box.
        this.SetTransform(Matrix.Identity);
        m_EffectsUsed = null;

        m_IsOccludingView = false;
        m_OcclusionAlpha = 1f;

        // The shared registry is created lazily by the first constructor call.
        if (s_Meshes == null)
        {
            s_Meshes = new List<Mesh>();
        }
    }
    #endregion Constructors

    #region Public Methods
    /// <summary>
    /// Stays false until Load sets it; each draw method returns early while it is false.
    /// </summary>
    public bool Visible { get; set; }

    /// <summary>
    /// Sets the scale of this mesh.
    /// Will be overwritten when setting transformation.
    /// </summary>
    /// <param name="scale">Scale</param>
    public virtual void SetScale(float scale)
    {
        // m_Transform and the world bounding boxes keep the old scale until SetTransform,
        // SetRotation or SetRotationY runs.
        m_Scale = Matrix.CreateScale(scale);
    }

    /// <summary>
    /// Loads the mesh from the given filename.
    /// </summary>
    /// <param name="content_manager">Contentmanager used to load file and textures</param>
    /// <param name="file">Filename</param>
    public virtual void Load(ContentManager content_manager, string file)
    {
        // A comma-separated list gives one LOD per entry, e.g. "a,b" loads two levels. Entries are
        // not trimmed, so "a, b" keeps the leading space in the second name.
        string[] filenames = file.Split(',');
        this.Load(content_manager, filenames);
    }

    /// <summary>
    /// Loads a mesh from the given filenames.
    /// Used for providing LOD models.
    /// </summary>
    /// <param name="content_manager">Contentmanager used to load file and textures</param>
    /// <param name="files">Filenames</param>
    public virtual void Load(ContentManager content_manager, string[] files)
    {
        // Start tick count, used to report the load time below.
        long load_start_time = Stopwatch.GetTimestamp();

        m_Model = new Model[files.Length];
        m_Filename = new string[files.Length];
        m_TextureWrapper = new ModelTextureWrapper[files.Length];

        for (int i = 0; i < files.Length; ++i)
        {
            m_Filename[i] = files[i];
            // Retries until the load succeeds; an asset that fails MAX_LOAD_TRIES times in a row
            // is missing or broken, and its error is thrown on.
            int tries = 0;
            while (m_Model[i] == null)
            {
                try
                {
                    // Content loads are serialised on the shared loading lock.
                    lock(GameMode.s_LoadingLock)
                    {
                        m_Model[i] = content_manager.Load<Model>(m_Filename[i]);
                    }
                }
                catch
                {
                    System.Diagnostics.Trace.WriteLine("Failed to load model '" +
                        m_Filename[i] + "', retrying...");
                    if (++tries >= MAX_LOAD_TRIES)
                    {
                        throw;
                    }
                }
            }
            // Texture data is wrapped per LOD so the draw passes can bind textures by mesh and
            // part index.
            m_TextureWrapper[i] = new ModelTextureWrapper(m_Model[i]);
        }

        // Both steps read the models just loaded, so they have to follow the loop.
        this.StoreEffectsUsed();
        this.CalculateBoundingVolumes();

        // Reload removes the instance before calling Load, so the registry does not get
        // duplicates.
        s_Meshes.Add(this);

        this.Visible = true;

        long load_end_time = Stopwatch.GetTimestamp();
        // Ticks times 1000 divided by Stopwatch.Frequency gives milliseconds, e.g. 5,000,000 ticks
        // at 10,000,000 Hz give 500 ms. The multiplication is done in long before the cast.
        long elasped_time = load_end_time - load_start_time;
        System.Diagnostics.Trace.WriteLine("Loaded mesh " + files[0] +
            ", took " + (((double) (elasped_time * 1000)) /
            Stopwatch.Frequency).ToString() + "ms");
    }

    public virtual void Reload(ContentManager content_manager)
    {
        // Load adds the instance again, so removing it first keeps a single entry.
        s_Meshes.Remove(this);

        // Load always sets Visible to true, so the caller's value is saved and restored.
        bool visible = this.Visible;
        this.Load(content_manager, m_Filename);
        // Load resets the world boxes to model space and reallocates the per-mesh boxes, so the
        // current m_Transform has to be applied again.
        this.UpdateTransformedBoundingVolumes();

        this.Visible = visible;
    }

    /// <summary>
    /// Stores the effects being used and which textures go with them.
    /// </summary>
    public virtual void StoreEffectsUsed()
    {
        // Builds a distinct list of effect types across every LOD model, in order of first use.
        // Every mesh part must carry a MeshPartTag, otherwise tag is null and reading its effect
        // type throws.
        m_EffectsUsed = new List<CommonEffect>();
        foreach (Model model in m_Model)
        {
            foreach (ModelMesh mesh in model.Meshes)
            {
                foreach (ModelMeshPart meshpart in mesh.MeshParts)
                {
                    MeshPartTag tag = meshpart.Tag as MeshPartTag;
                    if (!m_EffectsUsed.Contains(tag.m_EffectType))
                    {
                        m_EffectsUsed.Add(tag.m_EffectType);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Sets the mesh for garbage collection.
    /// </summary>
    public virtual void Unload()
    {
        // Once this is null, the getters and draw methods that index m_Model can no longer be
        // used. UpdateTransformedBoundingVolumes skips the per-mesh boxes in this state.
        m_Model = null;
        s_Meshes.Remove(this);
    }

    /// <summary>
    /// Returns the filename of the mesh.
    /// </summary>
    /// <returns></returns>
    public virtual string GetFilename()
    {
        // Returns the first listed file, which is also the LOD 0 model.
        return m_Filename[0];
    }

    /// <summary>
    /// Returns the loaded model
    /// </summary>
    public virtual Model GetModel()
    {
        return m_Model[0];
    }

    /// <summary>
    /// Computes the mesh's bounding volumes.
    /// </summary>
    protected void CalculateBoundingVolumes()
    {
        // Arrays are sized per LOD level and then per mesh count of that level's model, matching
        // how UpdateVisibility and the draw passes index them.
        m_TransformedMeshBoundingBoxes =
            new BoundingBox[m_Filename.Length][];
        m_ModelMeshVisible = new bool[m_Filename.Length][];
        m_ModelMeshVisibleLight = new bool[m_Filename.Length][];
        for (int i = 0; i < m_Filename.Length; ++i)
        {
            this.m_TransformedMeshBoundingBoxes[i] =
                new BoundingBox[this.m_Model[i].Meshes.Count];
            m_ModelMeshVisible[i] = new bool[this.m_Model[i].Meshes.Count];
            m_ModelMeshVisibleLight[i] = new bool[this.m_Model[i].Meshes.Count];
        }

        m_ModelVisible = false;
        m_ModelVisibleLight = false;

        // Starts at the nearest LOD until UpdateLOD picks another.
        m_CurrentLodIndex = 0;

        m_BoundingSphere = new BoundingSphere();
        bool found_min_max = false;
        Vector3 merged_min_vec = new Vector3(0, 0, 0);
        Vector3 merged_max_vec = new Vector3(0, 0, 0);
        // Only the first model contributes to the bounds, so every LOD level is culled with LOD
        // 0's volume.
        foreach (ModelMesh mesh in m_Model[0].Meshes)
        {
            //Merge the meshpart bounding spheres.
            this.m_BoundingSphere =
                BoundingSphere.CreateMerged(m_BoundingSphere, mesh.BoundingSphere);
            // Every mesh must carry a MeshTag from the content processor; its precomputed min and
            // max supply the box.
            MeshTag mesh_tag = mesh.Tag as MeshTag;
            if (mesh_tag == null)
            {
                throw new ApplicationException("Mesh " + mesh.Name +
                    " doesn't have a mesh tag\nWas it compiled with the " +
                    "correct content processor?");
            }
            // Meshes whose tag reports no bounds are skipped. If none report bounds, the box stays
            // a zero-size box at the origin and the sphere radius becomes 0.
            if (mesh_tag.m_FoundMinMax)
            {
                if (!found_min_max)
                {
                    merged_min_vec = mesh_tag.m_MinBound;
                    merged_max_vec = mesh_tag.m_MaxBound;
                    found_min_max = true;
                }
                else
                {
                    merged_min_vec = Vector3.Min(merged_min_vec,
                                                 mesh_tag.m_MinBound);
                    merged_max_vec = Vector3.Max(merged_max_vec,
                                                 mesh_tag.m_MaxBound);
                }
            }
        }

        //Create a 'merged' bounding box out of the meshes ones.
        m_BoundingBox = new BoundingBox(merged_min_vec, merged_max_vec);
        // Starts equal to the model-space box until a transform is applied.
        m_TransformedBoundingBox = m_BoundingBox;

        //Create a bounding sphere out of the bounding box.
        m_BoundingSphere = new BoundingSphere();
        // The sphere is rebuilt from the box: its centre is the midpoint and its radius half the
        // diagonal, e.g. min (0,0,0) and max (2,2,2) give centre (1,1,1) and radius √3 ≈ 1.73.
        m_BoundingSphere.Center = (m_BoundingBox.Max + m_BoundingBox.Min) / 2;
        m_BoundingSphere.Radius = (m_BoundingBox.Max - m_BoundingSphere.Center).Length();
    }

    /// <summary>
    /// Gets the models vertices to use for collision detection.
    /// This increases mesh memory usage by quite a lot.
    /// </summary>
    public void GetVertexDataForCollisions()
    {
        // Only LOD 0 is copied, so collision tests always use the most-used model regardless of
        // the current LOD.
        this.m_VertexWrapper = new ModelVertexWrapper(this.m_Model[0]);
    }

    /// <summary>
    /// Check collision with the meshes vertex data.
    /// Returns faster if no vertex data is available.
    /// </summary>
    /// <param name="start">Start position of the test</param>
    /// <param name="end">End position of the test</param>
    /// <param name="intersection">Position where the collision takes place</param>
    public bool CheckPerVertexCollision(Vector3 start, Vector3 end, 
                                        ref Vector3 intersection)
    {
        // Returns false when no vertex data has been prepared; otherwise the test runs with
        // m_Transform, so start and end are world positions.
        if ((m_VertexWrapper == null) ||
            (!m_VertexWrapper.CheckCollision(start, end, m_Transform,
                                             ref intersection)))
        {
            return false;
        }
        else
        {
            return true;
        }
    }

    /// <summary>
    /// Transforms a bounding box by a transform matrix
    /// </summary>
    /// <param name="bbox">The to be transformed bounding box</param>
    /// <param name="transform">The transform matrix</param>
    public static BoundingBox TransformBoundingBox(BoundingBox bbox, 
                                           Matrix transform)
    {
        // Fills the shared static eight-corner buffer in place instead of allocating an array.
        bbox.GetCorners(bbox_corners);
        for (int i = 0; i < bbox_corners.Length; ++i)
        {
            bbox_corners[i] = Vector3.Transform(bbox_corners[i], transform);
        }

        // The result is the axis-aligned box around the moved corners, so rotation enlarges it. A
        // box from -0.5 to 0.5 in X and Z, turned 45 degrees about Y, spans about -0.707 to 0.707.
        BoundingBox transformed_bounding = 
            MathUtils.CreateBoundingBoxFromPoints(bbox_corners);
        return transformed_bounding;
    }

    /// <summary>
    /// Gets the mesh transformed bounding box.
    /// </summary>
    public virtual BoundingBox GetTransformedBoundingBox()
    {
        // Kept current by UpdateTransformedBoundingVolumes whenever the transform changes.
        return m_TransformedBoundingBox;
    }

    /// <summary>
    /// Gets the mesh transformed with the given transform.
    /// </summary>
    public virtual BoundingBox GetTransformedBoundingBox(Matrix custom_transform)
    {
        return TransformBoundingBox(this.m_BoundingBox, custom_transform);
    }

    /// <summary>
    /// Gets the mesh transformed with the given transform, factoring
    /// in the mesh scale as well
    /// </summary>
    public virtual BoundingBox GetTransformedBoundingBoxApplyScale(Matrix custom_transform)
    {
        // Scale times transform applies the stored scale first, the same order SetTransform uses.
        Matrix custom_scaled = m_Scale;
        custom_scaled = (custom_scaled * custom_transform);
        return TransformBoundingBox(this.m_BoundingBox, custom_scaled);
    }

    /// <summary>
    /// Gets the meshes bounding box scaled to ensure
    /// shadows reach the ground plane. The lighting dir
    /// should be normalized.
    /// </summary>
    public virtual BoundingBox GetTransformedShadowBoundingBox(Vector3 lighting_direction)
    {
        // Works from the instance's world box, so the transform must already be set.
        BoundingBox shadow_box = this.GetTransformedBoundingBox();
        Vector3[] corners = shadow_box.GetCorners();
        for (int i = 0; i < corners.Length; ++i)
        {
            // Moves each corner along the light direction until Y is 0. For the corner (0,4,0) and
            // direction (0.6,-0.8,0), offset is 4/0.8 = 5, giving (3,0,0). The result is therefore
            // the flat footprint on the ground plane, and a direction with Y of 0 divides by zero.
            float offset = corners[i].Y / -lighting_direction.Y;
            corners[i] = corners[i] + lighting_direction * offset;
        }
        BoundingBox transformed_bounding =
            MathUtils.CreateBoundingBoxFromPoints(corners);
        return transformed_bounding;
    }

    public static void DrawBoundingBox(BoundingBox custom_bbox)
    {
        // XNA returns corners 0 to 3 around one face and 4 to 7 around the opposite face in the
        // same order, so the sides join corner i to corner i+4.
        Vector3[] corners = custom_bbox.GetCorners();
        //front
        Primitives.AddLine(corners[0], corners[1], Color.White);
        Primitives.AddLine(corners[0], corners[3], Color.White);
        Primitives.AddLine(corners[1], corners[2], Color.White);
        Primitives.AddLine(corners[2], corners[3], Color.White);

        //back
        Primitives.AddLine(corners[4], corners[5], Color.White);
        Primitives.AddLine(corners[4], corners[7], Color.White);
        Primitives.AddLine(corners[5], corners[6], Color.White);
        Primitives.AddLine(corners[6], corners[7], Color.White);

        //sides
        Primitives.AddLine(corners[0], corners[4], Color.White);
        Primitives.AddLine(corners[1], corners[5], Color.White);
        Primitives.AddLine(corners[2], corners[6], Color.White);
        Primitives.AddLine(corners[3], corners[7], Color.White);
    }

    /// <summary>
    /// Gets the meshes instance transform bounding sphere.
    /// </summary>
    public virtual BoundingSphere GetTransformedBoundingSphere()
    {
        // Uses the instance transform, which already includes the mesh scale.
        return GetTransformedBoundingSphere(m_Transform);
    }

    /// <summary>
    /// Gets the meshes bounding sphere with a custom transform.
    /// </summary>
    public virtual BoundingSphere GetTransformedBoundingSphere(Matrix custom_transform)
    {
        Vector3 scale;
        Vector3 translation;
        Quaternion rotation;
        // Splits the matrix so the radius can be scaled separately from the centre.
        custom_transform.Decompose(out scale, out rotation, out translation);

        // The largest axis scale is used so the sphere still encloses the mesh; scale (1,2,3)
        // multiplies the radius by 3.
        float scale_factor = System.Math.Max(System.Math.Max(scale.X, scale.Y), scale.Z);
        BoundingSphere copy = m_BoundingSphere;
        // The centre is moved by the full matrix, including rotation and translation.
        copy.Center = Vector3.Transform(copy.Center, custom_transform);
        //currently only uniform scaling is supported, the biggest component counts
        copy.Radius = copy.Radius * scale_factor;
        return copy;
    }

    /// <summary>
    /// Sets the transformation of the mesh.
    /// The mesh scale is applied before the given transformation.
    /// </summary>
    /// <param name="transform"></param>
    public virtual void SetTransform(Matrix transform)
    {
        // Rebuilds the matrix from scratch, so any earlier transform, including one set through
        // SetPosition, is replaced.
        m_Transform = Matrix.Identity;
        m_Transform *= m_Scale;
        m_Transform *= transform;
        this.UpdateTransformedBoundingVolumes();
    }

    /// <summary>
    /// Returns the transformation currently applied to the first loaded mesh.
    /// </summary>
    /// <returns></returns>
    public virtual Matrix GetTransform()
    {
        return this.m_Transform;
    }

    public virtual Matrix GetRootBoneWorldTransform()
    {
        // Uses the last model in the array, the LOD used at the greatest distances, and combines
        // its root bone with the instance transform.
        Matrix root_transform =
            this.m_Model[m_Model.Length - 1].Root.Transform;
        root_transform *= m_Transform;
        return root_transform;
    }

    /// <summary>
    /// Sets the world position of the first loaded mesh.
    /// </summary>
    /// <param name="pos"></param>
    public virtual void SetPosition(Vector3 pos)
    {
        // Only the translation row is replaced, so rotation and scale are kept.
        this.m_Transform.Translation = pos;
        this.UpdateTransformedBoundingVolumes();
    }

    public virtual Vector3 GetPosition()
    {
        return m_Transform.Translation;
    }

    public virtual void SetRotation(Vector3 rotation)
    {
        // Saves the translation, because the new rotation matrix starts at the origin.
        Vector3 translation = m_Transform.Translation;
        // Angles are in radians: Y is yaw, X is pitch and Z is roll. SetTransform puts the stored
        // scale back in front, and since scale has no translation, the saved position survives.
        Matrix transform = Matrix.CreateFromYawPitchRoll(rotation.Y,
            rotation.X, rotation.Z);
        transform.Translation = translation;
        this.SetTransform(transform);
    }

    public virtual void SetRotationY(float rotation_y)
    {
        Vector3 translation = m_Transform.Translation;
        //currently doing angles in radians.
        Matrix transform = Matrix.CreateRotationY(rotation_y);
        transform.Translation = translation;
        this.SetTransform(transform);
    }

    public virtual void SetRotationYDegrees(float rotation_y)
    {
        // Converts degrees to radians, e.g. 90 becomes about 1.571.
        SetRotationY(MathHelper.ToRadians(rotation_y));
    }

    public virtual void UpdateTransformedBoundingVolumes()
    {
        // The whole-model box is always refreshed, even before any model is loaded.
        this.m_TransformedBoundingBox = GetTransformedBoundingBox(m_Transform);
        if (this.m_Model != null)
        {
            // Per-mesh boxes are refreshed for every LOD level, not only the current one, so
            // switching LOD never reads stale boxes. Each mesh must carry a MeshTag.
            for (int model = 0; model < this.m_Model.Length; ++model)
            {
                Model curr_model = this.m_Model[model];
                for (int mesh = 0; mesh < curr_model.Meshes.Count; ++mesh)
                {
                    ModelMesh curr_mesh = curr_model.Meshes[mesh];
                    MeshTag tag = curr_mesh.Tag as MeshTag;
                    m_TransformedMeshBoundingBoxes[model][mesh] =
                        TransformBoundingBox(tag.m_BoundingBox, m_Transform);
                }
            }
        }
    }
    #endregion Public Methods

    #region Scene Update
    /// <summary>
    /// Handles mesh updates.
    /// </summary>
    public virtual void Update()
    {
    }

    public virtual void UpdateLOD()
    {
        // Stores the index for the visibility checks and draw passes to read; it is not recomputed
        // inside them.
        this.m_CurrentLodIndex = this.GetLodModelIndex(CameraManager.GetCurrentCamera());
    }

    protected virtual void UpdateVisibility()
    {
        // Each call closes a fixed fraction of the gap, so the fade speed depends on how often
        // this runs. With a target of 0.2, alpha goes 1.0, 0.84, 0.712 and so on, then snaps to
        // the target once almost equal.
        if (m_IsOccludingView)
        {
            if (m_OcclusionAlpha > s_OccludedMeshAlpha)
            {
                m_OcclusionAlpha = MathHelper.Lerp(m_OcclusionAlpha,
                                                    s_OccludedMeshAlpha,
                                                    OCCLUSION_ALPHA_LERP);
                if (MathUtils.AlmostEquals(m_OcclusionAlpha, s_OccludedMeshAlpha))
                {
                    m_OcclusionAlpha = s_OccludedMeshAlpha;
                }
            }
        }
        else if (m_OcclusionAlpha < 1f)
        {
            // Fades back toward fully opaque at the same rate once the occluding flag is cleared,
            // snapping to exactly 1 so the opaque pass can resume.
            m_OcclusionAlpha = MathHelper.Lerp(m_OcclusionAlpha, 1f,
                                                OCCLUSION_ALPHA_LERP);
            if (MathUtils.AlmostEquals(m_OcclusionAlpha, 1f))
            {
                m_OcclusionAlpha = 1f;
            }
        }

        //update visibility, can actually be in drawmesh depending on culling strategy
        Camera camera = CameraManager.GetCurrentCamera();
        // Visibility is computed for the current LOD model, so UpdateLOD must run first.
        Model model = this.m_Model[m_CurrentLodIndex];
        ModelTag model_tag = model.Tag as ModelTag;

        // The whole-model box is tested first; per-mesh flags are only refreshed when it is in
        // view. When it is not, the flags keep old values, but the draw passes return before
        // reading them.
        if (camera.GetFrustum().Contains(GetTransformedBoundingBox()) !=
            ContainmentType.Disjoint)
        {
            m_ModelVisible = true;
            // The model tag decides whether meshes are culled one by one; otherwise the draw
            // passes ignore the per-mesh flags.
            if (model_tag.GetCheckMeshVisibility())
            {
                for (int mesh = 0; mesh < model.Meshes.Count; ++mesh)
                {
                    if (camera.GetFrustum().Contains(
                            this.m_TransformedMeshBoundingBoxes[this.m_CurrentLodIndex][mesh]) != 
                        ContainmentType.Disjoint)
                    {
                        this.m_ModelMeshVisible[m_CurrentLodIndex][mesh] = true;
                    }
                    else
                    {
                        this.m_ModelMeshVisible[m_CurrentLodIndex][mesh] = false;
                    }
                }
            }
        }
        else
        {
            m_ModelVisible = false;
        }
        // The same test against the light frustum feeds the shadow pass.
        if (camera.GetLightFrustum().Contains(GetTransformedBoundingBox()) !=
            ContainmentType.Disjoint)
        {
            m_ModelVisibleLight = true;
            if (model_tag.GetCheckMeshVisibility())
            {
                for (int mesh = 0; mesh < model.Meshes.Count; ++mesh)
                {
                    if (camera.GetLightFrustum().Contains(
                            this.m_TransformedMeshBoundingBoxes[this.m_CurrentLodIndex][mesh]) !=
                        ContainmentType.Disjoint)
                    {
                        this.m_ModelMeshVisibleLight[m_CurrentLodIndex][mesh] = true;
                    }
                    else
                    {
                        this.m_ModelMeshVisibleLight[m_CurrentLodIndex][mesh] = false;
                    }
                }
            }
        }
        else
        {
            m_ModelVisibleLight = false;
        }
    }
    #endregion

    #region Scene Drawing
    public virtual bool GetIsVisible()
    {
        return m_ModelVisible;
    }

    public virtual bool GetIsVisibleLight()
    {
        return m_ModelVisibleLight;
    }

    protected virtual int GetLodModelIndex(Camera camera)
    {
        //Check which lodmodel we may use.
        int lod_levels = this.m_Model.Length;
        BoundingSphere mesh_sphere = this.GetTransformedBoundingSphere();
        Vector3 camera_location = camera.GetTransform().Translation;
        float distance = (camera_location - mesh_sphere.Center).Length() -
            mesh_sphere.Radius;
        // A level is picked only if that many models were loaded. With the defaults 10, 20 and 30
        // and a distance of 25, three files give index 2, while two files give index 1.
        if ((lod_levels >= 4) && (distance >= s_Lod3Dist))
            return 3;
        if ((lod_levels >= 3) && (distance >= s_Lod2Dist))
            return 2;
        if ((lod_levels >= 2) && (distance >= s_Lod1Dist))
            return 1;
        return 0;
    }

    protected virtual Model GetLodModel(Camera camera)
    {
        // Recomputes the index from the given camera instead of reading m_CurrentLodIndex.
        int index = this.GetLodModelIndex(camera);
        return this.m_Model[index];
    }

    public virtual void DrawOpaque()
    {
        DrawOpaque(1.0f);
    }

    public virtual void DrawOpaque(float alpha)
    {
        if (!Visible)
            return;

        //Check if mesh is in camera frustum
        Camera camera = CameraManager.GetCurrentCamera();

        // Reads the flag set by UpdateVisibility during the shadow pass.
        if (!m_ModelVisible)
        {
            return;
        }

        // A faded mesh is left entirely to DrawTransparent. An occlusion alpha of 0.84 gives
        // min(1, 0.84) = 0.84, so this pass returns and the transparent pass draws every part at
        // 0.84.
        alpha = Math.Min(alpha, m_OcclusionAlpha);
        if (alpha < 1)
        {
            return;
        }

        int tri_drawn = 0;

        int lod_model_index = this.m_CurrentLodIndex;
        Model mesh = this.m_Model[lod_model_index];

        // Blending is turned off and textures mirror outside 0 to 1 for this pass.
        GraphicsManager.GetDevice().RenderState.AlphaBlendEnable = false;
        GraphicsManager.GetDevice().SamplerStates[0].AddressU =
            TextureAddressMode.Mirror;
        GraphicsManager.GetDevice().SamplerStates[0].AddressV =
            TextureAddressMode.Mirror;

        if (s_DrawBoundingBoxes > 0)
        {
            DrawBoundingBox(m_TransformedBoundingBox);
        }
        ModelTag mesh_tag = mesh.Tag as ModelTag;

        // World and specular parameters are set once per effect type before any part is drawn,
        // using the current LOD's model tag.
        foreach (CommonEffect effectname in m_EffectsUsed)
        {
            EffectWrapper effect = EffectManager.GetEffect(effectname);
            effect.SetParam("World", m_Transform);
            effect.SetParam("NoTextureSpecularScale", mesh_tag.GetNonMappedSpecular());
            effect.SetParam("SpecularPower", mesh_tag.GetSpecularPower());
        }

        //Draw model mesh parts
        for (int i = 0; i < mesh.Meshes.Count; ++i)
        {
            ModelMesh model_mesh = mesh.Meshes[i];
            if (s_DrawMeshBoundingBoxes > 0)
            {
                DrawBoundingBox(this.m_TransformedMeshBoundingBoxes[lod_model_index][i]);
            }

            //check mesh visibility
            if (mesh_tag.GetCheckMeshVisibility())
            {
                if (!m_ModelMeshVisible[lod_model_index][i])
                {
                    continue;
                }
            }

            //Indices are stored once per ModelMesh, so they are set once.
            GraphicsManager.GetDevice().Indices = model_mesh.IndexBuffer;

            for (int part = 0; part < model_mesh.MeshParts.Count; ++part)
            {
                ModelMeshPart meshpart = model_mesh.MeshParts[part];
                // Triangles are counted before the opaque filter, so the total includes
                // transparent parts of visible meshes.
                tri_drawn += meshpart.PrimitiveCount;
                MeshPartTag meshpart_tag = meshpart.Tag as MeshPartTag;
                if (meshpart_tag.m_RenderingType != MeshPartTag.RenderingType.Opaque)
                {
                    continue;
                }
                //Set positional data
                GraphicsManager.GetDevice().Vertices[0].SetSource(model_mesh.VertexBuffer,
                    meshpart.StreamOffset,
                    meshpart.VertexStride);
                GraphicsManager.GetDevice().VertexDeclaration = meshpart.VertexDeclaration;

                //Setup effect
                EffectWrapper effect = EffectManager.GetEffect(meshpart_tag.m_EffectType);
                // Binds the textures of mesh i and part from the current LOD's wrapper into the
                // part's effect.
                m_TextureWrapper[lod_model_index].SetTexturesInEffect(i, part, effect);
                effect.BeginEffect();
                // The part is drawn once per pass of its effect.
                for (int pass = 0; pass < effect.GetNumPasses(); ++pass)
                {
                    effect.BeginPass(pass);
                    //Draw the part
                    GraphicsManager.GetDevice().DrawIndexedPrimitives(PrimitiveType.TriangleList,
                        meshpart.BaseVertex, 0, meshpart.NumVertices,
                        meshpart.StartIndex, meshpart.PrimitiveCount);
                    effect.EndPass(pass);
                }
                effect.EndEffect();
            }
        }

        // The LOD index is recomputed from the camera to pick the file name for the statistics.
        if (GraphicsManager.s_PrintMeshStats)
        {
            GraphicsManager.TrackMeshStats(
                m_Filename[GetLodModelIndex(camera)],
                tri_drawn, TrackingMeshStats.Pass.OpaqueAndTransparent);
        }
    }

    /// <summary>
    /// Sets all the techniques in the effect(s) used by the meshes.
    /// </summary>
    public virtual void SetAllTechniques(string technique)
    {
        Profiler.Start("SetAllTechniques");
        // Applies the technique to each distinct effect type gathered by StoreEffectsUsed.
        foreach (CommonEffect effect_type in m_EffectsUsed)
        {
            EffectWrapper effect_wrapper = EffectManager.GetEffect(effect_type);
            effect_wrapper.SetTechnique(technique);
        }

        Profiler.End();
    }

    public virtual void DrawTransparent()
    {
        DrawTransparent(1.0f);
    }

    public virtual void DrawTransparent(float alpha)
    {
        if (!Visible)
            return;

        Camera camera = CameraManager.GetCurrentCamera();
        // Reads the flag set by UpdateVisibility during the shadow pass.
        if (!m_ModelVisible)
        {
            return;
        }

        alpha = Math.Min(alpha, m_OcclusionAlpha);

        int lod_model_index = this.m_CurrentLodIndex;
        Model mesh = this.m_Model[lod_model_index];

        GraphicsManager.GetDevice().SamplerStates[0].AddressU =
            TextureAddressMode.Mirror;
        GraphicsManager.GetDevice().SamplerStates[0].AddressV =
            TextureAddressMode.Mirror;

        // Depth writes are off, blending is on and culling is disabled for this pass; the end of
        // the method turns depth writes back on and restores counter-clockwise culling.
        GraphicsManager.GetDevice().RenderState.DepthBufferWriteEnable = false;
        GraphicsManager.GetDevice().RenderState.AlphaBlendEnable = true;
        GraphicsManager.GetDevice().RenderState.CullMode = CullMode.None;

        GraphicsManager.GetDevice().SamplerStates[0].AddressU =
            TextureAddressMode.Mirror;
        GraphicsManager.GetDevice().SamplerStates[0].AddressV =
            TextureAddressMode.Mirror;

        bool allow_semi_transparent = false;
        // When the mesh is faded, depth writes come back on and every part, opaque ones included,
        // is drawn with blending at the reduced alpha.
        if (alpha < 1)
        {
            GraphicsManager.GetDevice().RenderState.DepthBufferWriteEnable = true;
            allow_semi_transparent = true;
        }

        ModelTag mesh_tag = mesh.Tag as ModelTag;

        foreach (CommonEffect effectname in m_EffectsUsed)
        {
            EffectWrapper effect = EffectManager.GetEffect(effectname);
            // Alpha is only set here; the opaque pass leaves it unchanged.
            effect.SetParam("Alpha", alpha);
            effect.SetParam("World", m_Transform);
            effect.SetParam("NoTextureSpecularScale", mesh_tag.GetNonMappedSpecular());
            effect.SetParam("SpecularPower", mesh_tag.GetSpecularPower());
        }

        if (s_DrawBoundingBoxes > 0)
        {
            DrawBoundingBox(m_TransformedBoundingBox);
        }
        for (int i = 0; i < mesh.Meshes.Count; ++i)
        {
            ModelMesh model_mesh = mesh.Meshes[i];
            if (s_DrawMeshBoundingBoxes > 0)
            {
                DrawBoundingBox(this.m_TransformedMeshBoundingBoxes[lod_model_index][i]);
            }

            //check mesh visibility
            if (mesh_tag.GetCheckMeshVisibility())
            {
                if (!m_ModelMeshVisible[lod_model_index][i])
                {
                    continue;
                }
            }
            //Indices are stored once per ModelMesh, so they are set once.
            GraphicsManager.GetDevice().Indices = model_mesh.IndexBuffer;

            for (int part = 0; part < model_mesh.MeshParts.Count; ++part)
            {
                ModelMeshPart meshpart = model_mesh.MeshParts[part];
                MeshPartTag meshpart_tag = meshpart.Tag as MeshPartTag;
                // Skips non-transparent parts unless the whole mesh is faded.
                if ((meshpart_tag.m_RenderingType != MeshPartTag.RenderingType.Transparent) &&
                    (!allow_semi_transparent))
                {
                    continue;
                }
                //Set positional data
                GraphicsManager.GetDevice().Vertices[0].SetSource(model_mesh.VertexBuffer,
                    meshpart.StreamOffset,
                    meshpart.VertexStride);
                GraphicsManager.GetDevice().VertexDeclaration = meshpart.VertexDeclaration;

                //Setup effect
                EffectWrapper effect = EffectManager.GetEffect(meshpart_tag.m_EffectType);
                m_TextureWrapper[lod_model_index].SetTexturesInEffect(i, part, effect);
                effect.BeginEffect();
                for (int pass = 0; pass < effect.GetNumPasses(); ++pass)
                {
                    effect.BeginPass(pass);
                    //Draw the part
                    GraphicsManager.GetDevice().DrawIndexedPrimitives(PrimitiveType.TriangleList,
                        meshpart.BaseVertex, 0, meshpart.NumVertices,
                        meshpart.StartIndex, meshpart.PrimitiveCount);
                    effect.EndPass(pass);
                }
                effect.EndEffect();
            }
        }

        // Restores the depth and cull state that the opaque and shadow passes expect.
        GraphicsManager.GetDevice().RenderState.DepthBufferWriteEnable = true;
        GraphicsManager.GetDevice().RenderState.CullMode = CullMode.CullCounterClockwiseFace;
    }

    public virtual void DrawShadow()
    {
        if (!Visible)
            return;

        // Within this class these are the only calls that refresh m_CurrentLodIndex and the
        // visibility flags read by DrawOpaque and DrawTransparent.
        this.UpdateLOD();
        this.UpdateVisibility();

        Camera camera = CameraManager.GetCurrentCamera();
        if (!m_ModelVisibleLight)
        {
            return;
        }

        int lod_model_index = this.m_CurrentLodIndex;
        Model mesh = this.m_Model[lod_model_index];
        int tri_drawn = 0;

        ModelTag mesh_tag = mesh.Tag as ModelTag;

        // All parts are drawn with the StaticModel effect, whatever effect their tags name, and
        // World is set once for the whole mesh.
        EffectWrapper shadow_map_effect = EffectManager.GetEffect(CommonEffect.StaticModel);
        shadow_map_effect.SetParam("World", m_Transform);
        //Draw model mesh parts
        for (int i = 0; i < mesh.Meshes.Count; ++i)
        {
            ModelMesh model_mesh = mesh.Meshes[i];
            if (s_DrawMeshBoundingBoxes > 0)
            {
                DrawBoundingBox(this.m_TransformedMeshBoundingBoxes[lod_model_index][i]);
            }

            //check mesh visibility
            if (mesh_tag.GetCheckMeshVisibility())
            {
                if (!m_ModelMeshVisibleLight[lod_model_index][i])
                {
                    continue;
                }
            }

            //Indices are stored once per ModelMesh, so they are set once.
            GraphicsManager.GetDevice().Indices = model_mesh.IndexBuffer;

            foreach (ModelMeshPart meshpart in model_mesh.MeshParts)
            {
                MeshPartTag meshpart_tag = meshpart.Tag as MeshPartTag;
                // Only opaque parts cast shadows.
                if (meshpart_tag.m_RenderingType != MeshPartTag.RenderingType.Opaque)
                {
                    continue;
                }
                //Set positional data
                GraphicsManager.GetDevice().Vertices[0].SetSource(model_mesh.VertexBuffer,
                    meshpart.StreamOffset,
                    meshpart.VertexStride);
                GraphicsManager.GetDevice().VertexDeclaration = meshpart.VertexDeclaration;

                shadow_map_effect.BeginEffect();
                for (int pass = 0; pass < shadow_map_effect.GetNumPasses(); ++pass)
                {
                    shadow_map_effect.BeginPass(pass);
                    //Draw the part
                    GraphicsManager.GetDevice().DrawIndexedPrimitives(PrimitiveType.TriangleList,
                        meshpart.BaseVertex, 0, meshpart.NumVertices,
                        meshpart.StartIndex, meshpart.PrimitiveCount);
                    shadow_map_effect.EndPass(pass);
                }
                shadow_map_effect.EndEffect();

                // Only parts actually drawn are counted, unlike the opaque pass.
                tri_drawn += meshpart.PrimitiveCount;
            }
        }

        if (GraphicsManager.s_PrintMeshStats)
        {
            GraphicsManager.TrackMeshStats(
                m_Filename[GetLodModelIndex(camera)], tri_drawn, TrackingMeshStats.Pass.Shadow);
        }
    }

    public void SetIsOccludingView(bool occluding)
    {
        // Read by UpdateVisibility on the next shadow pass to start fading out or back in.
        m_IsOccludingView = occluding;
    }
    #endregion

    /// <summary>
    /// Shared scratch buffer for TransformBoundingBox, so each call overwrites it.
    /// </summary>
    private static Vector3[] bbox_corners = new Vector3[8];
}
