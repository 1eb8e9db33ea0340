using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

/// <summary>
/// One level of the debug menu tree: its items and sub-menus, filed by path, and the item under the
/// cursor. Only the active menu (the one being browsed) takes input; it draws its name and items.
/// </summary>
public class DebugMenu : DebugItem
{
    private const float MENU_X = 100.0f;
    private const float MENU_Y = 100.0f;
    private const float LINE_HEIGHT = 16.0f;
    private const float INDENT = 16.0f;

    public bool m_Active;
    public bool m_Visible;

    private DebugMenu m_Parent;
    private List<DebugItem> m_Items;
    private int m_Selected;

    public DebugMenu(string name, DebugMenu parent)
        : base(parent == null || parent.m_Parent == null ? name : parent.Path + "/" + name)
    {
        m_Parent = parent;
        m_Items = new List<DebugItem>();
        m_Selected = 0;
        m_Active = false;
        m_Visible = false;
    }

    public DebugMenu GetParent()
    {
        return m_Parent;
    }

    public List<DebugItem> GetItems()
    {
        return m_Items;
    }

    public DebugItem GetSelectedItem()
    {
        return m_Items.Count > 0 ? m_Items[m_Selected] : null;
    }

    /// <summary>
    /// Files an item under the path parts: all but the last name sub-menus, made as needed; the
    /// last is the item's own name.
    /// </summary>
    public void AddItem(DebugItem item, List<string> paths)
    {
        if (paths.Count <= 1)
        {
            m_Items.Add(item);
            return;
        }

        DebugMenu sub_menu = null;
        foreach (DebugItem existing in m_Items)
        {
            DebugMenu menu = existing as DebugMenu;
            if (menu != null && menu.Name == paths[0])
            {
                sub_menu = menu;
                break;
            }
        }
        if (sub_menu == null)
        {
            sub_menu = new DebugMenu(paths[0], this);
            m_Items.Add(sub_menu);
        }
        sub_menu.AddItem(item, paths.GetRange(1, paths.Count - 1));
    }

    /// <summary>
    /// The menu being browsed: this one, or the active one below it.
    /// </summary>
    public DebugMenu GetActiveMenu()
    {
        if (m_Active)
        {
            return this;
        }
        foreach (DebugItem item in m_Items)
        {
            DebugMenu menu = item as DebugMenu;
            if (menu != null)
            {
                DebugMenu active = menu.GetActiveMenu();
                if (active != null)
                {
                    return active;
                }
            }
        }
        return null;
    }

    public void MoveSelection(int step)
    {
        if (m_Items.Count == 0)
        {
            return;
        }
        m_Selected = (m_Selected + step + m_Items.Count) % m_Items.Count;
    }

    /// <summary>
    /// Selecting a sub-menu enters it; this menu becomes its way back.
    /// </summary>
    public override void Select()
    {
        if (m_Parent != null)
        {
            m_Parent.m_Active = false;
            m_Parent.m_Visible = false;
        }
        m_Active = true;
        m_Visible = true;
    }

    /// <summary>
    /// Leaves this menu for its parent; the root stays where it is.
    /// </summary>
    public void Back()
    {
        if (m_Parent == null)
        {
            return;
        }
        m_Active = false;
        m_Visible = false;
        m_Parent.m_Active = true;
        m_Parent.m_Visible = true;
    }

    public void Draw()
    {
        DebugMenu active = GetActiveMenu();
        if (active != null && active != this)
        {
            active.Draw();
            return;
        }
        if (!m_Visible)
        {
            return;
        }

        Text.AddText(Text.GetNewString("[" + Path + "]"), MENU_X, MENU_Y, Text.FontType.DEBUG, Color.Yellow);
        for (int i = 0; i < m_Items.Count; ++i)
        {
            float y = MENU_Y + LINE_HEIGHT * (i + 1);
            if (i == m_Selected)
            {
                Text.AddText(Text.GetNewString(">"), MENU_X, y, Text.FontType.DEBUG, Color.Yellow);
            }
            Vector2 top_left = new Vector2(MENU_X + INDENT, y);
            m_Items[i].Draw(top_left, top_left + new Vector2(300.0f, LINE_HEIGHT));
        }
    }

    public override void Draw(Vector2 topleft, Vector2 botright)
    {
        // As an item of its parent, a sub-menu shows its name.
        Text.AddText(Text.GetNewString(Name + "/"), topleft.X, topleft.Y, Text.FontType.DEBUG, Color.White);
    }
}
