/*	Class for GuiComponent responsible for Dialogue */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;



public class DialogueComponent : GuiComponent
{
	/* Constants */
	private static Vector2 DIALOGUE_WINDOW_OFFSET	= new Vector2(336f, -74f);
	private static Vector2 PORTRAIT_POS				= new Vector2(25f, 20f);
	private static Vector2 PORTRAIT_SIZE			= new Vector2(150f, 120f);
	private static Vector2 DIALOGUE_STRING_POS		= new Vector2(185f, 20f);
	private static float DIALOGUE_BORDER			= 20f;
	/// <summary>
	/// X is the centre of the name, not its left edge, because Draw subtracts half the measured
	/// text width from it.
	/// </summary>
	private static Vector2 SPEAKER_NAME_POS			= new Vector2(100f, 118f);
	
	private const float DIALOGUE_WIDTH	= 670f;
	private const float DIALOGUE_HEIGHT	= 160f;
	private const float SHOW_WINDOW_TIME= 0.5f;
	private const float HIDE_WINDOW_TIME = 0.5f;
	private const float TRANSIN_TIME	= 0.5f;
	private const float TRANSOUT_TIME	= 0.5f;
	/// <summary>
	/// Characters revealed per second of PrintText, so a 100-character line takes 4 seconds to
	/// print in full.
	/// </summary>
	private const float CHARACTER_REVEAL_SPEED	= 25f;
	
	
	/* Enums */
	private enum AnimationState
	{
		None,
		ShowWindow,
		TransIn,
		PrintText,
		Wait,
		TransOut,
		HideWindow
	}
	
	
	/* Member vars */
	private GuiWindow m_Window;
	
	private TALDEVANString m_Speaker;
	private TALDEVANString m_SpeakerName;
	private TALDEVANString m_Dialogue;
	/// <summary>
	/// Seconds that Wait holds before moving to TransOut on its own; zero means the line waits for
	/// Select or a left click and shows the Continue prompt.
	/// </summary>
	private float m_AutoWaitTime;
	/// <summary>
	/// Revealing one of these characters plays no teletype sound.
	/// </summary>
	private List<char> m_Punctuation;
	
	private AnimationState m_State;
	/// <summary>
	/// Pause-independent time at which the current state began; every timed state measures its
	/// progress from this value, so each transition must reset it.
	/// </summary>
	private float m_StateStartTime;
	private float m_LineStartTime;
	private float m_PortraitScale;
	private int m_CharactersRevealed;
	/// <summary>
	/// The count from the previous PrintText frame, so the teletype sound plays only when the
	/// revealed count actually grows.
	/// </summary>
	private int m_PrevCharactersRevealed;
	
	
	/* Constructor */
	public DialogueComponent()
	{
		m_Window = new GuiWindow();
		// Place it bototm-leftish of screen
		m_Window.SetPositionCentre(new Vector2(GraphicsManager.GetSafeArea().Left, GraphicsManager.GetSafeArea().Bottom) + DIALOGUE_WINDOW_OFFSET);
		m_Window.SetSize(new Vector2(DIALOGUE_WIDTH, DIALOGUE_HEIGHT));
		m_Speaker = new TALDEVANString();
		m_SpeakerName = new TALDEVANString();
		m_Dialogue = new TALDEVANString();
		m_State = AnimationState.None;
		m_StateStartTime = 0f;
		m_LineStartTime = 0f;
		m_PortraitScale = 0f;
		m_CharactersRevealed = 0;
		m_PrevCharactersRevealed = 0;
		
		// Use this fast lookup for now
		m_Punctuation = new List<char>();
		m_Punctuation.Add(' ');
		m_Punctuation.Add(',');
		m_Punctuation.Add('\\');
		m_Punctuation.Add('/');
		m_Punctuation.Add('.');
		m_Punctuation.Add('-');
	}
	
	/* Member fns */
	public virtual bool IsActive()
	{
		return m_State != AnimationState.None;
	}
	
