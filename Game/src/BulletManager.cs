/*
 * Runs every shot as static shared state, and Init must be called first to create the bullet pool,
 * the active list and the two muzzle-flash quads. FireBullet handles one shot. It aims a crossed
 * pair of flash quads along the shot, picks the sound, trail colour, particle counts and vibration
 * from the weapon type or the shooter's model name, moves a pooled Bullet into the active list,
 * and adds camera shake. Each frame Update advances active bullets and returns expired ones to the
 * pool. DrawOpaque and DrawTransparent render them, and DrawTransparent also fades the single
 * shared muzzle flash.
 */
using SwampLib;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using System;
using System.Collections.Generic;

public class BulletManager
{
	/// <summary>
	/// Bullets move between this pool and s_ActiveBullets: taken in FireBullet, handed back in
	/// Update once older than s_BulletLifetime.
	/// </summary>
	private static Pool<Bullet> s_BulletPool = null;
	private static List<Bullet> s_ActiveBullets = null;

	private static DebugFloat s_MuzzleFlashWidth = new DebugFloat( "Bullets/MuzzleFlashWidth", 0.45f, 0.0f, 10.0f, 0.01f );
	private static DebugFloat s_MuzzleFlashLength = new DebugFloat( "Bullets/MuzzleFlashLength", 0.9f, 0.0f, 10.0f, 0.01f );
	private static DebugFloat s_MuzzleFlashAlphaScale = new DebugFloat( "Bullets/MuzzleFlashAlphaScale", 0.8f, 0.0f, 1.0f, 0.01f );
	/// <summary>
	/// Used in Update as a fixed distance added per call, not scaled by elapsed time.
	/// </summary>
	private static DebugFloat s_BulletSpeed = new DebugFloat( "Bullets/Speed", 1f, 0.0f, 1000.0f, 0.01f );
	private static DebugFloat s_BulletLifetime = new DebugFloat( "Bullets/Lifetime", 6.0f, 0.0f, 1000.0f, 0.01f );

	public static DebugFloat s_MaxShakeOffset = new DebugFloat( "Bullets/MaxShakeOffset", 0.03f, 0.0f, 3.0f, 0.002f );

	private static Texture2D s_MuzzleFlashTexture;
	private static Quad s_MuzzleFlashHorizontal;
	private static Quad s_MuzzleFlashVertical;
	/// <summary>
	/// One flash is shared by all shots: each FireBullet resets this to 1 and moves both quads, so
	/// a new shot restarts the fade at the new muzzle.
	/// </summary>
	private static float s_MuzzleFlashAlpha;

	private static ContentManager s_ContentManager;

	private BulletManager()
	{
	}

	public static void FireBullet( GridCharacter character, float bullet_scale, Vector3 start, Vector3 end, Weapon.Type weapon_type, float? override_trail_segment_length )
	{
		s_MuzzleFlashAlpha = 1.0f;

		Vector3 dir = Vector3.Normalize( end - start );
		// Horizontal perpendicular to the shot; the two quads, one in the Up plane and one in this
		// side plane, cross along dir. A vertical shot would make this cross product zero.
		Vector3 side = Vector3.Normalize( Vector3.Cross( dir, Vector3.Up ) );
		// Centre sits half the flash length ahead, so the quad starts at the muzzle; with length
		// 0.9 it is 0.45 along dir.
		Vector3 center = start + dir * s_MuzzleFlashLength * 0.5f;
		s_MuzzleFlashVertical.MoveTo( center, Vector3.Up, dir, s_MuzzleFlashWidth, s_MuzzleFlashLength );
		s_MuzzleFlashHorizontal.MoveTo( center, side, dir, s_MuzzleFlashWidth, s_MuzzleFlashLength );

		// These defaults apply to handguns and to any unknown-type shooter whose model name
		// matches none of the cases below.
		Color bullet_col = new Color( (byte) 250, (byte) 250, (byte) 250, (byte) 255 );
		string sound_path = "Gunshot_Handgun";
		int burst_count = 40;
		int smoke_count = 40;
		int spark_count = 0;
		float vibration = 0.7f;
		float vibration_t = 0.5f;

		Vector3 vel = dir * s_BulletSpeed;

		// For Unknown weapons the look comes from a case-sensitive substring test on the first
		// model name, so m_ModelNames must have at least one entry.
		if ( weapon_type == Weapon.Type.Unknown )
		{
			if ( character.m_ModelNames[ 0 ].Contains( "EliteTrooper" ) )
			{
				sound_path = "Gunshot_Silenced";
				bullet_col = new Color( (byte) 150, (byte) 200, (byte) 200, (byte) 255 );	 
			}
			else if ( character.m_ModelNames[ 0 ].Contains( "RobotWarrior" ) )
			{
				sound_path = "Gunshot_Silenced";
				bullet_col = new Color( (byte) 50, (byte) 50, (byte) 90, (byte) 255 );	 
				vibration = 0.9f;
				vibration_t = 0.0f;
			}
			else if ( character.m_ModelNames[ 0 ].Contains( "mechwarrior" ) )
			{
				sound_path = "Gunshot_Laser";
				bullet_col = new Color( (byte) 250, (byte) 50, (byte) 0, (byte) 255 );
				smoke_count = 0;
				burst_count = 10;
				spark_count = 60;
				vibration = 0.3f;
				vibration_t = 1.0f;
			}
		}
		else if ( weapon_type == Weapon.Type.SniperRifle )	
		{
			sound_path = "Gunshot_Rifle";
			vibration = 0.5f;
			vibration_t = 0.8f;
		}
		else
			sound_path = "Gunshot_Handgun";

		AudioManager.PlaySoundEffect( sound_path, start, vel );

		Bullet bullet = s_BulletPool.Get().Item;
		// Start places the mesh and trail at the muzzle before the bullet joins the list that
		// Update and the draw calls walk.
		bullet.Start( bullet_scale, start, end, bullet_col, override_trail_segment_length );
		s_ActiveBullets.Add( bullet );

		Vector3 b_dir = end - start;
		b_dir.Normalize ();
		// Particles are emitted along the shot; a count of zero, as sparks by default or smoke for
		// the laser case, adds none.
		GraphicsManager.s_ExplosionParticles.AddParticles (start, b_dir, burst_count);
		GraphicsManager.s_ExplosionSmokeParticles.AddParticles( start, b_dir, smoke_count );
		GraphicsManager.s_SparkParticles.AddParticles( start, b_dir, spark_count );

		// Only shots by the player's side vibrate the controller.
		if ( character.GetAlliance() == Alliance.Player )
		{
			VibrationManager.AddSource( 0.15f, vibration, vibration_t );
		}

		// Shake rotates about a random unit axis by a random angle bounded through
		// s_MaxShakeOffset.
		Quaternion q = Quaternion.CreateFromAxisAngle( MathUtils.GetRandomVector3(), RandomNG.GetFloat( s_MaxShakeOffset ) );
		CameraManager.GetCurrentCamera().AddShake( q );
	}

