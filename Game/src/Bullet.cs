/*
 * Gives one shot its visible parts: a mesh loaded at construction and a trail effect borrowed from
 * SFXManager's trail pool on each Start. BulletManager keeps Bullet objects in its own pool, calls
 * Start when a shot is fired, moves the mesh and feeds its position to the trail each frame, and
 * calls End before returning the bullet. Start must come before any frame update, because
 * m_TrailEffect is only assigned there.
 */
using SwampLib;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

public class Bullet
{
	/// <summary>
	/// Must be set before any Bullet is constructed, since the constructor loads its mesh through
	/// it; BulletManager.Init assigns it.
	/// </summary>
	public static ContentManager s_ContentManager = null;

	private static DebugFloat s_TrailSegmentLength = new DebugFloat( "Bullets/BTrailSegmentLength", 1.0f, 0.0f, 1000.0f, 0.01f );
	private static DebugFloat s_TrailStartingAlpha = new DebugFloat( "Bullets/BTrailStartingAlpha", 0.2f, 0.0f, 1.0f, 0.001f );
	private static DebugFloat s_TrailLifetime = new DebugFloat( "Bullets/BTrailLifetime", 4.0f, 0.0f, 10.0f, 0.01f );
	private static DebugFloat s_TrailStartingThickness = new DebugFloat( "Bullets/BTrailStartingThickness", 0.03f, 0.0f, 10.0f, 0.001f );
	private static DebugFloat s_TrailThicknessAdd = new DebugFloat( "Bullets/BTrailThicknessAdd", 0.02f, 0.0f, 10.0f, 0.001f );
	private static DebugFloat s_TrailThicknessMax = new DebugFloat( "Bullets/BTrailThicknessMax", 0.50f, 0.0f, 10.0f, 0.01f );

	public Vector3 m_StartPos;
	public Vector3 m_TargetPos;
	/// <summary>
	/// Game time from Time.GetTime at Start; BulletManager.Update subtracts it from the current
	/// time to decide when the bullet expires.
	/// </summary>
	public float m_BirthTime;

	public Mesh m_Mesh;

	public TrailEffect m_TrailEffect;

	public Bullet()
	{
		m_Mesh = new Mesh( 1.0f );
		m_Mesh.Load( s_ContentManager, "Weapons\\bullet" );
		// Pooled bullets stay hidden until Start, so an idle one draws nothing.
		m_Mesh.Visible = false;
	}

	public void Start( float bullet_scale, Vector3 start_pos, Vector3 target_pos, Color trail_colour, float? override_trail_length )
	{
		Vector3 dir = Vector3.Normalize( target_pos - start_pos );

		m_Mesh.SetScale( bullet_scale );
		m_Mesh.SetTransform( Matrix.Identity );
		m_Mesh.Visible = true;
		// Yaw only, turning the mesh's forward axis toward the target around Up.
		m_Mesh.SetRotationY( MathUtils.AngleBetweenVectors( Vector3.Forward, dir, Vector3.Up ) );
		m_Mesh.SetPosition( start_pos );
		m_StartPos = start_pos;
		m_TargetPos = target_pos;
		m_BirthTime = Time.GetTime();

		float seg_len = s_TrailSegmentLength;
		// A caller-supplied length replaces the tuned trail segment length for this shot only.
		if ( override_trail_length.HasValue )
			seg_len = override_trail_length.Value;

		m_TrailEffect = SFXManager.s_TrailEffectPool.Get().Item;
		m_TrailEffect.Start( start_pos, seg_len, s_TrailStartingAlpha, s_TrailLifetime, s_TrailStartingThickness, s_TrailThicknessAdd, s_TrailThicknessMax, trail_colour );
	}

	public void End()
	{
		// A bullet that was never started has no trail, so End does nothing for it.
		if ( m_TrailEffect != null )
		{
			m_Mesh.Visible = false;
			m_TrailEffect.ReturnNodes();
			SFXManager.s_TrailEffectPool.Return( m_TrailEffect );
		}
	}
}
