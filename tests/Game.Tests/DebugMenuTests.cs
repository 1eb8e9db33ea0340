/*
 * Builds a debug menu in memory and checks three things: items whose paths share a first part are
 * filed under one submenu, selecting that submenu makes it the active menu, and selecting a
 * function item runs its callback.
 */
using System.Collections.Generic;
using Xunit;

public class DebugMenuTests
{
    [Fact]
    public void ItemsAreFiledUnderTheirPathAndAFunctionRunsWhenSelected()
    {
        DebugMenu root = new DebugMenu("Root", null);
        int runs = 0;
        DebugItemFunction go = new DebugItemFunction("Gameplay/GoToEditor", item => runs++);
        DebugItemFunction give = new DebugItemFunction("Gameplay/GiveExp", item => { });
        root.AddItem(go, new List<string> { "Gameplay", "GoToEditor" });
        root.AddItem(give, new List<string> { "Gameplay", "GiveExp" });

        DebugMenu gameplay = Assert.IsType<DebugMenu>(Assert.Single(root.GetItems()));
        Assert.Equal("Gameplay", gameplay.Name);
        // Items keep the order they were added in.
        Assert.Equal(new DebugItem[] { go, give }, gameplay.GetItems());

        root.m_Active = true;
        root.GetSelectedItem().Select();
        Assert.Same(gameplay, root.GetActiveMenu());
        gameplay.GetSelectedItem().Select();
        Assert.Equal(1, runs);
        gameplay.Back();
        Assert.Same(root, root.GetActiveMenu());
    }
}
