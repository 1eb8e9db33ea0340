/*
 * Plays a banner across the middle of the screen that announces a turn and phase, or shows a
 * single line of info. Each start method fills and measures the two text lines, puts the text off
 * the right edge and enters Fade_In. Update then steps through fade in, fly in to the centre,
 * wait, fly out to the left and fade out, timing each stage from m_StateChangedTime on the
 * pause-independent clock. Draw only renders the alpha and x position that Update computed, so
 * Update must run every frame for the banner to move and finish.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

public class TurnDisplayComponent : GuiComponent
{
  /// <summary>
  /// States run in the order listed, and None means idle.
  /// </summary>
  private enum State
  {
    None, Fade_In, Text_Fly_In, Wait, Text_Fly_Out, Fade_Out
  }
  /// <summary>
  /// One full animation lasts 0.5 + 0.5 + 1.0 + 0.5 + 0.5 = 3 seconds, plus up to a frame per
  /// transition.
  /// </summary>
  const float FADE_IN_TIME = 0.5f;
  const float TEXT_FLY_IN_TIME  = 0.5f;
  const float WAIT_TIME = 1.0f;
  const float TEXT_FLY_OUT_TIME = 0.5f;
  const float FADE_OUT_TIME = 0.5f;

  private State m_AnimationState = State.None;
  /// <summary>
  /// This is the clock time when the current state was entered. Each state measures its progress
  /// from it.
  /// </summary>
  private float m_StateChangedTime = 0;

  private int m_Turn = 0;
  private Alliance m_Phase = Alliance.None;

  private float m_OutlineAlpha = 0.0f;

  const float BACKGROUND_START_Y_OFFSET = -30.0f;
  const float BACKGROUND_HEIGHT         = 60.0f;

  const float TEXT1_POS_Y_OFFSET = -20.0f;
  const float TEXT2_POS_Y_OFFSET = 0.0f;

  private float m_TextPosX = 0.0f;
  private TALDEVANString m_TurnText = new TALDEVANString();
  private Vector2 m_TurnTextSize = Vector2.Zero;
  private TALDEVANString m_PhaseText = new TALDEVANString();
  private Vector2 m_PhaseTextSize = Vector2.Zero;
  /// <summary>
  /// This holds the larger width and height of the two lines. It sets how far off-screen the text
  /// starts and ends, so that both lines are fully hidden.
  /// </summary>
  private Vector2 m_TextSize = Vector2.Zero;

  public TurnDisplayComponent()
    : base()
  {

  }

  public override void LoadContent(ContentManager content)
  {
    base.LoadContent(content);
  }

  public void StartTurnAnimation(int turn, Alliance phase)
  {
    m_Turn  = turn;
    m_Phase = phase;

    // Turns are shown counting from 1, so turn 0 displays as "Turn 1".
    m_TurnText.Format("Turn ", turn + 1);
    m_TurnTextSize = Text.MeasureString(Text.FontType.GAME, m_TurnText);

    m_PhaseText.Format(phase.ToString(), " Phase");
    m_PhaseTextSize = Text.MeasureString(Text.FontType.GAME, m_PhaseText);

    m_TextSize = Vector2.Max(m_TurnTextSize, m_PhaseTextSize);
    // The centre of the text starts one text width beyond the right edge of the screen.
    m_TextPosX = GraphicsManager.GetScreenWidth() + m_TextSize.X;

    m_AnimationState = State.Fade_In;
    // Update measures with the pause-independent clock, so the start time does too.
    m_StateChangedTime = Time.GetTimePauseIndependent();
  }

  public void StartTurnAnimation(int turn, Alliance phase, int wave)
  {
    m_Turn = turn;
    m_Phase = phase;

    m_TurnText.Format("Turn ", turn + 1);
    m_TurnTextSize = Text.MeasureString(Text.FontType.GAME, m_TurnText);

    // Waves are also shown counting from 1, so wave 0 displays as "Wave 1".
    m_PhaseText.Format(phase.ToString(), " Phase, Wave ", wave + 1);
    m_PhaseTextSize = Text.MeasureString(Text.FontType.GAME, m_PhaseText);

    m_TextSize = Vector2.Max(m_TurnTextSize, m_PhaseTextSize);
    m_TextPosX = GraphicsManager.GetScreenWidth() + m_TextSize.X;

    m_AnimationState = State.Fade_In;
    m_StateChangedTime = Time.GetTimePauseIndependent();
  }

  public void StartInfoAnimation(string info)
  {
    m_Turn = 0;
    m_Phase = Alliance.None;

    m_TurnText.Set(info);
    m_TurnTextSize = Text.MeasureString(Text.FontType.GAME, m_TurnText);

    // Info mode has only one line. A zero phase size makes m_TextSize equal to the info text's own
    // size.
    m_PhaseText.Clear();
    m_PhaseTextSize = Vector2.Zero;

    m_TextSize = Vector2.Max(m_TurnTextSize, m_PhaseTextSize);
    m_TextPosX = GraphicsManager.GetScreenWidth() + m_TextSize.X;

    m_AnimationState = State.Fade_In;
    m_StateChangedTime = Time.GetTimePauseIndependent();
  }

  /// <summary>
  /// Hide leaves the texts in place and does not reset m_OutlineAlpha. The banner can still be
  /// drawn until the next Update sets the alpha to 0.
  /// </summary>
  public void Hide()
  {
    m_AnimationState = State.None;
    m_StateChangedTime = Time.GetTimePauseIndependent();
  }

  public bool IsAnimating()
  {
    return m_AnimationState != State.None;
  }

  public override void Update()
  {
    base.Update();

    float time = Time.GetTimePauseIndependent();

    switch (m_AnimationState)
    {
      case State.None:
        {
          m_OutlineAlpha = 0.0f;
        }
        break;
      case State.Fade_In:
        {
          // Progress is the fraction of the stage's duration that has passed. For example, 0.25 s
          // into the 0.5 s fade gives 0.5, which becomes the alpha.
          float progress = (time - m_StateChangedTime) / FADE_IN_TIME;
          progress = MathHelper.Clamp(progress, 0.0f, 1.0f);

          m_OutlineAlpha = progress;

          // The text is held off the right edge while the background fades in.
          m_TextPosX = GraphicsManager.GetScreenWidth() + m_TextSize.X;

          if (progress >= 1.0f)
          {
            m_AnimationState = State.Text_Fly_In;
            m_StateChangedTime = time;
          }
        }
        break;

      case State.Text_Fly_In:
        {
          float progress = ((float)time - m_StateChangedTime) / TEXT_FLY_IN_TIME;
          progress = MathHelper.Clamp(progress, 0.0f, 1.0f);

          float screenRight = GraphicsManager.GetScreenWidth();
          float screenMiddle = screenRight * 0.5f;

          m_OutlineAlpha = 1.0f;
          // This moves the text centre from one text width past the right edge to the middle of
          // the screen. With a screen 1280 wide and text 200 wide, it starts at 1480 and reaches
          // 1480 − 840 = 640 when the smoothed progression reaches 1.
          m_TextPosX = screenRight + m_TextSize.X - (screenMiddle + m_TextSize.X) * MathUtils.GetSmoothedProgression(progress);

          if (progress >= 1.0f)
          {
            m_AnimationState = State.Wait;
            m_StateChangedTime = time;
          }
        }
        break;

      case State.Wait:
        {
          // The comparison is strictly greater than, so the wait lasts just over one second,
          // ending on the first frame past WAIT_TIME.
          if ((time - m_StateChangedTime) > WAIT_TIME)
          {
            m_AnimationState = State.Text_Fly_Out;
            m_StateChangedTime = time;
          }
        }
        break;

      case State.Text_Fly_Out:
        {
          float progress = ((float)time - m_StateChangedTime) / TEXT_FLY_OUT_TIME;
          progress = MathHelper.Clamp(progress, 0.0f, 1.0f);

          float screenRight = GraphicsManager.GetScreenWidth();
          float screenMiddle = screenRight * 0.5f;

          m_OutlineAlpha = 1.0f;
          // This moves the text from the middle to one text width past the left edge. With the
          // same numbers, it goes from 640 to 640 − 840 = −200.
          m_TextPosX = screenMiddle - (screenMiddle + m_TextSize.X) * MathUtils.GetSmoothedProgression(progress);

          if (progress >= 1.0f)
          {
            m_AnimationState = State.Fade_Out;
            m_StateChangedTime = time;
          }
        }
        break;

      case State.Fade_Out:
        {
          float progress = ((float)time - m_StateChangedTime) / FADE_OUT_TIME;
          progress = MathHelper.Clamp(progress, 0.0f, 1.0f);

          m_OutlineAlpha = 1.0f - progress;
          // The text stays off the left edge while the background fades out.
          m_TextPosX = -m_TextSize.X;

          if (progress >= 1.0f)
          {
            m_AnimationState = State.None;
            m_StateChangedTime = time;

            m_OutlineAlpha = 0.0f;
            // Both texts are cleared when the animation finishes, so nothing is left over for the
            // next start.
            m_TurnText.Clear();
            m_PhaseText.Clear();
          }
        }
        break;
    }
  }

  public override void Draw()
  {
    base.Draw();

    // A zero alpha covers the idle state and the ends of both fades, so nothing is drawn then.
    if (m_OutlineAlpha <= 0.0f)
      return;

    // Alpha is scaled to a byte. For example, 0.5 gives 127.
    Color outlineColour = new Color(10, 10, 10, (byte)(m_OutlineAlpha * 255.0f));

    float y = GraphicsManager.GetScreenHeight();
    float middleY = y * 0.5f;
    // The background is a full-width band 60 px tall, running from 30 px above to 30 px below the
    // vertical middle of the screen.
    Primitives2D.AddBar(new Vector2(0.0f, middleY + BACKGROUND_START_Y_OFFSET), new Vector2(GraphicsManager.GetScreenWidth(), BACKGROUND_HEIGHT), outlineColour);

    // m_TextPosX is the shared centre of both lines, so each line moves left by half its own
    // width. The turn line sits 20 px above the middle and the phase line sits at the middle.
    float x1 = m_TextPosX - m_TurnTextSize.X * 0.5f;
    float x2 = m_TextPosX - m_PhaseTextSize.X * 0.5f;
    Text.AddText(m_TurnText,  x1, middleY + TEXT1_POS_Y_OFFSET, Text.FontType.GAME, Color.White);
    Text.AddText(m_PhaseText, x2, middleY + TEXT2_POS_Y_OFFSET, Text.FontType.GAME, Color.White);
  }
}