	public static void Init( ContentManager content )
	{
		s_ContentManager = content;

		// Set before the pool is built, because Bullet's constructor loads its mesh through this
		// static.
		Bullet.s_ContentManager = content;

		s_BulletPool = new Pool<Bullet>( 50 );
		s_ActiveBullets = new List<Bullet>( 50 );

		s_MuzzleFlashTexture = content.Load<Texture2D>( "Textures\\MuzzleFlashSide" );
		// Quads start at the origin with unit size; FireBullet's MoveTo gives them their real
		// place and size on each shot.
		s_MuzzleFlashHorizontal = new Quad( content, Vector3.Zero, Vector3.Forward, Vector3.Up, 1.0f, 1.0f );
		s_MuzzleFlashVertical = new Quad( content, Vector3.Zero, Vector3.Forward, Vector3.Up, 1.0f, 1.0f );

		s_MuzzleFlashHorizontal.SetAdditive( true );
		s_MuzzleFlashVertical.SetAdditive( true );

		// Zero keeps the flash from drawing until the first shot.
		s_MuzzleFlashAlpha = 0.0f;
	}

	public static void Update()
	{
		float elapsed = Time.GetElapsedTime();

		// The index only advances when nothing was removed, because RemoveAt shifts the next
		// bullet into slot i.
		for ( int i=0; i<s_ActiveBullets.Count; )
		{
			Bullet bullet = s_ActiveBullets[ i ];

			float t = Time.GetTime() - bullet.m_BirthTime;

			if ( t > s_BulletLifetime )
			{
				// End runs before the bullet goes back to the pool, so its trail returns to the
				// trail pool and the mesh is hidden.
				bullet.End();
				s_BulletPool.Return( bullet );
				s_ActiveBullets.RemoveAt( i );
			}
			else
			{
				// Direction is rebuilt from the fixed start and target, so the bullet flies
				// straight on past the target until its lifetime ends.
				Vector3 d = Vector3.Normalize( bullet.m_TargetPos - bullet.m_StartPos );
				Vector3 p = bullet.m_Mesh.GetPosition() + d * s_BulletSpeed;
				
				bullet.m_Mesh.SetPosition( p );
				bullet.m_TrailEffect.Update( elapsed, p );

				i++;
			}
		}
	}

	public static void DrawOpaque()
	{
		foreach ( Bullet bullet in s_ActiveBullets )
		{
			bullet.m_Mesh.DrawOpaque();
		}
	}

	public static void DrawTransparent()
	{
		Camera camera = CameraManager.GetCurrentCamera();

		foreach ( Bullet bullet in s_ActiveBullets )
		{
			bullet.m_Mesh.DrawTransparent();
			bullet.m_TrailEffect.DrawTransparent();
		}

		// The fade is per draw call: alpha goes 1, 0.8, 0.64… with scale 0.8, and 0.8^31 is below
		// 0.001, so the flash draws 31 times after a shot.
		if ( s_MuzzleFlashAlpha > 0.001f )
		{
			s_MuzzleFlashVertical.SetAlpha( s_MuzzleFlashAlpha );
			s_MuzzleFlashHorizontal.SetAlpha( s_MuzzleFlashAlpha );
			s_MuzzleFlashVertical.Draw( s_MuzzleFlashTexture );
			s_MuzzleFlashHorizontal.Draw( s_MuzzleFlashTexture );

			s_MuzzleFlashAlpha *= s_MuzzleFlashAlphaScale;
		}
	}
}
