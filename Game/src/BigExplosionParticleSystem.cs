/*
 * Supplies the settings for a big explosion effect through the ParticleSystem base's settings
 * hook; the constructor only forwards the game and content manager to the base.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

class BigExplosionParticleSystem : ParticleSystem
{
    public BigExplosionParticleSystem(Game game, ContentManager content): base(game, content)
    {
    }

    protected override void InitializeSettings(ParticleSettings settings)
    {
	    settings.TextureName = "Textures\\explosion";
	    settings.MaxParticles = 400;
        settings.Duration = TimeSpan.FromSeconds(2);
        settings.DurationRandomness = 1.0f;
	    settings.MinHorizontalVelocity = 0.5f;
	    settings.MaxHorizontalVelocity = 1.5f;
	    settings.MinVerticalVelocity = -0.75f;
	    settings.MaxVerticalVelocity = 1.0f;
	    settings.EndVelocity = 0;
        settings.MinColor = Color.DarkGray;
        settings.MaxColor = Color.Gray;
	    settings.MinRotateSpeed = -1.0f;
	    settings.MaxRotateSpeed = 1.0f;
	    // Both start-size bounds are equal, so every particle starts at 1.25; any variety in size
	    // comes from the end-size range of 12.5 to 25.
	    settings.MinStartSize = 1.25f;
	    settings.MaxStartSize = 1.25f;
	    settings.MinEndSize = 12.5f;
	    settings.MaxEndSize = 25.0f;
	    // SourceAlpha with One is additive blending: each particle adds its alpha-scaled colour
	    // onto what is already drawn behind it.
	    settings.SourceBlend = Blend.SourceAlpha;
	    settings.DestinationBlend = Blend.One;
    }
}
