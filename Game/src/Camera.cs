/*
 * Keeps a camera's world transform and derives from it a view matrix, a perspective projection, a
 * view frustum, and an orthographic shadow view-projection fitted around the region the camera can
 * see. Update applies a decaying shake rotation and then recomputes, in order, the view, the
 * frustum, the light matrices and the focus-check snapshot; each step reads the one before it. A
 * static background thread started by StartFocusChecks reads that snapshot and flags cover and
 * vehicle meshes that block the rays from the camera to the focus grid positions. A lock-guarded
 * in-use flag stops the main thread from rewriting the shared buffers while a thread pass is
 * running.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using System;
using System.Collections.Generic;
using System.Threading;

/*---------------------------------------------------------------*\
|* Camera
|* This class manages the view and projection matrices.
\*---------------------------------------------------------------*/
public class Camera
{
    /// <summary>
    /// World matrix of the camera: Translation is its position and Forward/Up its orientation. The
    /// view is rebuilt from it only in Update, so setters that change it take effect on the next
    /// Update.
    /// </summary>
    protected Matrix m_Transform;
    protected Matrix m_Projection;
    protected Matrix m_View;
    protected float m_AspectRatio;
    /// <summary>
    /// Field of view in degrees; CalculateProjection converts it to radians.
    /// </summary>
    protected float m_FoV;

    /// <summary>
    /// Set only by CalculateFrustum from m_View * m_Projection, so it lags behind any change until
    /// Update runs.
    /// </summary>
    protected BoundingFrustum m_Frustum;
    protected Matrix m_LightViewProjection;
    protected BoundingFrustum m_LightFrustum;

    /// <summary>
    /// Fraction of the remaining shake removed each Update: at 0.10 the offset moves 10% of the way
    /// back to identity per frame.
    /// </summary>
    private static DebugFloat s_ShakeDampenLerp = new DebugFloat("Camera/ShakeDampen", 0.10f, 0.0f, 1.0f, 0.002f);
    private Quaternion m_ShakeOffset;

    /// <summary>
    /// Nine points: eight frustum corners plus one point straight ahead at the far-clip distance.
    /// The array is static and returned directly, so every camera and caller shares it, and each
    /// GetVisibleCorners call overwrites it.
    /// </summary>
    private static Vector3[] s_VisibleCorners = new Vector3[9];

    public Camera()
    {
        m_Transform = Matrix.Identity;
        m_AspectRatio = 1.0f;
        m_FoV = 45;
        m_ShakeOffset = Quaternion.Identity;

        // Identity placeholders until the first CalculateFrustum and CalculateLightViewProjection.
        m_Frustum = new BoundingFrustum(Matrix.Identity);
        m_LightViewProjection = Matrix.Identity;
        m_LightFrustum = new BoundingFrustum(Matrix.Identity);

        // Fills the view and projection so the getters are valid before the first Update.
        CalculateView();
        CalculateProjection();
    }

    public Vector2 GetScreenPositionFromWorld(Vector3 world_pos)
    {
        // With an identity world matrix, world_pos is used as is; the result is in viewport
        // pixels, and the depth in Z is dropped.
        Vector3 screen_space_v3 = GraphicsManager.GetDevice().Viewport.Project(world_pos, GetProjection(), GetView(), Matrix.Identity);
        return new Vector2(screen_space_v3.X, screen_space_v3.Y);
    }

    public float GetAspectRatio()
    {
        return m_AspectRatio;
    }

    public void SetAspectRatio(float aspect)
    {
        m_AspectRatio = aspect;
        // Unlike position and orientation changes, projection changes take effect immediately.
        CalculateProjection();
    }

    public float GetFoV()
    {
        return m_FoV;
    }

    public void SetFoV(float fov)
    {
        m_FoV = fov;
        CalculateProjection();
    }

    public virtual Vector3 GetPosition()
    {
        return m_Transform.Translation;
    }

    public virtual void SetPosition(Vector3 pos)
    {
        m_Transform.Translation = pos;
    }
    public virtual void AddShake(Quaternion shake)
    {
        // The quaternions are summed component-wise rather than multiplied; normalizing keeps the
        // result a unit rotation.
        m_ShakeOffset += shake;
        m_ShakeOffset.Normalize();
    }

    public virtual Quaternion GetOrientation()
    {
        return Quaternion.CreateFromRotationMatrix(m_Transform);
    }
   
