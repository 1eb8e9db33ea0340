/*
 * Shows a window where the player picks one entry from a list built from the inventory, a
 * character's abilities or conversation responses. Each Enumerate method rebuilds m_Items and the
 * menu options in the same order, so menu index i always refers to m_Items[i]. Update runs a small
 * state machine: None animates the window out, WaitForMovement keeps a conversation menu inert
 * until the first up/down press or mouse hover, and Idle tracks the highlight, rewraps the
 * description and records a confirmed index. Callers poll GetChoice or the typed getters, which
 * report -1 or null until the player confirms, and call Close to hide the window.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using System.Xml.Serialization;

//This class is a GUI window that can be used to allow the player to make a choice from a list of options.
public class ChoiceComponent : GuiComponent
{
    /// <summary>
    /// Menu options are added in the same order as m_Items, so the menu's current option index is
    /// used directly as an index into m_Items.
    /// </summary>
    TALDEVANMenu m_Menu;
    GuiCurvedWindow m_Title;
    TALDEVANString m_TitleString;

    /// <summary>
    /// None means hidden, WaitForMovement means a menu is shown that cannot be navigated yet, and
    /// Idle means normal navigation and selection.
    /// </summary>
    enum AnimationState
    {
        None,
        WaitForMovement,
        Idle
    }

    AnimationState m_AnimationState;

    const float TITLE_TEXT_POS_X = 25.0f;
    const float TITLE_TEXT_POS_Y = 30.0f;

    Vector2 MENU_SIZE = new Vector2(400.0f, 40.0f);
    Vector2 DESCRIPTION_POS = new Vector2(300.0f, 330.0f);
    Vector2 DESCRIPTION_SIZE = new Vector2(360.0f, 200.0f); //Size of description window.
    Vector2 DESCRIPTION_TEXT_POS = new Vector2(25.0f, 20.0f);//Position of description text relative to description window.

    /// <summary>
    /// Passed to InsertNewlinesToFitWidth with the GAME font; it is narrower than the 360 window
    /// width, which leaves room for the 25 pixel text offset.
    /// </summary>
    const float DESCRIPTION_WRAP_WIDTH = 310.0f; //Length of line before wrapping.

    List<ChoiceItem> m_Items;
    /// <summary>
    /// Number of entries filled by the current enumeration; it also bounds the loop that builds the
    /// menu options.
    /// </summary>
    int m_NumItems;
    /// <summary>
    /// Index into m_Items of the confirmed option, or -1 until the player confirms; every Enumerate
    /// method resets it.
    /// </summary>
    int m_SelectedChoice;

    GuiWindow m_DescriptionWindow; //Window containing description of highlighted option.
    TALDEVANString m_DescriptionText; //Description of highlighted option.

    //Constructor
    public ChoiceComponent()
    {
        m_Menu = new TALDEVANMenu();
        // Stays hidden until one of the Enumerate methods activates it.
        m_Menu.SetActive(false);
        m_Menu.SetWindowSizes(MENU_SIZE);

        m_Title = new GuiCurvedWindow();
        m_TitleString = new TALDEVANString();

        m_Items = new List<ChoiceItem>();
        m_NumItems = 0;

        m_SelectedChoice = -1;

        m_AnimationState = AnimationState.None;

        m_DescriptionWindow = new GuiWindow();
        m_DescriptionWindow.SetPositionCentre(DESCRIPTION_POS);
        m_DescriptionWindow.SetSize(DESCRIPTION_SIZE);

        m_DescriptionText = new TALDEVANString();
    }

    //Load any content we need.
    public override void LoadContent(ContentManager content)
    {
        m_Title.SetAttachSide(GuiCurvedWindow.AttachSide.Left);
        m_Title.SetPositionCentre(new Vector2(200, 150));
        m_Title.SetSizeInner(new Vector2(150, 30));
    }

	//Create the list of options from the player's current inventory.
	public virtual void EnumerateFromItems()
    {
        m_Items.Clear();
        m_NumItems = 0;

        // Inventory entries that share a name are merged into one choice with a count.
        List<InventoryItem> items = Profile.GetCurrentProfile().m_Inventory.GetItems();

        m_SelectedChoice = -1;
        
        // Example: Potion, Potion, Ether gives two entries, Potion (2) and Ether (1), and the
        // Potion entry keeps the first Potion instance.
        foreach (InventoryItem item in items)
        {
            bool found = false;
            //Loop through the items we've already found.
            foreach (ChoiceItem choice in m_Items)
            {
                //If the name of the current item matches this item, simply increment the quantity.
                if (choice.m_Name.Equals(item.GetName()))
                {
                    // Names in m_Items stay unique because an entry is only added when no match
                    // was found, so at most one entry is incremented here.
                    choice.m_Quantity += 1; //Just increment the quantity.
                    found = true;
                }
            }

            //If this item is new, add it.
            if (!found)
            {
                ChoiceItem choice = null;
                if (m_NumItems >= m_Items.Count)
                {
                    choice = new ChoiceItem();
                }
                else
                {
                    choice = m_Items[m_NumItems];
                }

                choice.m_Name.Set(item.GetName());
                choice.m_Description.Set(item.GetDescription());
                choice.m_Quantity = 1;
                choice.m_APCost = item.GetAPCost();
                // GetCurrentItemChoice returns this first matching instance, not the later
                // duplicates.
                choice.m_FirstInventoryItem = item;
                m_Items.Add(choice);
                m_NumItems++;
            }
        }

		//Loop through the items and show them in the list.
        m_TitleString.Set("Select Item");
		m_Menu.ClearMenuOptions();
		for(int i = 0; i < m_NumItems; i ++)
		{
			// Builds a label such as "Potion (2)" from the name and the merged count.
			TALDEVANString str = Text.GetNewString();
			str.Set(m_Items[i].m_Name);
			str.Append(" (");
            str.AppendNumber(m_Items[i].m_Quantity, 1);
			str.Append(")");
			m_Menu.AddMenuOption(str.GetString());
            // The AP cost is shown as extra info beside the option.
            m_Menu.GetMenuOption(i).m_ExtraInfo.Set("AP Cost: ");
            m_Menu.GetMenuOption(i).m_ExtraInfo.Append(m_Items[i].m_APCost);
        }

        // Item lists go straight to Idle with the first option highlighted, so they skip the
        // WaitForMovement step.
        m_AnimationState = AnimationState.Idle;
		m_Menu.SetActive(true);
        m_Menu.SetCurrentOption(0);

        // Wraps the text for option 0 now, so the description panel opens with text instead of
        // waiting for the highlight to change.
        FormatDescription();
    }

    /// <summary>
    /// Builds one entry per ability, with no merging by name and no quantity.
    /// </summary>
    public virtual void EnumerateFromAbilities(GridCharacter using_character)
    {
        m_Items.Clear();
        m_NumItems = 0;

        m_SelectedChoice = -1;

        List<SpecialAbility> abilities = using_character.GetAbilities();

        foreach(SpecialAbility ability in abilities)
        {
            ChoiceItem choice = null;
            if (m_NumItems >= m_Items.Count)
            {
                choice = new ChoiceItem();
            }
            else
            {
                choice = m_Items[m_NumItems];
            }

            choice.m_Name = ability.GetName();
            choice.m_Description.Set(ability.GetDescription());
            choice.m_APCost = ability.GetAPCost();
            // Stored so that GetCurrentAbilityChoice can return the chosen ability.
            choice.m_Ability = ability;
            m_Items.Add(choice);
            m_NumItems++;
        }

        m_TitleString.Set("Select Ability");
        m_Menu.ClearMenuOptions();
        for (int i = 0; i < m_NumItems; i++)
        {
            TALDEVANString str = Text.GetNewString();
            str.Set(m_Items[i].m_Name);
            m_Menu.AddMenuOption(str.GetString());
            m_Menu.GetMenuOption(i).m_ExtraInfo.Set("AP Cost: ");
            m_Menu.GetMenuOption(i).m_ExtraInfo.Append(m_Items[i].m_APCost);

        }

        m_AnimationState = AnimationState.Idle;
        m_Menu.SetActive(true);
        m_Menu.SetCurrentOption(0);

        FormatDescription();
    }

    /// <summary>
    /// Builds one entry per response string, with no description and no AP cost.
    /// </summary>
    public virtual void EnumerateFromConversationOptions(List<string> options)
    {
        m_Items.Clear();
        m_NumItems = 0;

        m_SelectedChoice = -1;

        foreach (string option in options)
        {
            ChoiceItem choice = null;
            if (m_NumItems >= m_Items.Count)
            {
                choice = new ChoiceItem();
            }
            else
            {
                choice = m_Items[m_NumItems];
            }

            choice.m_Name.Set(option);
            // An empty description makes FormatDescription clear the text, so the description
            // window is not shown for responses.
            choice.m_Description.Clear();
            m_Items.Add(choice);
            m_NumItems++;
        }

        //Loop through the items and show them in the list.
        m_TitleString.Set("Select Response");
        m_Menu.ClearMenuOptions();
        for (int i = 0; i < m_NumItems; i++)
        {
            TALDEVANString str = Text.GetNewString();
            str.Set(m_Items[i].m_Name);
            m_Menu.AddMenuOption(str.GetString());
        }

        // Navigation is turned off, so nothing can be picked until Update sees an up/down press or
        // a mouse hover.
        m_AnimationState = AnimationState.WaitForMovement;
        m_Menu.SetActive(true);
        m_Menu.SetNavigable(false);

        FormatDescription();
    }

    /// <summary>
    /// True from any Enumerate call until Close.
    /// </summary>
    public virtual bool IsActive()
    {
        return m_AnimationState != AnimationState.None;
    }

    //Close the window.
    public virtual void Close()
    {
        //Close the window.
        m_AnimationState = AnimationState.None;
		// In the None state, Update then lerps the title and description window to 0 so they
		// animate out.
		m_Menu.SetActive(false);
    }

	//Get the player's item choice.
	public virtual int GetChoice()
	{
		return m_SelectedChoice;
	}

    //Get the item at the current choice. Returns null if no choice has been made yet.
    public virtual InventoryItem GetCurrentItemChoice()
    {
        int choice = GetChoice();
        if(choice != -1)
        {
            // The stored index matches the menu option index, so it selects the same entry the
            // player confirmed.
            ChoiceItem item = m_Items[choice];
            return item.m_FirstInventoryItem;
        }
        return null;
    }

    //Get the ability at the current choice. Returns null if no choice has been made yet.
    public virtual SpecialAbility GetCurrentAbilityChoice()
    {
        int choice = GetChoice();
        if (choice != -1)
        {
            ChoiceItem item = m_Items[choice];
            return item.m_Ability;
        }
        return null;
    }

    //Work out the description text of the selected item.
    public virtual void FormatDescription()
    {
        //Wrap the item description to fit within the window.
        int option_index = m_Menu.GetCurrentMenuOptionIndex();
        // -1 means the menu has no current option, for example when the list is empty.
        if(option_index != -1)
        {
            if(m_Items[option_index].m_Description.Length() > 0)
            {
                m_DescriptionText.Set(Text.InsertNewlinesToFitWidth(m_Items[option_index].m_Description, DESCRIPTION_WRAP_WIDTH, Text.FontType.GAME));
            }
            else
            {
                m_DescriptionText.Clear();
            }
            
        }
        else
        {
            m_DescriptionText.Clear();
        }
    }

    //Update any content we need.
    public override void Update()
    {
        base.Update();

        float delta_time = Time.GetTime();

        switch (m_AnimationState)
        {
            case AnimationState.None:
                {
                    // Drives the title toward closed; the menu is still updated while closing.
                    m_Title.LerpToAnimationProgression(0.0f);
                    m_Menu.Update();

                    m_DescriptionWindow.LerpToAnimationProgression(0.0f);
                }
                break;

            case AnimationState.WaitForMovement:
                {
                    m_Title.LerpToAnimationProgression(1.0f);
                    m_Menu.Update();

                    m_DescriptionWindow.LerpToAnimationProgression(0.0f);

                    // Confirming here plays the cancel sound and records nothing, because no
                    // option is highlighted yet.
                    if (InputManager.WasActionJustPressed(InputManager.eAction.Select) || GuiManager.GetMouseComponent().WasLeftButtonJustClicked())
                    {
                        AudioManager.PlaySoundEffect("UI_Cancel");
                    }
                    else if (InputManager.WasActionJustPressed(InputManager.eAction.Up))
                    {
                        m_Menu.SetNavigable(true);
                        // Up starts the highlight on the first response and Down on the second,
                        // and the menu then behaves as in Idle.
                        m_Menu.SetCurrentOption(0);
                        m_AnimationState = AnimationState.Idle;
                        AudioManager.PlaySoundEffect("UI_Move");//Play navigation UI sound
                    }
                    else if (InputManager.WasActionJustPressed(InputManager.eAction.Down))
                    {
                        m_Menu.SetNavigable(true);
                        m_Menu.SetCurrentOption(1);
                        m_AnimationState = AnimationState.Idle;
                        AudioManager.PlaySoundEffect("UI_Move");//Play navigation UI sound
                    }


                    //Handle mouse input for the list
                    if (m_Menu.IsMouseOverAnyItem())
                    {
                        // Hovering also enables navigation, so a mouse user does not need a key
                        // press first.
                        m_Menu.SetNavigable(true);
                        m_AnimationState = AnimationState.Idle;
                    }

                }
                break;

            case AnimationState.Idle:
                {
                    m_Title.LerpToAnimationProgression(1.0f);

                    // The index is taken before Update, so the description is only rewrapped on
                    // frames where the highlight actually moved.
                    int old_item = m_Menu.GetCurrentMenuOptionIndex();
                    m_Menu.Update();
                    if(m_Menu.GetCurrentMenuOptionIndex() != old_item)
                    {
                        FormatDescription();
                    }

                    if (InputManager.WasActionJustPressed(InputManager.eAction.Select) || m_Menu.WasItemSelected())
                    {
                        // The index stays in m_SelectedChoice for callers to read; this state
                        // keeps running, so a later confirm overwrites it.
                        m_SelectedChoice = m_Menu.GetCurrentMenuOptionIndex();
                        AudioManager.PlaySoundEffect("UI_Confirm");
                    }

                    // The panel opens only when the highlighted option has description text.
                    if (m_DescriptionText.Length() > 0)
                    {
                        m_DescriptionWindow.LerpToAnimationProgression(1.0f);
                    }
                    else
                    {
                        m_DescriptionWindow.LerpToAnimationProgression(0.0f);
                    }
                    
                }
                break;
        }
    }

    //Draw any content we need.
    public override void Draw()
    {
        base.Draw();

        m_Title.Draw();
        // Title text waits until the title window is slightly open, so it does not show over a
        // collapsed frame.
        if (m_Title.GetAnimationProgression() > 0.01f)
        {
            Vector2 position = m_Title.GetTopLeftPosition();
            Text.AddText(m_TitleString, position.X + TITLE_TEXT_POS_X, position.Y + TITLE_TEXT_POS_Y, Text.FontType.GAME, Color.White);
        }

        m_Menu.Draw();
        // When the description text is cleared, the window stops drawing at once instead of
        // animating closed.
        if (m_DescriptionText.Length() > 0)
        {
            Vector2 position = m_DescriptionWindow.GetTopLeftPosition();
            m_DescriptionWindow.Draw();
            // A higher threshold than the title's, so text does not appear over a window that is
            // barely open.
            if (m_DescriptionWindow.GetAnimationProgression() > 0.05f)
            {
                // Text sits 25 by 20 pixels in from the window's top-left corner.
                Text.AddText(m_DescriptionText, position.X + DESCRIPTION_TEXT_POS.X, position.Y + DESCRIPTION_TEXT_POS.Y, Text.FontType.GAME, Color.White);
            }
        }
    }
}
