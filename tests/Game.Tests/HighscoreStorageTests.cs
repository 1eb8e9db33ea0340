/*
 * Checks Storage's highscore list in memory and through a save and load on a storage device.
 * Scores are added synchronously, then queried best first with an optional gamertag filter and a
 * count limit. They are then trimmed by count and by predicate.
 */
using System;
using System.IO;
using Highscores2;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Storage;
using Xunit;

[Collection("Game")]
public class HighscoreStorageTests
{
    /// <summary>
    /// Offsets the timestamp by the given minutes, so equal tags and scores can be told apart, or
    /// matched as duplicates when the minutes are the same.
    /// </summary>
    static Highscore Score(string tag, int score, int minutes)
    {
        return new Highscore(new DateTime(2026, 1, 1).AddMinutes(minutes), tag, "", score, 6, "");
    }

    [Fact]
    public void ScoresComeBestFirstFilteredAndTrimmed()
    {
        Storage storage = Storage.Attach(new Game(), false);
        storage.AddHighscoreSynchronous(Score("Paul", 300, 1), false);
        storage.AddHighscoreSynchronous(Score("Lina", 900, 2), false);
        storage.AddHighscoreSynchronous(Score("Paul", 500, 3), false);
        // An exact repeat of the third score, added with the flag set, is refused and returns
        // false.
        Assert.False(storage.AddHighscoreSynchronous(Score("Paul", 500, 3), true));

        Highscore[] all = storage.QueryHighscores(null, null, null, null, 10);
        Assert.Equal(new[] { 900, 500, 300 }, Array.ConvertAll(all, s => s.Score));
        Highscore[] paul = storage.QueryHighscores("Paul", null, null, null, 10);
        Assert.Equal(new[] { 500, 300 }, Array.ConvertAll(paul, s => s.Score));

        // Keeping two drops the lowest, 300.
        storage.KeepSomeHighscores(2);
        Assert.Equal(new[] { 900, 500 }, Array.ConvertAll(storage.QueryHighscores(null, null, null, null, 10), s => s.Score));
        // The predicate keeps only matching scores, leaving the single 900.
        storage.KeepSomeHighscores(s => s.Gamertag == "Lina");
        Assert.Single(storage.QueryHighscores(null, null, null, null, 10));
    }

    [Fact]
    public void SavedScoresLoadIntoAFreshStorage()
    {
        string folder = Directory.GetCurrentDirectory();
        StorageDevice device = new StorageDevice();
        Storage first = Storage.Attach(new Game(), false);
        first.SetDevice(device);
        first.AddHighscoreSynchronous(Score("Errick", 4200, 5), false);
        first.StartSaving();

        Storage second = Storage.Attach(new Game(), false);
        second.SetDevice(device);
        second.StartLoading();
        Highscore[] loaded = second.QueryHighscores(null, null, null, null, 10);
        Assert.Single(loaded);
        Assert.Equal("Errick", loaded[0].Gamertag);
        Assert.Equal(4200, loaded[0].Score);
        // Removes the save container the first storage wrote under the working folder.
        Directory.Delete(Path.Combine(folder, "Storage", Storage.CONTAINER_NAME), true);
    }
}
