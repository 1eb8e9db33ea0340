/*
 * Configures a short grey explosion burst: up to 100 particles using the explosion texture, with
 * wide horizontal speed and little vertical drift, growing from tiny to large and blended
 * additively by source alpha.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

class ExplosionParticleSystem : ParticleSystem
{
    public ExplosionParticleSystem( Game game, ContentManager content )
        : base( game, content )
    {
    }

    protected override void InitializeSettings( ParticleSettings settings )
    {
        settings.TextureName = "Textures\\explosion";

        settings.MaxParticles = 100;

        settings.Duration = TimeSpan.FromSeconds( .6 );
        settings.DurationRandomness = 1;

        settings.MinHorizontalVelocity     = 0.6f;
        settings.MaxHorizontalVelocity     = 1f;

        settings.MinVerticalVelocity = -0.04f;
        settings.MaxVerticalVelocity = 0.04f;

        settings.EndVelocity = 0;

        settings.MinColor = Color.DarkGray;
        settings.MaxColor = Color.Gray;

        settings.MinRotateSpeed = -1;
        settings.MaxRotateSpeed = 1;

        // Start size 0.01 grows to an end size of 0.4 to 0.8, which is 40 to 80 times larger.
        settings.MinStartSize = 0.01f;
        settings.MaxStartSize = 0.01f;

        settings.MinEndSize = 0.4f;
        settings.MaxEndSize = 0.8f;

        settings.SourceBlend = Blend.SourceAlpha;
        // SourceAlpha over One adds each particle's colour, scaled by its alpha, onto what is
        // already drawn.
        settings.DestinationBlend = Blend.One;
    }
}
