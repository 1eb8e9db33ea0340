/*
 * A floating text label that fades in, holds, then fades out, driven by a four-state machine
 * advanced in Update. Opacity rises from 0 to 1 during TransIn, stays at 1 while Idle and falls
 * back to 0 during TransOut. After that the state returns to None and IsDead reports true so the
 * owner can recycle the label. Draw projects the world position to the screen and centres the
 * outlined text there, with alpha taken from the opacity.
 */
using SwampLib;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

public class Gui3DElementText : Gui3DElement
{
	/// <summary>
	/// These durations can be tuned at runtime. With the defaults a label lives about 0.2 + 0.2 +
	/// 0.75 = 1.15 in Time.GetTime units.
	/// </summary>
	public static DebugFloat s_Text3DTransInTime      = new DebugFloat("Gui3D/TextTransInTime",  0.2f, 0.0f, 10.0f, 0.01f);
	public static DebugFloat s_Text3DIdleTime         = new DebugFloat("Gui3D/TextIdleTime",     0.2f, 0.0f, 10.0f, 0.01f);
	public static DebugFloat s_Text3DTransOutTime     = new DebugFloat("Gui3D/TextTransOutTime", 0.75f, 0.0f, 10.0f, 0.01f);
	
	enum AnimationState
	{
		None,
		TransIn,
		Idle,
		TransOut
	};
	
	private AnimationState m_State;
	private float m_StateStartTime;
	
	private TALDEVANString m_Text;
	private Color m_TextColour;
	private Color m_OutlineColour;
	
    public Gui3DElementText()
		: base()
	{
		m_State          = AnimationState.None;
		m_StateStartTime = 0.0f;
		
		m_Text			= new TALDEVANString();
		m_TextColour 	= Color.White;
		m_OutlineColour	= Color.Black;
	}
	
	public void Set(Vector3 position, Vector3 velocity, TALDEVANString text)
	{
		m_Position = position;
		m_Velocity = velocity;
		
		m_State			 = AnimationState.None;
		m_StateStartTime = Time.GetTime();
		
		m_Text.Set(text);
		m_TextColour 	= Color.White;
		m_OutlineColour	= Color.Black;
	}
	
	public virtual void SetColour(Color text_colour, Color outline_colour)
	{
		m_TextColour    = text_colour;
		m_OutlineColour = outline_colour;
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
			// Elapsed time divided by the duration gives progress: 0.1 after the start with a 0.2
			// duration gives 0.5 opacity. Clamping stops overshoot when a frame lands past the
			// end.
			float ratio = (time - m_StateStartTime) / s_Text3DTransInTime;
			ratio = MathHelper.Clamp(ratio, 0.0f, 1.0f);
			
			m_Opacity = ratio;
			if(ratio >= 1.0f)
			{
				m_State = AnimationState.Idle;
				// Restarting the clock at each transition makes every phase time itself from its
				// own start.
				m_StateStartTime = time;
			}
			break;
		}
		case AnimationState.Idle:
		{
			m_Opacity = 1.0f;
			float time_running = time - m_StateStartTime;
			if(time_running > s_Text3DIdleTime)
			{
				m_State = AnimationState.TransOut;
				m_StateStartTime = time;
			}
			break;
		}
		case AnimationState.TransOut:
		{
			float ratio = (time - m_StateStartTime) / s_Text3DTransOutTime;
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
		
		Vector2 size = Text.MeasureString(Text.FontType.GAME, m_Text);
		
		Vector2 world_pos = camera.GetScreenPositionFromWorld(m_Position);
		
		// Subtracting half the measured size centres the text on the projected point instead of
		// starting it there.
		Vector2 centre_pos = world_pos - size/2.0f;
		
		Color text_colour    = m_TextColour;
		Color outline_colour = m_OutlineColour;
		// Opacity scales both alpha channels, so an opacity of 0.5 gives (byte)127.5 = 127.
		text_colour.A    = (byte)(255.0f * m_Opacity);
		outline_colour.A = (byte)(255.0f * m_Opacity);
		Text.AddOutlineText(m_Text, centre_pos.X, centre_pos.Y, Text.FontType.GAME, text_colour, outline_colour);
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
