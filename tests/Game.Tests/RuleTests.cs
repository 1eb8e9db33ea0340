/*
 * These xUnit tests pin down game rules: grid route finding, a highscore's binary round trip,
 * number formatting, quaternion-to-angle conversion, menu reset and effect parameter writes. The
 * route tests use static Grid, search and population state, so each scenario resets it through
 * NewGrid before placing no-go squares. The other classes build their own objects and share no
 * state.
 */
using System.Collections.Generic;
using System.IO;
using Highscores2;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Xunit;

/// <summary>
/// Tests in the same named collection never run in parallel, which keeps other "Game" tests from
/// changing the static grid mid-test.
/// </summary>
[Collection("Game")]
public class RouteTests
{
    /// <summary>
    /// Rebuilds the static grid and search state so each scenario starts from an empty grid.
    /// </summary>
    static void NewGrid()
    {
        Grid.Init();
        Grid.Clear();
        AStarGridSearch.Init();
        PopulationManager.Init(null);
    }

    [Fact]
    public void RouteOnAnOpenGridIsStraightAndIncludesBothEnds()
    {
        NewGrid();
        List<GridPosition> route = AStarGridSearch.GetShortestRoute(new GridPosition(2, 2), new GridPosition(2, 6));
        // From column 2 to column 6 is 6 - 2 + 1 = 5 squares, so the route counts both ends and
        // takes no detour.
        Assert.Equal(5, route.Count);
        Assert.Equal(new GridPosition(2, 2), route[0]);
        Assert.Equal(new GridPosition(2, 6), route[4]);
    }

    [Fact]
    public void RouteGoesAroundNoGoSquaresAndFailsWhenWalledIn()
    {
        NewGrid();
        // No-go squares at rows 0 to 4 of column 4 cut the straight line, so the route must cross
        // column 4 at some row above 4.
        for (int i = 0; i <= 4; ++i)
            Grid.AddNoGoSquare(new GridPosition(i, 4), CoverShieldingType.Full, null);
        List<GridPosition> route = AStarGridSearch.GetShortestRoute(new GridPosition(2, 2), new GridPosition(2, 6));
        Assert.NotNull(route);
        Assert.DoesNotContain(route, p => p.m_J == 4 && p.m_I <= 4);
        Assert.Equal(new GridPosition(2, 6), route[route.Count - 1]);

        // Box the start in on all four sides.
        NewGrid();
        // Only the four side neighbours are blocked, and the search still finds no route;
        // Low_Cover blocks movement just as Full does.
        foreach (GridPosition n in new[] { new GridPosition(1, 2), new GridPosition(3, 2), new GridPosition(2, 1), new GridPosition(2, 3) })
            Grid.AddNoGoSquare(n, CoverShieldingType.Low_Cover, null);
        Assert.Null(AStarGridSearch.GetShortestRoute(new GridPosition(2, 2), new GridPosition(2, 6)));
    }
}

public class HighscoreMarshalTests
{
    [Fact]
    public void WrittenScoreReadsBackEveryField()
    {
        Highscore a = new Highscore(new System.DateTime(2024, 5, 6, 7, 8, 9), "Lina", "Survival", 12345, 6, "note");
        MemoryStream ms = new MemoryStream();
        a.MarshalThrough(new WriteMarshal(new BinaryWriter(ms)));
        // Rewinds the stream so the reader starts at the first written byte rather than at the
        // end.
        ms.Position = 0;
        // The read pass fills this default score; because the same MarshalThrough drives both
        // writing and reading, the fields come back in the order they were written.
        Highscore b = new Highscore();
        b.MarshalThrough(new ReadMarshal(new BinaryReader(ms)));
        Assert.Equal(a.Date, b.Date);
        Assert.Equal("Lina", b.Gamertag);
        Assert.Equal("Survival", b.Gametype);
        Assert.Equal(12345, b.Score);
        Assert.Equal(6, b.Statistic);
        Assert.Equal("note", b.Note);
    }
}

public class TextAndMathRuleTests
{
    [Fact]
    public void FloatsKeepTheirDecimalsAndTheSignOfAFraction()
    {
        TALDEVANString s = new TALDEVANString();
        s.AppendNumber(3.0f, 2);
        s.Append(" ");
        s.AppendNumber(-0.5f, 2);
        // -0.5 keeps its minus sign even though its whole-number part is zero, and 3.0 is padded
        // to two decimals.
        Assert.Equal("3.00 -0.50", s.GetString());
    }

    [Fact]
    public void AQuaternionAtThePoleTurnsTheAsinAngle()
    {
        // A quarter turn about Z: the general branch gives this angle through Asin (the third).
        Vector3 ypr = MathUtils.QuaternionToYawPitchRoll(Quaternion.CreateFromAxisAngle(Vector3.UnitZ, MathHelper.PiOver2));
        Assert.Equal(0, ypr.Y, 3);
        Assert.Equal(MathHelper.PiOver2, ypr.Z, 3);
    }

    [Fact]
    public void AMenuRefilledWithFewerOptionsStartsAtTheFirst()
    {
        TALDEVANMenu menu = new TALDEVANMenu();
        menu.AddMenuOption("One");
        menu.AddMenuOption("Two");
        menu.AddMenuOption("Three");
        // Selects the third option (index 2); after the refill only index 0 exists, so the current
        // option must have been reset.
        menu.SetCurrentOption(2);
        menu.ClearMenuOptions();
        menu.AddMenuOption("Only");
        Assert.Equal("Only", menu.GetCurrentMenuOption().GetString());
    }

    [Fact]
    public void AnEffectParameterTakesAFirstWriteThatDiffersFromItsOwnValue()
    {
        EffectParameter world = new Effect(null, new Dictionary<string, int>()).Parameters["World"];
        world.SetValue(Matrix.CreateTranslation(1, 2, 3));
        // The parameter holds a translation but the wrapper is new, so this first write of
        // Identity must reach the parameter rather than be skipped.
        new EffectParameterWrapper(world).SetValue(Matrix.Identity);
        Assert.Equal(Matrix.Identity, world.GetValueMatrix());
    }
}
