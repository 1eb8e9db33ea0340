/*
 * Sets up a particle system for short-lived red blood splats. InitializeSettings fills the base
 * class's ParticleSettings with a texture, a cap of 600 particles and a 0.75 second lifetime. It
 * also sets symmetric random velocity and spin ranges, a translucent red colour range, slight
 * downward gravity, and sizes that grow from tiny to much larger over each particle's life.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;


public class BloodSplurtParticleSystem : ParticleSystem
{
    public BloodSplurtParticleSystem(Game game, ContentManager content)
        : base(game, content)
    {
    }


    protected override void InitializeSettings(ParticleSettings settings)
    {
        settings.TextureName = @"Textures\splat3"; 

        settings.MaxParticles = 600;

        settings.Duration = TimeSpan.FromSeconds(.75f);

        settings.MinHorizontalVelocity = -2.5f;
        settings.MaxHorizontalVelocity = 2.5f;

        settings.MinVerticalVelocity = -2.5f;
        settings.MaxVerticalVelocity = 2.5f;


        settings.MinColor = new Color(200, 10, 10,150);
        settings.MaxColor = new Color(255, 5, 5,100);


        // Set gravity which will affect the particles.
        settings.Gravity = new Vector3(0, -0.298f, 0);

        settings.MinRotateSpeed = -1.0f;
        settings.MaxRotateSpeed = 1.0f;

        settings.MinStartSize = 0.01f;
        settings.MaxStartSize = 0.02f;

        settings.MinEndSize = 0.15f;
        settings.MaxEndSize = 0.4f;
    }
}