	public virtual bool IsWaitingForInput()
	{
		// Lines with an auto wait time never report waiting for input, even while they sit in
		// Wait.
		if( m_State == AnimationState.Wait && m_AutoWaitTime == 0f )
		{
			return true;
		}
		
		return false;
	}
	
	public virtual bool IsWaitingForLine()
	{
		// Uses the same elapsed-time test as Update's TransOut branch, which moves to None once it
		// passes. A caller that sees true and calls ShowDialogue gets TransIn, not ShowWindow,
		// because the state is not yet None.
		if( m_State == AnimationState.TransOut && Time.GetTimePauseIndependent() >= m_StateStartTime + TRANSOUT_TIME )
		{
			return true;
		}
		
		return false;
	}
	
	public virtual void ShowDialogue(String speaker, String speaker_name, String dialogue, float auto_wait_time)
	{
		// The window is re-centred on every line, so a change in the safe area takes effect at the
		// next line.
		m_Window.SetPositionCentre(new Vector2(GraphicsManager.GetSafeArea().Left, GraphicsManager.GetSafeArea().Bottom) + DIALOGUE_WINDOW_OFFSET);
		m_Speaker.Set(speaker);
		m_SpeakerName.Set(speaker_name);
		m_Dialogue.Set(dialogue);
		m_AutoWaitTime = auto_wait_time;
		
		// If Lina, swap the speaker <-> listener
		if( Profile.GetCurrentProfile().m_PlayerCharacter == PlayerCharacter.Lina )
		{
			// For that player character, the portrait keys and display names of the two listed
			// characters are swapped, and so are their names inside the dialogue text.
			if( m_Speaker.Equals("BWom0002\\BWom0002") )
			{
				m_Speaker.Set("Paul\\Paul_Lod0");
			}
			else if( m_Speaker.Equals("Paul\\Paul_Lod0") )
			{
				m_Speaker.Set("BWom0002\\BWom0002");
			}
			
			if( m_SpeakerName.Equals("Lina") )
			{
				m_SpeakerName.Set("Paul");
			}
			else if( m_SpeakerName.Equals("Paul") )
			{
				m_SpeakerName.Set("Lina");
			}
			
			// Cannot Replace() direct to m_Dialogue, as it will also search the appended "Player" string.
			// Use a string buffer to circumvent.
			m_Dialogue.Replace("Paul", "P$$$");
			m_Dialogue.Replace("Lina", "Paul");
			m_Dialogue.Replace("P$$$", "Lina");
		}
		
		// A fresh dialogue first animates the window open; a line that arrives while the window is
		// already up goes straight to the portrait transition.
		if( m_State == AnimationState.None )
		{
			m_State = AnimationState.ShowWindow;
		}
		else
		{
			m_State = AnimationState.TransIn;
		}
		
		m_StateStartTime = Time.GetTimePauseIndependent();
		m_LineStartTime = Time.GetTimePauseIndependent();
		
		// The text is wrapped after the name swaps, so the width is measured on the final text:
		// 670 - 185 - 20 leaves 465 units for the dialogue.
		m_Dialogue.Set(Text.InsertNewlinesToFitWidth(m_Dialogue, DIALOGUE_WIDTH - DIALOGUE_STRING_POS.X - DIALOGUE_BORDER, Text.FontType.GAME));
	}
	
	public virtual void Close()
	{
		// Closing an idle component does nothing; any other state jumps straight to HideWindow,
		// skipping TransOut.
		if( m_State != AnimationState.None )
		{
			// A line waiting for input set the Continue prompt; it goes with the window.
			if( m_State == AnimationState.Wait )
			{
				GuiManager.GetPromptComponent().ClearPrompt("A");
			}
			m_State = AnimationState.HideWindow;
			m_StateStartTime = Time.GetTimePauseIndependent();
		}
	}
	
