using Microsoft.Xna.Framework;
using System.Xml.Serialization;
using Microsoft.Xna.Framework.Content;

public class GameModeManager
{
    public static GameModeFrontend s_FrontendMode;
    public static GameModePlayGame s_PlayGameMode;
    public static GameModeSurvival s_SurvivalGameMode;
    public static GameModeEditor s_EditorMode;
    public static GameModeHeadquarters s_HeadQuartersMode;

    /// <summary>
    /// Changes only take effect in Update, so a mode is never swapped in the middle of a frame.
    /// </summary>
    private static GameMode s_CurrentMode = null;   // Current running game mode
    private static GameMode s_QueuedMode = null;    // Game mode queued to run

    static ContentManager s_ContentManager;

    private GameModeManager()
    {
    }

    public static void Init()
    {
        s_FrontendMode = new GameModeFrontend();
        s_PlayGameMode = new GameModePlayGame();
        s_SurvivalGameMode = new GameModeSurvival();
        s_EditorMode = new GameModeEditor();
        s_HeadQuartersMode = new GameModeHeadquarters();
    }

    public static void SetContentManager(ContentManager content_manager)
    {
        s_ContentManager = content_manager;
    }

    /// <summary>
    /// Updates the current game mode
    /// </summary>
    public static void Update()
    {
        Profiler.Start("GameModeManagerUpdate");

        // Check if we want to switche game modes
        if (s_QueuedMode != null)
        {
            // Already in queued mode so no change
            if (s_QueuedMode == s_CurrentMode)
            {
                s_QueuedMode = null;
            }
            else
            {
                // Finish off the current game mode
                if (s_CurrentMode != null)
                {
                    // The old mode is shut down before the new one starts.
                    s_CurrentMode.Deinitialise();
                }

                // Start up the queued game mode
                s_CurrentMode = s_QueuedMode;
                s_QueuedMode = null;

                if (s_CurrentMode != null)
                {
                    // Init and SetContentManager must have run before the first switch.
                    s_CurrentMode.Initialise(s_ContentManager);
                }
            }
        }

        // Check if the switch created an active mode
        if (s_CurrentMode != null)
        {
            s_CurrentMode.Update();
        }

        Profiler.End();
    }

    public static void Draw()
    {
        Profiler.Start("GameModeManagerDraw");
        if (s_CurrentMode != null)
        {
            s_CurrentMode.Draw();
        }

        Profiler.End();
    }

    public static void DrawTransparent()
    {
        Profiler.Start("GameModeManagerDrawTrans");
        if (s_CurrentMode != null)
        {
            s_CurrentMode.DrawTransparent();
        }

        Profiler.End();
    }

    public static void DrawShadows()
    {
        Profiler.Start("GameModeManagerDrawShad");
        if (s_CurrentMode != null)
        {
            s_CurrentMode.DrawShadows();
        }

        Profiler.End();
    }

    /// <summary>
    /// Gets the current active game mode
    /// </summary>
    /// <returns>The current game mode</returns>
    public static GameMode GetCurrentMode()
    {
        return s_CurrentMode;
    }
 
    /// <summary>
    /// Sets the current game mode to be mode
    /// </summary>
    /// <param name="mode">The game mode to switch to on the next update</param>
    public static void SetCurrentMode(GameMode mode)
    {
        // Only queued; the last call before the next Update wins.
        s_QueuedMode = mode;
    }

    /// <summary>
    /// Forces the game back to the frontend game mode
    /// </summary>
    public static void ForceReturnToFrontend()
    {
        // Switches at once without waiting for Update, and leaves any queued mode in place to run
        // on the next Update.
        if(s_CurrentMode != null)
        {
            s_CurrentMode.Deinitialise();
        }

        s_CurrentMode = s_FrontendMode;
        s_CurrentMode.Initialise(s_ContentManager);
    }
}
