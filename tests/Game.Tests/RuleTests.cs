using System.Collections.Generic;
using System.IO;
using Highscores2;
using Xunit;

[Collection("Game")]
public class RouteTests
{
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
        Assert.Equal(5, route.Count);
        Assert.Equal(new GridPosition(2, 2), route[0]);
        Assert.Equal(new GridPosition(2, 6), route[4]);
    }

    [Fact]
    public void RouteGoesAroundNoGoSquaresAndFailsWhenWalledIn()
    {
        NewGrid();
        for (int i = 0; i <= 4; ++i)
            Grid.AddNoGoSquare(new GridPosition(i, 4), CoverShieldingType.Full, null);
        List<GridPosition> route = AStarGridSearch.GetShortestRoute(new GridPosition(2, 2), new GridPosition(2, 6));
        Assert.NotNull(route);
        Assert.DoesNotContain(route, p => p.m_J == 4 && p.m_I <= 4);
        Assert.Equal(new GridPosition(2, 6), route[route.Count - 1]);

        // Box the start in on all four sides.
        NewGrid();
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
        ms.Position = 0;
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