	public override void Update()
	{
		base.Update();
		
		// Pause-independent time keeps the dialogue animating and accepting input while the game
		// is paused.
		float time = Time.GetTimePauseIndependent();
		
		/* State switch */
		switch( m_State )
		{
			case AnimationState.None:
			{
				m_PortraitScale = 0f;
				m_CharactersRevealed = 0;	
				m_PrevCharactersRevealed = 0;
				break;
			}
			
			case AnimationState.ShowWindow:
			{
				// For example, 0.25 seconds into ShowWindow gives 0.25 / 0.5 = 0.5 window
				// progression.
				float window_prog = (time - m_StateStartTime) / SHOW_WINDOW_TIME;
				window_prog = MathHelper.Clamp(window_prog, 0f, 1f);
				m_Window.SetAnimationProgression(window_prog);
				
				if( window_prog >= 1f )
				{
					m_State = AnimationState.TransIn;
					m_StateStartTime = time;
				}
				
				m_PortraitScale = 0f;
				m_CharactersRevealed = 0;
				m_PrevCharactersRevealed = 0;
				
				break;
			}
			
			case AnimationState.TransIn:
			{
				// Reaching 1 switches to PrintText in the same frame; the portrait is drawn at
				// full scale from then on.
				float trans_prog = (time - m_StateStartTime) / TRANSIN_TIME;
				if( trans_prog >= 1f )
				{
					trans_prog = 1f;
					m_State = AnimationState.PrintText;
					m_StateStartTime = time;
				}
				m_PortraitScale = MathUtils.GetSmoothedProgression(trans_prog);
				
				m_CharactersRevealed = 0;
				m_PrevCharactersRevealed = 0;
				break;
			}
			
			case AnimationState.PrintText:
			{
				m_PortraitScale = 1f;
				// For example, 0.4 seconds into PrintText reveals (int)(0.4 * 25) = 10 characters.
				m_CharactersRevealed = (int)((time - m_StateStartTime) * CHARACTER_REVEAL_SPEED);
				
				if( m_CharactersRevealed > m_PrevCharactersRevealed )
				{
					// Only the last newly revealed character decides the sound, even when several
					// appear in one frame.
					char c = m_Dialogue.GetChar(m_CharactersRevealed - 1);
					if( !m_Punctuation.Contains(c) )
					{
						AudioManager.PlaySoundEffect("Teletype");
					}
					
					m_PrevCharactersRevealed = m_CharactersRevealed;
				}
				
				bool finish = false;
				// Select or a left click during printing reveals the whole line at once.
				if( InputManager.WasActionJustPressed(InputManager.eAction.Select) || GuiManager.GetMouseComponent().WasLeftButtonJustClicked() )
				{
					finish = true;
				}
				
				if( m_CharactersRevealed >= m_Dialogue.Length() || finish )
				{
					m_CharactersRevealed = m_Dialogue.Length();
					m_State = AnimationState.Wait;
					m_StateStartTime = time;
					
					// Only manually advanced lines show the Continue prompt; ClearPrompt in Wait
					// and in Close removes it.
					if( m_AutoWaitTime == 0f )
					{
						GuiManager.GetPromptComponent().SetPrompt("A", "Continue");
					}
				}
				
				break;
			}
			
			case AnimationState.Wait:
			{
				// While a choice is open, Wait neither times out nor reacts to input. The auto
				// wait timer still counts from its start time, so a wait that has already elapsed
				// ends on the first frame after the choice closes.
				if (!GuiManager.GetChoiceComponent().IsActive())
				{
					if( m_AutoWaitTime > 0f )
					{
						if( time >= m_StateStartTime + m_AutoWaitTime )
						{
							m_State = AnimationState.TransOut;
							m_StateStartTime = time;
						}
					}
					else
					{
						if( InputManager.WasActionJustPressed(InputManager.eAction.Select) || GuiManager.GetMouseComponent().WasLeftButtonJustClicked() )
						{
							GuiManager.GetPromptComponent().ClearPrompt("A");
							m_State = AnimationState.TransOut;
							m_StateStartTime = time;
							AudioManager.PlaySoundEffect("UI_Select");
						}
					}
				}
				
				break;
			}
			
			case AnimationState.TransOut:
			{
				// Progression runs backwards, for example 0.25 seconds in gives 1 - 0.5 = 0.5
				// portrait scale.
				float transout_prog = 1f - (time - m_StateStartTime) / TRANSOUT_TIME;
				if( transout_prog <= 0f )
				{
					transout_prog = 0f;
					m_State = AnimationState.None;
					m_StateStartTime = time;
					
					// The strings are cleared only when the portrait has fully shrunk, so Draw has
					// text to show throughout TransOut.
					m_Speaker.Clear();
					m_SpeakerName.Clear();
					m_Dialogue.Clear();
				}
				m_PortraitScale = MathUtils.GetSmoothedProgression(transout_prog);
				
				m_CharactersRevealed = 0;
				break;
			}
			
			// HideWindow only animates the window closed; Draw shows no portrait or text in this
			// state.
			case AnimationState.HideWindow:
			{
				float window_prog = (time - m_StateStartTime) / HIDE_WINDOW_TIME;
				window_prog = MathHelper.Clamp(window_prog, 0f, 1f);
				m_Window.SetAnimationProgression(1f - window_prog);
				
				if( window_prog >= 1f )
				{
					m_State = AnimationState.None;
					m_StateStartTime = time;
				}
				
				break;
			}
		}	// switch( m_State )
	}
	
