/*
 * Runs the in-game debug menu: a tree of tweakable values and functions that is toggled by holding
 * an input and navigated with dedicated debug actions. At the start of each Update, values and
 * functions queued in DebugValue.s_NewDebugValues and DebugItemFunction.s_NewDebugFunctions are
 * filed into the tree by their slash-separated paths. The menu has three states: Off draws
 * nothing, Passive draws the menu but leaves input to the game, and Active draws it and consumes
 * navigation input. m_TakenInputThisFrame tells other code which of these last applied.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework;

public class Debug
{
    public static bool IsActive
    {
        get
        {
            return m_DebugState == eDebugState.Active;
        }
    }

    static Debug()
    {
        m_RootMenu = new DebugMenu("Root", null);
        m_DebugState = eDebugState.Off;
        m_FramesToggleHeld = 0;
        m_TakenInputThisFrame = false;

        TESTFLOAT = new DebugFloat("Debug/TestFloat", 0.1f, 0.0f, 10.0f, 0.1f);
        TESTINT = new DebugInt("Debug/TestInt", 1, 0, 10, 1);
        TESTBOOL = new DebugBool("Debug/TestBool", false);
        TESTENUM = new DebugEnum<ETestEnumType>("Debug/TestEnum", ETestEnumType.E0);
        var lNames = EnumHelper.GetNames< ETestEnumType>().ToArray();
        var lValues = EnumHelper.GetValues< ETestEnumType>().Cast<int>().ToArray();
    
    }

    /// <summary>
    /// Init only flags the root menu as active and visible; building the tree happens through
    /// AddItem.
    /// </summary>
    public static void Init()
    {
        m_RootMenu.m_Active = true;
        m_RootMenu.m_Visible = true;

    }

    public static void AddItem(DebugItem item)
    {
        // A path such as "Debug/TestFloat" splits into ["Debug", "TestFloat"], and that list goes
        // to the root menu along with the item.
        List<string> lPaths = item.Path.Split('/').ToList();
        m_RootMenu.AddItem(item, lPaths);
    }
    // Update
    public static void Update()
    {
        // File what was registered since the last frame.
        foreach (DebugValue value in DebugValue.s_NewDebugValues)
        {
            AddItem(new DebugItemBasicValue(value));
        }
        // Clearing the queue after the loop stops the same entries being filed again on the next
        // frame.
        DebugValue.s_NewDebugValues.Clear();
        foreach (DebugItemFunction function in DebugItemFunction.s_NewDebugFunctions)
        {
            AddItem(function);
        }
        DebugItemFunction.s_NewDebugFunctions.Clear();

        // Holding the toggle opens the menu, or closes it; it fires once per hold.
        if (InputManager.IsActionDown(InputManager.eAction.ToggleDebugMenu))
        {
            m_FramesToggleHeld++;
            // Comparing with == rather than >= makes the toggle fire only on the second
            // consecutive held frame. Holding longer does nothing until the action is released and
            // the count resets to zero.
            if (m_FramesToggleHeld == FRAMES_TO_TOGGLE)
            {
                // From Passive this goes to Active, so toggling a passive menu gives it input
                // again rather than closing it.
                m_DebugState = m_DebugState == eDebugState.Active ? eDebugState.Off : eDebugState.Active;
            }
        }
        else
        {
            m_FramesToggleHeld = 0;
        }

        m_TakenInputThisFrame = false;
        if (m_DebugState != eDebugState.Active)
        {
            return;
        }
        m_TakenInputThisFrame = true;

        DebugMenu menu = m_RootMenu.GetActiveMenu();
        // Only one action is handled per frame, checked in the order up, down, cancel, then the
        // selected item's own update and select.
        if (InputManager.WasActionJustPressed(InputManager.eAction.DebugUp))
        {
            menu.MoveSelection(-1);
        }
        else if (InputManager.WasActionJustPressed(InputManager.eAction.DebugDown))
        {
            menu.MoveSelection(1);
        }
        else if (InputManager.WasActionJustPressed(InputManager.eAction.DebugCancel))
        {
            // Backing out of the root leaves the menu on screen while the game takes input.
            if (menu == m_RootMenu)
            {
                m_DebugState = eDebugState.Passive;
            }
            menu.Back();
        }
        else if (menu.GetSelectedItem() != null)
        {
            menu.GetSelectedItem().Update();
            if (InputManager.WasActionJustPressed(InputManager.eAction.DebugSelect))
            {
                menu.GetSelectedItem().Select();
            }
        }
    }
    public static void Draw2D()
    {
        if (m_DebugState != eDebugState.Off)
        {
            m_RootMenu.Draw();
        }
    }
    public static void Draw3D()
    {

    }

    // Toggling mechanism
    private enum eDebugState
    {
        Off,
        Passive,
        Active,
    }

    private enum ETestEnumType
    {
        E0,
        E1,
    }

    private static DebugMenu m_RootMenu;
    private static eDebugState m_DebugState;
    private static int m_FramesToggleHeld;
    private const int FRAMES_TO_TOGGLE = 2;

    // Used to prevent other inputs triggering in game
    public static bool m_TakenInputThisFrame;

    private static DebugFloat TESTFLOAT;
    private static DebugInt TESTINT;
    private static DebugBool TESTBOOL;
    private static DebugEnum<ETestEnumType> TESTENUM; 

}

// Used in Entity Placer
public class CoverDef
{
    public string mName;
    public string mDataName;
	public int mRotation;
    public GridPosition mPosition;
    public NoGoType mNoGoType;
    public int mNoGoBorder;
    public Alliance mAlliance;
    public Cover.State mStartingState;

    public Vector3 mPosTweak;
    public Vector3 mRotationTweak;

    /// <summary>
    /// XmlSerializer needs this parameterless constructor to rebuild the cover entries stored in a
    /// LevelDef.
    /// </summary>
    public CoverDef() { }
    public CoverDef(string lName, string lDataName, GridPosition lPos, int lRotation, NoGoType lNoGoType, int lNoGoBorder, Alliance lAlliance)
    {
        mName = lName;
        mDataName = lDataName;
        mPosition = lPos;
        mRotation = lRotation;
        mNoGoType = lNoGoType;
        mNoGoBorder = lNoGoBorder;
        mAlliance = lAlliance;
        mPosTweak = Vector3.Zero;
        mRotationTweak = Vector3.Zero;
    }

    /// <summary>
    /// Only the data name changes; the name, position, rotation, alliance and tweaks stay as they
    /// were.
    /// </summary>
    public void ChangeType(CoverType lNewType)
    {
        // Update the data name (since one type has several custom versions)
        mDataName = lNewType.TypeName;
    }
}
