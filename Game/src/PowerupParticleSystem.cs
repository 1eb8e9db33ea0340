/*
 * Configures a particle system of up to 1000 greenish, semi-transparent splat-textured particles
 * that live for two seconds. They drift mostly sideways, spin, and grow from tiny to much larger
 * sizes, and they blend additively.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Content;

class PowerupParticleSystem : ParticleSystem
{
	public PowerupParticleSystem(Game game, ContentManager content)
		: base(game, content)
	{
	}

	protected override void InitializeSettings(ParticleSettings settings)
	{
		settings.TextureName = @"Textures\splat";

		settings.MaxParticles = 1000;

		settings.Duration = TimeSpan.FromSeconds(2);

		settings.MinHorizontalVelocity = -0.75f;
		settings.MaxHorizontalVelocity = 0.75f;

		settings.MinVerticalVelocity = -0.1f;
		settings.MaxVerticalVelocity = 0.1f;

		// Gravity points up the Y axis, so particles rise over their lifetime rather than fall.
		settings.Gravity = new Vector3(0.0f, 1.0f, 0.0f);

		settings.MinColor = new Color(50, 75, 50, 200);
		settings.MaxColor = new Color(100, 150, 100, 200);

		settings.EndVelocity = 0.0075f;

		settings.MinRotateSpeed = -1f;
		settings.MaxRotateSpeed = 1f;

		settings.MinStartSize = 0.01f;
		settings.MaxStartSize = 0.02f;

		settings.MinEndSize = 0.2f;
		settings.MaxEndSize = 0.5f;

		// Use an additive blend mode, so that particle colors will be added
		// together where the overlap, producing a glowing effect.
		settings.SourceBlend = Blend.SourceAlpha;
		settings.DestinationBlend = Blend.One;
	}
}
