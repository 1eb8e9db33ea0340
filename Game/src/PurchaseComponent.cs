/*
 * Runs a two-mode purchase panel: buying upgrades for one character with the profile's EXP, or
 * buying items with the profile's m_EuroDollars. ActivateFromCharacter or ActivateAsShop picks the
 * mode, resets the animations and formats the menu texts. Each frame, Update slides the windows
 * toward the target for the current state, re-lays and reclassifies the upgrade boxes, and
 * rebuilds the description when the highlighted option changes. TryBuyCurrentItem opens the shared
 * confirm component and moves to a confirmation state. Update then polls that component and, on
 * Confirm, deducts the cost and either raises the upgrade count or adds the item. Draw renders the
 * title, both menus, the currency and description windows and, only for a character, the rows of
 * upgrade boxes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;

public class PurchaseComponent : GuiComponent
{
    /// <summary>
    /// Panel mode. None slides everything out, the two Idle states show the upgrade or shop menu,
    /// and the two ConfirmationBox states wait on the confirm component while the currency and
    /// description windows slide away.
    /// </summary>
    private enum AnimationState
    {
        None,
        IdleUpgrades,
        IdleShop,
        ConfirmationBoxUpgrade,
        ConfirmationBoxItem
    }

    /// <summary>
    /// Row of boxes beside one upgrade-menu category, one box per purchasable level. Its Count
    /// bounds every loop over the row and the fully-upgraded check in TryBuyCurrentItem, so the
    /// value and cost tables need at least that many entries per category.
    /// </summary>
    public class UpgradeList
    {
        public List<UpgradeBox> m_Upgrades;

        public UpgradeList(int num_upgrades)
        {
            m_Upgrades = new List<UpgradeBox>();
            // Three boxes are created, so each category offers three levels in the box rows.
            m_Upgrades.Add(new UpgradeBox());
            m_Upgrades.Add(new UpgradeBox());
            m_Upgrades.Add(new UpgradeBox());
        }
    }

    /// <summary>
    /// Screen rectangle, label and purchase state of one upgrade level. SetUpgradeListState fills
    /// the position, size and state, FormatUpgradeLists fills the label, and DrawUpgrades reads all
    /// four.
    /// </summary>
    public class UpgradeBox
    {
        /// <summary>
        /// Completed levels are already bought, Available is the next level when EXP covers its
        /// cost, and Unavailable covers later levels or an unaffordable next level.
        /// </summary>
        public enum UpgradeState
        {
            Unavailable,
            Available,
            Completed
        }

        public Vector2 m_WindowPos;
        public Vector2 m_WindowSize;
        public TALDEVANString m_Text;
        public UpgradeState m_State;

        public UpgradeBox()
        {
            m_WindowPos = Vector2.Zero;
            m_WindowSize = Vector2.Zero;
            m_Text = new TALDEVANString();
            m_State = UpgradeState.Unavailable;
        }
    }

    /// <summary>
    /// Static, so every instance shares the textures, and they are only set once LoadContent has
    /// run. DrawUpgrades uses dark for Unavailable, super lit for Completed, and plain with a
    /// blinking lit overlay for Available.
    /// </summary>
    private static Texture2D s_MiniWindow = null;
    private static Texture2D s_MiniWindowLit = null;
    private static Texture2D s_MiniWindowDark = null;
    private static Texture2D s_MiniWindowSuperLit = null;

    /// <summary>
    /// Both the upgrade menu and the shop menu are placed here, so they share one spot and the
    /// state decides which one is active.
    /// </summary>
    private static Vector2 MENU_POS = new Vector2(800.0f, 160.0f);

    /// <summary>
    /// Offset from a category option's top-left to its first box; each later box moves right by
    /// UPGRADE_SEPERATION. For an option at (800,160), the boxes sit at (1040,155), (1150,155) and
    /// (1260,155).
    /// </summary>
    private static Vector2 UPGRADE_OFFSET = new Vector2(240.0f, -5.0f);
    private static Vector2 UPGRADE_SEPERATION = new Vector2(110.0f, 0.0f);
    private static Vector2 UPGRADE_SIZE = new Vector2(123.0f, 61.0f);
    /// <summary>
    /// Anchor of a box label, drawn right-justified against this point inside the box.
    /// </summary>
    private static Vector2 UPGRADE_TEXT_POS = new Vector2(93.0f, 20.0f);

    private static Vector2 TITLE_POS = new Vector2(722.0f, 80.0f);
    private static Vector2 TITLE_SIZE = new Vector2(200.0f, 80.0f);
    private static Vector2 TITLE_TEXT_POS = new Vector2(25.0f, 15.0f);

    /// <summary>
    /// Added to the screen size, so the window is placed relative to the bottom-right corner; on a
    /// 1280x720 screen its centre is (795,660).
    /// </summary>
    private static Vector2 CURRENCY_POS_OFFSET = new Vector2(-485.0f, -60.0f);
    private static Vector2 CURRENCY_SIZE = new Vector2(230.0f, 46.0f);
    private static Vector2 CURRENCY_TEXT_POS = new Vector2(25.0f, 14.0f);

    /// <summary>
    /// Shares the currency window's x offset, so on 1280x720 the description window is centred at
    /// (795,530), above the currency window.
    /// </summary>
    private static Vector2 DESCRIPTION_POS_OFFSET = new Vector2(-485.0f, -190.0f);
    private static Vector2 DESCRIPTION_SIZE = new Vector2(360.0f, 200.0f);
    private static Vector2 DESCRIPTION_TEXT_POS = new Vector2(25.0f, 20.0f);
    /// <summary>
    /// This is 50 less than DESCRIPTION_SIZE.X, which leaves room for the 25-pixel text inset on
    /// each side.
    /// </summary>
    private static float DESCRIPTION_WRAP_WIDTH = 310.0f;

    /// <summary>
    /// Indexed by upgrade category, in the same order as the upgrade menu options;
    /// SetUpgradeListState places list i against option i's window.
    /// </summary>
    private List<UpgradeList> m_UpgradeLists;
    private GuiCurvedWindow m_Title;
    private TALDEVANString m_TitleText;
    private TALDEVANMenu m_UpgradeMenu;
    private TALDEVANMenu m_ShopMenu;
    private GuiCurvedWindow m_CurrencyWindow;
    private TALDEVANString m_CurrencyText;
    private GuiWindow m_DescriptionWindow;
    private TALDEVANString m_DescriptionText;
    /// <summary>
    /// Null in shop mode. SetUpgradeListState and Draw test for this, while FormatDescription,
    /// FormatExtraInfo and TryBuyCurrentItem dereference it only on their upgrade paths.
    /// </summary>
    private GridCharacter m_CurrentCharacter;
    /// <summary>
    /// Category waiting for confirmation, or -1. A -1 in a confirmation state marks a message-only
    /// box, so a Confirm response only returns to the idle state.
    /// </summary>
    private int m_ConfirmUpgrade;
    /// <summary>
    /// Shop item index waiting for confirmation, or -1, with the same message-only meaning.
    /// </summary>
    private int m_ConfirmItem;

    private AnimationState m_State;
    private float m_StateChangedTime;

    /// <summary>
    /// Builds both menus and all windows once; activation later resets them instead of creating new
    /// ones.
    /// </summary>
    public PurchaseComponent()
    {
        m_State = AnimationState.None;
        m_CurrentCharacter = null;
        m_ConfirmUpgrade = -1;
        m_ConfirmItem = -1;

        m_Title = new GuiCurvedWindow();
        m_Title.SetAttachSide(GuiCurvedWindow.AttachSide.Right);
        m_Title.SetPositionCentre(TITLE_POS);
        m_Title.SetSize(TITLE_SIZE);
        m_TitleText = new TALDEVANString();

        m_UpgradeMenu = new TALDEVANMenu();
        m_UpgradeMenu.SetPos(MENU_POS);

        // Options follow UPGRADE_CATEGORY_NAMES order, and the option index is later cast to
        // UpgradeCategory and used to index the upgrade counts, so the names must be listed in
        // enum order.
        for (int upgrade_index = 0; upgrade_index < UpgradeInfo.UPGRADE_CATEGORY_NAMES.Length; upgrade_index++)
        {
            m_UpgradeMenu.AddMenuOption(UpgradeInfo.UPGRADE_CATEGORY_NAMES[upgrade_index]);
        }

        m_ShopMenu = new TALDEVANMenu();
        m_ShopMenu.SetPos(MENU_POS);

        // The shop option index doubles as the item index: FormatExtraInfo casts it to
        // InventoryItemType, and the cost and description tables are read with it.
        for (int item_index = 0; item_index < InventoryItemInfo.ITEM_NAME.Length; item_index++)
        {
            m_ShopMenu.AddMenuOption(InventoryItemInfo.ITEM_NAME[item_index]);
        }

        m_UpgradeLists = new List<UpgradeList>();
        // One list per upgrade category. FormatExtraInfo switches on the category, and
        // TryBuyCurrentItem treats AbilityRecharge specially.
        for (int index = 0; index < (int)UpgradeCategory.Count; index++)
        {
            m_UpgradeLists.Add(new UpgradeList(UpgradeInfo.UPGRADES_PER_CATEGORY));
        }

        m_CurrencyWindow = new GuiCurvedWindow();
        m_CurrencyWindow.SetAttachSide(GuiCurvedWindow.AttachSide.None);
        // ActivateFromCharacter and ActivateAsShop recompute this position, so the value set here
        // only holds until the first activation.
        m_CurrencyWindow.SetPositionCentre(GraphicsManager.GetScreenSize() + CURRENCY_POS_OFFSET);
        m_CurrencyWindow.SetSize(CURRENCY_SIZE);
        m_CurrencyText = new TALDEVANString();

        m_DescriptionWindow = new GuiWindow();
        m_DescriptionWindow.SetPositionCentre(GraphicsManager.GetScreenSize() + DESCRIPTION_POS_OFFSET);
        m_DescriptionWindow.SetSize(DESCRIPTION_SIZE);
        m_DescriptionText = new TALDEVANString();
    }

    /// <summary>
    /// Loads the four mini-window textures into the static fields; another instance loading them
    /// again just replaces the shared references.
    /// </summary>
    public override void LoadContent(ContentManager content)
    {
        base.LoadContent(content);

        s_MiniWindow = content.Load<Texture2D>("Gui\\MiniWindow\\MiniWindow");
        s_MiniWindowLit = content.Load<Texture2D>("Gui\\MiniWindow\\MiniWindowLit");
        s_MiniWindowDark = content.Load<Texture2D>("Gui\\MiniWindow\\MiniWindowDark");
        s_MiniWindowSuperLit = content.Load<Texture2D>("Gui\\MiniWindow\\MiniWindowSuperLit");
    }

    public TALDEVANMenu GetUpgradeMenu()
    {
        return m_UpgradeMenu;
    }

    public TALDEVANMenu GetShopMenu()
    {
        return m_ShopMenu;
    }

    /// <summary>
    /// Looks the character up by name and delegates. The overload reads character.m_Name straight
    /// away, so the name must resolve to a character.
    /// </summary>
    public void ActivateFromCharacter(string character_name)
    {
        GridCharacter character = PopulationManager.GetCharacter(character_name);
        ActivateFromCharacter(character);
    }

    /// <summary>
    /// Opens upgrade mode. The state must be set before FormatExtraInfo and FormatDescription,
    /// which choose their branch from it, and m_CurrentCharacter before SetUpgradeListState, which
    /// returns early on null. Progressions reset to 0, so the windows animate in from closed.
    /// </summary>
    public void ActivateFromCharacter(GridCharacter character)
    {
        m_State = AnimationState.IdleUpgrades;
        m_StateChangedTime = Time.GetTime();
        m_CurrentCharacter = character;
        m_Title.SetAnimationProgression(0.0f);
        m_TitleText.Set(character.m_Name);
        m_UpgradeMenu.SetProgression(0.0f);
        m_ShopMenu.SetProgression(0.0f);
        m_UpgradeMenu.SetActive(true);
        m_ShopMenu.SetActive(false);
        // The highlight starts on the first category, which FormatDescription reads just below.
        m_UpgradeMenu.SetCurrentOption(0);
        FormatExtraInfo();
        // Only this mode rebuilds the box labels, since the boxes are only drawn when a character
        // is set.
        FormatUpgradeLists();
        SetUpgradeListState();
        FormatDescription();
        m_CurrencyWindow.SetPositionCentre(GraphicsManager.GetScreenSize() + CURRENCY_POS_OFFSET);
        m_CurrencyWindow.SetAnimationProgression(0.0f);
        m_DescriptionWindow.SetPositionCentre(GraphicsManager.GetScreenSize() + DESCRIPTION_POS_OFFSET);
        m_DescriptionWindow.SetAnimationProgression(0.0f);
    }

    /// <summary>
    /// Opens shop mode. Clearing m_CurrentCharacter makes SetUpgradeListState return at once and
    /// stops Draw from drawing upgrade boxes, so the upgrade lists are neither formatted nor
    /// positioned here.
    /// </summary>
    public void ActivateAsShop()
    {
        m_State = AnimationState.IdleShop;
        m_StateChangedTime = Time.GetTime();
        m_CurrentCharacter = null;
        m_Title.SetAnimationProgression(0.0f);
        m_TitleText.Set("Items");
        m_UpgradeMenu.SetProgression(0.0f);
        m_ShopMenu.SetProgression(0.0f);
        m_UpgradeMenu.SetActive(false);
        m_ShopMenu.SetActive(true);
        m_ShopMenu.SetCurrentOption(0);
        FormatExtraInfo();
        FormatDescription();
        m_CurrencyWindow.SetPositionCentre(GraphicsManager.GetScreenSize() + CURRENCY_POS_OFFSET);
        m_CurrencyWindow.SetAnimationProgression(0.0f);
        m_DescriptionWindow.SetPositionCentre(GraphicsManager.GetScreenSize() + DESCRIPTION_POS_OFFSET);
        m_DescriptionWindow.SetAnimationProgression(0.0f);
    }

    /// <summary>
    /// Sets each box label to "+" and its value from UPGRADE_VALUES[category][level]. Values above
    /// 1 are cast to int first, so 5.7 shows as 5. Values of 1 or below, 1.0 included, go through
    /// the float overload with 2 as the second argument, for example 0.25.
    /// </summary>
    public void FormatUpgradeLists()
    {
        for (int category_index = 0; category_index < m_UpgradeLists.Count; category_index++)
        {
            for (int upgrade_index = 0; upgrade_index < m_UpgradeLists[category_index].m_Upgrades.Count; upgrade_index++)
            {
                m_UpgradeLists[category_index].m_Upgrades[upgrade_index].m_Text.Set("+");
                if (UpgradeInfo.UPGRADE_VALUES[category_index][upgrade_index] > 1.0f)
                {
                    m_UpgradeLists[category_index].m_Upgrades[upgrade_index].m_Text.AppendNumber((int)(UpgradeInfo.UPGRADE_VALUES[category_index][upgrade_index]), 1);
                }
                else
                {
                    m_UpgradeLists[category_index].m_Upgrades[upgrade_index].m_Text.AppendNumber(UpgradeInfo.UPGRADE_VALUES[category_index][upgrade_index], 2);
                }
            }
        }
    }

    /// <summary>
    /// Lays out and classifies every box from the character's upgrade counts and the profile's EXP.
    /// Update calls it every frame, so box states follow EXP changes and purchases without extra
    /// calls. In shop mode it returns at once.
    /// </summary>
    public void SetUpgradeListState()
    {
        if (m_CurrentCharacter == null)
        {
            return;
        }

        int[] character_upgrades = Profile.GetUpgradesForCharacter(m_CurrentCharacter.m_Name.GetString());

        for (int category_index = 0; category_index < m_UpgradeLists.Count; category_index++)
        {
            // Recomputed every frame from the option's window, so each row tracks its option
            // window wherever that window is placed.
            Vector2 upgrade_box_pos = m_UpgradeMenu.GetMenuOption(category_index).m_Window.GetTopLeftPosition() + UPGRADE_OFFSET;

            for (int upgrade_index = 0; upgrade_index < m_UpgradeLists[category_index].m_Upgrades.Count; upgrade_index++)
            {
                m_UpgradeLists[category_index].m_Upgrades[upgrade_index].m_WindowPos = upgrade_box_pos;
                m_UpgradeLists[category_index].m_Upgrades[upgrade_index].m_WindowSize = UPGRADE_SIZE;

                // Update based on upgrade availability.
                if (character_upgrades[category_index] > upgrade_index)
                {
                    // Levels below the bought count are done; with 2 bought, boxes 0 and 1 are
                    // Completed.
                    m_UpgradeLists[category_index].m_Upgrades[upgrade_index].m_State = UpgradeBox.UpgradeState.Completed;
                }
                else if (character_upgrades[category_index] < upgrade_index || Profile.GetCurrentProfile().m_Exp < UpgradeInfo.UPGRADE_COST[category_index][upgrade_index])
                {
                    // Levels past the next one stay Unavailable. The next level (index equal to
                    // the bought count) is also Unavailable while EXP is below its cost, for
                    // example 2 bought with 100 EXP against a cost of 150 for box 2.
                    m_UpgradeLists[category_index].m_Upgrades[upgrade_index].m_State = UpgradeBox.UpgradeState.Unavailable;
                }
                else
                {
                    // Only the next level with enough EXP gets here, so a row has at most one
                    // Available box.
                    m_UpgradeLists[category_index].m_Upgrades[upgrade_index].m_State = UpgradeBox.UpgradeState.Available;
                }

                // With a spacing of 110 and a width of 123, neighbouring boxes overlap by 13
                // pixels.
                upgrade_box_pos += UPGRADE_SEPERATION;
            }
        }
    }

    /// <summary>
    /// Fills the description window for the highlighted option: in upgrade mode the next level's
    /// text and EXP cost, in shop mode the item's text and cost. In state None neither branch runs
    /// and the old text stays. It runs on activation, on a highlight change in Update and after a
    /// confirmed upgrade.
    /// </summary>
    public void FormatDescription()
    {
        if (m_State == AnimationState.IdleUpgrades || m_State == AnimationState.ConfirmationBoxUpgrade)
        {
            int[] character_upgrades = Profile.GetUpgradesForCharacter(m_CurrentCharacter.m_Name.GetString());
            int current_category = m_UpgradeMenu.GetCurrentMenuOptionIndex();
            // The bought count is also the index of the next level to buy.
            int next_purchase = character_upgrades[current_category];
                
            // Past the last format the category is maxed out. With 3 bought and three formats,
            // index 3 gives the fixed message, and the early return also leaves out the cost
            // lines.
            if (next_purchase >= UpgradeInfo.UPGRADE_DESCRIPTION_FORMATS[current_category].Length)
            {
                m_DescriptionText.Set("-Fully upgraded-");
                return;
            }

            String description_format = UpgradeInfo.UPGRADE_DESCRIPTION_FORMATS[current_category][next_purchase];
            // The level's value fills placeholder {0} of the format string.
            String description = String.Format(description_format, UpgradeInfo.UPGRADE_VALUES[current_category][next_purchase]);

            // The text is wrapped before the blank line and the cost are appended, so the cost
            // sits under the wrapped block and is not rewrapped.
            m_DescriptionText.Set(Text.InsertNewlinesToFitWidth(Text.GetNewString(description), DESCRIPTION_WRAP_WIDTH, Text.FontType.GAME));
            m_DescriptionText.Append("\n\n");
            m_DescriptionText.Append("Cost: ");
            m_DescriptionText.AppendNumber(UpgradeInfo.UPGRADE_COST[current_category][next_purchase], 1);
            m_DescriptionText.Append(" EXP");
        }
        else if (m_State == AnimationState.IdleShop || m_State == AnimationState.ConfirmationBoxItem)
        {
            // This branch never touches m_CurrentCharacter, so it works while that field is null
            // in shop mode.
            int current_item = m_ShopMenu.GetCurrentMenuOptionIndex();

            m_DescriptionText.Set(Text.InsertNewlinesToFitWidth(Text.GetNewString(InventoryItemInfo.ITEM_DESCRIPTION[current_item]), DESCRIPTION_WRAP_WIDTH, Text.FontType.GAME));
            m_DescriptionText.Append("\n\n");
            m_DescriptionText.Append("Cost: ");
            m_DescriptionText.AppendNumber(InventoryItemInfo.ITEM_COST[current_item], 1);
            m_DescriptionText.Append(" EuroDollars");
        }
    }

    /// <summary>
    /// Writes the bracketed text beside each option. In upgrade mode it shows the character's stat
    /// after all bought levels; in shop mode it shows how many of that item the profile's inventory
    /// holds. It must run again after a purchase, as Update does on Confirm.
    /// </summary>
    public void FormatExtraInfo()
    {
        if (m_State == AnimationState.IdleUpgrades || m_State == AnimationState.ConfirmationBoxUpgrade)
        {
            int[] character_upgrades = Profile.GetUpgradesForCharacter(m_CurrentCharacter.m_Name.GetString());
            CharacterType type = m_CurrentCharacter.GetCharacterType();

            // The bound is the menu's option count, which equals UPGRADE_CATEGORY_NAMES.Length, so
            // the upgrade count array needs at least that many entries.
            for (int category = 0; category < m_UpgradeMenu.GetNumOptions(); category++)
            {
                int currentUpgrade = character_upgrades[category];
                TALDEVANString info = Text.GetNewString();
                info.Set("(");
                switch ((UpgradeCategory)category)
                {
                    case UpgradeCategory.Health:
                        // Base stat plus each bought level's value, each cast to int before
                        // adding. With MaxHealth 100 and bought values 10 and 15, the text is
                        // "(125)".
                        int health = type.MaxHealth;
                        for (int index = 0; index < currentUpgrade; index++)
                        {
                            health += (int)UpgradeInfo.UPGRADE_VALUES[category][index];
                        }
                        info.Append(health);

                        break;
                    case UpgradeCategory.AP: // AP pools
                        int initialAP = type.ActionPoints;
                        for (int index = 0; index < currentUpgrade; index++)
                        {
                            initialAP += (int)UpgradeInfo.UPGRADE_VALUES[category][index];
                        }
                        info.Append(initialAP);

                        break;
                    case UpgradeCategory.Attack: // Weapon Damage
                        // The sum stays a float, is printed with 0 as the decimals argument and is
                        // followed by the shot count, for example "(12x3)" for 12 damage and 3
                        // shots.
                        float weaponDamage = type.WeaponDamage;
                        for (int index = 0; index < currentUpgrade; index++)
                        {
                            weaponDamage += UpgradeInfo.UPGRADE_VALUES[category][index];
                        }
                        info.AppendNumber(weaponDamage, 0);
                        info.Append("x");
                        info.AppendNumber(m_CurrentCharacter.GetNumShots(), 0);

                        break;
                    case UpgradeCategory.Defense:
                        // No base stat is read here; the sum starts at 0, so the text shows only
                        // the bought bonuses.
                        float defense = 0;
                        for (int index = 0; index < currentUpgrade; index++)
                        {
                            defense += UpgradeInfo.UPGRADE_VALUES[category][index];
                        }
                        info.AppendNumber(defense, 0);

                        break;
                    case UpgradeCategory.AbilityRecharge:
                        // Ability recharge starts from the fixed default rather than a character
                        // stat, and is shown with one decimal.
                        float recharge = GridCharacter.DEFAULT_ABILITY_RECHARGE;
                        for (int index = 0; index < currentUpgrade; index++)
                        {
                            recharge += UpgradeInfo.UPGRADE_VALUES[category][index];
                        }
                        info.AppendNumber(recharge, 1);

                        break;
                }
                // A category with no case above still gets "()".
                info.Append(")");
                m_UpgradeMenu.GetMenuOption(category).m_ExtraInfo.Set(info);
            }
        }
        else if (m_State == AnimationState.IdleShop || m_State == AnimationState.ConfirmationBoxItem)
        {
            // The option index is cast straight to InventoryItemType, so the shop menu order must
            // match that enum.
            for( int item = 0; item < m_ShopMenu.GetNumOptions(); item++)
            {
                TALDEVANString info = Text.GetNewString();
                info.Set("(");
                info.Append(Profile.GetCurrentProfile().m_Inventory.GetNumberOfItem((InventoryItemType)item));
                info.Append(")");
                m_ShopMenu.GetMenuOption(item).m_ExtraInfo.Set(info);
            }
        }
    }

    /// <summary>
    /// Starts the closing animation. In state None, Update lerps each window back to 0 over later
    /// frames, while both menus are deactivated at once.
    /// </summary>
    public void Close()
    {
        m_State = AnimationState.None;
        m_StateChangedTime = Time.GetTime();
        m_UpgradeMenu.SetActive(false);
        m_ShopMenu.SetActive(false);
    }

    /// <summary>
    /// Same as Close, but snaps every progression to 0 and skips the slide-out animation.
    /// </summary>
    public void CloseImmediately()
    {
        Close();
        m_Title.SetAnimationProgression(0.0f);
        m_UpgradeMenu.SetProgression(0.0f);
        m_ShopMenu.SetProgression(0.0f);
        m_CurrencyWindow.SetAnimationProgression(0.0f);
        m_DescriptionWindow.SetAnimationProgression(0.0f);
    }

    /// <summary>
    /// Per-frame state machine. Every state updates both menus and reruns SetUpgradeListState; the
    /// states differ in where the windows lerp to and in whether a confirm response is handled.
    /// </summary>
    public override void Update()
    {
        base.Update();

        float current_time = Time.GetTime();

        switch (m_State)
        {
            case AnimationState.None:
                m_Title.LerpToAnimationProgression(0.0f);
                m_UpgradeMenu.Update();
                m_ShopMenu.Update();
                SetUpgradeListState();
                m_CurrencyWindow.LerpToAnimationProgression(0.0f);
                m_DescriptionWindow.LerpToAnimationProgression(0.0f);
                break;
            case AnimationState.IdleUpgrades:
                // Read before the menu updates, so a highlight change made during this frame's
                // update is detected and the description is rebuilt only then.
                int prev_menu_option = m_UpgradeMenu.GetCurrentMenuOptionIndex();

                m_Title.LerpToAnimationProgression(1.0f);
                m_UpgradeMenu.Update();
                m_ShopMenu.Update();
                SetUpgradeListState();
                m_CurrencyWindow.LerpToAnimationProgression(1.0f);
                m_DescriptionWindow.LerpToAnimationProgression(1.0f);
                // The currency text is rebuilt every frame, so any change to EXP shows up without
                // extra calls.
                m_CurrencyText.Format("Current EXP: ", Profile.GetCurrentProfile().m_Exp);

                if (m_UpgradeMenu.GetCurrentMenuOptionIndex() != prev_menu_option)
                {
                    FormatDescription();
                }

                break;
            case AnimationState.IdleShop:
                int prev_shop_option = m_ShopMenu.GetCurrentMenuOptionIndex();

                m_Title.LerpToAnimationProgression(1.0f);
                m_UpgradeMenu.Update();
                m_ShopMenu.Update();
                SetUpgradeListState();
                m_CurrencyWindow.LerpToAnimationProgression(1.0f);
                m_DescriptionWindow.LerpToAnimationProgression(1.0f);
                m_CurrencyText.Format("Current ED: ", Profile.GetCurrentProfile().m_EuroDollars);

                if (m_ShopMenu.GetCurrentMenuOptionIndex() != prev_shop_option)
                {
                    FormatDescription();
                }

                break;
            // The title is not lerped here, so it holds its progression while the currency and
            // description windows slide out behind the confirm box.
            case AnimationState.ConfirmationBoxUpgrade:
                m_UpgradeMenu.Update();
                m_ShopMenu.Update();
                SetUpgradeListState();
                m_CurrencyWindow.LerpToAnimationProgression(0.0f);
                m_DescriptionWindow.LerpToAnimationProgression(0.0f);

                // The response is polled each frame; until Confirm or Cancel shows up, the state
                // holds.
                if (GuiManager.GetConfirmComponent().GetResponse() == ConfirmComponent.Response.Confirm)
                {
                    // -1 means the box was only a message, so Confirm just dismisses it.
                    if (m_ConfirmUpgrade != -1)
                    {
                        int[] character_upgrades = Profile.GetUpgradesForCharacter(m_CurrentCharacter.m_Name.GetString());

                        // The cost is read at the current count before the increment: with 1
                        // bought, UPGRADE_COST[c][1] is paid and the count becomes 2.
                        Profile.GetCurrentProfile().m_Exp -= UpgradeInfo.UPGRADE_COST[m_ConfirmUpgrade][character_upgrades[m_ConfirmUpgrade]];
                        character_upgrades[m_ConfirmUpgrade]++;
                        // The stat and the description are refreshed for the new level; the box
                        // states follow on the next frame through SetUpgradeListState.
                        FormatExtraInfo();
                        FormatDescription();
                    }

                    // Only the upgrade menu is reactivated, which returns to the mode the box was
                    // opened from.
                    m_UpgradeMenu.SetActive(true);
                    m_ConfirmUpgrade = -1;
                    m_ConfirmItem = -1;
                    m_State = AnimationState.IdleUpgrades;
                    m_StateChangedTime = Time.GetTime();
                    AudioManager.PlaySoundEffect("UI_Confirm");
                }
                else if (GuiManager.GetConfirmComponent().GetResponse() == ConfirmComponent.Response.Cancel)
                {
                    m_UpgradeMenu.SetActive(true);
                    m_ConfirmUpgrade = -1;
                    m_ConfirmItem = -1;
                    m_State = AnimationState.IdleUpgrades;
                    m_StateChangedTime = Time.GetTime();
                    AudioManager.PlaySoundEffect("UI_Cancel");
                }
                break;
            case AnimationState.ConfirmationBoxItem:
                m_UpgradeMenu.Update();
                m_ShopMenu.Update();
                SetUpgradeListState();
                m_CurrencyWindow.LerpToAnimationProgression(0.0f);
                m_DescriptionWindow.LerpToAnimationProgression(0.0f);

                if (GuiManager.GetConfirmComponent().GetResponse() == ConfirmComponent.Response.Confirm)
                {
                    if (m_ConfirmItem != -1)
                    {
                        // The balance was checked against this cost when TryBuyCurrentItem opened
                        // the box.
                        Profile.GetCurrentProfile().m_EuroDollars -= InventoryItemInfo.ITEM_COST[m_ConfirmItem];
                        Profile.GetCurrentProfile().m_Inventory.AddItem((InventoryItemType)m_ConfirmItem);
                        // Only the held counts change, so the description is left as it is.
                        FormatExtraInfo();
                    }

                    m_ShopMenu.SetActive(true);
                    m_ConfirmUpgrade = -1;
                    m_ConfirmItem = -1;
                    m_State = AnimationState.IdleShop;
                    m_StateChangedTime = Time.GetTime();
                    AudioManager.PlaySoundEffect("UI_Confirm");
                }
                else if (GuiManager.GetConfirmComponent().GetResponse() == ConfirmComponent.Response.Cancel)
                {
                    // Cancel leaves the profile untouched and only restores the shop menu.
                    m_ShopMenu.SetActive(true);
                    m_ConfirmUpgrade = -1;
                    m_ConfirmItem = -1;
                    m_State = AnimationState.IdleShop;
                    m_StateChangedTime = Time.GetTime();
                    AudioManager.PlaySoundEffect("UI_Cancel");
                }
                break;
        }
    }

    /// <summary>
    /// Draws the title, both menus, the currency and description windows, then the upgrade rows.
    /// Each window's text is skipped until that window is more than 5% open.
    /// </summary>
    public override void Draw()
    {
        base.Draw();

        Vector2 window_pos;

        window_pos = m_Title.GetTopLeftPosition();
        m_Title.Draw();
        Text.AddText(m_TitleText, window_pos.X + TITLE_TEXT_POS.X, window_pos.Y + TITLE_TEXT_POS.Y, Text.FontType.GAME_SUB_TITLE, Color.White);
        m_UpgradeMenu.Draw();
        m_ShopMenu.Draw();
        window_pos = m_CurrencyWindow.GetTopLeftPosition();
        m_CurrencyWindow.Draw();
        if (m_CurrencyWindow.GetAnimationProgression() > 0.05f)
        {
            Text.AddText(m_CurrencyText, window_pos.X + CURRENCY_TEXT_POS.X, window_pos.Y + CURRENCY_TEXT_POS.Y, Text.FontType.GAME, Color.White);
        }
        window_pos = m_DescriptionWindow.GetTopLeftPosition();
        m_DescriptionWindow.Draw();
        if (m_DescriptionWindow.GetAnimationProgression() > 0.05f)
        {
            Text.AddText(m_DescriptionText, window_pos.X + DESCRIPTION_TEXT_POS.X, window_pos.Y + DESCRIPTION_TEXT_POS.Y, Text.FontType.GAME, Color.White);
        }

        // The rows need either menu's first option window to be past 5% and a current character,
        // so shop mode never draws them.
        if (m_UpgradeMenu.GetMenuOption(0).m_Window.GetAnimationProgression() > 0.05f || m_ShopMenu.GetMenuOption(0).m_Window.GetAnimationProgression() > 0.05f)
        {
            if (m_CurrentCharacter != null)
            {
                DrawUpgrades();
            }
        }
    }

    /// <summary>
    /// Draws each box with the texture for its state, plus its label. Only the highlighted
    /// category's Available box blinks and gets a red-shadowed label; boxes that are not Available
    /// get grey half-transparent labels.
    /// </summary>
    public void DrawUpgrades()
    {
        for (int category_index = 0; category_index < m_UpgradeLists.Count; category_index++)
        {
            for (int upgrade_index = 0; upgrade_index < m_UpgradeLists[category_index].m_Upgrades.Count; upgrade_index++)
            {
                bool current = (m_UpgradeMenu.GetCurrentMenuOptionIndex() == category_index);
                bool should_show_text = false;

                Vector2 window_position = m_UpgradeLists[category_index].m_Upgrades[upgrade_index].m_WindowPos;
                Vector2 window_size = m_UpgradeLists[category_index].m_Upgrades[upgrade_index].m_WindowSize;

                switch (m_UpgradeLists[category_index].m_Upgrades[upgrade_index].m_State)
                {
                    case UpgradeBox.UpgradeState.Unavailable:
                        Primitives2D.AddBar(window_position, window_size, Color.White, s_MiniWindowDark);
                        break;
                    case UpgradeBox.UpgradeState.Completed:
                        Primitives2D.AddBar(window_position, window_size, Color.White, s_MiniWindowSuperLit);
                        break;
                    case UpgradeBox.UpgradeState.Available:
                        Primitives2D.AddBar(window_position, window_size, Color.White, s_MiniWindow);

                        if (current)
                        {
                            // The alpha follows sin(6·time) and repeats every 2π/6, about 1.05
                            // time units.
                            double normalized_time = (float)Math.Sin(Time.GetTime() * 6.0f);
                            Color blink = new Color(1.0f, 1.0f, 1.0f, (float)normalized_time);
                            Primitives2D.AddBar(window_position, window_size, blink, s_MiniWindowLit);
                        }

                        should_show_text = true;
                        break;
                }

                if (should_show_text)
                {
                    if (current)
                    {
                        Text.AddShadowText(m_UpgradeLists[category_index].m_Upgrades[upgrade_index].m_Text, window_position.X + UPGRADE_TEXT_POS.X, window_position.Y + UPGRADE_TEXT_POS.Y, Text.FontType.GAME, Color.White, Color.Red, Text.Justification.Right);
                    }
                    else
                    {
                        Text.AddText(m_UpgradeLists[category_index].m_Upgrades[upgrade_index].m_Text, window_position.X + UPGRADE_TEXT_POS.X, window_position.Y + UPGRADE_TEXT_POS.Y, Text.FontType.GAME, Color.White, Text.Justification.Right);
                    }
                }
                else
                {
                    // Both Completed and Unavailable boxes take this branch.
                    Color text_color = new Color(0.5f, 0.5f, 0.5f, 0.5f);
                    Text.AddText(m_UpgradeLists[category_index].m_Upgrades[upgrade_index].m_Text, window_position.X + UPGRADE_TEXT_POS.X, window_position.Y + UPGRADE_TEXT_POS.Y, Text.FontType.GAME, text_color, Text.Justification.Right);
                }
            }
        }
    }

    /// <summary>
    /// True when either menu reports a selection, whichever mode is open.
    /// </summary>
    public bool WasItemSelected()
    {
        return m_UpgradeMenu.WasItemSelected() || m_ShopMenu.WasItemSelected();
    }

    /// <summary>
    /// Also true while a message-only box is showing, because those use the same two states with
    /// both indices at -1.
    /// </summary>
    public bool IsConfirmingPurchase()
    {
        return (m_State == AnimationState.ConfirmationBoxUpgrade ||
                m_State == AnimationState.ConfirmationBoxItem);
    }

    /// <summary>
    /// Acts on whichever menu is active. An allowed purchase opens a confirmation box and returns
    /// true; otherwise a message may be shown and it returns false. On both paths it enters a
    /// confirmation state and deactivates both menus, and Update returns to idle once the box is
    /// answered. With neither menu active it changes nothing and returns false.
    /// </summary>
    public bool TryBuyCurrentItem()
    {
        if (m_UpgradeMenu.GetActive())
        {
            int current_category_index = m_UpgradeMenu.GetCurrentMenuOptionIndex();
            int[] character_upgrades = Profile.GetUpgradesForCharacter(m_CurrentCharacter.m_Name.GetString());
            // Holds the number of levels bought in the category, which is also the next level's
            // index.
            int current_category = character_upgrades[current_category_index];

            // The bounds test comes first so the box index stays valid. The Available state, set
            // each frame by SetUpgradeListState, already includes the EXP check.
            if (current_category < m_UpgradeLists[current_category_index].m_Upgrades.Count &&
                m_UpgradeLists[current_category_index].m_Upgrades[current_category].m_State == UpgradeBox.UpgradeState.Available)
            {
                TALDEVANString confirm_text = Text.GetNewString();
                confirm_text.Append("Acquire upgrade +");
                // Ability recharge has fractional values, so it gets two decimals, while the
                // other categories are rounded to whole numbers.
                if (current_category_index == (int)UpgradeCategory.AbilityRecharge)
                {
                    confirm_text.AppendNumber(UpgradeInfo.UPGRADE_VALUES[current_category_index][current_category], 2);
                }
                else
                {
                    confirm_text.AppendNumber(UpgradeInfo.UPGRADE_VALUES[current_category_index][current_category], 0);
                }
                confirm_text.Append(" ");
                confirm_text.Append(UpgradeInfo.UPGRADE_CATEGORY_NAMES[current_category_index]);
                confirm_text.Append(" for ");
                confirm_text.AppendNumber(UpgradeInfo.UPGRADE_COST[current_category_index][current_category], 1);
                confirm_text.Append(" EXP?");

                GuiManager.GetConfirmComponent().Show(confirm_text, true, true);
 
                // Records the category, not the level; on Confirm, Update reads the level again
                // from the upgrade counts.
                m_ConfirmUpgrade = current_category_index;
                m_ConfirmItem = -1;
                m_State = AnimationState.ConfirmationBoxUpgrade;
                m_StateChangedTime = Time.GetTime();
                m_UpgradeMenu.SetActive(false);
                m_ShopMenu.SetActive(false);

                return true;
            }
            else if (current_category >= m_UpgradeLists[current_category_index].m_Upgrades.Count)
            {
                TALDEVANString confirm_text = Text.GetNewString("This character is already fully upgraded in this category.");
                GuiManager.GetConfirmComponent().Show(confirm_text, true, false);
            }
            else if (Profile.GetCurrentProfile().m_Exp < UpgradeInfo.UPGRADE_COST[current_category_index][current_category])
            {
                TALDEVANString confirm_text = Text.GetNewString("You do not have enough EXP to acquire this upgrade.");
                GuiManager.GetConfirmComponent().Show(confirm_text, true, false);
            }

            // Message path: both indices are -1, so any response in Update only returns to
            // IdleUpgrades.
            m_ConfirmUpgrade = -1;
            m_ConfirmItem = -1;
            m_State = AnimationState.ConfirmationBoxUpgrade;
            m_StateChangedTime = Time.GetTime();
            m_UpgradeMenu.SetActive(false);
            m_ShopMenu.SetActive(false);
            
            return false;
        }
        else if (m_ShopMenu.GetActive())
        {
            int current_item = m_ShopMenu.GetCurrentMenuOptionIndex();
            
            // An exact balance is enough: with a cost of 50 and 50 held, the purchase is offered.
            if (Profile.GetCurrentProfile().m_EuroDollars >= InventoryItemInfo.ITEM_COST[current_item])
            {
                TALDEVANString confirm_text = Text.GetNewString();
                confirm_text.Append("Buy 1 ");
                confirm_text.Append(InventoryItemInfo.ITEM_NAME[current_item]);
                confirm_text.Append(" for ");
                confirm_text.AppendNumber(InventoryItemInfo.ITEM_COST[current_item], 1);
                confirm_text.Append(" EuroDollars?");

                GuiManager.GetConfirmComponent().Show(confirm_text, true, true);

                m_ConfirmUpgrade = -1;
                m_ConfirmItem = current_item;
                m_State = AnimationState.ConfirmationBoxItem;
                m_StateChangedTime = Time.GetTime();
                m_UpgradeMenu.SetActive(false);
                m_ShopMenu.SetActive(false);

                return true;
            }
            else
            {
                TALDEVANString confirm_text = Text.GetNewString("You do not have enough EuroDollars to purchase this item.");
                GuiManager.GetConfirmComponent().Show(confirm_text, true, false);

                // Message-only box in the shop's confirmation state; either response in Update
                // returns to IdleShop without a purchase.
                m_ConfirmUpgrade = -1;
                m_ConfirmItem = -1;
                m_State = AnimationState.ConfirmationBoxItem;
                m_StateChangedTime = Time.GetTime();
                m_UpgradeMenu.SetActive(false);
                m_ShopMenu.SetActive(false);

                return false;
            }
        }
        
        // Reached when neither menu is active, for example during a confirmation or after Close.
        return false;
    }
}
