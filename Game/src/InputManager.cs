/*
 * Maps game actions to gamepad buttons and keys and answers input queries through static state.
 * Init must run first: it creates a Button tracker for every Buttons value and builds the
 * ActionMap table. Update then runs each frame to clear the eat flag, pick the mode flags from the
 * debug, play or editor state, and feed the controlling pad's state to every tracker. Action
 * queries scan the table filtered by the current mode, and the first action reported as just
 * pressed in a frame blocks every later one until the next Update.
 * GetHasAnyControllerPressedAOrStart chooses the controlling pad.
 */
using System;
using System.Linq;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

//*****************************************************************************

public class InputManager
{
    /// <summary>
    /// Records which device produced the most recent hit; set by the button and action queries and
    /// by pad selection.
    /// </summary>
    public enum InputType
    {
        None = 0,
        GamePad = 1,
        Keyboard = 2,
        Mouse = 3
    }

    /// <summary>
    /// Bit flags: an ActionMap row applies when its flags share a bit with s_ModeFlags. All (65535)
    /// shares a bit with every non-empty mode here, so ToggleDebugMenu and DebugFreezeProfiler work
    /// in any mode.
    /// </summary>
    public enum eMode
    {
        Game   = 1<<0,
        Editor = 1<<1,
        Debug  = 1<<2,

        None = 0,
        All = 65535
    }


    private static eMode s_ModeFlags = eMode.Game;
    /// <summary>
    /// Set when WasActionJustPressed reports a hit and cleared at the start of Update.
    /// </summary>
    private static bool s_EatInputThisFrame = false;

    /// <summary>
    /// Until a pad is chosen, Update polls no buttons, so the trackers receive no new state.
    /// </summary>
    private static bool s_ControllingPlayerIndexSet = false;
    private static PlayerIndex s_ControllingPlayerIndex = PlayerIndex.One;
    private static InputType s_LastInputType = InputType.None;

    //*****************************************************************************

    public enum eAction
    {
        Up,
        Down,
        Left,
        Right,
        Select,
        Cancel,
        UseItem,
        UseAbility,
        EndTurn,
        SwitchCam,
        Preview,
        NextTarget,
        PreviousTarget,
        Pause,
        SwitchHeadQuartersModeToCharacters,
        SwitchHeadQuartersModeToItems,
        SwitchHeadQuartersCharacterLeft,
        SwitchHeadQuartersCharacterRight,
        AddChar,
        AddCover,
        AddVehicle,
        AddGoalMarker,
        SaveLevel,
        CycleCharacter,
        DeleteObject,
        RotateObject,
        TweakPosition,
        TweakRotation,

        ToggleEffects,
        ToggleShadowMap,
        ToggleDebugMenu,
        DebugUp,
        DebugDown,
        DebugLeft,
        DebugRight,
        DebugSelect,
        DebugCancel,
        DebugFreezeProfiler
    }

    /// <summary>
    /// One table row binding an action to a pad button and a key for the given modes. An action can
    /// have several rows (Up has D-pad and left stick rows), and one button can serve several
    /// actions (B is both Cancel and Preview).
    /// </summary>
    private class ActionMap
    {
        public eAction m_Action;
        public Buttons m_Button;
        public Keys m_Key;
        public string m_ButtonString;
        public eMode m_ModeFlags;

        public ActionMap(eAction lAction, Buttons lButton, Keys lKey, eMode lModeFlags)
        {
            m_Action = lAction;
            m_Button = lButton;
            m_Key = lKey;
            m_ModeFlags = lModeFlags;
            // m_ButtonString is a short label: LB or RB for the shoulders, otherwise the enum
            // name, e.g. "DPadUp".
            if (lButton == Buttons.LeftShoulder)
            {
                m_ButtonString = "LB";
            }
            else if (lButton == Buttons.RightShoulder)
            {
                m_ButtonString = "RB";
            }
            else
            {
                m_ButtonString = lButton.ToString();
            }
        }
    }


    /// <summary>
    /// Built in Init and scanned top to bottom by the action queries; null before Init.
    /// </summary>
    private static ActionMap[] s_ActionMapSet;

    //*****************************************************************************
    // Buttons
    private static System.Collections.Generic.Dictionary<int, Button> s_Buttons;

    /// <summary>
    /// Private, so the class is used only through its static members.
    /// </summary>
    private InputManager()
    {
    }

