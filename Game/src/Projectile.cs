/*
 * Simulates one short-lived projectile that arcs under gravity and then explodes. Start must be
 * called before Update, because it sets the particle systems, the trail emitter and the starting
 * state. Update advances the projectile by one frame. Once its age passes 0.5 seconds, it spawns
 * explosion and smoke particles, plays a sound and returns false so the caller can discard it.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;




public class Projectile
{
    private const float trailParticlesPerSecond = 200;
    private const int numExplosionParticles = 30;
    private const int numExplosionSmokeParticles = 50;
    private const float projectileLifespan = 0.5f;
    private const float sidewaysVelocityRange = 4f;
    private const float verticalVelocityRange = 3f;
    private const float gravity = 4f;

    private ParticleSystem m_ExplosionParticles;
    private ParticleSystem m_ExplosionSmokeParticles;
    private ParticleEmitter m_TrailEmitter;

    private Vector3 m_Position;
    private Vector3 m_Velocity;
    private float m_Age;

    public Projectile()
    {
    }

    public void Start(Vector3 position, Vector3 velocity)
    {
        m_ExplosionParticles = GraphicsManager.s_BigExplosionParticles;
        m_ExplosionSmokeParticles = GraphicsManager.s_BigExplosionSmokeParticles;
        m_Position = position;
        // A random spread is added to the caller's velocity. For example, a draw of 0.2 gives X =
        // (0.2 - 0.5) * 4 = -1.2, and a draw of 0.2 for Y gives (0.2 + 0.5) * 3 = 2.1.
        m_Velocity.X = (RandomNG.GetFloat() - 0.5f) * sidewaysVelocityRange;
        m_Velocity.Y = (RandomNG.GetFloat() + 0.5f) * verticalVelocityRange;
        m_Velocity.Z = (RandomNG.GetFloat() - 0.5f) * sidewaysVelocityRange;
        m_Velocity += velocity;
        m_Age = 0.0f;
        m_TrailEmitter = new ParticleEmitter(GraphicsManager.s_ProjectileTrailParticles, trailParticlesPerSecond, m_Position);
    }

    public bool Update()
    {
        float elapsedTime = Time.GetElapsedTime();

        // Position moves using the old velocity before gravity lowers Y. For example, 4 * 0.1 s
        // reduces Y velocity by 0.4.
        m_Position += m_Velocity * elapsedTime;
        m_Velocity.Y -= (elapsedTime * gravity);

        m_Age += elapsedTime;
        m_TrailEmitter.Update(m_Position);

        // The burst uses the last position and velocity, so the explosion particles carry the
        // projectile's momentum.
        if (m_Age > projectileLifespan)
        {
            for (int i = 0; i < numExplosionParticles; ++i)
            {
                m_ExplosionParticles.AddParticle(m_Position, m_Velocity);
            }

            for (int i = 0; i < numExplosionSmokeParticles; ++i)
            {
                m_ExplosionSmokeParticles.AddParticle(m_Position, m_Velocity);
            }

            AudioManager.PlaySoundEffect("Explosion", m_Position, m_Velocity);
            return false;
        }

        return true;
    }
}
