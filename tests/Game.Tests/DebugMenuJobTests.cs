/*
 * Runs the game into a mission, opens the debug menu with Back and checks that switching PrintFPS
 * on makes the frame-rate readout appear.
 */
using Xunit;

[Collection("Game")]
public class DebugMenuJobTests
{
    [Fact]
    public void BackOpensTheDebugMenuWherePrintFpsIsSwitchedOn()
    {
        string screen = GameRunner.Run(GameRunner.ToMainMenu + "A\nwait 1\nA\nwait 14\nBack\nwait 2\nA\nwait 2\nA\nwait 2\nBack\nwait 2\n");
        int root = screen.IndexOf("[Root]\n>\nGraphics/");
        int on = screen.IndexOf("PrintFPS:True");
        Assert.True(root >= 0, screen);
        // True must come after the earlier False, so the value was switched while the menu was
        // open.
        Assert.True(on > screen.IndexOf("PrintFPS:False"), screen);
        Assert.True(screen.IndexOf("Update FPS:", on) > on, screen);
    }
}
