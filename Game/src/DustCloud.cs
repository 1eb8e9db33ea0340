using Microsoft.Xna.Framework;

public class DustCloud
{
    /// <summary>
    /// Tunable from the debug menu; the numbers are default, minimum, maximum and step.
    /// </summary>
    static DebugFloat s_ParticlesPerSecond = new DebugFloat("Effects/DustParticlesPerSec", 1.5f, 0.0f, 100.0f, 0.01f);
    static DebugFloat s_MaxSpeed = new DebugFloat("Effects/DustMaxSpeed", 0.1f, 0.0f, 100.0f, 0.01f);
    static DebugFloat s_SpawnRadius = new DebugFloat("Effects/DustSpawnRadius", 10.0f, 0.0f, 100.0f, 0.01f);
    static DebugFloat s_Lifetime = new DebugFloat("Effects/DustLifetime", 5.0f, 0.0f, 100.0f, 0.01f);
    static DebugBool s_DebugDraw = new DebugBool("Effects/DustDebugDraw", false);

    Vector3 m_Pos;
    Vector3 m_Velocity;
    float m_BornTime;

    ParticleEmitter m_Emitter;

    public DustCloud()
    {
        m_Pos = Vector3.Zero;
        m_Velocity = Vector3.Zero;
    }

    public void Start(Vector3 pos, Vector3 velocity)
    {
        m_Pos = pos;
        m_Velocity = velocity;

        // Start records the time each cloud begins.
        m_BornTime = Time.GetTime();

        m_Emitter = new ParticleEmitter(GraphicsManager.s_SmokePlumeParticles, s_ParticlesPerSecond, pos);
    }

    public void RandomStart()
    {
        Camera camera = CameraManager.GetCurrentCamera();

        // Respawns at a random offset from the camera and is lifted up to ground level if it
        // spawns below it.
        m_Pos = camera.GetPosition() + MathUtils.GetRandomVector3()*s_SpawnRadius;
        if (m_Pos.Y < 0.0f)
        {
            m_Pos.Y = 0.0f;
        }

        m_Velocity = MathUtils.GetRandomVector3() * s_MaxSpeed;
        // A cloud lifted to the ground drifts up or level, so it does not reach the ground again.
        if (m_Pos.Y == 0.0f && m_Velocity.Y < 0.0f)
        {
            m_Velocity.Y = -m_Velocity.Y;
        }

        // The emitter is made once and only moved on later respawns.
        if (m_Emitter == null)
        {
            m_Emitter = new ParticleEmitter(GraphicsManager.s_SmokePlumeParticles, s_ParticlesPerSecond, m_Pos);
        }
        else
        {
            m_Emitter.SetPos(m_Pos);
        }
    }

    public void Update()
    {
        // Don't need to do this stuff in the headquarters interior
        if(GameModeManager.GetCurrentMode() == GameModeManager.s_HeadQuartersMode &&
           GameModeManager.s_HeadQuartersMode.IsInInterior() )
        {
            return;
        }

        float dt = Time.GetElapsedTime();

        Camera camera = CameraManager.GetCurrentCamera();

        m_Pos += m_Velocity * dt;
        // A cloud that drifts past the spawn radius from the camera or sinks below the ground
        // respawns near the camera, so dust stays around the view.
        if ((camera.GetPosition() - m_Pos).Length() > s_SpawnRadius || m_Pos.Y < 0.0f)
        {
            RandomStart();
        }

        // Needs Start or RandomStart to have run first, or the emitter is null here.
        m_Emitter.Update(m_Pos);
    }

    public void DrawOpaque()
    {
        if (s_DebugDraw)
        {
            Primitives.AddDebugAxes(m_Pos);
        }
    }

    public void DrawTransparent()
    {

    }
}
