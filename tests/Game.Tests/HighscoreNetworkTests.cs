/*
 * Sends a highscore packet from a second signed-in local gamer in a network session. It checks
 * that Storage records the score and raises HighscoreAdded with FromNetwork set.
 */
using System;
using Highscores2;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Net;
using Xunit;

[Collection("Game")]
public class HighscoreNetworkTests
{
    [Fact]
    public void ScoresSentByAnotherGamerInTheSessionReachStorageAsFromTheNetwork()
    {
        Game game = new Game();
        Storage storage = Storage.Attach(game, false);
        Network network = Network.Attach(game);
        // This sign-in lets the session hold two local gamers, which the count check below
        // expects.
        Guide.ShowSignIn(2, false);
        bool fromNetwork = false;
        storage.HighscoreAdded += (s, e) => fromNetwork = e.FromNetwork;

        network.ShareSomeHighscores();
        Assert.Equal(2, network.Session.LocalGamers.Count);
        network.Update(new GameTime());

        // The second gamer's side sends its score as Network does: type, count, records.
        LocalNetworkGamer other = network.Session.LocalGamers[1];
        PacketWriter writer = new PacketWriter();
        writer.Write(Network.PACKET_HIGHSCORES);
        writer.Write(1);
        new Highscore(new DateTime(2026, 2, 3), other.Gamertag, "", 777, 6, "").MarshalThrough(new WriteMarshal(writer));
        other.SendData(writer, SendDataOptions.ReliableInOrder);
        network.Update(new GameTime());

        Highscore[] scores = storage.QueryHighscores(other.Gamertag, null, null, null, 10);
        Assert.Single(scores);
        Assert.Equal(777, scores[0].Score);
        Assert.True(fromNetwork);
        // Closing the session and signing the second gamer out keeps them from carrying into later
        // tests in the collection.
        network.CloseSession();
        SignedInGamer.SignOut(PlayerIndex.Two);
    }
}
