using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Net;

namespace Highscores2
{
    /// <summary>
    /// Shares high scores with other gamers, attached to the game as a component. ShareSomeHighscores
    /// creates a session; the stored scores are sent to each gamer of another machine as they join,
    /// and scores received are added to Storage as from the network. The session is closed after
    /// SHARE_SECONDS.
    /// </summary>
    public class Network : GameComponent
    {
        public const int MAX_GAMERS = 8;
        public const double SHARE_SECONDS = 30.0;
        public const byte PACKET_HIGHSCORES = 1;

        public event SessionEstablishedHandler SessionEstablished;
        public event GamerEventHandler GamerJoined;
        public event GamerEventHandler GamerLeft;

        private static Network instance;

        private NetworkSession session;
        private long sessionEndTicks;
        private PacketWriter writer = new PacketWriter();
        private PacketReader reader = new PacketReader();
        private Dictionary<byte, PacketFunc> packetFuncs = new Dictionary<byte, PacketFunc>();

        public static Network Instance
        {
            get { return instance; }
        }

        public static Network Attach(Game game)
        {
            instance = new Network(game);
            game.Components.Add(instance);
            return instance;
        }

        public Network(Game game)
            : base(game)
        {
            Timing.Init();
            packetFuncs[PACKET_HIGHSCORES] = ReceiveHighscores;
        }

        public NetworkSession Session
        {
            get { return session; }
        }

        /// <summary>
        /// Opens a session to share scores in, unless one is open or nobody is signed in.
        /// </summary>
        public void ShareSomeHighscores()
        {
            if (session != null || Gamer.SignedInGamers.Count == 0)
                return;

            session = NetworkSession.Create(NetworkSessionType.SystemLink, 1, MAX_GAMERS);
            session.GamerJoined += OnGamerJoined;
            session.GamerLeft += OnGamerLeft;
            sessionEndTicks = Timing.NowTicks + TimeSpan.FromSeconds(SHARE_SECONDS).Ticks;

            if (SessionEstablished != null)
                SessionEstablished(this, new SessionEstablishedEventArgs(session, SessionType.HighscoresOnly));
        }

        public override void Update(GameTime gameTime)
        {
            if (session == null)
                return;

            session.Update();

            foreach (LocalNetworkGamer gamer in session.LocalGamers)
            {
                while (gamer.IsDataAvailable)
                {
                    NetworkGamer sender;
                    gamer.ReceiveData(reader, out sender);
                    byte type = reader.ReadByte();
                    PacketFunc func;
                    if (packetFuncs.TryGetValue(type, out func))
                        func(gamer, reader, sender, type);
                }
            }

            if (Timing.NowTicks >= sessionEndTicks)
                CloseSession();
        }

        public void CloseSession()
        {
            if (session == null)
                return;

            session.Dispose();
            session = null;
        }

        /// <summary>
        /// Sends every stored score to a gamer, once, from the first local gamer: the local gamers
        /// share this Storage, so one sender is enough.
        /// </summary>
        private void SendHighscores(NetworkGamer recipient)
        {
            Highscore[] scores = Storage.Instance.QueryHighscores(null, null, null, null, int.MaxValue);
            writer.Write(PACKET_HIGHSCORES);
            writer.Write(scores.Length);
            WriteMarshal marshal = new WriteMarshal(writer);
            foreach (Highscore score in scores)
                score.MarshalThrough(marshal);
            session.LocalGamers[0].SendData(writer, SendDataOptions.ReliableInOrder, recipient);
        }

        private void ReceiveHighscores(LocalNetworkGamer player, PacketReader reader, NetworkGamer sender, byte type)
        {
            ReadMarshal marshal = new ReadMarshal(reader);
            int count = reader.ReadInt32();
            for (int i = 0; i < count; ++i)
            {
                Highscore score = new Highscore();
                score.MarshalThrough(marshal);
                Storage.Instance.AddHighscoreSynchronous(score, true);
            }
        }

        private void OnGamerJoined(object sender, GamerJoinedEventArgs e)
        {
            // Gamers of this machine already hold these scores.
            if (!e.Gamer.IsLocal)
                SendHighscores(e.Gamer);
            if (GamerJoined != null)
                GamerJoined(this, new GamerEventArgs(e.Gamer));
        }

        private void OnGamerLeft(object sender, GamerLeftEventArgs e)
        {
            if (GamerLeft != null)
                GamerLeft(this, new GamerEventArgs(e.Gamer));
        }
    }

    public class GamerEventArgs : EventArgs
    {
        public GamerEventArgs(NetworkGamer gamer)
        {
            Gamer = gamer;
        }

        public NetworkGamer Gamer;
    }

    public class SessionEstablishedEventArgs : EventArgs
    {
        public SessionEstablishedEventArgs(NetworkSession session, SessionType type)
        {
            Session = session;
            Type = type;
        }

        public NetworkSession Session;
        public SessionType Type;
    }
}
