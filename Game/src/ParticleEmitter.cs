using Microsoft.Xna.Framework;

/// <summary>
/// Emits particles at a fixed rate along the path between updates. Leftover time carries over to
/// the next frame, so the rate does not depend on frame time.
/// </summary>
public class ParticleEmitter
{
    ParticleSystem particleSystem;
    float timeBetweenParticles;
    Vector3 previousPosition;

    float timeLeftOver;

    public ParticleEmitter( ParticleSystem particleSystem, float particlesPerSecond, Vector3 initialPosition )
    {
        this.particleSystem = particleSystem;

        // At 20 particles per second this is 0.05 seconds. A rate of zero gives an infinite
        // interval, so nothing is emitted.
        this.timeBetweenParticles = 1.0f / particlesPerSecond;

        previousPosition = initialPosition;
    }

    public void SetEmissionRate( float particles_per_second )
    {
        this.timeBetweenParticles = 1.0f / particles_per_second;
    }

    public void SetPos( Vector3 pos )
    {
        // Moves the emitter without emitting along the path, so a jump does not leave a trail.
        previousPosition = pos;
    }

    public void Update( Vector3 newPosition )
    {
        // Work out how much time has passed since the previous update.
        float elapsedTime = Time.GetElapsedTime();

        // A zero elapsed time would divide by zero in the velocity calculation. Only the position
        // is updated in that case.
        if ( elapsedTime > 0 )
        {
            Vector3 velocity = ( newPosition - previousPosition ) / elapsedTime;

            float timeToSpend = timeLeftOver + elapsedTime;
            float currentTime = -timeLeftOver;   // If we had any time left over that we didn't spend emitting 
                                                 // particles, then add that extra time to the current frame's emission.

            while ( timeToSpend > timeBetweenParticles )
            {
                currentTime += timeBetweenParticles;
                timeToSpend -= timeBetweenParticles;

                // This is the fraction of the frame for each particle. With 0.02 left over, a 0.05
                // interval and a 0.1 second frame, particles land at 0.3 and 0.8 of the way along.
                float mu = currentTime / elapsedTime;

                Vector3 pos = Vector3.Lerp( previousPosition, newPosition, mu );

                particleSystem.AddParticle( pos, velocity );
            }

            timeLeftOver = timeToSpend;
        }

        previousPosition = newPosition;
    }
}