    public virtual void SetOrientation(Quaternion orientation)
    {
        // CreateFromQuaternion yields a matrix with zero translation, so the position is saved and
        // restored around it.
        Vector3 camera_pos = m_Transform.Translation;
        m_Transform = Matrix.CreateFromQuaternion(orientation);
        m_Transform.Translation = camera_pos;
    }

    public virtual void SetOrientationYPRDegrees(float yaw, float pitch, float roll)
    {
        float yaw_radians = MathHelper.ToRadians(yaw);
        float pitch_radians = MathHelper.ToRadians(pitch);
        float roll_radians = MathHelper.ToRadians(roll);

        Quaternion orientation = Quaternion.CreateFromYawPitchRoll(yaw_radians, pitch_radians, roll_radians);
        SetOrientation(orientation);
    }

    protected virtual void CalculateView()
    {
        // Looks from the camera position one unit along Forward, using the transform's Up.
        m_View = Matrix.CreateLookAt(m_Transform.Translation, m_Transform.Translation + m_Transform.Forward, m_Transform.Up);
    }

    public virtual Matrix GetView()
    {
        return m_View;
    }

    protected virtual void CalculateProjection()
    {
        // Near and far distances are read from GraphicsManager on each recalculation.
        m_Projection = Matrix.CreatePerspectiveFieldOfView(
            MathHelper.ToRadians(m_FoV),
            m_AspectRatio,
            GraphicsManager.GetNearClipDistance(),
            GraphicsManager.GetFarClipDistance());
    }

    public virtual Matrix GetProjection()
    {
        return m_Projection;
    }

    public virtual void CalculateFrustum()
    {
        // View before projection, because XNA matrices transform row vectors.
        m_Frustum.Matrix = m_View * m_Projection;
    }

    public virtual BoundingFrustum GetFrustum()
    {
        return m_Frustum;
    }

    public virtual Vector3[] GetVisibleCorners()
    {
        m_Frustum.GetCorners(s_VisibleCorners);
        // After the eight corners, the ninth point lies the far-clip distance straight ahead of
        // the current transform.
        s_VisibleCorners[8] = m_Transform.Translation + m_Transform.Forward * GraphicsManager.GetFarClipDistance();

        // Without a game mode the corners are returned unclipped.
        if (GameModeManager.GetCurrentMode() == null)
        {
            return s_VisibleCorners;
        }
        BoundingBox level_bounds = GameModeManager.GetCurrentMode().GetMeshExtents();

        // Each of the nine points that MathUtils finds crossing the level mesh extents on its line
        // to the camera is replaced by that crossing point; the others stay as they are.
        for (int i = 0; i < s_VisibleCorners.Length; ++i)
        {
            Vector3 outpoint = Vector3.Zero;
            if (MathUtils.DoesLineIntersectWithBoundingBox(s_VisibleCorners[i], GetPosition(), level_bounds, out outpoint))
            {
                s_VisibleCorners[i] = outpoint;
            }
        }
        return s_VisibleCorners;
    }

    public virtual BoundingBox GetVisibleBounds()
    {
        Vector3[] points = GetVisibleCorners();
        return MathUtils.CreateBoundingBoxFromPoints(points);
    }

    /// <summary>
    /// Distance the shadow eye is pulled back against the light direction; it is also added to the
    /// shadow far clip.
    /// </summary>
    private static DebugFloat s_LightExtrudeDistance = new DebugFloat("Shadows/LightExtrude", 200.0f, 0.0f, 1000.0f, 1.0f);
    private static DebugInt s_ShowCameraPos = new DebugInt("Camera/ShowCameraPos", 0, 0, 1, 1);

    /// <summary>
    /// While set, the light matrices stop updating and Draw outlines the frozen light frustum.
    /// </summary>
    private static DebugInt s_FreezeLightFrustum = new DebugInt("Camera/FreezeLightFrustum", 0, 0, 1, 1);
    /// <summary>
    /// While set, the focus snapshot is no longer refreshed and Draw shows the debug line to the
    /// focus hit.
    /// </summary>
    private static DebugInt s_FreezeFocusCheck = new DebugInt("Camera/FreezeFocusCheck", 0, 0, 1, 1);

