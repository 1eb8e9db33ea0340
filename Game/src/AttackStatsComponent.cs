/*
 * Shows a curved window with the targeted character's AP cost to fire and weapon range, and slides
 * it open and shut on a timer. SetTarget formats both strings once per change of target and starts
 * the TransIn phase. ClearTarget starts TransOut. Update must run each frame before Draw: it moves
 * m_Progression from 0 up to 1 over TRANSIN_TIME, or from 1 down to 0 over TRANSOUT_TIME, and
 * passes it to the window. Draw shows the window while m_Progression is above zero and adds the
 * text only once it is fully open.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

public class AttackStatsComponent : GuiComponent
{
	private const float		ATTACK_STATS_POS_X		= 235.0f;
	private const float		ATTACK_STATS_POS_Y		= 90.0f;
	private const float		ATTACK_STATS_WIDTH		= 300.0f;
	private const float		ATTACK_STATS_HEIGHT		= 100.0f;
	private const float		TEXT1_POS_X				= 30.0f;
	private const float		TEXT1_POS_Y				= 25.0f;
	private const float		TEXT1_DATA_POS_X		= 255.0f;
	private const float		TEXT1_DATA_POS_Y		= 25.0f;
	private const float		TEXT2_POS_X				= 30.0f;
	private const float		TEXT2_POS_Y				= 50.0f;
	private const float		TEXT2_DATA_POS_X		= 255.0f;
	private const float		TEXT2_DATA_POS_Y		= 50.0f;
	/// <summary>
	/// Both transitions last half a second, measured in the units Time.GetTime returns.
	/// </summary>
	private const float		TRANSIN_TIME			= 0.5f;
	private const float		TRANSOUT_TIME			= 0.5f;

	enum AnimationState
	{
		None,
		TransIn,
		Idle,
		TransOut,
	}

	private GridCharacter	m_StatsTarget;
	private GuiCurvedWindow	m_Window;
	private TALDEVANString		m_APCostString;
	private TALDEVANString		m_RangeString;
	private AnimationState	m_State;
	private float			m_StateStartTime;
	private float			m_Progression;

	public AttackStatsComponent() : base()
	{
		m_StatsTarget = null;
		m_Window = new GuiCurvedWindow();
		m_Window.SetAttachSide( GuiCurvedWindow.AttachSide.Left );
		m_Window.SetPositionCentre( new Vector2( ATTACK_STATS_POS_X, ATTACK_STATS_POS_Y ) );
		m_Window.SetSize( new Vector2( ATTACK_STATS_WIDTH, ATTACK_STATS_HEIGHT ) );

		m_APCostString = new TALDEVANString();
		m_RangeString = new TALDEVANString();

		m_State = AnimationState.None;
		m_StateStartTime = 0.0f;
		m_Progression = 0.0f;
	}

	/// <summary>
	/// Only a change of character reformats the strings and restarts the slide-in, so calling this
	/// every frame with the same target leaves a running animation alone.
	/// </summary>
	public void SetTarget( GridCharacter character )
	{
		if( character != m_StatsTarget )
		{
			m_StatsTarget = character;
			m_APCostString.Clear();
			m_APCostString.AppendNumber( character.GetAPToFire(), 1 );
			m_RangeString.Clear();
			m_RangeString.AppendNumber( character.GetWeaponRangeMin(), 1 );
			m_RangeString.Append( " - " );
			m_RangeString.AppendNumber( character.GetWeaponRangeMax(), 1 );
			m_State = AnimationState.TransIn;
			m_StateStartTime = Time.GetTime();
			// Progress restarts at zero even if a TransOut was part way through, so the window
			// reopens from closed.
			m_Progression = 0.0f;
		}
	}

	public void ClearTarget()
	{
		if( m_StatsTarget != null )
		{
			m_StatsTarget = null;
			m_State = AnimationState.TransOut;
			m_StateStartTime = Time.GetTime();
		}
	}

	public override void Update()
	{
		base.Update();
		switch( m_State )
		{
			case AnimationState.TransIn:
				// For example, 0.25 after the start this gives 0.25 / 0.5 = 0.5, a half-open
				// window; the clamp stops it from passing 1 on a late frame.
				m_Progression = ( Time.GetTime() - m_StateStartTime ) / TRANSIN_TIME;
				m_Progression = MathHelper.Clamp( m_Progression, 0.0f, 1.0f );
				m_Window.SetAnimationProgression( m_Progression );
				if( m_Progression >= 1.0f )
				{
					m_State = AnimationState.Idle;
					m_StateStartTime = Time.GetTime();
				}
				break;
			case AnimationState.Idle:
				m_Window.SetAnimationProgression( 1.0f );
				break;
			case AnimationState.TransOut:
				// TransOut always counts down from fully open, whatever value TransIn had reached;
				// for example, 0.1 after ClearTarget the window is at 1 - 0.1 / 0.5 = 0.8.
				m_Progression = 1.0f - ( Time.GetTime() - m_StateStartTime ) / TRANSOUT_TIME;
				m_Progression = MathHelper.Clamp( m_Progression, 0.0f, 1.0f );
				m_Window.SetAnimationProgression( m_Progression );
				if( m_Progression <= 0.0f )
				{
					m_State = AnimationState.None;
					m_StateStartTime = Time.GetTime();
				}
				break;
		}
	}

	public override void Draw()
	{
		base.Draw();
		// In the None state m_Progression stays at 0 after TransOut, so nothing is drawn.
		if( m_Progression > 0.0f )
		{
			m_Window.Draw();
			// Idle leaves m_Progression at 1 after TransIn, so the labels stay visible for as long
			// as the target is held.
			if( m_Progression >= 1.0f )
			{
				Vector2 topLeft = m_Window.GetTopLeftPosition();
				Text.AddText( Text.GetNewString( "AP to Fire:" ), topLeft.X + TEXT1_POS_X, topLeft.Y + TEXT1_POS_Y, Text.FontType.GAME, Color.White );
				// The values are right-justified at x 255 from the window's top-left, so numbers
				// of different widths end at the same edge.
				Text.AddText( m_APCostString, topLeft.X + TEXT1_DATA_POS_X, topLeft.Y + TEXT1_DATA_POS_Y, Text.FontType.GAME, Color.White, Text.Justification.Right );
				Text.AddText( Text.GetNewString( "Range:" ), topLeft.X + TEXT2_POS_X, topLeft.Y + TEXT2_POS_Y, Text.FontType.GAME, Color.White );
				Text.AddText( m_RangeString, topLeft.X + TEXT2_DATA_POS_X, topLeft.Y + TEXT2_DATA_POS_Y, Text.FontType.GAME, Color.White, Text.Justification.Right );
			}
		}
	}
}