    public static void SetLastInputType(InputType type)
    {
        s_LastInputType = type;
    }

    public static InputType GetLastInputType()
    {
        return s_LastInputType;
    }

    //*****************************************************************************
    public static void ClearControllingPlayerIndex()
    {
        // Only the flag is cleared; the old index stays, but Update stops polling until a pad is
        // chosen again.
        s_ControllingPlayerIndexSet = false;
    }

    public static bool GetIsControllerPlayerIndexSet()
    {
        return s_ControllingPlayerIndexSet;
    }

    //*****************************************************************************

    public static PlayerIndex GetControllingPlayerIndex()
    {
        return s_ControllingPlayerIndex;
    }

    //*****************************************************************************

    public static bool IsControllingPlayerIndexSet()
    {
        return s_ControllingPlayerIndexSet;
    }

    //*****************************************************************************

    public static bool GetHasAnyControllerPressedAOrStart()
    {
        // Checks pads One to Four in order, so if two connected pads press at once the lower index
        // wins; disconnected pads are skipped.
        for (int i = 0; i < 4; ++i)
        {
            GamePadState state = GamePad.GetState((PlayerIndex)i);

            if (state.IsConnected == true &&
                (state.Buttons.A == ButtonState.Pressed || state.Buttons.Start == ButtonState.Pressed))
            {
                SetLastInputType(InputType.GamePad);
                s_ControllingPlayerIndexSet = true;
                s_ControllingPlayerIndex = (PlayerIndex)i;

                // Prevent eating of these buttons, also don't want them getting through to menu selections.
                PreventButtonFromBeingPressedUntilReleased(Buttons.A);
                PreventButtonFromBeingPressedUntilReleased(Buttons.Start);
                return true;
            }
        }
        return false;
    }

    //*****************************************************************************

    static public void PreventButtonFromBeingPressedUntilReleased(Buttons button)
    {
        // Requires Init: s_Buttons is keyed by the button's int value, and the Dictionary indexer
        // throws for a missing key.
        s_Buttons[(int)button].SetAsPressed();  // Cool little hack that allows us to put it in the pressed state w/o actually
                                              // calling the pressed function.  (Just updates the internal state).
    }

    //*****************************************************************************

    public static bool WasButtonJustPressed(Buttons button)
    {
        // While GuideWrapper.IsVisible is true, no press is reported.
        if (GuideWrapper.IsVisible() == true)
        {
            return false;
        }

        Button b = s_Buttons[(int)button];

        if (b.WasJustPressed() == true)
        {
            SetLastInputType(InputType.GamePad);
            // Each hit updates the last input type, so it follows whichever query succeeded most
            // recently.
            return true;
        }

        return false;
    }

    //*****************************************************************************

    public static bool IsButtonDown(Buttons button)
    {
        // Has no GuideWrapper check, unlike WasButtonJustPressed.
        Button b = s_Buttons[(int)button];

        if (b.IsDown() == true)
        {
            SetLastInputType(InputType.GamePad);
            return true;
        }

        return false;
    }

    //*****************************************************************************

    public static bool WasKeyJustPressed(Keys key)
    {
        if (GuideWrapper.IsVisible() == true)
        {
            return false;
        }

        return false;
    }

    //*****************************************************************************

    public static bool IsKeyDown(Keys key)
    {
        return false;
    }

    public static void ClearAllKeys()
    {
    }

    //*****************************************************************************

    public static bool WasActionJustPressed(eAction lAction)
    {
        if (GuideWrapper.IsVisible() == true)
        {
            return false;
        }

        // To avoid two buttons on the menu being both being read as 'select' this frame e.g. keyboard A = select and controller Start = select, eat the input once it has been shown to have happened once.
        if (s_EatInputThisFrame == true)
        {
            return false;
        }

        // Scans every row for the action, and a hit on any row's key or button returns true, with
        // the key checked first. A row whose mode flags miss s_ModeFlags ends the search with
        // false, even if later rows would match. Example: in Debug mode the Select rows are
        // Game|Editor, so Select is false and DebugSelect must be used.
        foreach (ActionMap lMap in s_ActionMapSet)
        {
            if (lMap.m_Action == lAction)
            {
                if ((lMap.m_ModeFlags & s_ModeFlags) == 0)
                {
                    return false;
                }

                if (WasKeyJustPressed(lMap.m_Key) == true)
                {
                    SetLastInputType(InputType.Keyboard);
                    // Blocks every later action query this frame, including other actions: in
                    // ConfirmComponent a Select hit makes the following Cancel check return false.
                    s_EatInputThisFrame = true;
                    return true;
                }
                if (WasButtonJustPressed(lMap.m_Button) == true)
                {
                    SetLastInputType(InputType.GamePad);
                    s_EatInputThisFrame = true;
                    return true;
                }
            }
        }

        return false;
    }

