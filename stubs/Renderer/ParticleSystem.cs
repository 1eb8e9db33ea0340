// Plain stand-in for the game's missing particle system base, a part of the renderer, which is not
// rebuilt here. Subclasses fill ParticleSettings in InitializeSettings, and the settings keep those
// values; particles added are counted while they live (Duration), and nothing is drawn.
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

public class ParticleSettings
{
    public string TextureName = null;
    public int MaxParticles = 100;
    public TimeSpan Duration = TimeSpan.FromSeconds(1);
    public float DurationRandomness = 0;
    public float EmitterVelocitySensitivity = 1;
    public float MinHorizontalVelocity = 0;
    public float MaxHorizontalVelocity = 0;
    public float MinVerticalVelocity = 0;
    public float MaxVerticalVelocity = 0;
    public Vector3 Gravity = Vector3.Zero;
    public float EndVelocity = 1;
    public Color MinColor = Color.White;
    public Color MaxColor = Color.White;
    public float MinRotateSpeed = 0;
    public float MaxRotateSpeed = 0;
    public float MinStartSize = 100;
    public float MaxStartSize = 100;
    public float MinEndSize = 100;
    public float MaxEndSize = 100;
    public Blend SourceBlend = Blend.SourceAlpha;
    public Blend DestinationBlend = Blend.InverseSourceAlpha;
}

public abstract class ParticleSystem : DrawableGameComponent
{
    private ParticleSettings m_Settings = new ParticleSettings();
    private ContentManager m_Content;
    private Queue<TimeSpan> m_Births = new Queue<TimeSpan>();
    private TimeSpan m_Now;
    private Matrix m_View = Matrix.Identity, m_Projection = Matrix.Identity;

    protected ParticleSystem(Game game, ContentManager content) : base(game)
    {
        m_Content = content;
    }

    protected abstract void InitializeSettings(ParticleSettings settings);

    public ParticleSettings Settings { get { return m_Settings; } }

    /// <summary>Particles alive now.</summary>
    public int ActiveParticles { get { return m_Births.Count; } }

    public override void Initialize()
    {
        InitializeSettings(m_Settings);
        base.Initialize();
    }

    protected override void LoadContent()
    {
        if (m_Settings.TextureName != null) m_Content.Load<Texture2D>(m_Settings.TextureName);
    }

    public override void Update(GameTime gameTime)
    {
        m_Now += gameTime.ElapsedGameTime;
        while (m_Births.Count > 0 && m_Now - m_Births.Peek() > m_Settings.Duration) m_Births.Dequeue();
    }

    public void SetCamera(Matrix view, Matrix projection)
    {
        m_View = view;
        m_Projection = projection;
    }

    /// <summary>
    /// Position and velocity are ignored here: a particle only counts toward ActiveParticles until
    /// Duration has passed, and one added while MaxParticles are alive is dropped. A real particle
    /// system uses both values to place and move the particle it draws.
    /// </summary>
    public void AddParticle(Vector3 position, Vector3 velocity)
    {
        if (m_Births.Count < m_Settings.MaxParticles) m_Births.Enqueue(m_Now);
    }

    public void AddParticles(Vector3 position, Vector3 velocity, int count)
    {
        for (int i = 0; i < count; i++) AddParticle(position, velocity);
    }
}
