using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;


/// <summary>
/// Short-lived, fast-shrinking yellow sparks with additive blending.
/// </summary>
public class SparkParticleSystem : ParticleSystem
{
    public SparkParticleSystem(Game game, ContentManager content)
        : base(game, content)
    { }


    protected override void InitializeSettings(ParticleSettings settings)
    {
        settings.TextureName = "Textures\\MuzzleFlashSide";

        // Capacity caps sparks alive at once; with a 0.5 s life that allows 1200 new sparks a
        // second.
        settings.MaxParticles = 600;

        settings.Duration = TimeSpan.FromSeconds(0.5f);

        settings.MinHorizontalVelocity = -3.5f;
        settings.MaxHorizontalVelocity = 3.5f;

        settings.MinVerticalVelocity = -3.5f;
        settings.MaxVerticalVelocity = 3.5f;

        settings.MinColor = new Color(220, 180, 15, 200);
        // MaxColor alpha is below MinColor, so randomised alpha falls between 128 and 200 as the
        // colours are blended.
        settings.MaxColor = new Color(255, 200, 15, 128);

        // Weak gravity lets sparks droop slightly over their half-second life.
        settings.Gravity = new Vector3(0, -0.298f, 0);

        // Near-zero EndVelocity makes sparks nearly stop by the end of their life.
        settings.EndVelocity = 0.0075f;

        settings.MinRotateSpeed = -1.0f;
        settings.MaxRotateSpeed = 1.0f;

        settings.MinStartSize = 0.06f;
        settings.MaxStartSize = 0.1f;

        settings.MinEndSize = 0.20f;
        settings.MaxEndSize = 0.45f;
        // Use particle blend modes. Additive blending is very good at making
        // things glow. Since sparks are bright and fairly large, glowing effect
        // works really well with them, so we use additive blending here

        settings.SourceBlend = Blend.SourceAlpha;
        settings.DestinationBlend = Blend.One;
    }
}
