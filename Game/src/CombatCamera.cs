/*
 * Frames two combatants by moving from the active camera's pose to a computed side-on view of
 * them. SetTargets must run before StartZoom, which copies the current camera's position,
 * orientation and transform, works out the target pose and makes this camera the current one.
 * Update then steps a small state machine each frame. It waits for the start flag, eases position
 * and orientation toward the target over ZOOM_IN_TIME, and holds there for WAIT_AFTER_ZOOM_TIME.
 * It then stays in the final pose, which is the only state in which HasFinishedZoom reports true.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;

public class CombatCamera : Camera
{
    private const float ZOOM_IN_TIME = 0.5f;
    private const float WAIT_AFTER_ZOOM_TIME = 0.2f;

    public CombatCamera()
    {
        m_StartZoom = false;
        m_StateChangeTime = 0.0f;

        m_InitialPos = Vector3.Zero;
        m_InitialOrientation = Quaternion.Identity;
        m_DesiredPos = Vector3.Zero;
        m_DesiredOrientation = Quaternion.Identity;

        m_State = AnimationState.None;
    }

    public void SetTargets(GridCharacter target1, TargetableObject target2)
    {
        m_Target1 = target1;
        m_Target2 = target2;
    }

    public void StartZoom()
    {
        Camera lCurrentCamera = CameraManager.GetCurrentCamera();
        m_InitialPos = lCurrentCamera.GetPosition();
        m_InitialOrientation = lCurrentCamera.GetOrientation();
        // Copying the current transform keeps the view where the previous camera left it until
        // Update writes the first interpolated pose.
        m_Transform = lCurrentCamera.GetTransform();

        // Work out a nice distance and centre to point the camera at
        Vector3 lSourceToTargetVector = m_Target2.GetMesh().GetPosition() - m_Target1.GetMesh().GetPosition();
        // If both targets share a position (a self-targeted action), a short step along the
        // shooter's facing stands in, as a zero vector would normalise to NaN.
        if (lSourceToTargetVector == Vector3.Zero)
        {
            lSourceToTargetVector = m_Target1.GetMesh().GetTransform().Forward * 0.01f;
        }
        // Vector3 is a struct and Normalize works in place, so only the copy is normalised. The
        // original keeps its length for the distance and the midpoint.
        Vector3 lSourceToTargetVectorNormalised = lSourceToTargetVector;
        lSourceToTargetVectorNormalised.Normalize();
        float lSourceToTargetDistance = lSourceToTargetVector.Length();
        Vector3 lWhereToLookAt = m_Target1.GetMesh().GetPosition() + lSourceToTargetVector * 0.5f;
        Vector3 lSourceToTargetRight = Vector3.Cross(lSourceToTargetVectorNormalised, Vector3.Up);

        // Ensure it doesn't exceed reasonable values too, also ensure it's roughly a nice shape (not too zoomed away)
        float lScale = Math.Max((float)Math.Sqrt(lSourceToTargetDistance * DISTANCE_SCALAR), MIN_DISTANCE);

        // So, desired position depends on angle of fire and distance of fire
        m_DesiredPos = lWhereToLookAt;
        m_DesiredPos += lSourceToTargetRight * (lScale * DISTANCE_SCALAR);
        m_DesiredPos += Vector3.Up * (lScale * HEIGHT_SCALAR);

        // And the orientation depends just on the angle of fire
        float lYaw = -MathUtils.AngleBetweenVectors(lSourceToTargetVector, Vector3.Right, Vector3.Up);
        float lPitch = (float)Math.Sqrt(lScale) * PITCH_DOWN_SCALAR;
        m_DesiredOrientation = Quaternion.CreateFromYawPitchRoll(lYaw, lPitch, 0);

        // Off we go
        m_StartZoom = true;
        // Resetting to None restarts the state machine even if an earlier zoom had already reached
        // Wait.
        m_State = AnimationState.None;

        CameraManager.SetCurrentCamera(this);
    }
    public virtual bool HasFinishedZoom()
    {
        return m_State == AnimationState.Wait;
    }
    public override void Update()
    {
        switch (m_State)
        {
            case AnimationState.None:
                // The start time is taken on the first Update after StartZoom, not in StartZoom
                // itself, so the zoom's duration counts from the frame the animation begins.
                if (m_StartZoom)
                {
                    m_StateChangeTime = Time.GetTime();
                    m_State = AnimationState.ZoomToFramedPosition;
            
                }
                break;
            
            case AnimationState.ZoomToFramedPosition:
                float lTimeDelta = Time.GetTime() - m_StateChangeTime;
                float lTimeNormalized = lTimeDelta / ZOOM_IN_TIME;

                // Cubing the normalised time eases in: halfway through, at 0.25 s, the camera has
                // covered 0.125 of the path. The clamp stops the pose overshooting once the
                // elapsed time passes ZOOM_IN_TIME.
                float lLerpAmount = (float)Math.Pow(lTimeNormalized, 3);
                lLerpAmount = MathHelper.Clamp(lLerpAmount, 0.0f, 1.0f);
                Vector3 lLerpPos = Vector3.Lerp(m_InitialPos, m_DesiredPos, lLerpAmount);
                Quaternion lLerpOrientation = Quaternion.Slerp(m_InitialOrientation, m_DesiredOrientation, lLerpAmount);
            
                m_Transform = Matrix.CreateFromQuaternion(lLerpOrientation);
                m_Transform.Translation = lLerpPos;
            
                // The frame that reaches the end has already applied the clamped amount of 1, so
                // the switch to WaitAfterZoom does not jump the pose.
                if (lTimeNormalized >= 1.0f)
                {
                    m_StateChangeTime = Time.GetTime();
                    m_State = AnimationState.WaitAfterZoom;
                }

                break;
            
            case AnimationState.WaitAfterZoom:
                // Both holding states write the final pose into m_Transform every frame, before
                // base.Update runs.
                m_Transform = Matrix.CreateFromQuaternion(m_DesiredOrientation);
                m_Transform.Translation = m_DesiredPos;

                if (Time.GetTime() > (m_StateChangeTime + WAIT_AFTER_ZOOM_TIME))
                {
                    m_StateChangeTime = Time.GetTime();
                    m_State = AnimationState.Wait;
                }
                break;

            case AnimationState.Wait:
                m_Transform = Matrix.CreateFromQuaternion(m_DesiredOrientation);
                m_Transform.Translation = m_DesiredPos;

                break;
        }

        base.Update();
    }

    private static DebugFloat DISTANCE_SCALAR = new DebugFloat("Camera/CombatCamera/DistanceScalar", 2, 0.0f, 20.0f, 0.05f);
    private static DebugFloat HEIGHT_SCALAR = new DebugFloat("Camera/CombatCamera/HeightScalar", 1, 0.0f, 20.0f, 0.05f);
    private static DebugFloat PITCH_DOWN_SCALAR = new DebugFloat("Camera/CombatCamera/PitchScalar", -0.25f, -20.0f, 20.0f, 0.01f);
    private static DebugFloat MIN_DISTANCE = new DebugFloat("Camera/CombatCamera/MinDistance", 2.0f, 0.0f, 20.0f, 0.05f);

    private enum AnimationState
    {
        None,
        ZoomToFramedPosition,
        WaitAfterZoom,
        Wait
    }

    private AnimationState m_State;
    private bool m_StartZoom;
    private float m_StateChangeTime;
    private Vector3 m_InitialPos;
    private Quaternion m_InitialOrientation;
    private Vector3 m_DesiredPos;
    private Quaternion m_DesiredOrientation;
    private GridCharacter m_Target1;
    private TargetableObject m_Target2;
}
