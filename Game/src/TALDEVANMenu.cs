/*
 * Vertical menu of curved-window options. TALDEVANMenu owns a list of TALDEVANMenuOption, places
 * each window a fixed separation below the previous one, tracks a current index moved by the Up
 * and Down actions, and eases each window's progression toward a target every Update. Each option
 * draws its window and, once the window has opened at all, its label on the left and optional
 * extra info right-justified, with a red shadow when highlighted. Disabled options are greyed out
 * and skipped during keyboard navigation. Mouse selection is tested per option by WasSelected; the
 * menu's own mouse hooks return false and are there for subclasses to override.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Graphics;

public class TALDEVANMenuOption
{
    /// <summary>
    /// Shifts both text lines vertically relative to the window's inner corners.
    /// </summary>
    private const float TEXT_INDENT_Y = -10;

    public TALDEVANString m_String;
    public TALDEVANString m_ExtraInfo;
    public GuiCurvedWindow m_Window;
    
    /// <summary>
    /// SetEnabled keeps this flag in step with the window's grey-out state; TALDEVANMenu.Update
    /// reads it to skip options.
    /// </summary>
    private bool m_Enabled;

    public TALDEVANMenuOption(string menu_string)
    {
        m_String = new TALDEVANString(menu_string);
        m_ExtraInfo = new TALDEVANString();

        m_Enabled = true;

        m_Window = new GuiCurvedWindow();
        m_Window.SetAttachSide(GuiCurvedWindow.AttachSide.Right);
    }

    public void SetInfo(string info)
    {
        m_ExtraInfo.Set(info);
    }

    public void SetEnabled(bool enabled)
    {
        m_Enabled = enabled;
        m_Window.SetGreyedOut(!enabled);
    }

    public bool IsEnabled()
    {
        return m_Enabled;
    }

    public TALDEVANClickableBounds GetBoundingBox()
    {
        // The clickable area is the window's top-left and size at the moment of the call, so it
        // follows the window as it moves and resizes.
        return new TALDEVANClickableBounds(m_Window.GetTopLeftPosition(), m_Window.GetSize());
    }

    public bool WasSelected()
    {
        // True only on the frame the left button is first clicked while the mouse is over this
        // option's window.
        if (GuiManager.GetMouseComponent().WasLeftButtonJustClicked() && GuiManager.GetMouseComponent().IsOver(GetBoundingBox()))
        {
            return true;
        }

        return false;
    }

    public void Draw(bool is_highlighted)
    {
        Color Col = Color.White;
        if (!m_Enabled)
        {
            // Disabled text is drawn light grey and partly transparent.
            Col = new Color(0.75f, 0.75f, 0.75f, 0.6f);
        }

        m_Window.Draw();

        // No text is drawn while the window is fully closed, so a collapsed menu shows only its
        // windows.
        if (m_Window.GetAnimationProgression() > 0.0f)
        {
            Vector2 TopLeft = m_Window.GetInnerLeftCorner();
            Vector2 RightPos = m_Window.GetInnerRightCorner();

            if (is_highlighted)
            {
                Text.AddShadowText(m_String, TopLeft.X, TopLeft.Y + TEXT_INDENT_Y, Text.FontType.GAME, Col, Color.Red);
                if (m_ExtraInfo.Length() > 0)
                {
                    Text.AddShadowText(m_ExtraInfo, RightPos.X, TopLeft.Y + TEXT_INDENT_Y, Text.FontType.GAME, Col, Color.Red, Text.Justification.Right);
                }
            }
            else
            {
                Text.AddText(m_String, TopLeft.X, TopLeft.Y + TEXT_INDENT_Y, Text.FontType.GAME, Col);
                if (m_ExtraInfo.Length() > 0)
                {
                    Text.AddText(m_ExtraInfo, RightPos.X, TopLeft.Y + TEXT_INDENT_Y, Text.FontType.GAME, Col, Text.Justification.Right);
                }
            }
        }
    }
}

public class TALDEVANMenu
{
    /// <summary>
    /// Default centre of the first option and default window size. MENU_SEPERATION is added once
    /// per option index, so with the defaults the third option (index 2) is centred at (850, 420).
    /// </summary>
    public static Vector2 MENU_POS = new Vector2(850, 300);
    public static Vector2 MENU_WINDOW_SIZE = new Vector2(235, 40);
    public static Vector2 MENU_SEPERATION = new Vector2(0, 60);

    private List<TALDEVANMenuOption> m_MenuOptions;
    /// <summary>
    /// Index into m_MenuOptions. GetCurrentMenuOption and Update index the list with it directly,
    /// so it must stay in range whenever options exist.
    /// </summary>
    private int m_CurrentMenuOption;
    private bool m_Active;
    /// <summary>
    /// When false, no option is highlighted, keyboard navigation stops and
    /// GetCurrentMenuOptionIndex returns -1.
    /// </summary>
    private bool m_Navigable;

    private Vector2 m_StartingPos;
    private Vector2 m_WindowSizes;

    public TALDEVANMenu()
    {
        m_MenuOptions = new List<TALDEVANMenuOption>();
        m_CurrentMenuOption = 0;
        m_Active = false;
        m_Navigable = true;

        m_StartingPos = MENU_POS;
        m_WindowSizes = MENU_WINDOW_SIZE;
    }

    public virtual void SetActive(bool active)
    {
        m_Active = active;
    }

    public virtual bool GetActive()
    {
        return m_Active;
    }

    public virtual void SetNavigable(bool navigable)
    {
        m_Navigable = navigable;
    }

    /// <summary>
    /// Repositions the existing options and sets the base position for any added later.
    /// </summary>
    public virtual void SetPos(Vector2 menu_pos)
    {
        m_StartingPos = menu_pos;
        for (int i = 0; i < m_MenuOptions.Count; i++)
        {
            m_MenuOptions[i].m_Window.SetPositionCentre(m_StartingPos + (MENU_SEPERATION * (float)i));
        }
    }

    public virtual void SetWindowSizes(Vector2 window_size)
    {
        m_WindowSizes = window_size;
        foreach (TALDEVANMenuOption option in m_MenuOptions)
        {
            option.m_Window.SetSize(m_WindowSizes);
        }
    }

    /// <summary>
    /// Picks the first option whose label matches; with no match the current index is left
    /// unchanged.
    /// </summary>
    public virtual void SetCurrentOption(string option_text)
    {
        for (int i = 0; i < m_MenuOptions.Count; i++)
        {
            TALDEVANMenuOption option = m_MenuOptions[i];
            if (option.m_String.Equals(option_text))
            {
                m_CurrentMenuOption = i;
                break;
            }
        }
    }

    /// <summary>
    /// Stored without a range check, so callers must pass a valid index.
    /// </summary>
    public virtual void SetCurrentOption(int option)
    {
        m_CurrentMenuOption = option;
    }

    public virtual void SetProgression(float progression)
    {
        for (int i = 0; i < m_MenuOptions.Count; i++)
        {
            m_MenuOptions[i].m_Window.SetAnimationProgression(progression);
        }
    }

    /// <summary>
    /// Resets the index to 0, so an option must be added before GetCurrentMenuOption is called
    /// again.
    /// </summary>
    public virtual void ClearMenuOptions()
    {
        m_MenuOptions.Clear();
        m_CurrentMenuOption = 0;
    }

    public virtual int GetNumOptions()
    {
        return m_MenuOptions.Count;
    }

    public virtual void AddMenuOption(string option_text)
    {
        // The count before adding is the new option's index, so the new option lands one
        // separation below the last.
        int Count = m_MenuOptions.Count;

        TALDEVANMenuOption option = new TALDEVANMenuOption(option_text);
        option.m_Window.SetPositionCentre(m_StartingPos + (MENU_SEPERATION * (float)Count));
        option.m_Window.SetSize(m_WindowSizes);

        m_MenuOptions.Add(option);
    }

    public virtual void AddMenuOption(string option_text, string extra_info)
    {
        int Count = m_MenuOptions.Count;

        TALDEVANMenuOption option = new TALDEVANMenuOption(option_text);
        option.m_Window.SetPositionCentre(m_StartingPos + (MENU_SEPERATION * (float)Count));
        option.m_Window.SetSize(m_WindowSizes);
        option.SetInfo(extra_info);

        m_MenuOptions.Add(option);
    }

    /// <summary>
    /// Returns the first option whose label matches, or null when none does.
    /// </summary>
    public virtual TALDEVANMenuOption GetMenuOption(string option_text)
    {
        foreach (TALDEVANMenuOption option in m_MenuOptions)
        {
            if (option.m_String.Equals(option_text))
            {
                return option;
            }
        }

        return null;
    }

    public virtual TALDEVANMenuOption GetMenuOption(int option_index)
    {
        return m_MenuOptions[option_index];
    }

    public virtual void SetOptionEnabled(string option_text, bool enabled)
    {
        foreach (TALDEVANMenuOption option in m_MenuOptions)
        {
            if (option.m_String.Equals(option_text))
            {
                option.SetEnabled(enabled);
                break;
            }
        }
    }

    public virtual TALDEVANString GetCurrentMenuOption()
    {
        return m_MenuOptions[m_CurrentMenuOption].m_String;
    }

    public virtual bool IsMouseOverAnyItem()
    {
        return false;
    }

    public virtual bool WasItemSelected()
    {
        return false;
    }

    public virtual int GetCurrentMenuOptionIndex()
    {
        if (!m_Navigable)
        {
            return -1;
        }

        return m_CurrentMenuOption;
    }

    public virtual void Update()
    {
        // Handle Keyboard input for navigation around menu
        if (m_Active && m_Navigable && (m_MenuOptions.Count > 1))
        {
            // Up moves toward lower indices and wraps from 0 to the last option; Down wraps from
            // the last option back to 0. The do-while keeps stepping past disabled options, so the
            // cursor only stops on an enabled one.
            if (InputManager.WasActionJustPressed(InputManager.eAction.Up))
            {
                do
                {
                    m_CurrentMenuOption--;
                    if (m_CurrentMenuOption < 0)
                    {
                        m_CurrentMenuOption = m_MenuOptions.Count - 1;
                    }
                } while (!m_MenuOptions[m_CurrentMenuOption].IsEnabled()); 

                AudioManager.PlaySoundEffect("UI_Move");
            }
            else if (InputManager.WasActionJustPressed(InputManager.eAction.Down))
            {
                do
                {
                    m_CurrentMenuOption++;
                    if (m_CurrentMenuOption >= m_MenuOptions.Count)
                    {
                        m_CurrentMenuOption = 0;
                    }
                }while (!m_MenuOptions[m_CurrentMenuOption].IsEnabled()); 

                AudioManager.PlaySoundEffect("UI_Move");
            }
        }

        // Animate the window options
        for (int i = 0; i < m_MenuOptions.Count; i++)
        {
            // Targets are 0 for an inactive menu (its windows close), 0.75 for the highlighted
            // option and 1 for the rest. LerpToAnimationProgression moves toward the target rather
            // than jumping to it.
            float WindowProgression = 1.0f;
            if (!m_Active)
            {
                WindowProgression = 0.0f;
            }
            else if (m_Navigable && i == m_CurrentMenuOption)
            {
                WindowProgression = 0.75f;
            }
            m_MenuOptions[i].m_Window.LerpToAnimationProgression(WindowProgression);
        }
    }

    public virtual void Draw()
    {
        for (int i = 0; i < m_MenuOptions.Count; i++)
        {
            bool Highlighted = false;
            if (m_Navigable && i == m_CurrentMenuOption)
            {
                Highlighted = true;
            }

            m_MenuOptions[i].Draw(Highlighted);
        }
    }
}
