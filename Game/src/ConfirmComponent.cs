/*
 * Shows a modal confirmation box with wrapped message text and optional A/Confirm and B/Cancel
 * prompts, animated by a small state machine that Update drives. Show sets the text and box size
 * and starts TransIn. After TRANSIN_TIME the state becomes Idle, where a Select or Cancel action,
 * or a left click on a prompt's area, records a Response and starts TransOut, which ends in None.
 * Callers poll GetResponse and IsActive, and Hide, Close and CloseNow end the box from outside.
 * Draw reads only m_BackgroundAlpha and the layout values that Show and Update maintain.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;


public class ConfirmComponent : GuiComponent
{
    /// <summary>
    /// Read by callers through GetResponse: None until the box ends, Confirm or Cancel from input
    /// seen in Idle, and HiddenByGame only from Hide.
    /// </summary>
    public enum Response
    {
        None,
        Confirm,
        Cancel,
        HiddenByGame
    }

    /// <summary>
    /// Wrapped text gets the box width minus the text inset on both sides, 600 - 23 - 23 = 554
    /// pixels, and the box height is the wrapped text height plus EXTRA_BOX_HEIGHT.
    /// </summary>
    private const float BOX_WIDTH = 600;
    private const float EXTRA_BOX_HEIGHT = 150;
    private const float TEXT_START_X = 23;
    private const float TEXT_START_Y = 18;

    /// <summary>
    /// X is measured from the window's left edge and Y from its bottom edge (it is added to
    /// m_MaxBoxHeight), so a prompt sits 55 pixels above the bottom; its label starts 42 pixels
    /// right of the 32-pixel icon and 5 pixels lower.
    /// </summary>
    private const float A_PROMPT_X = 40;
    private const float A_PROMPT_Y = -55;
    private const float A_PROMPT_TEXT_X = 82;
    private const float A_PROMPT_TEXT_Y = -50;

    private const float B_PROMPT_X = 460;
    private const float B_PROMPT_Y = -55;
    private const float B_PROMPT_TEXT_X = 502;
    private const float B_PROMPT_TEXT_Y = -50;

    /// <summary>
    /// Durations in seconds, measured with Time.GetTimePauseIndependent like every state start time
    /// here.
    /// </summary>
    private const float TRANSIN_TIME = 0.5f;
    private const float TRANSOUT_TIME = 0.5f;

    enum AnimationState
    {
        None,
        TransIn,
        Idle,
        TransOut
    }

    private AnimationState m_State;
    private float m_StateStartTime;

    /// <summary>
    /// m_BackgroundAlpha drives Draw: at 0 nothing is drawn, and text and prompts appear only at
    /// exactly 1.
    /// </summary>
    private float m_MaxBoxHeight;
    private float m_BackgroundAlpha;

    private GuiWindow m_GuiWindow;

    private TALDEVANString m_ConfirmString;
    private TALDEVANString m_ConfirmButtonString;
    private TALDEVANString m_CancelButtonString;

    private bool m_ConfirmButton;
    private bool m_CancelButton;

    private Response m_Response;

    public ConfirmComponent()
    {
        m_State = AnimationState.None;
        m_StateStartTime = 0;

        m_MaxBoxHeight = 0;

        m_GuiWindow = new GuiWindow();
        m_BackgroundAlpha = 0;

        m_ConfirmString = new TALDEVANString("Confirm");

        m_ConfirmButtonString = new TALDEVANString("Confirm");
        m_CancelButtonString = new TALDEVANString("Cancel");

        m_ConfirmButton = true;
        m_CancelButton = true;

        m_Response = Response.None;
    }

    public virtual void Show(String confirm_string, bool confirm_button, bool cancel_button)
    {
        TALDEVANString lString = Text.GetNewString(confirm_string);
        Show(lString, confirm_button, cancel_button);
    }

    /// <summary>
    /// Every Show restarts the fade-in from progression 0, re-centres the box on screen and clears
    /// any earlier response, so a caller must read GetResponse before showing the box again.
    /// </summary>
    public virtual void Show(TALDEVANString confirm_string, bool confirm_button, bool cancel_button)
    {
        m_ConfirmString.Set(Text.InsertNewlinesToFitWidth(confirm_string, BOX_WIDTH - TEXT_START_X - TEXT_START_X, Text.FontType.GAME));

        m_MaxBoxHeight = Text.MeasureString(Text.FontType.GAME, m_ConfirmString).Y + EXTRA_BOX_HEIGHT;

        m_GuiWindow.SetAnimationProgression(0.0f);
        m_GuiWindow.SetPositionCentre(GraphicsManager.GetScreenSize() / 2.0f);
        m_GuiWindow.SetSize(new Vector2(BOX_WIDTH, m_MaxBoxHeight));

        m_State = AnimationState.TransIn;
        m_StateStartTime = Time.GetTimePauseIndependent();

        m_Response = Response.None;

        m_ConfirmButton = confirm_button;
        m_CancelButton = cancel_button;
    }

    /// <summary>
    /// Fades out like Close but also records HiddenByGame, so a caller polling GetResponse can tell
    /// this ending from a player's Confirm or Cancel.
    /// </summary>
    public virtual void Hide()
    {
        m_State = AnimationState.TransOut;
        m_StateStartTime = Time.GetTimePauseIndependent();

        m_Response = Response.HiddenByGame;
    }

    public virtual Response GetResponse()
    {
        return m_Response;
    }

    /// <summary>
    /// False as soon as fade-out starts, even though Draw keeps showing the fading box for
    /// TRANSOUT_TIME.
    /// </summary>
    public virtual bool IsActive()
    {
        if (m_State == AnimationState.TransIn ||
           m_State == AnimationState.Idle)
        {
            return true;
        }

        return false;

    }

    /// <summary>
    /// Starts the same fade-out as Hide but leaves m_Response unchanged.
    /// </summary>
    public virtual void Close()
    {
        m_State = AnimationState.TransOut;
        m_StateStartTime = Time.GetTimePauseIndependent();

    }

    /// <summary>
    /// Skips the fade: alpha is 0 at once, so Draw shows nothing, and the next Update (None branch)
    /// resets the window progression; m_Response is left as it was.
    /// </summary>
    public virtual void CloseNow()
    {
        m_State = AnimationState.None;
        m_StateStartTime = Time.GetTimePauseIndependent();
        m_BackgroundAlpha = 0.0f;
    }

    public override void Update()
    {
        base.Update();

        switch(m_State)
        {
            case AnimationState.TransIn:
                {
                    // Example: 0.25 s after Show, progression = 0.25 / 0.5 = 0.5, so window and
                    // alpha are half-way; the clamp keeps a late frame from going past 1.
                    float progression = (Time.GetTimePauseIndependent() - m_StateStartTime) / TRANSIN_TIME;
                    progression = MathHelper.Clamp(progression, 0.0f, 1.0f);
                    m_BackgroundAlpha = progression;

                    m_GuiWindow.SetAnimationProgression(progression);

                    if (progression >= 1.0f)
                    {
                        m_State = AnimationState.Idle;
                        m_StateStartTime = Time.GetTimePauseIndependent();
                    }

                    break;
                }

            case AnimationState.Idle:
                {
                    m_BackgroundAlpha = 1.0f;

                    m_GuiWindow.SetAnimationProgression(1.0f);

                    // Input is read only in Idle, so presses during either fade are ignored. The
                    // click area starts at the icon and is 42 x 5 larger than the label, e.g. a 90
                    // x 24 label gives a 132 x 29 area.
                    if (m_ConfirmButton == true)
                    {
                        Vector2 lPosition = m_GuiWindow.GetTopLeftPosition() + new Vector2(A_PROMPT_X, m_MaxBoxHeight + A_PROMPT_Y);
                        Vector2 lSize = new Vector2(42, 5) + Text.MeasureString(Text.FontType.GAME, m_ConfirmButtonString);

                        TALDEVANClickableBounds lBounds = new TALDEVANClickableBounds(lPosition, lSize);

                        if (InputManager.WasActionJustPressed(InputManager.eAction.Select) == true ||
                            GuiManager.GetMouseComponent().HasLeftClicked(lBounds) == true)
                        {
                            m_State = AnimationState.TransOut;
                            m_StateStartTime = Time.GetTimePauseIndependent();

                            m_Response = Response.Confirm;
                        }
                    }
                    // This check runs even if confirm fired this frame; a click on the cancel area
                    // would then overwrite Response.Confirm. The Cancel action cannot, because
                    // WasActionJustPressed returns false after any action has fired in the frame.
                    if (m_CancelButton == true)
                    {
                        Vector2 lPosition = m_GuiWindow.GetTopLeftPosition() + new Vector2(B_PROMPT_X, m_MaxBoxHeight + B_PROMPT_Y);
                        Vector2 lSize = new Vector2(42, 5) + Text.MeasureString(Text.FontType.GAME, m_CancelButtonString);

                        TALDEVANClickableBounds lBounds = new TALDEVANClickableBounds(lPosition, lSize);

                        if (InputManager.WasActionJustPressed(InputManager.eAction.Cancel) == true ||
                            GuiManager.GetMouseComponent().HasLeftClicked(lBounds) == true)
                        {
                            m_State = AnimationState.TransOut;
                            m_StateStartTime = Time.GetTimePauseIndependent();

                            m_Response = Response.Cancel;
                        }
                    }

                    break;
                }

            case AnimationState.TransOut:
                {
                    float progression = (Time.GetTimePauseIndependent() - m_StateStartTime) / TRANSOUT_TIME;
                    progression = MathHelper.Clamp(progression, 0.0f, 1.0f);

                    // Mirror of TransIn: alpha falls from 1 to 0 over TRANSOUT_TIME, then the
                    // state becomes None.
                    m_BackgroundAlpha = 1.0f - progression;
                    m_GuiWindow.SetAnimationProgression(1.0f - progression);

                    if (progression >= 1.0f)
                    {
                        m_State = AnimationState.None;
                        m_StateStartTime = Time.GetTimePauseIndependent();
                    }

                    break;
                }

            case AnimationState.None:
            default:
                {
                    m_BackgroundAlpha = 0.0f;
                    m_GuiWindow.SetAnimationProgression(0.0f);

                    break;
                }
        }
    }

    public override void Draw()
    {
        base.Draw();

        if (m_BackgroundAlpha > 0)
        {
            m_GuiWindow.Draw();

            if (m_BackgroundAlpha >= 1.0f)
            {
                Vector2 lDrawPoint = m_GuiWindow.GetTopLeftPosition();

                Text.AddText(m_ConfirmString, lDrawPoint.X + TEXT_START_X, lDrawPoint.Y + TEXT_START_Y, Text.FontType.GAME, Color.White);

                Texture2D lAButton = GuiManager.GetPromptComponent().GetButtonTexture("A");
                Texture2D lBButton = GuiManager.GetPromptComponent().GetButtonTexture("B");

                if (m_ConfirmButton == true)
                {
                    Primitives2D.AddBar(new Vector2(lDrawPoint.X + A_PROMPT_X, lDrawPoint.Y + m_MaxBoxHeight + A_PROMPT_Y), new Vector2(32, 32), Color.White, lAButton);
                    Text.AddText(m_ConfirmButtonString, lDrawPoint.X + A_PROMPT_TEXT_X, lDrawPoint.Y + m_MaxBoxHeight + A_PROMPT_TEXT_Y, Text.FontType.GAME, Color.White);
                }
                if (m_CancelButton == true)
                {
                    Primitives2D.AddBar(new Vector2(lDrawPoint.X + B_PROMPT_X, lDrawPoint.Y + m_MaxBoxHeight + B_PROMPT_Y), new Vector2(32, 32), Color.White, lBButton);
                    Text.AddText(m_CancelButtonString, lDrawPoint.X + B_PROMPT_TEXT_X, lDrawPoint.Y + m_MaxBoxHeight + B_PROMPT_TEXT_Y, Text.FontType.GAME, Color.White);
                }
            }
        }
    }
}
