/*
 * Makes a fire effect by subclassing ParticleSystem and filling in its settings in the
 * InitializeSettings override. Updating and drawing the particles is left to the base class.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

class FireParticleSystem : ParticleSystem
{
    public FireParticleSystem(Game game, ContentManager content)
        : base(game, content)
    {
    }


    protected override void InitializeSettings(ParticleSettings settings)
    {
        settings.TextureName = "Textures\\fire";

        settings.MaxParticles = 2400;

        settings.Duration = TimeSpan.FromSeconds(2);

        settings.DurationRandomness = 1;

        settings.MinHorizontalVelocity = 0;
        settings.MaxHorizontalVelocity = 15;

        settings.MinVerticalVelocity = -10;
        settings.MaxVerticalVelocity = 10;

        // Set gravity upside down, so the flames will 'fall' upward.
        settings.Gravity = new Vector3(0, 15, 0);

        // Alpha of 10 to 40 out of 255 keeps each sprite faint, so many overlapping particles are
        // needed before the colour saturates.
        settings.MinColor = new Color(255, 255, 255, 10);
        settings.MaxColor = new Color(255, 255, 255, 40);

        settings.MinStartSize = 5;
        settings.MaxStartSize = 10;

        settings.MinEndSize = 10;
        settings.MaxEndSize = 40;

        // Use additive blending.
        settings.SourceBlend = Blend.SourceAlpha;

        // With a destination factor of One, the source colour times its alpha is added to what is
        // already drawn, so overlapping flames brighten instead of covering each other.
        settings.DestinationBlend = Blend.One;
    }
}