    public void CalculateLightViewProjection()
    {
        if (s_FreezeLightFrustum > 0)
            return;

        // The eye sits at the origin, so this is a pure rotation that expresses points in light
        // space.
        Matrix light_view = Matrix.CreateLookAt(Vector3.Zero, Lighting.GetLight1Direction(), Vector3.Up);
        Vector3[] light_frustumCorners = GetVisibleCorners();
        // This transforms the shared s_VisibleCorners array in place. After this call it holds
        // light-space points, not world points.
        for (int i = 0; i < light_frustumCorners.Length; i++)
        {
            light_frustumCorners[i] = Vector3.Transform(light_frustumCorners[i], light_view);
        }
        BoundingBox lightViewBoundingBox = MathUtils.CreateBoundingBoxFromPoints(light_frustumCorners);
        float expansion_amount = 10;
        lightViewBoundingBox = MathUtils.ExpandTo(lightViewBoundingBox, expansion_amount);

        Vector3 extent = lightViewBoundingBox.Max - lightViewBoundingBox.Min;
        Vector3 half = 0.5f * extent;

        // Centre of the box in X and Y. In view space the light looks down -Z, so Max.Z is the box
        // face nearest the light.
        Vector3 center = lightViewBoundingBox.Min + half;
        center.Z = lightViewBoundingBox.Max.Z;
        // Back to world space before pulling the eye back along the light.
        center = Vector3.Transform(center, Matrix.Invert(light_view));
        center -= s_LightExtrudeDistance * Lighting.GetLight1Direction();
        
        Matrix shadow_view = Matrix.CreateLookAt(center, center + Lighting.GetLight1Direction(), Vector3.Up);
        float nearclip = 0f;
        // The far plane reaches through the pulled-back distance and the full box depth; for
        // example, 200 + 60 gives 260.
        float farclip = s_LightExtrudeDistance + extent.Z;
        Matrix shadow_projection = Matrix.CreateOrthographic(extent.X, extent.Y, nearclip, farclip);

        m_LightViewProjection = shadow_view * shadow_projection;
        m_LightFrustum.Matrix = m_LightViewProjection;
    }

    //------------- DATA FOR CAMERA CATCHING FOCUS CHECK
    //For catching objects that are in occlusion of the cursor.
    private static bool s_FocusCheckDataInUse = false;
    /// <summary>
    /// Guards s_FocusCheckDataInUse; the main thread and the focus thread both take it.
    /// </summary>
    private static Object s_FocusCheckDataLockObject = new object();

    private static Vector3 s_FocusCameraPosition = Vector3.Zero;
    /// <summary>
    /// Parallel lists: entry i of the positions, rays and distances describes the same focus cell.
    /// </summary>
    private static List<GridPosition> s_FocusPositions = new List<GridPosition>();
    private static List<Ray> s_FocusRays = new List<Ray>();
    private static List<float> s_FocusDistances = new List<float>();

    //Thread handling
    private static Thread s_FocusCheckThread = null;
    /// <summary>
    /// Read and written by both threads without the lock.
    /// </summary>
    private static bool s_FocusCheckThreadRunning = false;

    // For testing and debug display of the FocusCheck. Shows a line between in camera pos and first focus position.
    private static Vector3 s_FocusIntersectionPoint = Vector3.Zero;
    private static Vector3 s_FocusIntersectionCameraPoint = Vector3.Zero;

    /// <summary>
    /// Snapshots the camera position and the focus rays for the thread. If a thread pass is in
    /// progress, the old snapshot stays for this frame.
    /// </summary>
    public void CheckForBlockedCameraView()
    {
        if (s_FreezeFocusCheck > 0)
            return;

        Profiler.Start("CheckBlockedCameraView");
        lock (s_FocusCheckDataLockObject)
        {
            // The lists are cleared and refilled here, so they must not be touched while the
            // thread is iterating them.
            if (!s_FocusCheckDataInUse)
            {
                //Copy data that will be used across threads into appropriate buffers 
                s_FocusCameraPosition = m_Transform.Translation;
                s_FocusPositions.Clear();
                s_FocusRays.Clear();
                s_FocusDistances.Clear();

                // With no current game mode there is nothing to focus on.
                if (GameModeManager.GetCurrentMode() != null)
                {
                    GameModeManager.GetCurrentMode().GetGridFocus(s_FocusPositions);
                }
                s_FocusIntersectionCameraPoint = s_FocusCameraPosition; //intersection line visualization 
                s_FocusIntersectionPoint = Vector3.Zero; //intersection line visualization 

                foreach (GridPosition position in s_FocusPositions)
                {
                    Vector3 position_world = Grid.GetWorldPosition(position);
                    Vector3 direction = position_world - s_FocusCameraPosition;
                    // The direction is normalized so that box hit distances along the ray compare
                    // directly with s_FocusDistances in world units.
                    Ray ray = new Ray(s_FocusCameraPosition, Vector3.Normalize(direction));
                    s_FocusRays.Add(ray);
                    s_FocusDistances.Add(direction.Length());
                }
            }
        }

        Profiler.End();
    }


