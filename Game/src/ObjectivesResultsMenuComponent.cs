/*
 * Shows a pausing overlay that reveals a list one row at a time: the mission objectives, a
 * four-row debriefing, or a four-row survival scorecard. Each Show method fills its strings,
 * clears the menu, pauses game time and sets the state. Update then adds one menu row each time a
 * pause-independent delay passes, playing a sound for each row, and switches to Idle once all rows
 * are in. In Idle a select action or left click unpauses the game, closes the menu and returns to
 * None, where the title window animates back out.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;

public class ObjectivesResultsMenuComponent : GuiComponent
{
	//---------------------------------------------------------------------------

	static Vector2 TITLE_WINDOW_POS_CENTRE = new Vector2(200,150);
	static Vector2 TITLE_WINDOW_SIZE = new Vector2(100,30);

	//---------------------------------------------------------------------------

	static float TITLE_TEXT_POS_X = 25.0f;
	static float TITLE_TEXT_POS_Y = 30.0f;

	//---------------------------------------------------------------------------

	static Vector2 OBJECTIVES_MENU_SIZE = new Vector2(340,40);
	static Vector2 RESULTS_MENU_SIZE = new Vector2(300,40);
	static Vector2 SURVIVAL_RESULTS_MENU_SIZE = new Vector2(400,40);

	//---------------------------------------------------------------------------

	enum AnimationState
	{
		None,
		Show_Objectives,
		Show_Results,
		Show_SurvivalResults,
		Idle
	}

	/// <summary>
	/// Delays between rows are measured with pause-independent time, because the Show methods pause
	/// the game clock.
	/// </summary>
	static float OBJECTIVE_ENTRY_APPEAR_DELAY = 1.5f;
	static float RESULTS_ENTRY_APPEAR_DELAY = 0.75f;

	public ObjectivesResultsMenuComponent()
	{
		// Set up the menu
		m_Menu = new TALDEVANMenu();
		m_Menu.SetActive(false);

		// Set up the title
		m_Title = new GuiCurvedWindow();

		// Create the title string
		m_TitleString = new TALDEVANString();

		// Create the objective strings
		m_Objectives = new List<TALDEVANString>();
		m_NumObjectives = 0;

		m_NumTurns = new TALDEVANString();
		m_EuroDollarsEarnt = new TALDEVANString();
		m_EnemiesDefeated = new TALDEVANString();
		m_ExpEarnt = new TALDEVANString();

		m_WavesDefeated = new TALDEVANString();
		m_Time = new TALDEVANString();
		m_Score  =new TALDEVANString();
	}

	public override void LoadContent(ContentManager content)
	{
		m_Title.SetAttachSide(GuiCurvedWindow.AttachSide.Left);
		m_Title.SetPositionCentre(TITLE_WINDOW_POS_CENTRE);
		m_Title.SetSizeInner(TITLE_WINDOW_SIZE);
	}

	/// <summary>
	/// Existing strings are reused, and the list only grows when more objectives arrive than any
	/// earlier call had. m_NumObjectives, not the list size, decides how many rows appear, because
	/// leftover strings are only cleared.
	/// </summary>
	public virtual void ShowObjectives(List<Objective> objectives)
	{
		m_Menu.ClearMenuOptions();
		m_Menu.SetNavigable(false);

		// Set the title text
		m_TitleString.Set("Objectives");

		// Clear all the objectives
		foreach(TALDEVANString text in m_Objectives)
		{
			text.Clear();
		}

		// Create all the objectives
		for(int i=0;i<objectives.Count;++i)
		{
			if(m_Objectives.Count <= i)
			{
				m_Objectives.Add(new TALDEVANString(objectives[i].m_Name));
			}
			else
			{
				m_Objectives[i].Set(objectives[i].m_Name);
			}
		}

		m_NumObjectives = objectives.Count;

		m_State = AnimationState.Show_Objectives;
		// Starting the timer here means the first row appears one full delay after this call, not
		// immediately.
		m_LastEntryTime = Time.GetTimePauseIndependent();

		m_Menu.SetWindowSizes(OBJECTIVES_MENU_SIZE);
		m_Menu.SetActive(true);
		Time.SetPaused(true);
	}

	public virtual void ShowResults(int num_turns, int eurodollars_earnt, int enemies_defeated, int exp_earnt)
	{
		m_Menu.ClearMenuOptions();
		m_Menu.SetNavigable(false);

		m_NumTurns.Format(num_turns);
		m_EuroDollarsEarnt.Format(eurodollars_earnt);
		m_EnemiesDefeated.Format(enemies_defeated);
		m_ExpEarnt.Format(exp_earnt);
			
		m_State = AnimationState.Show_Results;
		m_LastEntryTime = Time.GetTimePauseIndependent();

		m_Menu.SetWindowSizes(RESULTS_MENU_SIZE);
		m_Menu.SetActive(true);

		m_TitleString.Set("Debriefing");

		Time.SetPaused(true);
	}

	/// <summary>
	/// Builds each row as "value (+points)". The time row shows "(-n)" using the absolute value, so
	/// a negative points_from_time still prints as a positive number after the minus.
	/// </summary>
	public virtual void ShowSurvivalResults(int waves_defeated, int points_from_waves, int enemies_defeated, int points_from_enemies, float time, int points_from_time, int score)
	{
		m_Menu.ClearMenuOptions();
		m_Menu.SetNavigable(false);

		// Wave defeated results
		TALDEVANString points = Text.GetNewString();
		points.FormatScore(points_from_waves);

		m_WavesDefeated.Format(waves_defeated);
		m_WavesDefeated.Append(" (+");
		m_WavesDefeated.Append(points);
		m_WavesDefeated.Append(")");

		// Enemy defeated results
		points.FormatScore(points_from_enemies);

		m_EnemiesDefeated.Format(enemies_defeated);
		m_EnemiesDefeated.Append(" (+");
		m_EnemiesDefeated.Append(points);
		m_EnemiesDefeated.Append(")");

		// Time results
		points.FormatScore(Math.Abs(points_from_time));

		m_Time.FormatTime(time);
		m_Time.Append(" (-");
		m_Time.Append(points);
		m_Time.Append(")");

		// Score results
		m_Score.FormatScore(score);
			
		m_State = AnimationState.Show_SurvivalResults;
		m_LastEntryTime = Time.GetTimePauseIndependent();

		m_Menu.SetWindowSizes(SURVIVAL_RESULTS_MENU_SIZE);
		m_Menu.SetActive(true);

		m_TitleString.Set("Debriefing");

		Time.SetPaused(true);
	}

	/// <summary>
	/// Closes immediately without unpausing time. Only the Idle branch of Update releases the
	/// pause.
	/// </summary>
	public virtual void Hide()
	{
		m_State = AnimationState.None;
		m_Menu.SetActive(false);
	}

	public virtual bool IsIdle()
	{
		return m_State == AnimationState.Idle;
	}

	public virtual bool IsClosed()
	{
		return m_State == AnimationState.None;
	}

	/// <summary>
	/// Index of the newest objective row, so three rows give 2. With no rows yet it gives -1, and
	/// in the results states it always returns -1.
	/// </summary>
	public virtual int GetCurrentObjective()
	{
		if(m_State == AnimationState.Show_Objectives || m_State == AnimationState.Idle)
		{
			return m_Menu.GetNumOptions()-1;
		}
		else
		{
			return -1;
		}
	}

	public override void Update()
	{
		base.Update();

		m_Menu.Update();

		switch(m_State)
		{
		case AnimationState.Show_Objectives:
			{
				m_Title.LerpToAnimationProgression(1.0f);
				
				// Example: with 3 objectives, rows are added at 1.5, 3.0 and 4.5 after the start
				// time, and Idle is set on the first check past 6.0. With no objectives, Idle
				// follows the first delay.
				if(Time.GetTimePauseIndependent() > m_LastEntryTime + OBJECTIVE_ENTRY_APPEAR_DELAY)
				{
					int num_options = m_Menu.GetNumOptions();
					// The number of rows already shown also serves as the index of the next
					// objective string to add.
					if(m_NumObjectives <= num_options)
					{
						m_State = AnimationState.Idle;						
					}
					else
					{
						m_Menu.AddMenuOption(m_Objectives[num_options].GetString());

						m_LastEntryTime = Time.GetTimePauseIndependent();

						AudioManager.PlaySoundEffect("UI_Swish");
					}
				}
				break;
			}

		case AnimationState.Show_Results:
			{
				m_Title.LerpToAnimationProgression(1.0f);
				
				if(Time.GetTimePauseIndependent() > m_LastEntryTime + RESULTS_ENTRY_APPEAR_DELAY)
				{
					int num_options = m_Menu.GetNumOptions();
					// There are four fixed rows. The switch adds the row that matches how many are
					// already shown, so they always appear in this order.
					if(num_options >= 4)
					{
						m_State = AnimationState.Idle;						
					}
					else
					{
						switch(num_options)
						{
						case 0:
							m_Menu.AddMenuOption("Turns taken:",m_NumTurns.GetString());
							break;
						case 1:
							m_Menu.AddMenuOption("ED earnt:",m_EuroDollarsEarnt.GetString());
							break;
						case 2:
							m_Menu.AddMenuOption("Enemies defeated:",m_EnemiesDefeated.GetString());
							break;
						case 3:
							m_Menu.AddMenuOption("EXP earnt:",m_ExpEarnt.GetString());
							break;
						}

						m_LastEntryTime = Time.GetTimePauseIndependent();

						AudioManager.PlaySoundEffect("UI_Swish");
					}
				}
				break;
			}

		case AnimationState.Show_SurvivalResults:
			{
				m_Title.LerpToAnimationProgression(1.0f);
				
				if(Time.GetTimePauseIndependent() > m_LastEntryTime + RESULTS_ENTRY_APPEAR_DELAY)
				{
					int num_options = m_Menu.GetNumOptions();
					if(num_options >= 4)
					{
						m_State = AnimationState.Idle;						
					}
					else
					{
						switch(num_options)
						{
						case 0:
							m_Menu.AddMenuOption("Waves defeated:",m_WavesDefeated.GetString());
							break;
						case 1:
							m_Menu.AddMenuOption("Enemies defeated:",m_EnemiesDefeated.GetString());
							break;
						case 2:
							m_Menu.AddMenuOption("Time taken:",m_Time.GetString());
							break;
						case 3:
							m_Menu.AddMenuOption("Score:",m_Score.GetString());
							break;
						}

						m_LastEntryTime = Time.GetTimePauseIndependent();

						AudioManager.PlaySoundEffect("UI_Swish");
					}
				}
				break;
			}

		case AnimationState.Idle:
			{
				if(InputManager.WasActionJustPressed(InputManager.eAction.Select) || 
					GuiManager.GetMouseComponent().WasLeftButtonJustClicked())
				{
					Time.SetPaused(false);
					m_State = AnimationState.None;
					m_Menu.SetActive(false);

					AudioManager.PlaySoundEffect("UI_Confirm");
				}
				break;
			}

		default:
		// The default case shares the None branch, so any other state also animates the title
		// closed.
		case AnimationState.None:
			{
				m_Title.LerpToAnimationProgression(0.0f);
				break;
			}
		}

	}

	public override void Draw()
	{
		base.Draw();

		m_Menu.Draw();

		m_Title.Draw();
		// The title text is skipped once the window has almost fully animated closed.
		if(m_Title.GetAnimationProgression() > 0.01f)
		{
			Vector2 topLeftPos = m_Title.GetTopLeftPosition();
			Text.AddText(m_TitleString, topLeftPos.X + TITLE_TEXT_POS_X, topLeftPos.Y + TITLE_TEXT_POS_Y, Text.FontType.GAME, Color.White);
		}
	}

	// Data members
	TALDEVANMenu m_Menu;
	GuiCurvedWindow m_Title;
	TALDEVANString m_TitleString;

	List<TALDEVANString> m_Objectives;
	int m_NumObjectives;

	// Results
	TALDEVANString m_NumTurns;
	TALDEVANString m_EuroDollarsEarnt;
	TALDEVANString m_EnemiesDefeated;
	TALDEVANString m_ExpEarnt;

	// Survival results
	TALDEVANString m_WavesDefeated;
	TALDEVANString m_Time;
	TALDEVANString m_Score;

	AnimationState m_State;
	/// <summary>
	/// Pause-independent time at which the last row was added, or at which the latest Show call
	/// began.
	/// </summary>
	float m_LastEntryTime;
}
