/*
 * Runs one scripted conversation at a time through static state. StartConversation loads a named
 * definition and shows its first line. Update is called each frame: when the dialogue component
 * waits for the next line, it steps to that line or to a jump target, and it routes a line's
 * options through the choice component. ShowLine sends the current line to the dialogue box,
 * starts any fade over the line's wait time and records the line's plot-point decision on the
 * current profile. A null conversation means idle, and ending a conversation closes the dialogue
 * box.
 */
using System;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;

/// <summary>
/// Pairs a trigger kind and optional trigger data with a conversation name; the default constructor
/// gives trigger None and empty strings.
/// </summary>
public class ConversationTriggerDef
{
    public ConversationTrigger  m_Trigger;
    public string               m_TriggerData;
    public string               m_ConversationName;

    public ConversationTriggerDef()
    {
        m_Trigger           = ConversationTrigger.None;
        m_TriggerData       = "";
        m_ConversationName  = "";
    }

    public ConversationTriggerDef( ConversationTrigger trigger, string name )
    {
        m_Trigger           = trigger;
        m_TriggerData       = "";
        m_ConversationName  = name;
    }

    public ConversationTriggerDef( ConversationTrigger trigger, string data, string name )
    {
        m_Trigger           = trigger;
        m_TriggerData       = data;
        m_ConversationName  = name;
    }
}

public class ConversationManager
{
    /// <summary>
    /// Index into s_CurrentConversation.m_Lines, meaningful only while a conversation is loaded.
    /// </summary>
    private static int                  s_CurrentLine;
    /// <summary>
    /// Null means no conversation is running; IsIdle, GoToLine, EndConversation and Update all test
    /// for it.
    /// </summary>
    private static ConversationDef      s_CurrentConversation;

    private ConversationManager()
    {
    }

    //-------------------------------------------------------------------------
    public static void Init( ContentManager content )
    {
        // Clears state without closing the dialogue box, unlike EndConversation.
        s_CurrentLine           = 0;
        s_CurrentConversation   = null;
    }

    //-------------------------------------------------------------------------
    public static bool IsIdle()
    {
        return s_CurrentConversation == null;
    }

    //-------------------------------------------------------------------------
    public static void StartConversation( string conversation )
    {
        // An unknown name is ignored, so any running conversation carries on.
        if ( ConversationDef.DoesConversationExist( conversation ) )
        {
            s_CurrentConversation   = ConversationDef.CreateFromFile( conversation );
            s_CurrentLine           = 0;
            ShowLine();
        }
    }

    //-------------------------------------------------------------------------
    public static bool DoesConversationExist( string conversation )
    {
        if ( ConversationDef.DoesConversationExist( conversation ) )
        {
            return true;
        }

        return false;
    }

    //-------------------------------------------------------------------------
    public static void EndConversation()
    {
        if ( s_CurrentConversation != null )
        {
            s_CurrentConversation = null;

            GuiManager.GetDialogueComponent().Close();
        }
    }

    //-------------------------------------------------------------------------
    public static void GoToLine( string id )
    {
        if ( s_CurrentConversation == null )
        {
            return;
        }

        // The loop does not stop at a match, so with duplicate ids the last match wins; an id
        // matching nothing leaves s_CurrentLine unchanged, and the caller re-shows the same line.
        // Case is ignored under the current culture.
        for ( int i = 0; i < s_CurrentConversation.m_Lines.Count; ++i )
        {
            if ( s_CurrentConversation.m_Lines[i].m_Id.Equals( id, StringComparison.CurrentCultureIgnoreCase ) )
            {
                s_CurrentLine = i;
            }
        }
    }

    //-------------------------------------------------------------------------
    public static void ShowLine()
    {
        // Only reads the current line; callers move s_CurrentLine before calling.
        DialogueComponent dc = GuiManager.GetDialogueComponent();

        dc.ShowDialogue( s_CurrentConversation.m_Lines[s_CurrentLine].m_Speaker, s_CurrentConversation.m_Lines[s_CurrentLine].m_SpeakerName, s_CurrentConversation.m_Lines[s_CurrentLine].m_Line, s_CurrentConversation.m_Lines[s_CurrentLine].m_WaitTime );

        // The fade lasts the line's wait time; any other fade value starts no fade.
        switch ( s_CurrentConversation.m_Lines[s_CurrentLine].m_Fade )
        {
        case DialogueLineDef.FadeType.Down:
            Fade.StartFadeOut( s_CurrentConversation.m_Lines[s_CurrentLine].m_WaitTime );
            break;

        case DialogueLineDef.FadeType.Up:
            Fade.StartFadeIn( s_CurrentConversation.m_Lines[s_CurrentLine].m_WaitTime );
            break;
        }

        // Null or empty decisions are skipped; a line shown again adds its decision again.
        if ( s_CurrentConversation.m_Lines[s_CurrentLine].m_PlotPointDecision != null && s_CurrentConversation.m_Lines[s_CurrentLine].m_PlotPointDecision.Length > 0 )
        {
            Profile.GetCurrentProfile().m_PlotPoints.Add( s_CurrentConversation.m_Lines[s_CurrentLine].m_PlotPointDecision );
        }
    }

    //-------------------------------------------------------------------------
    public static void Update()
    {
        if ( s_CurrentConversation == null )
        {
            return;
        }

        DialogueComponent dc = GuiManager.GetDialogueComponent();
        // Captured before any choice or advance, so the end and jump checks below use the line
        // that was current at the start of this update.
        DialogueLineDef dld = s_CurrentConversation.m_Lines[s_CurrentLine];

        if ( dc.IsWaitingForInput() )
        {
            ChoiceComponent cc = GuiManager.GetChoiceComponent();

            // On the first waiting frame the choice list is filled from the line's options; later
            // frames poll it, where -1 means no choice yet and any other value indexes m_Options
            // for the jump.
            if ( dld.HasOptions() )
            {
                if ( cc.IsActive() )
                {
                    int choice = cc.GetChoice();

                    if ( choice != -1 )
                    {
                        GoToLine( dld.m_Options[choice].m_JumpId );
                        ConversationManager.ShowLine();

                        cc.Close();
                    }
                }
                else
                {
                    cc.EnumerateFromConversationOptions( dld.GetOptionDescriptions() );
                }
            }
        }

        if ( dc.IsWaitingForLine() )
        {
            // The line is advanced before any jump is checked, so with no jump id the next line in
            // order is shown; a jump from the last line is still taken.
            s_CurrentLine++;
            // Example with 3 lines: at index 2 with no jump id, the index becomes 3 and the
            // conversation ends; at index 1 it becomes 2 and that line is shown.
            // m_EndOfConversation ends it even when a jump id is set.
            if ( ( s_CurrentLine >= s_CurrentConversation.m_Lines.Count && dld.m_JumpId.Length == 0 ) || dld.m_EndOfConversation )
            {
                s_CurrentConversation = null;
                dc.Close();
            }
            else if ( dld.m_JumpId.Length > 0 )
            {
                GoToLine( dld.m_JumpId );
                ShowLine();
            }
            else
            {
                ShowLine();
            }

        }
    }

    //-------------------------------------------------------------------------
    public static void Draw()
    {
    }
}
