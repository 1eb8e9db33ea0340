/*
 * Fills in the settings for a small explosion smoke effect through the InitializeSettings
 * override, while the constructor only passes its arguments to ParticleSystem.
 * GraphicsManager.Create builds one instance at draw order 101, and GraphicsManager.Update passes
 * it the camera each frame.
 */
using System;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

using SwampLib;

/// <summary>
/// Custom particle system for creating an explosion-colored smoke.
/// </summary>
class ExplosionSmokeParticleSystem : ParticleSystem
{
    public ExplosionSmokeParticleSystem(Game game, ContentManager content)
        : base(game, content)
    { }
    
    protected override void InitializeSettings(ParticleSettings settings)
    {
        settings.TextureName = "Textures\\smoke";
        settings.MaxParticles = 200;
        settings.Duration = TimeSpan.FromSeconds(3);
        settings.MinHorizontalVelocity = 0.0f;
        settings.MaxHorizontalVelocity = 0.05f;
        settings.MinVerticalVelocity = -0.1f;
        settings.MaxVerticalVelocity = 0.4f;
        settings.Gravity = new Vector3(0.0f, -0.2f, 0.0f);
        settings.EndVelocity = 0.0f;
        settings.MinColor = Color.LightGray;
        settings.MaxColor = Color.White;
        settings.MinRotateSpeed = -2.0f;
        settings.MaxRotateSpeed = 2.0f;
        // A particle starts between 0.01 and 0.03 and ends between 0.3 and 0.6, so from start to
        // end it grows by 10 times (0.03 to 0.3) up to 60 times (0.01 to 0.6).
        settings.MinStartSize = 0.01f;
        settings.MaxStartSize = 0.03f;
        settings.MinEndSize = 0.3f;
        settings.MaxEndSize = 0.6f;
    }
}