    //*****************************************************************************

    public static bool IsActionDown(eAction lAction)
    {
        // Same row scan and mode rule as WasActionJustPressed, but for held input, with no guide
        // check and no eating, so several actions can be down in one frame.
        foreach (ActionMap lMap in s_ActionMapSet)
        {
            if (lMap.m_Action == lAction)
            {
                if ((lMap.m_ModeFlags & s_ModeFlags) == 0)
                {
                    return false;
                }
                if (IsKeyDown(lMap.m_Key) == true)
                {
                    SetLastInputType(InputType.Keyboard);
                    return true;
                }
                if (IsButtonDown(lMap.m_Button) == true)
                {
                    SetLastInputType(InputType.GamePad);
                    return true;
                }
            }
        }

        return false;
    }

    //*****************************************************************************

    public static void Update()
    {
        // Cleared first so the first action query of the new frame can succeed.
        s_EatInputThisFrame = false;

        // Figure out the mode.. this might move up to the top-level later.
        if (Debug.IsActive == true)
        {
            // Debug alone excludes the Game and Editor rows, leaving only Debug and All rows live.
            s_ModeFlags = eMode.Debug;
        }
        else if (GameModeManager.GetCurrentMode() != null && GameModeManager.GetCurrentMode().IsPlayGameMode())
        {
            s_ModeFlags = eMode.Game;
        }
        else if (GameModeManager.GetCurrentMode() != null && GameModeManager.GetCurrentMode().IsEditorMode())
        {
            // Editor mode also accepts Game rows, so a shared binding such as Select works in
            // both.
            s_ModeFlags = eMode.Game | eMode.Editor;
        }
        else
        {
            // With no current mode, every bit except Debug is set, so Game, Editor and All rows
            // are live.
            s_ModeFlags = ~eMode.Debug;
        }

        // Only the controlling pad is polled; other pads are read only by
        // GetHasAnyControllerPressedAOrStart. While the guide is visible the trackers get no
        // update.
        if (s_ControllingPlayerIndexSet == true && !GuideWrapper.IsVisible())
        {
            GamePadState lPadState = GamePad.GetState(s_ControllingPlayerIndex);
            foreach (System.Collections.Generic.KeyValuePair<int, Button> lButton in s_Buttons)
            {
                lButton.Value.Update(lPadState);
            }
        }

        // Don't modify the s_ControllingPlayerIndex here.. leave that up to the powerful coder!
    }

