/*
 * Supplies the settings for a long-lived smoke plume through the ParticleSystem base's settings
 * hook; the constructor only forwards its arguments.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

class SmokePlumeParticleSystem : ParticleSystem
{
    public SmokePlumeParticleSystem(Game game, ContentManager content)
        : base(game, content)
    {
    }

    protected override void InitializeSettings(ParticleSettings settings)
    {
        settings.TextureName = "Textures\\smoke";

        settings.MaxParticles = 2500;

        settings.Duration = TimeSpan.FromSeconds(10);

        settings.MinHorizontalVelocity = 0;
        settings.MaxHorizontalVelocity = 0.25f;

        settings.MinVerticalVelocity = 0.25f;
        settings.MaxVerticalVelocity = 0.75f;

        // The gravity vector has a negative X as well as a negative Y component, so it pulls
        // particles sideways toward -X as well as down.
        settings.Gravity = new Vector3(-0.05f, -0.1f, 0);

        // Colours are given as byte RGBA components, both with partial alpha (200 and 240 of 255).
        settings.MinColor = new Color(200, 160, 180, 200);
        settings.MaxColor = new Color(220, 200, 200, 240); 

        settings.EndVelocity = 0.0075f;

        settings.MinRotateSpeed = -1;
        settings.MaxRotateSpeed = 1;

        settings.MinStartSize = 0.25f;
        settings.MaxStartSize = 0.75f;

        settings.MinEndSize = 2.5f;
        settings.MaxEndSize = 10.0f;
    }
}
