/*
 * Shows a stack of text bars listing the modifiers that apply to an attack. Show with a firer and
 * a target clears the bars, then appends one line through AddInfo for each condition met. AddInfo
 * reuses a bar already built at that index or builds a new one below the last. Update eases every
 * built bar open or shut according to the state, and Draw renders only the first m_ActiveBars of
 * them, colouring each line by its leading sign.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

public class CombatInfoComponent : GuiComponent
{
    private static Vector2 INFOBAR_POS = new Vector2(200.0f, 100.0f);
    private static Vector2 INFOBAR_SIZE = new Vector2(240.0f, 30.0f);
    /// <summary>
    /// Vertical step between bar centres: bar n is centred at INFOBAR_POS plus n times this, so the
    /// third bar (n = 2) sits at (200, 220).
    /// </summary>
    private static Vector2 INFOBAR_SEPERATION = new Vector2(0.0f, 60.0f);
    private static float TEXT_POS_X = 25.0f;
    private static float TEXT_POS_Y = 14.0f;

    private enum AnimationState
    {
        None,
        Idle,
    }

    private List<GuiCurvedWindow> m_InfoBars;
    /// <summary>
    /// Kept parallel to m_InfoBars, so index i of each list is one bar and its text.
    /// </summary>
    private List<TALDEVANString> m_InfoStrings;

    /// <summary>
    /// Number of bars in use; bars past this count stay built for reuse but are not drawn.
    /// </summary>
    private int m_ActiveBars;

    AnimationState m_State;

    public CombatInfoComponent()
    {
        m_InfoBars = new List<GuiCurvedWindow>();
        m_InfoStrings = new List<TALDEVANString>();

        m_ActiveBars = 0;
        m_State = AnimationState.None;
    }

    public virtual void Clear()
    {
        // Only the count is reset; built bars and their strings stay and are overwritten by later
        // AddInfo calls.
        m_ActiveBars = 0;
    }

    public virtual void AddInfo(string info_text)
    {
        // A bar at this index already exists, so only its text changes; its position was set when
        // it was built for this same index.
        if (m_ActiveBars < m_InfoBars.Count)
        {
            m_InfoStrings[m_ActiveBars].Set(info_text);
        }
        else
        {
            GuiCurvedWindow infoBar = new GuiCurvedWindow();
            infoBar.SetPositionCentre(INFOBAR_POS + (INFOBAR_SEPERATION * (float)m_ActiveBars));
            infoBar.SetSize(INFOBAR_SIZE);
            m_InfoBars.Add(infoBar);
            TALDEVANString str = new TALDEVANString(info_text);
            m_InfoStrings.Add(str);
        }

        ++m_ActiveBars;
    }

    public virtual void Show()
    {
        m_State = AnimationState.Idle;
    }

    public virtual void Show(GridCharacter firing_character, TargetableObject target_object)
    {
        this.Clear();

        m_State = AnimationState.Idle;

        // Integer grid distance, compared exactly against the weapon's minimum and maximum range
        // below.
        int distance = firing_character.GetGridPosition().GridDistanceInt(target_object.GetGridPosition());

        GridCharacter gridChar = target_object as GridCharacter;

        if (firing_character.GetSpecialAttack() != null && firing_character.GetSpecialAttack().Length > 0)
        {
            this.AddInfo("++ " + firing_character.GetSpecialAttack());
        }

        if (gridChar != null)
        {
            // The quadrant is taken from the target's side, relative to where the firer stands;
            // only targets that are characters get a facing modifier.
            Quadrant q = gridChar.GetRelativeQuadrantToTarget(firing_character.GetGridPosition());
            if (q == Quadrant.Rear)
            {
                //rear strike
                this.AddInfo("+ Rear Strike");
            }
            else if (q == Quadrant.Side_Left || q == Quadrant.Side_Right)
            {
                //flanking strike
                this.AddInfo("+ Flanking Strike");
            }
        }
        if (distance == firing_character.GetWeaponRangeMin())
        {
            //point blank range
            this.AddInfo("+ Point Blank");
        }
        if (target_object.IsStunned())
        {
            //stunned
            this.AddInfo("+ Stunned"); 
        }
        if (target_object.IsInCover(firing_character.GetGridPosition()))
        {
            //in cover
            this.AddInfo("- In Cover");
        }
        if (target_object.IsStealthActive())
        {
            //camousflaged
            this.AddInfo("- Camouflaged");
        }
        if (distance == firing_character.GetWeaponRangeMax())
        {
            //long range
            this.AddInfo("- Max Range");
        }
    }

    public virtual void Hide()
    {
        m_State = AnimationState.None;
    }

    /// <summary>
    /// Reloading drops every bar, and the active count with them.
    /// </summary>
    public override void LoadContent(ContentManager content)
    {
        base.LoadContent(content);

        m_InfoBars.Clear();
        m_InfoStrings.Clear();
        m_ActiveBars = 0;
    }

    public override void Update()
    {
        base.Update();

        switch (m_State)
        {
            case AnimationState.None:
            {
                foreach (GuiCurvedWindow infoBar in m_InfoBars)
                {
                    infoBar.LerpToAnimationProgression(0.0f);
                }

                break;
            }
            case AnimationState.Idle:
            {
                foreach (GuiCurvedWindow infoBar in m_InfoBars)
                {
                    infoBar.LerpToAnimationProgression(1.0f);
                }

                break;
            }
        }
    }

    public override void Draw()
    {
        base.Draw();

        for (int i = 0; i < m_ActiveBars; ++i)
        {
            m_InfoBars[i].Draw();

            // Text is drawn only once the bar has opened past 0.01.
            if (m_InfoBars[i].GetAnimationProgression() > 0.01f)
            {
                Color font_colour = Color.Black;
                // The first character picks the colour: lines from Show start with '+' (red) or
                // '-' (blue), and '++ ' special attacks also count as '+'.
                if (m_InfoStrings[i].GetChar(0) == '+')
                {
                    font_colour = Color.Red;
                }
                else if (m_InfoStrings[i].GetChar(0) == '-')
                {
                    font_colour = Color.Blue;
                }

                Vector2 top_left = m_InfoBars[i].GetTopLeftPosition();
                Text.AddShadowText(m_InfoStrings[i], top_left.X + TEXT_POS_X, top_left.Y + TEXT_POS_Y, Text.FontType.GAME, Color.White, font_colour);
            }
        }
    }
}