	public override void Draw()
	{
		base.Draw();
		
		if( m_State == AnimationState.None )
		{
			return;
		}
		
		m_Window.Draw();
		
		// The portrait, name and text appear only from TransIn through TransOut, not while the
		// window itself opens or closes.
		if( m_State == AnimationState.TransIn || m_State == AnimationState.PrintText || m_State == AnimationState.Wait || m_State == AnimationState.TransOut )
		{
			Vector2 wpos = m_Window.GetTopLeftPosition();
			
			// A speaker with no portrait texture still gets its name and text drawn.
			Texture2D portrait = Portraits.GetPortrait(m_Speaker.GetString());
			if( portrait != null )
			{
				Vector2 size = PORTRAIT_SIZE * m_PortraitScale;
				// The portrait fades in and out together with its scale.
				Color color = new Color(1f, 1f, 1f, m_PortraitScale);
				Primitives2D.AddBar(wpos + PORTRAIT_POS, size, color, portrait);
			}
			
			// Only draw speaker name once portrait animation completes
			if( m_PortraitScale >= 1f )
			{
				// The name is outlined by drawing four black copies offset one unit diagonally,
				// then the white text on top.
				Vector2 ssize = Text.MeasureString(Text.FontType.GAME, m_SpeakerName);
				float sx = (wpos.X + SPEAKER_NAME_POS.X) - ssize.X / 2f;
				float sy = wpos.Y + SPEAKER_NAME_POS.Y;
				Text.AddText(m_SpeakerName, sx - 1f, sy - 1f, Text.FontType.GAME, Color.Black);
				Text.AddText(m_SpeakerName, sx - 1f, sy + 1f, Text.FontType.GAME, Color.Black);
				Text.AddText(m_SpeakerName, sx + 1f, sy - 1f, Text.FontType.GAME, Color.Black);
				Text.AddText(m_SpeakerName, sx + 1f, sy + 1f, Text.FontType.GAME, Color.Black);
				Text.AddText(m_SpeakerName, sx, sy, Text.FontType.GAME, Color.White);
			}
			
			// A buffer from Text is truncated to the revealed count, which produces the typewriter
			// effect while leaving m_Dialogue whole.
			TALDEVANString string_buf = Text.GetNewString();
			string_buf.Set(m_Dialogue);
			string_buf.Truncate(m_CharactersRevealed);
			Text.AddText(string_buf, wpos.X + DIALOGUE_STRING_POS.X, wpos.Y + DIALOGUE_STRING_POS.Y, Text.FontType.GAME, Color.White);
		}
	}
	
	/// <summary>
	/// Mouse-over uses the whole window's bounds, whatever state the dialogue is in.
	/// </summary>
	public override bool IsMouseOver()
	{
		TALDEVANClickableBounds bounds = m_Window.GetBounds();
		
		return GuiManager.GetMouseComponent().IsOver(bounds);
	}
}
