/*
 * Provides the shared base for every game mode: a boot-time logo sequence, a loading screen with a
 * random tip, a scrolling credits roll, and per-level kill and experience counters. BaseInitialise
 * fills the static resources once, and all modes then share them. StartLoadingScreen records a
 * start time. DrawLoadingScreen, drawn each frame, measures its animations from that time, and
 * IsContentLoaded decides when the screen may close. A loader thread reports completion through
 * SetContentLoaded under a lock. Credits follow their own order: StartCredits resets the scroll,
 * DrawCredits advances it every frame, and HaveCreditsFinished reports the end.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using System.Collections.Generic;


/// <summary>
/// Subclasses override the virtual hooks. Most defaults here do nothing or return false, so a mode
/// only overrides what it uses.
/// </summary>
public abstract class GameMode
{
    //=============================================================
    // STATIC VARIABLES
    //-------------------------------------------------------------
    public static ContentManager s_ContentManager   = null; // For GameModes to use as the general-purpose loader
    /// <summary>
    /// Graphic 1 is drawn opaque over the full screen, and graphic 2 is laid on top of it with a
    /// pulsing alpha, so the two cross-fade.
    /// </summary>
    protected static Texture2D s_LoadingScreenGraphic1 = null;
    protected static Texture2D s_LoadingScreenGraphic2 = null;
    /// <summary>
    /// Drawn centred and unscaled by DrawCompanyLogo during the first loading screen of a run.
    /// </summary>
    public static Texture2D s_CompanyLogo = null;
    public static Texture2D s_GameLogo = null;

    /// <summary>
    /// Both windows are static, so every mode reuses the same instances, repositioned each time
    /// StartLoadingScreen runs.
    /// </summary>
    protected static GuiWindow s_TipWindow = null;
    protected static GuiCurvedWindow s_LoadingTextWindow = null;
    /// <summary>
    /// Added to the bottom-left corner of the safe area to give the tip window's centre, i.e. (left
    /// + 356, bottom - 59).
    /// </summary>
    static Vector2 TIP_WINDOW_POS_OFFSET = new Vector2(356,-59);
    static Vector2 TIP_WINDOW_SIZE = new Vector2(600,80);
    /// <summary>
    /// Inset of the tip text from the tip window's top-left corner, applied only once the window
    /// has fully opened.
    /// </summary>
    static float TIP_TEXT_X = 28;
    static float TIP_TEXT_Y = 28;

    /// <summary>
    /// Added to the bottom-right corner of the safe area, placing the "Loading" window's centre at
    /// (right - 176, bottom - 34).
    /// </summary>
    static Vector2 LOADINGTEXT_WINDOW_POS_OFFSET = new Vector2(-176,-34);
    static Vector2 LOADINGTEXT_WINDOW_SIZE = new Vector2(100,30);
    static Vector2 LOADINGTEXT_TEXT_POS_OFFSET = new Vector2(32,28);

    /// <summary>
    /// True until the first successful IsContentLoaded. While it is true, the loading screen shows
    /// only the logo sequence. Because it is static and only ever cleared, the sequence plays at
    /// most once per run.
    /// </summary>
    protected static bool s_FreshBoot = true;

    /// <summary>
    /// Filled once by SetupTips; GetRandomTip reads from it.
    /// </summary>
    private static List<string> s_LoadingTips = null;
    /// <summary>
    /// One reusable string that holds the current tip after it has been word-wrapped to the window
    /// width.
    /// </summary>
    private static TALDEVANString s_TipString = null;

    /// <summary>
    /// One line of the credits roll. Its type selects the font, and titles get wider spacing than
    /// descriptions.
    /// </summary>
    public class Credit
    {
        public enum CreditType
        {
            Title = 0,
            Description = 1
        }

        public CreditType m_CreditType;
        public string m_String;

        public Credit(CreditType type, string content)
        {
            m_CreditType = type;
            m_String = content;
        }
    }

    /// <summary>
    /// Built once by SetupCredits. List order is scroll order, and the spacing logic in DrawCredits
    /// depends on which neighbours are titles.
    /// </summary>
    static List<Credit> s_Credits = null;

    /// <summary>
    /// States of the logo intro. DrawCompanyLogo steps through them in declaration order, and Wait
    /// is final; IsContentLoaded waits for Wait on a fresh boot.
    /// </summary>
    enum CompanyLogoState
    {
        PreFadeInWait = 0,
        FadeIn = 1,
        ShowLogo = 2,
        FadeOut = 3,
        Wait = 4
    }

    /// <summary>
    /// Static, so the intro's progress survives a change of mode while it is running.
    /// </summary>
    static CompanyLogoState s_CompanyLogoState = CompanyLogoState.PreFadeInWait;

    /// <summary>
    /// Set from Time.GetTime in StartLoadingScreen. The window animation, the minimum loading time
    /// and the whole logo timeline are all measured from this value.
    /// </summary>
    private static float s_LoadingScreenStarted = 0;
    private static float s_CreditsStarted = 0;
    /// <summary>
    /// Seconds for the tip and loading windows to animate open. Their text appears only after this
    /// time.
    /// </summary>
    private const float WINDOW_ANIM_TIME = 0.5f;
    /// <summary>
    /// Logo timeline in seconds from the loading start: black until 3, a 2-second fade in, held
    /// until at least 3 + 3 = 6, then a 2-second fade out. Each step also waits for the previous
    /// screen fade to finish.
    /// </summary>
    private const float COMPANY_LOGO_PRE_FADE_IN_TIME = 3;
    private const float COMPANY_LOGO_FADE_IN_TIME = 2;
    private const float COMPANY_LOGO_TIME = 3;
    private const float COMPANY_LOGO_FADE_OUT_TIME = 2;
    /// <summary>
    /// Seconds the loading screen stays up even when content is already loaded.
    /// </summary>
    private const float MIN_LOADING_TIME = 3;
    //=============================================================
	// MEMBER VARIABLES
	//-------------------------------------------------------------
    protected int  m_EnemiesDefeatedThisLevel    = 0; // Keeps track of the number of times an enemy character has been killed in the current level.
    protected int  m_ExpEarntThisLevel = 0; // Keeps track of the amount of exp earnt in the current level.
    public static object s_LoadingLock = new object();
    /// <summary>
    /// Guards m_ContentLoaded, which a loader thread writes through SetContentLoaded while the game
    /// thread reads it in IsContentLoaded.
    /// </summary>
    private object m_ContentLoadedLock;
    private volatile bool m_ContentLoaded;

    //============================================================
    // METHODS
    //------------------------------------------------------------
    public GameMode()
    {
        m_ContentLoadedLock = new object();
        // Starts true, so a mode that never loads on another thread counts as loaded as soon as
        // the timing checks pass. A threaded load has to set it false before starting for the
        // loading screen to wait for it.
        m_ContentLoaded = true;
        m_EnemiesDefeatedThisLevel    = 0; 
        m_ExpEarntThisLevel = 0; 
    }

    /// <summary>
    /// Empty by default. Overrides call BaseInitialise to get the shared loading, credits and tip
    /// resources.
    /// </summary>
    public virtual void Initialise(ContentManager content)
    {

    }

    /// <summary>
    /// Each shared resource is loaded or created only while its field is null, so many modes can
    /// call this and the loading happens once. The content manager itself is replaced on every
    /// call, and so are the per-level counters.
    /// </summary>
    protected virtual void BaseInitialise(ContentManager content)
    {
        s_ContentManager = content;

        if (s_LoadingScreenGraphic1 == null)
        {
            s_LoadingScreenGraphic1 = content.Load<Texture2D>("Textures\\LoadingScreen1");
        }

        if (s_LoadingScreenGraphic2 == null)
        {
            s_LoadingScreenGraphic2 = content.Load<Texture2D>("Textures\\LoadingScreen2");
        }

        if (s_CompanyLogo == null)
        {
            s_CompanyLogo = content.Load<Texture2D>("Textures\\TALDEVANLogoResized");
        }

        if (s_GameLogo == null)
        {
            s_GameLogo = content.Load<Texture2D>("Textures\\Miasma_main_logo");
        }

        if (s_TipWindow == null)
        {
            s_TipWindow = new GuiWindow();
        }

        if (s_LoadingTextWindow == null)
        {
            s_LoadingTextWindow = new GuiCurvedWindow();
            // The curved "Loading" window is attached on its right side, matching its place at the
            // bottom-right of the screen.
            s_LoadingTextWindow.SetAttachSide(GuiCurvedWindow.AttachSide.Right);
        }

        if (s_LoadingTips == null)
        {
            SetupTips();
        }

        if (s_TipString == null)
        {
            s_TipString = new TALDEVANString();
        }

        if (s_Credits == null)
        {
            SetupCredits();
        }

        // A new mode starts its level statistics at zero.
        m_EnemiesDefeatedThisLevel = 0;
        m_ExpEarntThisLevel = 0;
    }


	
	//--------------------------------------------------------------
	// LoadContentThreaded
	//
	// Gives GameModes a chance to load their content from within
	// a seperate thread.
	//--------------------------------------------------------------
    public virtual void LoadContentThreaded(object state)
    {		
    }

    /// <summary>
    /// Stops ambient sound and music before a mode's threaded load begins.
    /// </summary>
    protected virtual void BaseLoadContentThreaded(object state)
    {
        AudioManager.ClearAmbient();
        AudioManager.ClearMusic();

    }


    /// <summary>
    /// Every defeat is counted. Experience is awarded only outside survival mode, and it equals the
    /// enemy's max health: an enemy with max health 40 adds 40 to m_ExpEarntThisLevel and shows
    /// "40" floating 0.5 units above its model centre.
    /// </summary>
    public virtual void SaveEnemyDefeated(GridCharacter character)
    {
        int exp = character.GetMaxHealth(); //Exp earnt is based on the max health of the enemy killed.
        m_EnemiesDefeatedThisLevel += 1;

        if (IsSurvivalMode() == false)
        {
            // Award exp
            Vector3 offset = new Vector3(0, 0.5f, 0);

            GuiManager.GetGui3DComponent().AddExperienceText(character.GetModelCentre()
                                                                        + offset, exp);

            m_ExpEarntThisLevel += exp;


        }
    }

    /// <summary>
    /// Can be called from the loader thread. The lock pairs with the one in IsContentLoaded.
    /// </summary>
    public virtual void SetContentLoaded(bool loaded)
    {
        lock (m_ContentLoadedLock)
        {
            m_ContentLoaded = loaded;
        }
    }


	
	//--------------------------------------------------------------
	// StartLoadingScreen
	//
	// Initialises the loading screen.
	//--------------------------------------------------------------
    public virtual void StartLoadingScreen()
    {   
        // Start of the timeline that drives DrawLoadingScreen, DrawCompanyLogo and the minimum
        // time in IsContentLoaded.
        s_LoadingScreenStarted = Time.GetTime();

		// Set the various parts of the loading screen .
        Rectangle safeArea = GraphicsManager.GetSafeArea();

        // Tip window centre is anchored to the safe area's bottom-left. With left 64 and bottom
        // 680, the centre lands at (420, 621).
        Vector2 tipWindowPos = new Vector2(safeArea.Left, safeArea.Bottom);
        tipWindowPos += TIP_WINDOW_POS_OFFSET;
        s_TipWindow.SetPositionCentre(tipWindowPos);
        s_TipWindow.SetSizeInner(TIP_WINDOW_SIZE);

        Vector2 LoadingTextWindowPos = new Vector2(safeArea.Right, safeArea.Bottom);
        LoadingTextWindowPos += LOADINGTEXT_WINDOW_POS_OFFSET;
        s_LoadingTextWindow.SetPositionCentre(LoadingTextWindowPos);
        s_LoadingTextWindow.SetSizeInner(LOADINGTEXT_WINDOW_SIZE);

        // A random tip is wrapped to the 600-pixel inner width using the game font, so each
        // loading screen can show a different tip.
        s_TipString.Set(Text.InsertNewlinesToFitWidth(Text.GetNewString(GetRandomTip()), 
                                                        TIP_WINDOW_SIZE.X,
                                                        Text.FontType.GAME));
        
        // The logo state is reset only on a fresh boot. Afterwards it stays in Wait, and the logo
        // checks in IsContentLoaded are skipped anyway.
        if (s_FreshBoot)
        {
            s_CompanyLogoState = CompanyLogoState.PreFadeInWait;
        }
    }

    /// <summary>
    /// The first credit starts at the bottom edge of the screen, and the background fade-in is
    /// timed from now.
    /// </summary>
    public virtual void StartCredits()
    {
        s_CreditsStarted = Time.GetTime();
        s_CreditPos = GraphicsManager.GetScreenHeight();
        s_CurrentCredit = 0;
    }

    /// <summary>
    /// Done once the last credit has become the current one and the scroll position of that credit
    /// has reached the top edge (0 or above the screen).
    /// </summary>
    public virtual bool HaveCreditsFinished()
    {
        if (s_CurrentCredit >= s_Credits.Count - 1 && s_CreditPos <= 0)
        {
            return true;
        }
        return false;
    }
	
	//--------------------------------------------------------------
	// IsContentLoaded
	//
	// Returns whether the state has finished loading.
	//--------------------------------------------------------------
    public virtual bool IsContentLoaded()
    {
        // Make sure minimum company logo time has passed
        if (s_FreshBoot)
        {
            // On a fresh boot, loading cannot finish until the logo has faded out completely, so
            // the logo intro always plays in full.
            if (s_CompanyLogoState != CompanyLogoState.Wait ||
               Fade.IsFullyFadedOut() ==  false)
            {
                return false;
            }
        }
        
        // Holds the screen for at least MIN_LOADING_TIME seconds after StartLoadingScreen, even
        // when content is ready.
        if (Time.GetTime() < s_LoadingScreenStarted + MIN_LOADING_TIME)
        {
            return false;
        }

        // Clearing s_FreshBoot here, on the first success, makes every later loading screen skip
        // the logo and draw the tip screen.
        lock (m_ContentLoadedLock)
        {
            if (m_ContentLoaded)
            {
                s_FreshBoot = false;
                return true;
            }
        }

        return false;
    }

	
	//--------------------------------------------------------------
	// IsLoading
	//
	// Returns whether the state is loading something where it would
	// be advantageous to show the loading screen.
	//--------------------------------------------------------------
    public virtual bool IsLoading()
    {
        // The default reports no loading, so a mode that overrides nothing never asks for the
        // loading screen.
        return false;
    }

	
	//--------------------------------------------------------------
	// Deinitialise
	//
	// Allows the game mode to unload any resources it used.
	//--------------------------------------------------------------
    public virtual void Deinitialise()
    {
    }

	
	//--------------------------------------------------------------
	// Update
	//
	// Allows the game mode to update itself.
	//--------------------------------------------------------------
    public virtual void Update()
    {
    }
	
	//--------------------------------------------------------------
	// Draw
	//
	// Allows the game mode to draw itself.
	//-------------------------------------------------------------- 
    public virtual void Draw()
    {
    }

	
	//--------------------------------------------------------------
	// DrawLoadingScreen
	//
	// Draws a generic loading screen.	
	//--------------------------------------------------------------
	public virtual void DrawLoadingScreen()
    {
        // During the first load of a run, the logo sequence replaces the whole loading screen.
        if (s_FreshBoot)
        {
            DrawCompanyLogo();
            return;
        }

        float t = Time.GetTime();
        // (sin t + 1) / 2 swings between 0 and 1 over a period of 2π seconds, and is used as the
        // alpha of the second graphic.
        float loadingNever = (float)(Math.Sin(t) + 1) / 2;
        Color col1 = new Color(1f,1f,1f,1f);
        Color col2 = new Color(1,1,1,loadingNever);
        float width = GraphicsManager.GetScreenWidth();
        float height = GraphicsManager.GetScreenHeight();

        //Draw a loading screen
        Primitives2D.AddBar(new Vector2(0,0),new Vector2(width,height),col1,s_LoadingScreenGraphic1);
        Primitives2D.AddBar(new Vector2(0,0),new Vector2(width,height),col2,s_LoadingScreenGraphic2);

        // Draw the window that contains Miasma tips
        float progression = (Time.GetTime() - s_LoadingScreenStarted) / WINDOW_ANIM_TIME;
        progression = MathHelper.Clamp(progression, 0, 1);

        s_TipWindow.SetAnimationProgression(progression);
        s_TipWindow.Draw();


        // Text is drawn only once the window is fully open, so it never overhangs a half-animated
        // frame.
        if (progression >= 1)
        {
            Vector2 textPos = s_TipWindow.GetTopLeftPosition();
            textPos.X += TIP_TEXT_X;
            textPos.Y += TIP_TEXT_Y;

            Text.AddOutlineText(s_TipString, textPos.X, textPos.Y,
                                Text.FontType.GAME, Color.White, Color.Black);

        }

        // Draw Loading... window
        s_LoadingTextWindow.SetAnimationProgression(progression);
        s_LoadingTextWindow.Draw();

        if (progression >= 1)
        {
            // Create the 'Loading' String
            TALDEVANString loadingString = Text.GetNewString("Loading");

            // Takes t modulo 0.8 by repeated subtraction. Each 0.2 s slice adds a dot, giving 0 to
            // 3 dots per 0.8 s cycle: at t = 5.5, t2 = 0.7, so 3 dots.
            float t2 = t;
            while (t2 >= 0.8f)
            {
                t2 -= 0.8f;
            }
            
            int dots = (int)(t2 / 0.2f);
            
            for (int i = 0; i < dots; i++)
            {
                loadingString.Append(".");
            }

            Vector2 loadingTextPos = s_LoadingTextWindow.GetTopLeftPosition();
            loadingTextPos += LOADINGTEXT_TEXT_POS_OFFSET;

            Text.AddOutlineText(loadingString, loadingTextPos.X, loadingTextPos.Y,
                                Text.FontType.GAME, Color.White, Color.Black);
        }
    }

    /// <summary>
    /// Vertical gaps in pixels: 50 next to a title, 30 between descriptions. Credits fade within
    /// 150 pixels of the top and bottom edges.
    /// </summary>
    const float CREDIT_TITLE_SEPERATION = 50;
    const float CREDIT_SEPERATION = 30;
    const float CREDIT_FADE_DISTANCE = 150;
    const float CREDITS_FADE_IN_TIME = 1f;

    /// <summary>
    /// Pixels scrolled per DrawCredits call, so scroll speed follows the frame rate.
    /// </summary>
    const float CREDITS_SPEED = 2f;

    /// <summary>
    /// s_CurrentCredit is the newest credit on screen, i.e. the lowest one. s_CreditPos is its y
    /// position, and every earlier credit is drawn above it.
    /// </summary>
    static int s_CurrentCredit = 0;
    static float s_CreditPos = 0;


    /// <summary>
    /// Darkens the screen over one second and only then starts scrolling. Each call moves the roll
    /// up, brings in the next credit when there is room, and draws the visible credits from the
    /// bottom up.
    /// </summary>
    public virtual void DrawCredits()
    {
        float xPos = 200;
        float y = GraphicsManager.GetScreenHeight();

        float fadeInProgress = (Time.GetTime() - s_CreditsStarted) / CREDITS_FADE_IN_TIME;
        fadeInProgress = MathHelper.Clamp(fadeInProgress, 0, 1);

        float opacity = 0.6f;
        // The overlay fades to at most 60 percent black, so the scene behind stays faintly
        // visible.
        Color col = new Color(0, 0, 0, opacity * fadeInProgress);

        // Make the background black
        Primitives2D.AddBar(Vector2.Zero, GraphicsManager.GetScreenSize(), col);
        
        if (fadeInProgress >= 1)
        {
            s_CreditPos -= CREDITS_SPEED;

            if (s_CurrentCredit < s_Credits.Count -1)
            {
                Credit current = s_Credits[s_CurrentCredit];
                Credit next = s_Credits[s_CurrentCredit + 1];

                float dist = CREDIT_SEPERATION;

                // The gap before the next credit is widened when either neighbour is a title,
                // matching the spacing used when drawing.
                if (current.m_CreditType == Credit.CreditType.Title ||
                    next.m_CreditType == Credit.CreditType.Title)
                {
                    dist = CREDIT_TITLE_SEPERATION;
                }

                // Once the current credit has risen one gap above the bottom, the next one takes
                // over at that gap below. With height 720 and gap 30, at y below 690 the index
                // moves on and y becomes about 720 again.
                if (s_CreditPos < y - dist)
                {
                    s_CurrentCredit += 1;
                    s_CreditPos += dist;
                }
            }

            float pos = s_CreditPos;

            // Walks from the newest credit back to the first. Each one is placed a gap higher than
            // the one drawn before it.
            for (int i = s_CurrentCredit; i >= 0; i--)
            {
                Credit credit = s_Credits[i];

                float fade = 1;

                // Fades in across the bottom 150 pixels and out across the top 150. With height
                // 720, y = 645 gives 0.5 and y = 30 gives 0.2.
                if (pos > y - CREDIT_FADE_DISTANCE)
                {
                    fade = (y - pos) / CREDIT_FADE_DISTANCE;
                }
                else if (pos < CREDIT_FADE_DISTANCE)
                {
                    fade = pos / CREDIT_FADE_DISTANCE;
                }

                fade = MathHelper.Clamp(fade, 0, 1);
                Color color = new Color(1, 1, 1, fade);
                // Titles use a red shadow that fades along with the text.
                Color shadowColor = new Color(1, 0, 0, fade);

                if (credit.m_CreditType == Credit.CreditType.Title)
                {
                    Text.AddShadowText(Text.GetNewString(credit.m_String), xPos, pos, Text.FontType.GAME_SUB_TITLE, color, shadowColor);
                }
                else
                {
                    Text.AddText(Text.GetNewString(credit.m_String), xPos, pos, Text.FontType.GAME, color);

                }

                // The same spacing rule as when advancing: 50 when this credit or the one above it
                // (index i - 1) is a title, otherwise 30.
                float offset = CREDIT_SEPERATION;

                if (credit.m_CreditType == Credit.CreditType.Title ||
                    (i > 0 && s_Credits[i-1].m_CreditType == Credit.CreditType.Title))
                {
                    offset = CREDIT_TITLE_SEPERATION;
                }

                pos -= offset;
                
                // Credits further up are off-screen, so drawing stops early.
                if (pos < -100)
                {
                    return;
                }
            }
        }
    }


    /// <summary>
    /// Draws one frame of the logo intro and moves its state forward. The state changes when the
    /// time has passed and the global screen fade reports it is done. Every state clears to black,
    /// and Wait draws nothing else.
    /// </summary>
    public virtual void DrawCompanyLogo()
    {
        // Zoom is 0.9 when the fade in begins (3 s) and grows by 0.1 every 6 s, clamped to 0.8 to
        // 1. At the start it is 0.85, and at 6 s it is 0.95.
        float zoom = 0.9f + 0.1f * ((Time.GetTime() - (s_LoadingScreenStarted + COMPANY_LOGO_PRE_FADE_IN_TIME)) / (COMPANY_LOGO_TIME * 2));
        zoom = MathHelper.Clamp(zoom, 0.8f, 1);

        switch (s_CompanyLogoState)
        {
            case CompanyLogoState.PreFadeInWait:
                {
                    Primitives2D.AddBar(Vector2.Zero, GraphicsManager.GetScreenSize(), Color.Black);

                    // Waits out the pre-fade time and any fade still running, then starts a
                    // 2-second fade in.
                    if (Time.GetTime() > s_LoadingScreenStarted + COMPANY_LOGO_PRE_FADE_IN_TIME &&
                        Fade.IsFullyFadedIn())
                    {
                        Fade.StartFadeIn(COMPANY_LOGO_FADE_IN_TIME);
                        s_CompanyLogoState = CompanyLogoState.FadeIn;
                    }
                    break;
                }
            case CompanyLogoState.FadeIn:
                {
                    Primitives2D.AddBar(Vector2.Zero, GraphicsManager.GetScreenSize(), Color.Black);

                    Vector2 size = new Vector2(s_CompanyLogo.Width, s_CompanyLogo.Height);
                    size *= zoom;

                    // Centred in unscaled screen coordinates, to match AddBarUnscaled, so the logo
                    // keeps its pixel size.
                    Vector2 pos = (GraphicsManager.GetScreenSizeNoScaling() / 2) - (size / 2);
                    
                    Primitives2D.AddBarUnscaled(pos, size, Color.White, s_CompanyLogo);

                    if (Fade.IsFullyFadedIn())
                    {
                        s_CompanyLogoState = CompanyLogoState.ShowLogo;
                    }
                    break;
                }
            case CompanyLogoState.ShowLogo:
                {
                    Primitives2D.AddBar(Vector2.Zero, GraphicsManager.GetScreenSize(), Color.Black);

                    Vector2 size = new Vector2(s_CompanyLogo.Width, s_CompanyLogo.Height);
                    size *= zoom;

                    Vector2 pos = (GraphicsManager.GetScreenSizeNoScaling() / 2) - (size / 2);

                    Primitives2D.AddBarUnscaled(pos, size, Color.White, s_CompanyLogo);

                    // After 6 s from the start, and with the fade in complete, starts a 2-second
                    // fade out.
                    if (Time.GetTime() > s_LoadingScreenStarted + COMPANY_LOGO_PRE_FADE_IN_TIME + COMPANY_LOGO_TIME && 
                        Fade.IsFullyFadedIn())
                    {
                        Fade.StartFadeOut(COMPANY_LOGO_FADE_OUT_TIME);
                        s_CompanyLogoState = CompanyLogoState.FadeOut;
                    }
                    break;
                }
            case CompanyLogoState.FadeOut:
                {
                    Primitives2D.AddBar(Vector2.Zero, GraphicsManager.GetScreenSize(), Color.Black);

                    Vector2 size = new Vector2(s_CompanyLogo.Width, s_CompanyLogo.Height);
                    size *= zoom;

                    Vector2 pos = (GraphicsManager.GetScreenSizeNoScaling() / 2) - (size / 2);

                    Primitives2D.AddBarUnscaled(pos, size, Color.White, s_CompanyLogo);

                    // Reaching Wait is what lets IsContentLoaded finish on a fresh boot.
                    if (Fade.IsFullyFadedOut())
                    {
                        s_CompanyLogoState = CompanyLogoState.Wait;
                    }
                    break;
                }
            // Wait, the final state, keeps the screen black.
            default:
                {
                    Primitives2D.AddBar(Vector2.Zero, GraphicsManager.GetScreenSize(), Color.Black);
                    break;
                }
        }
    }

    /// <summary>
    /// The pos argument is the logo's centre. Four red-tinted copies are drawn, each offset by a
    /// further random -5 plus RandomNG.GetFloat(10) on both axes, and then the normal logo is drawn
    /// on top, all at alpha progression.
    /// </summary>
    public virtual void DrawGameLogo(Vector2 pos, float progression)
    {
        Vector2 size = new Vector2(s_GameLogo.Width, s_GameLogo.Height);
        pos -= size / 2;

        Color normalCol = new Color(1, 1, 1, progression);
        Color flashCol = new Color(1, 0.5f, 0.5f, progression);

        Vector2 drawPos = pos;

        float alpha = 0.7f;

        for (int i = 0; i < 4; i++)
        {
            drawPos.X += -5 + RandomNG.GetFloat(10);
            drawPos.Y += -5 + RandomNG.GetFloat(10);

            // Alpha is multiplied by a new random factor every pass, and the tint's alpha byte
            // shrinks by it cumulatively, so later copies fade quickly: 255 at 0.35 gives 89, then
            // 89 at 0.175 gives 15.
            alpha *= RandomNG.GetFloat();
            flashCol.A = (byte)(flashCol.A * alpha);

            Primitives2D.AddBar(drawPos, size, flashCol, s_GameLogo);
        }

        Primitives2D.AddBar(pos, size, normalCol, s_GameLogo);
    }

    public virtual void DrawTransparent()
    {
    }

    public virtual void DrawShadows()
    {
    }

    //==================================
	// IsPlayGameMode
	//-------------------------------
    public virtual bool IsPlayGameMode()
    {
        // Type flags that subclasses override to identify themselves. SaveEnemyDefeated checks
        // IsSurvivalMode.
        return false;
    }

    //==================================
    // IsSurvivalMode
    //-------------------------------
    public virtual bool IsSurvivalMode()
    {
        return false;
    }

	
	
	//==================================
	// IsEditorMode
	//-------------------------------
    public virtual bool IsEditorMode()
    {
        return false;
    }

    //--------------------------------------------------------------
    // GetGridFocus
    //
    // Returns positions the camera should target to fit them all on
    // the screen.
    //--------------------------------------------------------------
    public virtual void GetGridFocus(List<GridPosition> positions)
    {
    } 
    
    //------------------------------------------------------------
    // GetCursorPosition
    //------------------------------------------------------------
    public virtual GridPosition? GetCursorPosition()
    {
        // Null means this mode has no grid cursor.
        return null;
    }

    /// <summary>
    /// Returns the merged world-space bounds of every mesh in Mesh.s_Meshes. Merging the first box
    /// with itself again does not change the result.
    /// </summary>
    public virtual BoundingBox GetMeshExtents()
    {
        if (Mesh.s_Meshes.Count == 0)
        {
            // With no meshes, the result is a default box with both corners at the origin.
            return new BoundingBox();
        }

        BoundingBox completeBB = Mesh.s_Meshes[0].GetTransformedBoundingBox();

        foreach (Mesh mesh in Mesh.s_Meshes)
        {
            completeBB = BoundingBox.CreateMerged(completeBB, mesh.GetTransformedBoundingBox());
        }

        return completeBB;
    }


    //---------------------------------------------------------------
    // DebugFinishLevel
    //
    //---------------------------------------------------------------
    public virtual void DebugFinishLevel()
    {
    }

    /// <summary>
    /// Fills the tip list once. Its count bounds the random index in GetRandomTip.
    /// </summary>
    private static void SetupTips()
    {
        s_LoadingTips = new List<string>();

        s_LoadingTips.Add("Use cover!  This greatly reduces the damage you receive from enemy attacks.");
        s_LoadingTips.Add("You can use the 'EMP Stun' ability to force an enemy out of cover, as they will stand up from the blast.");
        s_LoadingTips.Add("When in command of an ally, their weapon range is shown as a dashed line around them.  It is white when you have enough AP to fire, and black when you have insufficient AP.");
        s_LoadingTips.Add("Boost your allies' abilities when they are back at HeadQuarters.  Spend accumulated EXP to bolster their offensive and defensive capabilities!");
        s_LoadingTips.Add("Choose wisely!  The decisions you make during conversations will alter your allies' feelings towards you.");
        s_LoadingTips.Add("The sentry mech's attacks are devastating!  The only way to survive is to get behind some cover.");
        s_LoadingTips.Add("Remember to stock up on new items when you return to HeadQuarters!  You never know when you'll need them on the field.");
        s_LoadingTips.Add("Miasma is the maiden title from Indie Developer TALDEVAN Games.\nhttp://www.taldevan-games.example");
        s_LoadingTips.Add("Flank your enemies!  Attacks from the side, or even better, from behind, do more damage.");
        s_LoadingTips.Add("When moving an ally, green squares show valid destinations for them to move to.  Blue squares show potential cover positions.");
        s_LoadingTips.Add("Consider line-of-sight when moving an ally into cover.  If the cover doesn't block the line of attack, you won't get the benefits.");
        s_LoadingTips.Add("Enemies too entrenched in cover?  Flank them and shoot them out in the open!");
        s_LoadingTips.Add("Finish the level in fewer turns, and you will earn more EuroDollars!");
        s_LoadingTips.Add("Enemies will move to attack you more readily if they are facing you.  You may be able to get closer to an enemy by approaching from the side or from behind.");
        s_LoadingTips.Add("Miasma is the name of the city in which your CiFT cell is based.");
        s_LoadingTips.Add("Vilhelm Industries was incorporated in the mid-22nd Century, and became extremely profitable after marketing an effective anti-flu drug.");
        s_LoadingTips.Add("You can preview the weapons range and quadrants of awareness of any character by moving the cursor over them and pressing B.");
        s_LoadingTips.Add("A two-tone alert sound is triggered when an enemy detects your presence; this should be your cue to set up an attack for them.  Or at least to find some cover.");
        s_LoadingTips.Add("Your weapons do the most damage at the minimum range, and the least damage at their maximum range, so get in close for the best attacks.");
        s_LoadingTips.Add("If you get in close for a high-powered attack, be sure to finish off your opponent.  Otherwise their return attack could be equally devastating.");
        s_LoadingTips.Add("It's extremely hard to take down the highly armoured sentry mech.  You may be able to use the EMP Stun ability to temporarily disable it, though.");
        s_LoadingTips.Add("Those red and yellow barrels look dangerous - who knows what will happen if they catch a few stray bullets.");
        s_LoadingTips.Add("You won't be spotted by an enemy when dynamic camouflage is activated.");
        s_LoadingTips.Add("Even if you've been spotted, dynamic camouflage makes you harder to hit and will reduce damage taken from enemy shots.");
        s_LoadingTips.Add("When trying to avoid detection, use solid walls as well as quadrants of awareness to sneak up on an enemy.");
        s_LoadingTips.Add("Stuck?  Check the TALDEVAN Games forums at http://www.taldevan-games.example/forums/");
        s_LoadingTips.Add("Your objectives are briefed at the start of the mission, and usually pointed out by the yellow arrows and a yellow square underneath.");
        s_LoadingTips.Add("While moving an ally, enemies appear highlighted with a red square if your character will have a line of sight to attack them.");
        s_LoadingTips.Add("Your EXP is shared between the whole team, so be careful not to spend it all on upgrades for a single character!  Unless you want to.");
        s_LoadingTips.Add("Use abilities by selecting a character, then pressing X.");
        s_LoadingTips.Add("Use items by selecting a character, then pressing Y.");
        s_LoadingTips.Add("Use the Left Bumper (previous) and Right Bumper (next) to quickly select between units.");
        s_LoadingTips.Add("If you have an Xbox Live Gold account and an active internet connection, you will automatically share survival highscores with other Miasma players worldwide.");
    }

    /// <summary>
    /// Relies on SetupTips having run, which BaseInitialise ensures. The index comes from
    /// RandomNG.GetInt with the list count.
    /// </summary>
    private static string GetRandomTip()
    {
        int index = RandomNG.GetInt(s_LoadingTips.Count);

        return s_LoadingTips[index];
    }

    /// <summary>
    /// Builds the credits in scroll order. Titles widen the gap on both sides in DrawCredits, and
    /// empty descriptions act as blank spacer lines between groups.
    /// </summary>
    private static void SetupCredits()
    {
        s_Credits = new List<Credit>();

        s_Credits.Add(new Credit(Credit.CreditType.Title, "Miasma"));
        s_Credits.Add(new Credit(Credit.CreditType.Description, "v1.2"));
        s_Credits.Add(new Credit(Credit.CreditType.Description, "Created by TALDEVAN Games (www.taldevan-games.example)"));
        s_Credits.Add(new Credit(Credit.CreditType.Title, "Progamming and Design"));
        s_Credits.Add(new Credit(Credit.CreditType.Description, "Daniel Hart"));
        s_Credits.Add(new Credit(Credit.CreditType.Title, "UI Graphics, Logos and Cover Art"));
        s_Credits.Add(new Credit(Credit.CreditType.Description, "Graham Lowe"));
        s_Credits.Add(new Credit(Credit.CreditType.Title, "UI Status Icons"));
        s_Credits.Add(new Credit(Credit.CreditType.Description, "Evan Tully"));
        s_Credits.Add(new Credit(Credit.CreditType.Title, "3D Models"));

        // Empty descriptions are still counted and spaced like text, leaving a 30-pixel blank
        // line.
        s_Credits.Add(new Credit(Credit.CreditType.Description, ""));
        s_Credits.Add(new Credit(Credit.CreditType.Description, "Pistol"));
        s_Credits.Add(new Credit(Credit.CreditType.Description, "Created by Psionic3D (www.psionic3d.co.uk)")); 
        s_Credits.Add(new Credit(Credit.CreditType.Description, ""));

        s_Credits.Add(new Credit(Credit.CreditType.Description, "Futuristic Sniper Rifle"));
        s_Credits.Add(new Credit(Credit.CreditType.Description, "Created by GKP Ltd (www.the3dstudio.com)")); 
        s_Credits.Add(new Credit(Credit.CreditType.Description, ""));

        s_Credits.Add(new Credit(Credit.CreditType.Description, "Sci-fi model pack, downtown model pack, ruins pack and junkyard model pack"));
        s_Credits.Add(new Credit(Credit.CreditType.Description, "Created by Dexsoft Games (www.dexsoft-games.com)"));
        s_Credits.Add(new Credit(Credit.CreditType.Description, ""));

        s_Credits.Add(new Credit(Credit.CreditType.Description, "Errick, Mech and Sentry Mech Models"));
        s_Credits.Add(new Credit(Credit.CreditType.Description, "Created by Dexsoft Games (www.dexsoft-games.com)"));
        s_Credits.Add(new Credit(Credit.CreditType.Description, ""));

        s_Credits.Add(new Credit(Credit.CreditType.Description, "Hover Tank model pack"));
        s_Credits.Add(new Credit(Credit.CreditType.Description, "Created by Dexsoft Games (www.dexsoft-games.com)"));
        s_Credits.Add(new Credit(Credit.CreditType.Description, ""));
        
        s_Credits.Add(new Credit(Credit.CreditType.Description, "Paul, Savoski and Assassin Models"));
        s_Credits.Add(new Credit(Credit.CreditType.Description, "Created via Mixamo Custom Character Pro (www.mixamo.com)"));
        s_Credits.Add(new Credit(Credit.CreditType.Description, ""));

        s_Credits.Add(new Credit(Credit.CreditType.Description, "Lina Model"));
        s_Credits.Add(new Credit(Credit.CreditType.Description, "Created by Axyz Design (www.axyz-design.com)"));
        s_Credits.Add(new Credit(Credit.CreditType.Description, ""));

        s_Credits.Add(new Credit(Credit.CreditType.Description, "Crates and barrels pack"));
        s_Credits.Add(new Credit(Credit.CreditType.Description, "Created by Psionic and forum members (www.psionic3d.co.uk)"));
        s_Credits.Add(new Credit(Credit.CreditType.Description, ""));

        s_Credits.Add(new Credit(Credit.CreditType.Description, "Explosive Barrel"));
        s_Credits.Add(new Credit(Credit.CreditType.Description, "Created by GreyHarbour (greyharbour.example)"));

        s_Credits.Add(new Credit(Credit.CreditType.Title, "Animation"));
        s_Credits.Add(new Credit(Credit.CreditType.Description, "Animations for Paul, Lina, Savoski and Assassin powered by Mixamo (www.mixamo.com)"));

        s_Credits.Add(new Credit(Credit.CreditType.Title, "Music"));
        s_Credits.Add(new Credit(Credit.CreditType.Description, "Echoes of the Past"));
        s_Credits.Add(new Credit(Credit.CreditType.Description, "by Helen Marsh (www.helen-marsh.example)"));
        s_Credits.Add(new Credit(Credit.CreditType.Description, ""));

        s_Credits.Add(new Credit(Credit.CreditType.Description, "Starfield"));
        s_Credits.Add(new Credit(Credit.CreditType.Description, "by Ben Carver (www.shockwave-sound.com)"));
        s_Credits.Add(new Credit(Credit.CreditType.Description, ""));

        s_Credits.Add(new Credit(Credit.CreditType.Description, "Cyberfuture"));
        s_Credits.Add(new Credit(Credit.CreditType.Description, "by The Music Bakery (www.musicbakery.com)"));
        s_Credits.Add(new Credit(Credit.CreditType.Description, ""));

        s_Credits.Add(new Credit(Credit.CreditType.Description, "Star Walk"));
        s_Credits.Add(new Credit(Credit.CreditType.Description, "by The Music Bakery (www.musicbakery.com)"));
        s_Credits.Add(new Credit(Credit.CreditType.Description, ""));

        s_Credits.Add(new Credit(Credit.CreditType.Description, "Moving On"));
        s_Credits.Add(new Credit(Credit.CreditType.Description, "by Helen Marsh (www.helen-marsh.example)"));
        s_Credits.Add(new Credit(Credit.CreditType.Description, ""));

        s_Credits.Add(new Credit(Credit.CreditType.Description, "Astronavigator"));
        s_Credits.Add(new Credit(Credit.CreditType.Description, "by Ben Carver (www.shockwave-sound.com)"));
        s_Credits.Add(new Credit(Credit.CreditType.Description, ""));

        s_Credits.Add(new Credit(Credit.CreditType.Description, "Solar Winds"));
        s_Credits.Add(new Credit(Credit.CreditType.Description, "by Ben Carver (www.shockwave-sound.com)"));
        s_Credits.Add(new Credit(Credit.CreditType.Description, ""));

        s_Credits.Add(new Credit(Credit.CreditType.Description, "Crystal Horizon"));
        s_Credits.Add(new Credit(Credit.CreditType.Description, "by Ben Carver (www.shockwave-sound.com)"));
        s_Credits.Add(new Credit(Credit.CreditType.Description, ""));

        s_Credits.Add(new Credit(Credit.CreditType.Description, "Boot It Up"));
        s_Credits.Add(new Credit(Credit.CreditType.Description, "by Helen Marsh (www.helen-marsh.example)"));
        s_Credits.Add(new Credit(Credit.CreditType.Description, ""));
        s_Credits.Add(new Credit(Credit.CreditType.Description, "Thanks to codewright for his XNA Highscores Component"));
        s_Credits.Add(new Credit(Credit.CreditType.Description, "(www.codewright.example)"));

        s_Credits.Add(new Credit(Credit.CreditType.Title, "Testing Heroes"));
        s_Credits.Add(new Credit(Credit.CreditType.Description, "Nina Rowe"));
        s_Credits.Add(new Credit(Credit.CreditType.Description, "Tom Fielding"));
        s_Credits.Add(new Credit(Credit.CreditType.Description, "Karl Heist"));
        s_Credits.Add(new Credit(Credit.CreditType.Description, "Jon Pike"));
        s_Credits.Add(new Credit(Credit.CreditType.Description, "Lee Ford"));
        s_Credits.Add(new Credit(Credit.CreditType.Description, "Ian Grove"));
        
        s_Credits.Add(new Credit(Credit.CreditType.Title, "Special Thanks"));
        s_Credits.Add(new Credit(Credit.CreditType.Description, "Mary Stone"));
        s_Credits.Add(new Credit(Credit.CreditType.Description, "Owen Blake"));
        s_Credits.Add(new Credit(Credit.CreditType.Description, "Ray Dunn"));
        s_Credits.Add(new Credit(Credit.CreditType.Description, "Kurt Mills"));
        
        s_Credits.Add(new Credit(Credit.CreditType.Description, ""));
        // The roll ends on an empty description. HaveCreditsFinished waits for this last entry to
        // reach the top, so the final text lines scroll off first.
        s_Credits.Add(new Credit(Credit.CreditType.Description, "Miasma is a copyright of TALDEVAN Games 2010."));
        s_Credits.Add(new Credit(Credit.CreditType.Description, "Thanks for playing!"));
        s_Credits.Add(new Credit(Credit.CreditType.Description, "Be sure to visit our forums at www.taldevan-games.example to share tips, complaints, and suggestions."));
        s_Credits.Add(new Credit(Credit.CreditType.Description, ""));
    }
}
