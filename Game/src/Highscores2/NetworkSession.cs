using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Net;
using Microsoft.Xna.Framework.GamerServices;

namespace Highscores2
{
    /// <summary>
    /// Whether a network session carries high scores, gameplay, both or neither.
    /// </summary>
    public enum SessionType
    {
        None,
        HighscoresOnly,
        GameOnly,
        HighscoresAndGame
    };

    // This delegate type is used for handling network data.
    public delegate void PacketFunc(LocalNetworkGamer player, PacketReader reader, NetworkGamer sender, byte type);

    // This delegate handler handles the UI events for users trying to log in and out
    public delegate void GamerEventHandler(object sender, GamerEventArgs e);

    // This delegate handles events for the highscores being updated
    public delegate void HighscoreEventHandler(object sender, HighscoreEventArgs e);

    // This delegate handles events for a session being established
    public delegate void SessionEstablishedHandler(object sender, SessionEstablishedEventArgs e);



}