    //*****************************************************************************
    public static void Init()
    {
        // One tracker per Buttons value, keyed by its int value, so any Buttons passed to the
        // queries is found.
        Array lValues = EnumHelper.GetValues<Buttons>().ToArray();

        //Make a buttons array that we can manages.
        s_Buttons = new System.Collections.Generic.Dictionary<int, Button>();

        for (int i = 0; i < lValues.Length; ++i)
        {
            Buttons lButton = (Buttons)lValues.GetValue(i);
            s_Buttons[(int)lButton] = new Button(lButton);
        }
        


        // Rows for an action are scanned top to bottom, and shared bindings let one press satisfy
        // several actions: Y is both UseItem and EndTurn in Game mode, and X drives UseAbility and
        // both headquarters switches.
        s_ActionMapSet = new ActionMap[] 
        {
            new ActionMap(eAction.Up, Buttons.DPadUp, Keys.Up, eMode.Game | eMode.Editor),
            new ActionMap(eAction.Down, Buttons.DPadDown, Keys.Down, eMode.Game | eMode.Editor),
            new ActionMap(eAction.Left, Buttons.DPadLeft, Keys.Left, eMode.Game | eMode.Editor),
            new ActionMap(eAction.Right, Buttons.DPadRight, Keys.Right, eMode.Game | eMode.Editor),

            new ActionMap(eAction.Up, Buttons.LeftThumbstickUp, Keys.Up, eMode.Game | eMode.Editor),
            new ActionMap(eAction.Down, Buttons.LeftThumbstickDown, Keys.Down, eMode.Game | eMode.Editor),
            new ActionMap(eAction.Left, Buttons.LeftThumbstickLeft, Keys.Left, eMode.Game | eMode.Editor),
            new ActionMap(eAction.Right, Buttons.LeftThumbstickRight, Keys.Right, eMode.Game | eMode.Editor),
    
            new ActionMap(eAction.Select, Buttons.A, Keys.Enter, eMode.Game | eMode.Editor),
            new ActionMap(eAction.Cancel, Buttons.B, Keys.Escape, eMode.Game | eMode.Editor),
            
            new ActionMap(eAction.UseItem, Buttons.Y, Keys.I, eMode.Game | eMode.Editor),
            new ActionMap(eAction.UseAbility, Buttons.X, Keys.A, eMode.Game | eMode.Editor),
            new ActionMap(eAction.EndTurn, Buttons.Y, Keys.E, eMode.Game | eMode.Editor),

            new ActionMap(eAction.SwitchCam, Buttons.Start, Keys.Tab, eMode.Game | eMode.Editor),
            new ActionMap(eAction.Preview, Buttons.B, Keys.P, eMode.Game | eMode.Editor),
            new ActionMap(eAction.NextTarget, Buttons.RightShoulder, Keys.N, eMode.Game | eMode.Editor),
            new ActionMap(eAction.PreviousTarget, Buttons.LeftShoulder, Keys.L, eMode.Game | eMode.Editor),

            new ActionMap(eAction.SwitchHeadQuartersModeToItems, Buttons.X, Keys.I, eMode.Game),
            new ActionMap(eAction.SwitchHeadQuartersModeToCharacters, Buttons.X, Keys.C, eMode.Game),
            new ActionMap(eAction.SwitchHeadQuartersCharacterLeft, Buttons.LeftShoulder, Keys.Left, eMode.Game),
            new ActionMap(eAction.SwitchHeadQuartersCharacterRight, Buttons.RightShoulder, Keys.Right, eMode.Game),

            new ActionMap(eAction.Pause, Buttons.Start, Keys.Escape, eMode.Game),

            new ActionMap(eAction.AddChar, Buttons.A, Keys.A, eMode.Editor),
            new ActionMap(eAction.AddCover, Buttons.X, Keys.C, eMode.Editor),
            new ActionMap(eAction.AddVehicle, Buttons.Y, Keys.V, eMode.Editor),
            new ActionMap(eAction.AddGoalMarker, Buttons.RightStick, Keys.G, eMode.Editor),
            new ActionMap(eAction.SaveLevel, Buttons.Start, Keys.S, eMode.Editor),
            new ActionMap(eAction.CycleCharacter, Buttons.RightShoulder, Keys.OemCloseBrackets, eMode.Editor),
            new ActionMap(eAction.DeleteObject, Buttons.B, Keys.Delete, eMode.Editor),
            new ActionMap(eAction.RotateObject, Buttons.DPadLeft, Keys.OemOpenBrackets, eMode.Editor),
            new ActionMap(eAction.TweakPosition, Buttons.LeftTrigger, Keys.P, eMode.Editor),
            new ActionMap(eAction.TweakRotation, Buttons.RightTrigger, Keys.R, eMode.Editor),

            new ActionMap(eAction.ToggleDebugMenu, Buttons.Back, Keys.F8, eMode.All),


            new ActionMap(eAction.DebugUp, Buttons.DPadUp, Keys.Up, eMode.Debug),
            new ActionMap(eAction.DebugDown, Buttons.DPadDown, Keys.Down, eMode.Debug),
            new ActionMap(eAction.DebugLeft, Buttons.DPadLeft, Keys.Left, eMode.Debug),
            new ActionMap(eAction.DebugRight, Buttons.DPadRight, Keys.Right, eMode.Debug),

            new ActionMap(eAction.DebugSelect, Buttons.A, Keys.Enter, eMode.Debug),
            new ActionMap(eAction.DebugCancel, Buttons.B, Keys.Back, eMode.Debug),

            new ActionMap(eAction.DebugFreezeProfiler, Buttons.RightStick, Keys.U, eMode.All)
        };

    }
}
