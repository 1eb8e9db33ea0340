/*
 * Camera that blends from a start view toward a list of target views in turn, each tween lasting a
 * random time between the min and max tween times. Update advances a 0 to 1 progression by the
 * elapsed time and passes it through MathUtils.GetSmoothedProgression. It then interpolates
 * position linearly and orientation spherically. At the end of a tween it either holds on the last
 * view or takes the current pose as the next start and moves on, wrapping round when looping.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;

public struct TweeningCameraView
{
    public Vector3 m_Position;
    public Quaternion m_Orientation;

    public TweeningCameraView(Vector3 position, Quaternion orientation)
    {
        m_Position = position;
        m_Orientation = orientation;
    }

    /// <summary>
    /// Angles are in degrees and are converted to radians before the quaternion is built.
    /// </summary>
    public TweeningCameraView(float x, float y, float z, float yaw, float pitch, float roll)
    {
        m_Position = new Vector3(x, y, z);
        m_Orientation = Quaternion.CreateFromYawPitchRoll(MathHelper.ToRadians(yaw), MathHelper.ToRadians(pitch), MathHelper.ToRadians(roll));
    }

    public static TweeningCameraView Lerp(TweeningCameraView a, TweeningCameraView b, float progression)
    {
        Vector3 position = Vector3.Lerp(a.m_Position, b.m_Position, progression);
        Quaternion orientation = Quaternion.Slerp(a.m_Orientation, b.m_Orientation, progression);

        return new TweeningCameraView(position, orientation);
    }
}

public class TweeningCamera : Camera
{
    private const float DEFAULT_MIN_TWEEN_TIME = 1;
    private const float DEFAULT_MAX_TWEEN_TIME = 5;

    private List<TweeningCameraView> m_Views;
    private int m_CurrentView;
    private float m_CurrentViewProgression;
    /// <summary>
    /// Progression gained per second, the reciprocal of the tween duration. It is zero after
    /// construction and after ClearViews, so the camera holds at the start view until a tween time
    /// is set.
    /// </summary>
    private float m_CurrentViewProgressionDelta;

    private TweeningCameraView m_StartView;

    private bool m_Loop;

    private float m_MinTweenTime;
    private float m_MaxTweenTime;

    public TweeningCamera()
    {
        m_Views = new List<TweeningCameraView>(20);
        // Update indexes with it whenever the list has entries, so it starts at the first view.
        m_CurrentView = 0;
        m_CurrentViewProgression = 0.0f;
        m_CurrentViewProgressionDelta = 0.0f;
        m_MinTweenTime = DEFAULT_MIN_TWEEN_TIME;
        m_MaxTweenTime = DEFAULT_MAX_TWEEN_TIME;
    }

    public void SetMinMaxTweenTime(float min_time, float max_time)
    {
        m_MinTweenTime = min_time;
        m_MaxTweenTime = max_time;

        // Example: min 1 and max 5 with a random value of 0.5 give 3 seconds, and a delta of about
        // 0.333 per second.
        float time = m_MinTweenTime + (RandomNG.GetFloat() * (m_MaxTweenTime - m_MinTweenTime));
        m_CurrentViewProgressionDelta = 1.0f / time; // Set up the progression speed
    }

    // Sets the time for the next tween. The min and max tween times are NOT applied here.
    public void SetNextTweenTimeOnly(float time)
    {
        m_CurrentViewProgressionDelta = 1.0f / time;
    }

    public void SetLoop(bool loop)
    {
        m_Loop = loop;
    }

    public void ClearViews()
    {
        m_Views.Clear();
        m_CurrentView = 0;
        m_CurrentViewProgression = 0.0f;
        m_CurrentViewProgressionDelta = 0.0f;
    }

    public void AddCameraView(TweeningCameraView view)
    {
        m_Views.Add(view);
    }

    public void AddCameraViews(List<TweeningCameraView> views)
    {
        m_Views.AddRange(views);
    }

    public void SetStartView(TweeningCameraView view)
    {
        // Resets progression so the next Update starts blending from this view toward the current
        // target.
        m_StartView = view;
        m_CurrentViewProgression = 0.0f;
    }

    public void SetStartViewToCurrent()
    {
        m_StartView = new TweeningCameraView(GetPosition(), GetOrientation());
        m_CurrentViewProgression = 0.0f;
    }

    /// <summary>
    /// Replaces every queued view with this one and starts from the camera's present pose; with
    /// looping off, the camera stays on it once it is reached.
    /// </summary>
    public void TweenStraightToView(TweeningCameraView view, float time)
    {
        m_StartView = new TweeningCameraView(GetPosition(), GetOrientation());
        m_Views.Clear();
        m_Views.Add(view);
        m_CurrentView = 0;
        m_CurrentViewProgression = 0.0f;
        m_CurrentViewProgressionDelta = 1.0f / time;
    }

    public override void Update()
    {
        float fTimeSinceLastUpdate = Time.GetElapsedTime();
        if (m_Views.Count > 0)
        {
            m_CurrentViewProgression += m_CurrentViewProgressionDelta * fTimeSinceLastUpdate;
            if (m_CurrentViewProgression >= 1.0f)
            {
                // Without looping, the final view is held by clamping progression at 1.
                if (!m_Loop && m_CurrentView >= m_Views.Count - 1)
                {
                    m_CurrentViewProgression = 1.0f;
                }
                else
                {
                    float time = m_MinTweenTime + (RandomNG.GetFloat() * (m_MaxTweenTime - m_MinTweenTime));
                    m_CurrentViewProgressionDelta = 1.0f / time; // Set up the progression speed

                    // The next tween starts from the pose read back from the camera before this
                    // frame's new pose is set, so it begins from where the previous tween left the
                    // camera.
                    m_StartView = new TweeningCameraView(GetPosition(), GetOrientation());
                    m_CurrentView = (m_CurrentView + 1) % m_Views.Count;
                    m_CurrentViewProgression -= 1.0f;               // Take away 1 to account for overshoot, otherwise our tween will never smoothly stop at the last value
                }
            }

            float fLerpedProgression = MathUtils.GetSmoothedProgression(m_CurrentViewProgression);

            TweeningCameraView m_EndView = m_Views[m_CurrentView];
            TweeningCameraView CurrentView = TweeningCameraView.Lerp(m_StartView, m_EndView, fLerpedProgression);
            SetPosition(CurrentView.m_Position);
            SetOrientation(CurrentView.m_Orientation);
        }

        // Runs even when there are no views, so the base camera still updates from whatever pose
        // it already has.
        base.Update();
    }
}
