/*
 * Shows a panel of button prompts at the bottom-right of the safe area, each pairing a button icon
 * with explanatory text, and reports mouse clicks on them. Six fixed button keys index parallel
 * dictionaries of prompt text and click bounds, and icon textures are looked up by key too.
 * SetPrompt and the clear methods change text and wipe the click bounds. Draw measures the
 * non-empty prompts, sizes and positions the curved window, draws one row per prompt and refills
 * the bounds, which WasPromptMouseSelected then tests. LoadContent must run before Draw, since
 * icons are fetched by key.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

public class PromptComponent : GuiComponent
{
    private const int BUTTON_WIDTH = 32;
    private const int BUTTON_HEIGHT = 32;
    private const float PROMPT_HEIGHT = 32.0f;
    private const float PROMPT_SEPERATION_X = 10.0f;
    private const float PROMPT_SEPERATION_Y = 10.0f;
    private const float PROMPT_BORDER_X = 8.0f;
    private const float PROMPT_BORDER_Y = 8.0f;
    /// <summary>
    /// Holds the six controller icons under the button keys plus keyboard icons under their own
    /// names; filled only by LoadContent.
    /// </summary>
    private Dictionary<string, Texture2D> m_ButtonTextures;
    private Dictionary<string, TALDEVANString> m_CurrentPrompts;
    /// <summary>
    /// One click area per button key, rewritten by Draw for each non-empty prompt and cleared
    /// whenever any prompt text changes.
    /// </summary>
    private Dictionary<string, TALDEVANClickableBounds> m_BoundingBoxes;

    private GuiCurvedWindow m_Window;
    public PromptComponent()
    {
        m_ButtonTextures = new Dictionary<string, Texture2D>();
        m_CurrentPrompts = new Dictionary<string, TALDEVANString>();
        m_BoundingBoxes = new Dictionary<string, TALDEVANClickableBounds>();

        // These six keys are the only valid button names; SetPrompt or ClearPrompt with any other
        // key makes the dictionary indexer throw KeyNotFoundException.
        m_CurrentPrompts.Add("A", new TALDEVANString());
        m_CurrentPrompts.Add("B", new TALDEVANString());
        m_CurrentPrompts.Add("X", new TALDEVANString());
        m_CurrentPrompts.Add("Y", new TALDEVANString());
        m_CurrentPrompts.Add("LB", new TALDEVANString());
        m_CurrentPrompts.Add("RB", new TALDEVANString());

        m_Window = new GuiCurvedWindow();
        m_Window.SetAttachSide(GuiCurvedWindow.AttachSide.Right);

        m_BoundingBoxes.Add("A", new TALDEVANClickableBounds());
        m_BoundingBoxes.Add("B", new TALDEVANClickableBounds());
        m_BoundingBoxes.Add("X", new TALDEVANClickableBounds());
        m_BoundingBoxes.Add("Y", new TALDEVANClickableBounds());
        m_BoundingBoxes.Add("LB", new TALDEVANClickableBounds());
        m_BoundingBoxes.Add("RB", new TALDEVANClickableBounds());
    }

    public override void LoadContent(ContentManager content)
    {
        // Clearing first lets LoadContent run again without Add throwing ArgumentException for
        // keys already present.
        m_ButtonTextures.Clear();

        m_ButtonTextures.Add("A", content.Load<Texture2D>("Textures\\xboxControllerButtonA"));
        m_ButtonTextures.Add("B", content.Load<Texture2D>("Textures\\xboxControllerButtonB"));
        m_ButtonTextures.Add("X", content.Load<Texture2D>("Textures\\xboxControllerButtonX"));
        m_ButtonTextures.Add("Y", content.Load<Texture2D>("Textures\\xboxControllerButtonY"));
        m_ButtonTextures.Add("LB", content.Load<Texture2D>("Textures\\xboxControllerLeftShoulder"));
        m_ButtonTextures.Add("RB", content.Load<Texture2D>("Textures\\xboxControllerRightShoulder"));
        // Key icons shown for prompts after keyboard or mouse input.
        foreach (string key in new string[] { "Enter", "Esc", "Key_P", "Key_I", "Key_C", "Key_A", "Key_E", "Key_left", "Key_L", "Key_right", "Key_N" })
        {
            m_ButtonTextures.Add(key, content.Load<Texture2D>("Textures\\" + key));
        }

        base.LoadContent(content);
    }
    public virtual void ClearBoundingBoxes()
    {
        m_BoundingBoxes["A"].Clear();
        m_BoundingBoxes["B"].Clear();
        m_BoundingBoxes["X"].Clear();
        m_BoundingBoxes["Y"].Clear();
        m_BoundingBoxes["LB"].Clear();
        m_BoundingBoxes["RB"].Clear();
    }
    /// <summary>
    /// Returns the controller icon whatever the last input type was; throws KeyNotFoundException
    /// for a name that was never loaded.
    /// </summary>
    public virtual Texture2D GetButtonTextureNoLogic(string button_name)
    {
        return m_ButtonTextures[button_name]; 
    }
    public virtual Texture2D GetButtonTexture(string button_name)
    {
        // For keyboard or mouse input the key icon depends on both the button and its current
        // prompt text, so one button can show different keys; for example a B prompt containing
        // "Preview" shows Key_P, and any other B prompt shows Esc.
        if (InputManager.GetLastInputType() == InputManager.InputType.Keyboard
            || InputManager.GetLastInputType() == InputManager.InputType.Mouse)
        {
            switch (button_name)
            {
                case "A":
                    return m_ButtonTextures["Enter"];
                case "B":
                    if (m_CurrentPrompts[button_name].Contains("Preview"))
                    {
                        return m_ButtonTextures["Key_P"];
                    }
                    else
                    {
                        return m_ButtonTextures["Esc"];
                    }
                case "X":

                    // "Items" is checked before "Characters", so text containing both shows Key_I,
                    // and text with neither shows Key_A.
                    if (m_CurrentPrompts[button_name].Contains("Items"))
                    {
                        return m_ButtonTextures["Key_I"];
                    }
                    else
                    {
                        if (m_CurrentPrompts[button_name].Contains("Characters"))
                        {
                            return m_ButtonTextures["Key_C"];
                        }
                        else
                        {
                            return m_ButtonTextures["Key_A"];
                        }
                    }
                case "Y":
                    // The singular "Item" also matches "Items", so such Y prompts show Key_I; all
                    // other Y prompts show Key_E.
                    if (m_CurrentPrompts[button_name].Contains("Item"))
                    {
                        return m_ButtonTextures["Key_I"];
                    }
                    else
                    {
                        return m_ButtonTextures["Key_E"];
                    }
                case "LB":
                    if (m_CurrentPrompts[button_name].Contains("Left"))
                    {
                        return m_ButtonTextures["Key_left"];
                    }
                    else
                    {
                        return m_ButtonTextures["Key_L"];
                    }
                case "RB":
                    if (m_CurrentPrompts[button_name].Contains("Right"))
                    {
                        return m_ButtonTextures["Key_right"];
                    }
                    else
                    {
                        return m_ButtonTextures["Key_N"];
                    }
            }
        }
        else
        {
            // A name missing from the texture dictionary falls through to the null return below,
            // as does an unknown name in the keyboard branch.
            if (m_ButtonTextures.ContainsKey(button_name))
            {
                return m_ButtonTextures[button_name];
            }
        }

        return null; 
    }

    public void SetPrompt(string button, string explanation)
    {
        m_CurrentPrompts[button].Set(explanation);
        // The old click areas no longer match the new text widths, so they are cleared; only the
        // next Draw refills them.
        ClearBoundingBoxes(); 
    }
    public void ClearPrompt(string button)
    {
        m_CurrentPrompts[button].Clear();
        ClearBoundingBoxes(); 
    }
    public void ClearAllPrompts()
    {
        foreach (KeyValuePair<string, TALDEVANString> kvp in m_CurrentPrompts)
        {
            kvp.Value.Clear(); 
        }
        ClearBoundingBoxes(); 
    }

    public override void Update()
    {
        base.Update();
    }
    public override void Draw()
    {
        Vector2 spacing = GraphicsManager.GetScreen2DScaling(); 

        // Work out how much size we'll need.
        Vector2 max_text = Vector2.Zero;
        int num_prompts = 0; 
        foreach (KeyValuePair<string, TALDEVANString> kvp in m_CurrentPrompts)
        {
            if (kvp.Value.Length() != 0)
            {
                // The measured width is divided by the screen scaling to match the layout
                // constants, then gets room for the 32-unit icon and three 10-unit gaps; a
                // 100-unit text gives 162.
                Vector2 size = Text.MeasureString(Text.FontType.GAME, kvp.Value);
                size.X = size.X / spacing.X;

                size.X += PROMPT_HEIGHT;
                size.X += PROMPT_SEPERATION_X * 3; 

                // Vector2.Max works per component, so max_text holds the widest row width and the
                // tallest text height independently.
                max_text = Vector2.Max(max_text, size); 
                num_prompts++;
            }
        }

        // Every non-empty prompt adds at least 62 to X, so a zero result means no prompt has text
        // and nothing is drawn.
        if (max_text == Vector2.Zero)
        {
            return;   
        }

        // Border to right of screen.
        // prompt height + num_prompts * spacing 
        {
            Rectangle safe_area = GraphicsManager.GetSafeArea(); 

            float right = safe_area.Right;
            float bottom = GraphicsManager.GetSafeArea().Bottom;

            // With two prompts: 2*32 + 3*10 = 94 for the rows and gaps, and adding the 16-unit
            // border gives 110.
            float height = (num_prompts * PROMPT_HEIGHT) + ((num_prompts + 1) * PROMPT_SEPERATION_Y);
            height += 2 * PROMPT_BORDER_Y; 

            float width = max_text.X + (2 * PROMPT_BORDER_X);

            // The centre sits half the size in from the right and bottom edges, so the window's
            // bottom-right corner meets the safe area's.
            m_Window.SetPositionCentre(new Vector2(((right) - (width / 2.0f)), ((bottom) - (height / 2.0f))));
            m_Window.SetSize(new Vector2(width, height));
            m_Window.SetAnimationProgression(1.0f); 

            m_Window.Draw();

            // Rows start at the window's top edge plus one gap and the border. Each row then
            // advances 42 units, in the same dictionary enumeration order as the measuring pass.
            float ypos = bottom - height;
            ypos += PROMPT_SEPERATION_Y;
            ypos += PROMPT_BORDER_Y; 

            foreach (KeyValuePair<string, TALDEVANString> kvp in m_CurrentPrompts)
            {
                if (kvp.Value.Length() != 0)
                {
                    float border_height = PROMPT_HEIGHT;

                    // In world units now.
                    TALDEVANString text = Text.GetNewString(kvp.Value);
                    Vector2 size = Text.MeasureString(Text.FontType.GAME, text);
                    size.X = size.X / spacing.X;

                    float xpos = right - width;
                    xpos += PROMPT_BORDER_X;

                    // A
                    xpos += PROMPT_SEPERATION_X;
                    Texture2D button = GetButtonTexture(kvp.Key); 
                    float ypos_t = ypos + 0.0f;
                    Primitives2D.AddBar(new Vector2(xpos, ypos_t), new Vector2(border_height, PROMPT_HEIGHT), Color.White, button);

                    m_BoundingBoxes[kvp.Key].m_TopLeft = new Vector2(xpos, ypos_t);
                    // The click area covers the icon, one gap and the text, leaving out the third
                    // separation that was reserved in the width.
                    m_BoundingBoxes[kvp.Key].m_Size = new Vector2(border_height + PROMPT_SEPERATION_X + size.X, PROMPT_HEIGHT);

                    xpos += border_height;
                    xpos += PROMPT_SEPERATION_X;

                    // Centres the text vertically within the 32-unit row; the text is then drawn 2
                    // units lower.
                    float ypos_text = ypos + ((PROMPT_HEIGHT - size.Y) / 2.0f);

                    // Prompts.
                    Text.AddText(text, xpos, ypos_text + 2.0f, Text.FontType.GAME, Color.White);

                    ypos += PROMPT_HEIGHT;
                    ypos += PROMPT_SEPERATION_Y;
                }
            }

            base.Draw();
        }
    }
    public override bool IsMouseOver()
    {
        // The window bounds come from the size and position set in the last Draw.
        TALDEVANClickableBounds cb = m_Window.GetBounds(); 

        return GuiManager.GetMouseComponent().IsOver(cb); 
    }
    /// <summary>
    /// Tests the click area from the last Draw and returns false for an unknown key; after any
    /// prompt change it tests a cleared area until Draw runs again.
    /// </summary>
    public virtual bool WasPromptMouseSelected(string prompt)
    {
        if (m_BoundingBoxes.ContainsKey(prompt))
        {
            if(GuiManager.GetMouseComponent().HasLeftClicked(m_BoundingBoxes[prompt]))
            {
                return true; 
            }
        }

        return false;
    }
}