    public static void StartFocusChecks()
    {
        // The thread clears this flag itself when it exits on a loading mode, which lets a later
        // call start a fresh thread.
        if (!s_FocusCheckThreadRunning)
        {
            s_FocusCheckThread = new Thread(new ThreadStart(CheckBlockedCameraViewThread));
            // A background thread, so the program ends when the game does.
            s_FocusCheckThread.IsBackground = true;
            s_FocusCheckThread.Start();
            s_FocusCheckThreadRunning = true;
        }
    }

    public static void StopFocusChecks()
    {
        if (s_FocusCheckThreadRunning)
        {
            // Join returns only when the thread's loop exits, and the shown loop exits only when
            // it sees a loading mode.
            s_FocusCheckThread.Join();
            s_FocusCheckThread = null;
            s_FocusCheckThreadRunning = false;
        }
        // Cleared whether or not a thread was running, without taking the lock.
        s_FocusCheckDataInUse = false;
    }

    /// <summary>
    /// Reused every pass; initial capacity 300.
    /// </summary>
    private static List<TargetableObject> s_OcclusionObjects = new List<TargetableObject>(300);

    private static void CheckBlockedCameraViewThread()
    {
        // Pins this thread to processor 3 before it starts work.
        Thread.CurrentThread.SetProcessorAffinity(new[] { 3 });
        Thread.Sleep(1);
        while (true)
        {
            lock (s_FocusCheckDataLockObject)
            {
                // Held for the whole pass, so the main thread keeps its hands off the focus
                // buffers until the pass ends.
                s_FocusCheckDataInUse = true;
            }

            // A loading mode ends the thread outright, releasing the data and the running flag;
            // StartFocusChecks must be called again afterwards to resume checks.
            if (GameModeManager.GetCurrentMode() != null && GameModeManager.GetCurrentMode().IsLoading())
            {
                lock (s_FocusCheckDataLockObject)
                {
                    s_FocusCheckDataInUse = false;
                }
                s_FocusCheckThreadRunning = false;
                return;
            }

            // Rebuilt each pass from the current visible cover and all vehicles.
            s_OcclusionObjects.Clear();
            if (CoverManager.GetAllVisibleCover() != null)
            {
                // By index: the main thread sorts these lists in place meanwhile, which .NET's
                // list enumerator refuses (XNA's framework did not count a sort as a change).
                List<Cover> visible_cover = CoverManager.GetAllVisibleCover();
                for (int i = 0; i < visible_cover.Count; ++i)
                {
                    s_OcclusionObjects.Add(visible_cover[i]);
                }
            }

            if (VehicleManager.GetAllVehicles() != null)
            {
                List<Vehicle> vehicles = VehicleManager.GetAllVehicles();
                for (int i = 0; i < vehicles.Count; ++i)
                {
                    s_OcclusionObjects.Add(vehicles[i]);
                }
            }

            if (s_FocusPositions.Count > 0)
            {
                // Default debug endpoint; CheckPerVertexCollision may overwrite it through ref
                // with the hit point.
                s_FocusIntersectionPoint = Grid.GetWorldPosition(s_FocusPositions[0]); //test
                foreach (TargetableObject mesh_object in s_OcclusionObjects)
                {
                    // An object is marked occluding if any ray reaches it before its focus
                    // position.
                    bool found_intersection = false;
                    for (int i = 0; i < s_FocusRays.Count; ++i)
                    {
                        // An object standing on one of the focus cells is never marked occluding:
                        // the loop stops with false and discards any earlier hit.
                        if (mesh_object.GetGridPosition() == s_FocusPositions[i])
                        {
                            found_intersection = false;
                            break;
                        }

                        //Check broad phase collision and then fine phase if it is nescessary.
                        //Broad phase collision
                        BoundingBox transformed_mesh_bounding_box = mesh_object.GetMesh().GetTransformedBoundingBox();
                        float? broad_phase_result = transformed_mesh_bounding_box.Intersects(s_FocusRays[i]);
                        // Broad phase: the exact test runs only if the box is entered before the
                        // focus point. For a focus 12 units away, a box hit at 8 is tested
                        // further; a hit at 15 is skipped.
                        if (broad_phase_result.HasValue && broad_phase_result.Value < s_FocusDistances[i])
                        {
                            //Exact collision detection
                            if (mesh_object.GetMesh().CheckPerVertexCollision(s_FocusCameraPosition, Grid.GetWorldPosition(s_FocusPositions[i]), ref s_FocusIntersectionPoint))
                            {
                                found_intersection = true;
                            }
                        }
                    }

                    if (found_intersection)
                    {
                        mesh_object.GetMesh().SetIsOccludingView(true);
                    }
                    else
                    {
                        mesh_object.GetMesh().SetIsOccludingView(false);
                    }
                }
            }
            else
            {
                // With no focus positions, no object can block the view, so every flag is cleared.
                foreach (TargetableObject mesh_object in s_OcclusionObjects)
                {
                    mesh_object.GetMesh().SetIsOccludingView(false);
                }
            }

            lock (s_FocusCheckDataLockObject)
            {
                s_FocusCheckDataInUse = false;
            }

            // The in-use flag is already cleared during the 30 ms pause, so the main thread can
            // refresh the snapshot.
            Thread.Sleep(30);
        }
    }

