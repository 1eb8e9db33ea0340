/*
 * Supplies the settings for a smoke-trail particle system, leaving all behaviour to the
 * ParticleSystem base, which this class only configures.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;


namespace ParticleSystemTest
{
    /// <summary>
    /// Custom particle system for the smoke trail left behind by projectiles.
    /// </summary>
    class ProjectileTrailParticleSystem : ParticleSystem
    {
        public ProjectileTrailParticleSystem(Game game, Microsoft.Xna.Framework.Content.ContentManager content)
            : base(game, content)
        {
        }


        protected override void InitializeSettings(ParticleSettings settings)
        {
            settings.TextureName = "Textures\\smoke";

            settings.MaxParticles = 4000;

            // Particles last 10 seconds, and the randomness setting varies that lifetime.
            settings.Duration = TimeSpan.FromSeconds(10);

            settings.DurationRandomness = 5;

            settings.EmitterVelocitySensitivity = 0.1f;

            settings.MinHorizontalVelocity = 0;
            settings.MaxHorizontalVelocity = 0.1f;

            // Small drift velocities keep the smoke close to where it was emitted.
            settings.MinVerticalVelocity = -0.1f;
            settings.MaxVerticalVelocity = 0.1f;

            settings.MinColor = new Color(200, 200, 200, 200);
            settings.MaxColor = new Color(255, 255, 255, 240);

            settings.MinRotateSpeed = -4;
            settings.MaxRotateSpeed = 4;

            settings.MinStartSize = 0.4f;
            settings.MaxStartSize = 0.8f;

            // End sizes of 1 to 3, against start sizes of 0.4 to 0.8, make each puff larger by the
            // end of its life.
            settings.MinEndSize = 1f;
            settings.MaxEndSize = 3;
        }
    }
}
