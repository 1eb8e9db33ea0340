/*
 * Shows a texture at a 3D point as a screen-space icon that fades in, stays for a while, then
 * fades out and dies. Set places it and leaves it in the None state, which IsDead already reports
 * as dead, so TransIn must follow to show it. Update steps the opacity through TransIn, Idle and
 * TransOut using the three tunable durations. Draw projects the position through the current
 * camera and draws the icon centred there at that opacity.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

public class Gui3DElementIcon : Gui3DElement
{
	/// <summary>
	/// Phase lengths in seconds, read on every Update, so a change also affects icons that are
	/// already animating.
	/// </summary>
	public static DebugFloat s_Icon3DTransInTime      = new DebugFloat("Gui3D/IconTransInTime",  0.1f, 0.0f, 10.0f, 0.01f);
	public static DebugFloat s_Icon3DIdleTime         = new DebugFloat("Gui3D/IconIdleTime",     0.2f, 0.0f, 10.0f, 0.01f);
	public static DebugFloat s_Icon3DTransOutTime     = new DebugFloat("Gui3D/IconTransOutTime", 0.5f, 0.0f, 10.0f, 0.01f);
	
	enum AnimationState
	{
		None,
		TransIn,
		Idle,
		TransOut
	};
	
	private AnimationState m_State;
	private float 		   m_StateStartTime;
	
	private Texture2D   m_Icon;
	
	public Gui3DElementIcon()
		: base()
	{
		m_State          = AnimationState.None;
		m_StateStartTime = 0.0f;
		
		m_Icon = null;
	}
	
	public void Set(Vector3 position, Vector3 velocity, Texture2D icon)
	{
		m_Position = position;
		m_Velocity = velocity;
		
		m_State 		 = AnimationState.None;
		m_StateStartTime = Time.GetTime();
		
		m_Icon = icon;
	}
	
	public virtual void TransIn()
	{
		m_State          = AnimationState.TransIn;
		m_StateStartTime = Time.GetTime();
	}
	
	public override bool Update()
	{
		float time = Time.GetTime();
		
		base.Update();
		
		switch(m_State)
		{
		case AnimationState.None:
		{
			break;
		}
		case AnimationState.TransIn:
		{
			// Fraction of the fade-in done: 0.05 s into a 0.1 s fade gives opacity 0.5, and
			// clamping holds a late frame at 1.
			float ratio = (time - m_StateStartTime) / s_Icon3DTransInTime;
			ratio = MathHelper.Clamp(ratio, 0.0f, 1.0f);
			
			m_Opacity = ratio;
			if(ratio >= 1.0f)
			{
				m_State = AnimationState.Idle;
				m_StateStartTime = time;
			}
			break;
		}
		case AnimationState.Idle:
		{
			m_Opacity = 1.0f;
			float time_running = time - m_StateStartTime;
			if(time_running > s_Icon3DIdleTime)
			{
				m_State = AnimationState.TransOut;
				m_StateStartTime = time;
			}
			break;
		}
		case AnimationState.TransOut:
		{
			float ratio = (time - m_StateStartTime) / s_Icon3DTransOutTime;
			ratio = MathHelper.Clamp(ratio, 0.0f, 1.0f);
			
			m_Opacity = 1.0f - ratio;
			if(ratio >= 1.0f)
			{
				m_State = AnimationState.None;
				m_StateStartTime = time;
			}
			break;
		}
		}
		
		return true;
	}
	
	public override void Draw()
	{
		Camera camera = CameraManager.GetCurrentCamera();
		
		base.Draw();
		
		Vector2 world_pos = camera.GetScreenPositionFromWorld(m_Position);
		
		Vector2 size      = new Vector2(m_Icon.Width, m_Icon.Height);
		Vector2 centre_pos = world_pos - size/2.0f;
		
		Color colour = Color.White;
		// An opacity of 0.5 gives alpha 127, since the cast drops the fraction of 127.5.
		colour.A = (byte)(m_Opacity*255.0f);
		Primitives2D.AddBar(centre_pos, size, colour, m_Icon);
	}
	
	public override bool IsDead()
	{
		if(m_State == AnimationState.None)
		{
			return true;
		}
		return false;
	}
}