    public Matrix GetLightViewProjection()
    {
        return m_LightViewProjection;
    }

    public BoundingFrustum GetLightFrustum()
    {
        return m_LightFrustum;
    }

    public virtual Matrix GetTransform()
    {
        return m_Transform;
    }

    public virtual void Update()
    {
        //preserve translation - cannot shake from that, fam.
        Vector3 cameraPos = m_Transform.Translation;
        m_Transform.Translation = Vector3.Zero;

        // The shake is multiplied into m_Transform itself, so it persists unless a subclass
        // rebuilds the transform.
        m_Transform = m_Transform * Matrix.CreateFromQuaternion(m_ShakeOffset);

        m_Transform.Translation = cameraPos;
        Quaternion orientation = Quaternion.Identity;
        m_ShakeOffset = Quaternion.Lerp(m_ShakeOffset, orientation, s_ShakeDampenLerp);

        // Order matters: the frustum needs the new view, the light fit reads the frustum corners,
        // and the focus snapshot reads the transform.
        CalculateView();
        CalculateFrustum();
        CalculateLightViewProjection();
        CheckForBlockedCameraView();
    }

    public virtual void Draw()
    {
        if (s_ShowCameraPos > 0)
        {
            Matrix camera_mat = m_Transform;
            Vector3 translation;
            Quaternion rotation;
            Vector3 scale;
            if (camera_mat.Decompose(out scale, out rotation, out translation))
            {
                Vector3 orientation = MathUtils.QuaternionToYawPitchRoll(rotation);

                string strPos = string.Format("Camera Pos: {0}, {1}, {2}", translation.X, translation.Y, translation.Z);
                string strRot = string.Format("Camera Rotation: {0}, {1}, {2}", MathHelper.ToDegrees(orientation.X), MathHelper.ToDegrees(orientation.Y), MathHelper.ToDegrees(orientation.Z));
                // Position and yaw/pitch/roll in degrees, drawn at fixed screen coordinates.
                Text.AddText(Text.GetNewString(strPos), 10, 680);
                Text.AddText(Text.GetNewString(strRot), 10, 700);
            }
        }

        if (s_FreezeLightFrustum > 0)
        {
            Vector3[] corners = m_LightFrustum.GetCorners();
            // The twelve frustum edges: near-corner quad 0–3, far-corner quad 4–7, then the four
            // edges joining them.
            Primitives.AddLine(corners[0], corners[1], Color.Aqua);
            Primitives.AddLine(corners[0], corners[3], Color.Aqua);
            Primitives.AddLine(corners[1], corners[2], Color.Aqua);
            Primitives.AddLine(corners[2], corners[3], Color.Aqua);

            Primitives.AddLine(corners[4], corners[5], Color.Aqua);
            Primitives.AddLine(corners[4], corners[7], Color.Aqua);
            Primitives.AddLine(corners[5], corners[6], Color.Aqua);
            Primitives.AddLine(corners[6], corners[7], Color.Aqua);

            Primitives.AddLine(corners[0], corners[4], Color.Aqua);
            Primitives.AddLine(corners[1], corners[5], Color.Aqua);
            Primitives.AddLine(corners[2], corners[6], Color.Aqua);
            Primitives.AddLine(corners[3], corners[7], Color.Aqua);
        }

        if (s_FreezeFocusCheck > 0)
        {
            // Red line from the camera at snapshot time to the last focus point or hit point.
            Primitives.AddDebugAxes(s_FocusIntersectionCameraPoint);
            Primitives.AddLine(s_FocusIntersectionCameraPoint, s_FocusIntersectionPoint, Color.Red);
            Primitives.AddDebugAxes(s_FocusIntersectionPoint);
        }
    }
}
