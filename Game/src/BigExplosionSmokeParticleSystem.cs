/*
 * Fills in the settings for a large, longer-lived smoke effect through the InitializeSettings
 * override, while the constructor only passes its arguments to ParticleSystem.
 * GraphicsManager.Create builds one instance at draw order 102, and GraphicsManager.Update passes
 * it the camera view and projection each frame.
 */
using System;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

using SwampLib;

/// <summary>
/// Custom particle system for creating an explosion-colored smoke.
/// </summary>
class BigExplosionSmokeParticleSystem : ParticleSystem
{
    public BigExplosionSmokeParticleSystem(Game game, ContentManager content)
        : base(game, content)
    { }
    
    protected override void InitializeSettings(ParticleSettings settings)
    {
        settings.TextureName = "Textures\\smoke";
        settings.MaxParticles = 800;
        settings.Duration = TimeSpan.FromSeconds(4);
        settings.MinHorizontalVelocity = 0.0f;
        settings.MaxHorizontalVelocity = 2.5f;
        settings.MinVerticalVelocity = -1.0f;
        settings.MaxVerticalVelocity = 2.0f;
        settings.Gravity = new Vector3(0.0f, -5.0f, 0.0f);
        settings.EndVelocity = 0.0f;
        settings.MinColor = Color.LightGray;
        settings.MaxColor = Color.White;
        settings.MinRotateSpeed = -2.0f;
        settings.MaxRotateSpeed = 2.0f;
        settings.MinStartSize = 1.25f;
        // Min and max start sizes match, so every particle starts at 1.25 and ends between 12.5
        // and 50, which is 10 to 40 times larger.
        settings.MaxStartSize = 1.25f;
        settings.MinEndSize = 12.5f;
        settings.MaxEndSize = 50.0f;
    }
}
