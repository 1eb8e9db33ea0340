/*
 * Shows a scrollable ten-row table of locally stored highscores inside an animated window with a
 * title tab. Show prunes the stored scores and starts the slide-in. Update then drives a state
 * machine from TransIn, through a one-Update state that calls FormatHighscores(true), into Idle,
 * where input scrolls the table or starts TransOut, which ends in None. FormatHighscores fills the
 * m_TableStrings grid from m_StartingScoreIndex, and Draw only reads that grid and the state, so
 * every scroll must reformat before the next draw. Each state change restamps m_StateStartTime,
 * and the transition fractions are measured from it on the pause-independent clock.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Net;
using Microsoft.Xna.Framework.Storage;

public class HighscoresComponent : GuiComponent
{ 
    public enum Response
    {
        None,
        Confirm,
        Cancel,
        HiddenByGame
    }

    /// <summary>
    /// Size given to m_GuiWindow in Show; the TEXT_START offsets below are measured from that
    /// window's top-left corner.
    /// </summary>
    private const float BOX_WIDTH = 675;
    private const float BOX_HEIGHT = 400;

    private const float TEXT_START_X = 23;
    private const float TEXT_START_Y = 18;

    private const float TEXT_HEADER_SPACING = 45;
    private const float TEXT_ROW_SPACING = 30;

    private const float A_PROMPT_X = 40;
    private const float A_PROMPT_Y = -55;

    private const float A_PROMPT_TEXT_X = 82;
    private const float A_PROMPT_TEXT_Y = -50;

    private const float B_PROMPT_X = 460;
    private const float B_PROMPT_Y = -55;

    private const float B_PROMPT_TEXT_X = 502;
    private const float B_PROMPT_TEXT_Y = -50;

    /// <summary>
    /// Width of each of the four columns, added to the x position after each cell is drawn. The
    /// second entry, minus a 5-unit margin, also caps gamertag width in FormatHighscores.
    /// </summary>
    private static float[] TEXT_COLUMN_SPACINGS = new float[]{95.0f, 220.0f, 160.0f, 160.0f};

    private static Vector2 TITLE_WINDOW_POS_CENTRE = new Vector2(200, 150);
    private static Vector2 TITLE_WINDOW_SIZE = new Vector2(100, 30);

    private static float TITLE_TEXT_POS_X = 25;
    private static float TITLE_TEXT_POS_Y = 30;

    private const int NUM_COLUMNS = 4;
    /// <summary>
    /// NUM_ROWS is both the page size used when scrolling and the row count of m_TableStrings.
    /// </summary>
    private const int NUM_ROWS = 10;

    /// <summary>
    /// Lengths of the open and close animations, in the units returned by
    /// Time.GetTimePauseIndependent.
    /// </summary>
    private const float TRANSIN_TIME = 0.5f;
    private const float TRANSOUT_TIME = 0.5f;

    private TALDEVANString[] m_HeaderStrings;
    /// <summary>
    /// Prebuilt cell strings indexed [column, row]; FormatHighscores rewrites them and Draw only
    /// reads them.
    /// </summary>
    private TALDEVANString[,] m_TableStrings;

    /// <summary>
    /// Index, in the queried score array, of the score on the first row; row r shows position
    /// m_StartingScoreIndex + r + 1.
    /// </summary>
    private int m_StartingScoreIndex;

    private GuiCurvedWindow m_Title;
    private TALDEVANString m_TitleString;

    private enum AnimationState
    {
        None,
        TransIn,
        Idle,
        Idle_WaitingForServer_PreGetScores,
        Idle_WaitingForServer_PostGetScores,
        Idle_Failed,
        TransOut
    }

    /// <summary>
    /// Matched together with the profile gamertag to find and highlight the player's entry.
    /// </summary>
    private int m_PlayersLastScore;
    /// <summary>
    /// Table row holding the player's score; -1 means it is not on the current page and no row is
    /// highlighted.
    /// </summary>
    private int m_PlayerScoreRow;
    private int m_NumScores;

    private AnimationState m_State;
    private float m_StateStartTime;

    private GuiWindow m_GuiWindow;

    /// <summary>
    /// The table cells are allocated once here and reused; they stay empty until FormatHighscores
    /// runs.
    /// </summary>
    public HighscoresComponent()
    {
        m_State = AnimationState.None;
        m_StateStartTime = 0.0f;

        m_GuiWindow = new GuiWindow();

        m_Title = new GuiCurvedWindow();
        m_TitleString = new TALDEVANString();

        m_HeaderStrings = new TALDEVANString[NUM_COLUMNS];
        m_HeaderStrings[0] = new TALDEVANString("Position");
        m_HeaderStrings[1] = new TALDEVANString("Gamertag"); // OK SO This Is Hard Coded
        m_HeaderStrings[2] = new TALDEVANString("Score");
        m_HeaderStrings[3] = new TALDEVANString("Date");

        m_TableStrings = new TALDEVANString[NUM_COLUMNS, NUM_ROWS];
        for (int c = 0; c < NUM_COLUMNS; c++)
        {
            for (int r = 0; r < NUM_ROWS; r++)
            {
                m_TableStrings[c, r] = new TALDEVANString();
            }
        }

        m_StartingScoreIndex = 0;

        m_PlayersLastScore = 0;
        m_PlayerScoreRow = -1;
        m_NumScores = 0;
    }

    /// <summary>
    /// Only the title tab is placed here; the main window is sized and centred in each Show, so it
    /// follows the current screen size.
    /// </summary>
    public override void  LoadContent(ContentManager content)
    {
        m_Title.SetAttachSide(GuiCurvedWindow.AttachSide.Left);
        m_Title.SetPositionCentre(TITLE_WINDOW_POS_CENTRE);
        m_Title.SetSizeInner(TITLE_WINDOW_SIZE);
    }

    public virtual void SetPlayersLastScore(int score)
    {
        m_PlayersLastScore = score;
    }

    /// <summary>
    /// Asks the storage to keep scores passing GameModeSurvival.KeepOurVersionOnly and then calls
    /// it with a count of 1000, before the window is reset to zero progression and TransIn starts.
    /// </summary>
    public virtual void Show()
    {
        // Keep The Database Clean D:<
        Highscores2.Storage.Instance.KeepSomeHighscores(new Highscores2.Storage.HighscoreFilter(GameModeSurvival.KeepOurVersionOnly));
        Highscores2.Storage.Instance.KeepSomeHighscores(1000); // Keep The Top 1000

        m_GuiWindow.SetAnimationProgression(0.0f);
        m_GuiWindow.SetPositionCentre(GraphicsManager.GetScreenSize() / 2);
        m_GuiWindow.SetSize(new Vector2(BOX_WIDTH,BOX_HEIGHT));

        m_Title.SetAnimationProgression(0.0f);
        m_TitleString.Set("Highscores");

        m_State = AnimationState.TransIn;
        m_StateStartTime = Time.GetTimePauseIndependent();

        // Reset before TransIn so that FormatHighscores(true) shows the top of the table when the
        // player's score is not found.
        m_StartingScoreIndex = 0;
    }

    /// <summary>
    /// Queries up to 1000 scores, optionally moves the page so the player's latest score is
    /// visible, then fills all ten rows.
    /// </summary>
    public virtual void FormatHighscores(bool move_to_new_score)
    {
        m_PlayerScoreRow = -1;

        // Each row's position number is its index in this array plus one, so the table keeps the
        // order that QueryHighscores returns.
        Highscores2.Highscore[] highscores = Highscores2.Storage.Instance.QueryHighscores(null, null, null, null, 1000);
        // Raised to at least NUM_ROWS; the scrolling stops at this count.
        m_NumScores = highscores.Length; // Maximum Number Of Scores We Will Ever Have.  I Hope
        // This floor keeps m_NumScores - NUM_ROWS, the bound used when scrolling, from going
        // negative.
        if (m_NumScores < NUM_ROWS)
        {
            m_NumScores = NUM_ROWS;
        }

        // The first entry matching both the last score and the profile gamertag sets the page
        // start five rows above it, which puts that entry on the sixth row. A match at index 12
        // starts the page at 7 and shows positions 8 to 17. A match at index 3 gives -2, which is
        // raised to 0. With no match, the start index is left as it was.
        if (move_to_new_score)
        {
            for (int i = 0; i < highscores.Length; i++)
            {
                if (highscores[i].Score == m_PlayersLastScore && highscores[i].Gamertag.Equals(Profile.GetCurrentProfile().m_Gamertag))
                {
                    m_StartingScoreIndex = i - 5;
                    if (m_StartingScoreIndex >= 0)
                    {
                        break;
                    }
                    else
                    {
                        m_StartingScoreIndex = 0;
                        break;
                    }
                }
            }
        }

        // The ellipsis width is measured once, so the truncation loop can reserve room for it.
        string ellipsis = "...";
        float ellipsis_width = Text.GetFont(Text.FontType.GAME).MeasureString(ellipsis).X;

        for (int row = 0; row < NUM_ROWS; row++)
        {
            int score_index = m_StartingScoreIndex + row;
            // With only 4 scores, rows 4 to 9 show positions 5 to 10 with dashes in the other
            // columns.
            if (score_index >= highscores.Length) // No Score To Assign To This Row
            {
                m_TableStrings[0, row].Format(score_index + 1, ".");
                m_TableStrings[1, row].Set("-");
                m_TableStrings[2, row].Set("-");
                m_TableStrings[3, row].Set("-");
                continue;
            }

            // The row is overwritten on each match, so if several rows on the page match, the
            // lowest one is highlighted.
            if (highscores[score_index].Gamertag.Equals(Profile.GetCurrentProfile().m_Gamertag) && highscores[score_index].Score == m_PlayersLastScore)
            {
                m_PlayerScoreRow = row;
            }

            m_TableStrings[0, row].Format(score_index + 1, ".");

            // Shorten Gamertags That Don't Fit In Their Column
            TALDEVANString gamertag = Text.GetNewString(highscores[score_index].Gamertag);
            // An overlong gamertag loses one character at a time until the name plus the ellipsis
            // fits within the column width minus 5; then the ellipsis is appended.
            if (gamertag.GetDrawLength(Text.FontType.GAME) > TEXT_COLUMN_SPACINGS[1] - 5.0f)
            {
                do
                {
                    gamertag.Truncate(gamertag.Length() - 1);
                }
                while (gamertag.GetDrawLength(Text.FontType.GAME) + ellipsis_width > TEXT_COLUMN_SPACINGS[1] - 5.0f);

                gamertag.Append(ellipsis);
            }

            m_TableStrings[1, row].Set(gamertag);
            m_TableStrings[2, row].FormatScore(highscores[score_index].Score);
            m_TableStrings[3, row].FormatDateTime(highscores[score_index].Date);
        }
    }

    /// <summary>
    /// Same effect as Close: TransOut starts from the current time.
    /// </summary>
    public virtual void Hide()
    {
        m_State = AnimationState.TransOut;
        m_StateStartTime = Time.GetTimePauseIndependent();
    }

    /// <summary>
    /// True while opening or open, false from the start of TransOut and in None.
    /// </summary>
    public virtual bool IsActive()
    {
        if (m_State == AnimationState.TransIn ||m_State == AnimationState.Idle || m_State == AnimationState.Idle_WaitingForServer_PreGetScores || m_State == AnimationState.Idle_WaitingForServer_PostGetScores|| m_State == AnimationState.Idle_Failed)
        {
            return true;
        }
        else
        {
            return false;
        }
    }

    public virtual void  Close()
    {
        m_State = AnimationState.TransOut;
        m_StateStartTime = Time.GetTimePauseIndependent();
    }

    /// <summary>
    /// Skips TransOut; the next Update's None case snaps both the window and the tab back to zero.
    /// </summary>
    public virtual void  CloseNow()
    {
        m_State = AnimationState.None;
        m_StateStartTime = Time.GetTimePauseIndependent();
    }

    public override void  Update()
    {
        base.Update();

        switch (m_State)
        {
            case AnimationState.TransIn:
                m_Title.LerpToAnimationProgression(1.0f);
                // Fraction of TRANSIN_TIME elapsed, clamped to 0..1; at 0.25 after Show it is 0.5.
                float progress = (Time.GetTimePauseIndependent() - m_StateStartTime) / TRANSIN_TIME;
                progress = MathHelper.Clamp(progress, 0.0f, 1.0f);
                m_GuiWindow.SetAnimationProgression(progress);

                // At full progression the next state builds the table on the following Update.
                if (progress >= 1.0f)
                {
                    m_State = AnimationState.Idle_WaitingForServer_PreGetScores;
                    m_StateStartTime = Time.GetTimePauseIndependent();
                }

                break;
            case AnimationState.Idle_WaitingForServer_PreGetScores:
                // Local Scores
                m_Title.LerpToAnimationProgression(1.0f);
                m_GuiWindow.SetAnimationProgression(1.0f);
                // Passing true searches for the player's latest score, so the first page shown
                // contains it.
                FormatHighscores(true);
                
                // Immediately Fall Through To The Normal Idle State

                m_State = AnimationState.Idle;
                m_StateStartTime = Time.GetTimePauseIndependent();

                // The state is already Idle after formatting, so this state lasts one Update; a
                // Cancel on that same frame still goes straight to TransOut.
                if (InputManager.WasActionJustPressed(InputManager.eAction.Cancel))
                    {
                        m_State = AnimationState.TransOut;
                        m_StateStartTime = Time.GetTimePauseIndependent();
                        return;
                    }
                break;
            case AnimationState.Idle_WaitingForServer_PostGetScores:
                m_Title.LerpToAnimationProgression(1.0f);
                m_GuiWindow.SetAnimationProgression(1.0f);

                if (InputManager.WasActionJustPressed(InputManager.eAction.Cancel))
                {
                    m_State = AnimationState.TransOut;
                    m_StateStartTime = Time.GetTimePauseIndependent();
                    return;
                }

                break;
            case AnimationState.Idle_Failed:
                m_Title.LerpToAnimationProgression(1.0f);
                m_GuiWindow.SetAnimationProgression(1.0f);

                if (InputManager.WasActionJustPressed(InputManager.eAction.Select) || GuiManager.GetMouseComponent().WasLeftButtonJustClicked())
                {
                    m_State = AnimationState.TransOut;
                    m_StateStartTime = Time.GetTimePauseIndependent();
                    AudioManager.PlaySoundEffect("UI_Confirm");
                }
                else if (InputManager.WasActionJustPressed(InputManager.eAction.Cancel))
                {
                    m_State = AnimationState.TransOut;
                    m_StateStartTime = Time.GetTimePauseIndependent();
                    AudioManager.PlaySoundEffect("UI_Cancel");
                }
                break;
            case AnimationState.Idle:
                m_Title.LerpToAnimationProgression(1.0f);
                m_GuiWindow.SetAnimationProgression(1.0f);

                // Select, a left click and Cancel all start TransOut and differ only in sound. The
                // else-if chain handles at most one action per Update, in this order of priority.
                if (InputManager.WasActionJustPressed(InputManager.eAction.Select) || GuiManager.GetMouseComponent().WasLeftButtonJustClicked())
                {
                    m_State = AnimationState.TransOut;
                    m_StateStartTime = Time.GetTimePauseIndependent();
                    AudioManager.PlaySoundEffect("UI_Confirm");
                }
                else if (InputManager.WasActionJustPressed(InputManager.eAction.Cancel))
                {
                    m_State = AnimationState.TransOut;
                    m_StateStartTime = Time.GetTimePauseIndependent();
                    AudioManager.PlaySoundEffect("UI_Cancel");
                }
                else if (InputManager.WasActionJustPressed(InputManager.eAction.Up))
                {
                    // At the top the move is refused with the cancel sound, and the table is not
                    // reformatted.
                    if (m_StartingScoreIndex <= 0)
                    {
                        AudioManager.PlaySoundEffect("UI_Cancel");
                    }
                    else
                    {
                        m_StartingScoreIndex--;
                        // The clamp keeps the last page within the real count of scores.
                        m_StartingScoreIndex = MathUtils.Clamp(m_StartingScoreIndex, 0, m_NumScores - NUM_ROWS);
                        // Passing false keeps the new start index instead of jumping back to the
                        // player's score.
                        FormatHighscores(false);
                        AudioManager.PlaySoundEffect("UI_SoftClick");
                    }
                }
                else if (InputManager.WasActionJustPressed(InputManager.eAction.Down))
                {
                    // The last page ends at the last score (or the last of NUM_ROWS rows).
                    if (m_StartingScoreIndex + NUM_ROWS >= m_NumScores)
                    {
                        // With ten or fewer scores m_NumScores is 10, so scrolling down from start
                        // 0 is always refused.
                        AudioManager.PlaySoundEffect("UI_Cancel");
                    }
                    else
                    {
                        m_StartingScoreIndex++;
                        m_StartingScoreIndex = MathUtils.Clamp(m_StartingScoreIndex, 0, m_NumScores - NUM_ROWS);
                        FormatHighscores(false);
                        AudioManager.PlaySoundEffect("UI_SoftClick");
                    }
                }
                else if (InputManager.WasActionJustPressed(InputManager.eAction.NextTarget))
                { // Page Down
                    // With 23 scores, start 13 shows positions 14 to 23, and 13 + 10 >= 23 refuses
                    // further paging. From start 10, the jump asks for 20, and MathUtils.Clamp
                    // receives 13 as the upper bound.
                    if (m_StartingScoreIndex + NUM_ROWS >= m_NumScores)
                    {
                        AudioManager.PlaySoundEffect("UI_Cancel");
                    }
                    else
                    {
                        m_StartingScoreIndex += NUM_ROWS;
                        m_StartingScoreIndex = MathUtils.Clamp(m_StartingScoreIndex, 0, m_NumScores - NUM_ROWS);
                        FormatHighscores(false);
                        AudioManager.PlaySoundEffect("UI_Move");
                    }
                }
                else if (InputManager.WasActionJustPressed(InputManager.eAction.PreviousTarget))
                { // Page Up
                    // From a start below NUM_ROWS, such as 4, the jump asks for -6, and
                    // MathUtils.Clamp receives 0 as the lower bound.
                    if (m_StartingScoreIndex <= 0)
                    {
                        AudioManager.PlaySoundEffect("UI_Cancel");
                    }
                    else
                    {
                        m_StartingScoreIndex -= NUM_ROWS;
                        m_StartingScoreIndex = MathUtils.Clamp(m_StartingScoreIndex, 0, m_NumScores - NUM_ROWS);
                        FormatHighscores(false);
                        AudioManager.PlaySoundEffect("UI_Move");
                    }
                }
                break;
            case AnimationState.TransOut:
                m_Title.LerpToAnimationProgression(0.0f);
                // Runs the same fraction backwards, so the window shrinks from full to empty over
                // TRANSOUT_TIME. It reuses the progress variable declared in the TransIn case.
                progress = (Time.GetTimePauseIndependent() - m_StateStartTime) / TRANSOUT_TIME;
                progress = MathHelper.Clamp(progress, 0.0f, 1.0f);
                m_GuiWindow.SetAnimationProgression(1.0f - progress);

                if (progress >= 1.0f)
                {
                    m_State = AnimationState.None;
                    m_StateStartTime = Time.GetTimePauseIndependent();
                }
                break;
            // Keeps a closed component collapsed on every Update.
            case AnimationState.None:
            default:
                m_Title.LerpToAnimationProgression(0.0f);
                m_GuiWindow.SetAnimationProgression(0.0f);
                break;
        }
    }

    public override void  Draw()
    {
        base.Draw();

        m_Title.Draw();

        // Draw Title Text
        if (m_Title.GetAnimationProgression() > 0.01f)
        {
            // The title text appears once the tab is more than 1% open and is placed from the
            // tab's top-left corner.
            Vector2 windowPos = m_Title.GetTopLeftPosition();
            Text.AddText(m_TitleString, windowPos.X + TITLE_TEXT_POS_X, windowPos.Y + TITLE_TEXT_POS_Y, Text.FontType.GAME, Color.White);
        }

        if (m_GuiWindow.GetAnimationProgression() > 0.01f)
        {
            m_GuiWindow.Draw();

            // Don't Draw Scores Until the BG Is Finished Animating
            if (m_GuiWindow.GetAnimationProgression() >= 1.0f)
            {
                // States not listed here fall to default and draw only the box; this includes the
                // first frame of TransOut, when progression is still 1.
                switch (m_State)
                {
                    case AnimationState.Idle_WaitingForServer_PreGetScores:
                    case AnimationState.Idle_WaitingForServer_PostGetScores:
                        {
                            Vector2 windowPos = m_GuiWindow.GetTopLeftPosition();
                            Vector2 pos = windowPos + new Vector2(TEXT_START_X, TEXT_START_Y);

                            TALDEVANString waiting = Text.GetNewString("Contacting highscore server");
                            // Time times three, taken modulo 4, cycles through 0 to 3 dots,
                            // changing three times per time unit; at 2.5 it gives 7 % 4 = 3 dots.
                            int dots = ((int)(Time.GetTimePauseIndependent() * 3)) % 4;
                            for (int j = 0; j < dots; j++)
                            {
                                waiting.Append(".");
                            }

                            Text.AddText(waiting, pos.X, pos.Y, Text.FontType.GAME, Color.White);
                        }
                        break;
                    case AnimationState.Idle_Failed:
                        {
                            Vector2 windowPos = m_GuiWindow.GetTopLeftPosition();
                            Vector2 pos = windowPos + new Vector2(TEXT_START_X, TEXT_START_Y);

                            TALDEVANString waiting = Text.GetNewString("There was an error communicating with the highscore server.  Please check your internet connection and try again.");

                            // Wrapped to the window width minus the left text margin counted on
                            // both sides.
                            TALDEVANString waiting_wrapped = Text.InsertNewlinesToFitWidth(waiting, m_GuiWindow.GetSize().X - (2 * TEXT_START_X), Text.FontType.GAME);
                            Text.AddText(waiting_wrapped, pos.X, pos.Y, Text.FontType.GAME, Color.White);
                        }
                        break;
                    case AnimationState.Idle:
                        {
                            // Draw Text Box
                            Vector2 windowPos = m_GuiWindow.GetTopLeftPosition();
                            Vector2 pos = windowPos + new Vector2(TEXT_START_X, TEXT_START_Y);

                            // Table Headers
                            for (int c = 0; c < NUM_COLUMNS; c++)
                            {
                                // Headers step across by the same column widths as the cells, so
                                // each header lines up with its column.
                                Text.AddText(m_HeaderStrings[c], pos.X, pos.Y, Text.FontType.GAME, Color.White);

                                pos.X += TEXT_COLUMN_SPACINGS[c];
                            }

                            // Table
                            pos.X = windowPos.X + TEXT_START_X;
                            // Rows start TEXT_HEADER_SPACING below the headers and step down by
                            // TEXT_ROW_SPACING. The tenth row is therefore 45 + 9 × 30 = 315 below
                            // the header line.
                            pos.Y += TEXT_HEADER_SPACING;

                            for (int r = 0; r < NUM_ROWS; r++)
                            {
                                for (int c = 0; c < NUM_COLUMNS; c++)
                                {
                                    // The player's row is drawn with a red shadow. When the score
                                    // is off the page, m_PlayerScoreRow is -1 and matches no row.
                                    if (r == m_PlayerScoreRow)
                                    {
                                        Text.AddShadowText(m_TableStrings[c, r], pos.X, pos.Y, Text.FontType.GAME, Color.White, Color.Red);
                                    }
                                    else
                                    {
                                        Text.AddText(m_TableStrings[c, r], pos.X, pos.Y, Text.FontType.GAME, Color.White);
                                    }


                                    pos.X += TEXT_COLUMN_SPACINGS[c];
                                }

                                pos.X = windowPos.X + TEXT_START_X;
                                pos.Y += TEXT_ROW_SPACING;
                            }
                        }
                        break;
                    default:
                        break;
                }
            }   
        }
    }
}
