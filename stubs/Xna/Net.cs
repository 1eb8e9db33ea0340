// Stand-in for XNA Framework 3.1: Net. There is no Xbox LIVE or system link behind it: a created
// session holds this machine's signed-in local gamers, and data a gamer sends is delivered in process
// to the other local gamers of the session. Creating and closing a session is noted on standard error.
using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Xna.Framework.GamerServices;

namespace Microsoft.Xna.Framework.Net
{
    public enum NetworkSessionType { Local, SystemLink, PlayerMatch, Ranked }
    [Flags] public enum SendDataOptions { None = 0, Reliable = 1, InOrder = 2, ReliableInOrder = 3 }

    public class PacketWriter : BinaryWriter
    {
        public PacketWriter() : base(new MemoryStream()) { }
        public int Length { get { return (int)BaseStream.Length; } }
        public void Write(Vector3 v) { Write(v.X); Write(v.Y); Write(v.Z); }
        internal byte[] TakeData()
        {
            Flush();
            MemoryStream ms = (MemoryStream)BaseStream;
            byte[] data = ms.ToArray();
            ms.SetLength(0);
            return data;
        }
    }

    public class PacketReader : BinaryReader
    {
        public PacketReader() : base(new MemoryStream()) { }
        public int Length { get { return (int)BaseStream.Length; } }
        public int Position { get { return (int)BaseStream.Position; } set { BaseStream.Position = value; } }
        public Vector3 ReadVector3() { return new Vector3(ReadSingle(), ReadSingle(), ReadSingle()); }
        internal void Fill(byte[] data)
        {
            MemoryStream ms = (MemoryStream)BaseStream;
            ms.SetLength(0);
            ms.Write(data, 0, data.Length);
            ms.Position = 0;
        }
    }

    public class NetworkGamer : Gamer
    {
        static byte s_NextId;
        internal NetworkGamer(NetworkSession session, string gamertag) { Session = session; Gamertag = gamertag; Id = s_NextId++; }
        public NetworkSession Session { get; private set; }
        public byte Id { get; private set; }
        public virtual bool IsLocal { get { return false; } }
        public bool IsHost { get { return Session.Host == this; } }
    }

    public class LocalNetworkGamer : NetworkGamer
    {
        Queue<KeyValuePair<NetworkGamer, byte[]>> m_Inbox = new Queue<KeyValuePair<NetworkGamer, byte[]>>();
        internal LocalNetworkGamer(NetworkSession session, SignedInGamer gamer) : base(session, gamer.Gamertag) { SignedInGamer = gamer; }
        public SignedInGamer SignedInGamer { get; private set; }
        public override bool IsLocal { get { return true; } }
        public bool IsDataAvailable { get { return m_Inbox.Count > 0; } }

        /// <summary>Sends the writer's data to every other gamer in the session, and empties the writer.</summary>
        public void SendData(PacketWriter data, SendDataOptions options)
        {
            // In this stub the options argument is ignored, while in XNA it selects reliable and
            // in-order delivery. The packet goes only to the session's other local gamers, in
            // process, and the sender gets no copy.
            byte[] bytes = data.TakeData();
            foreach (LocalNetworkGamer g in Session.LocalGamers)
                if (g != this) g.m_Inbox.Enqueue(new KeyValuePair<NetworkGamer, byte[]>(this, bytes));
        }

        /// <summary>
        /// A recipient that is not a LocalNetworkGamer gets nothing in this stub and no error is
        /// raised, while XNA would send the packet to that gamer over the network.
        /// </summary>
        public void SendData(PacketWriter data, SendDataOptions options, NetworkGamer recipient)
        {
            byte[] bytes = data.TakeData();
            LocalNetworkGamer g = recipient as LocalNetworkGamer;
            if (g != null) g.m_Inbox.Enqueue(new KeyValuePair<NetworkGamer, byte[]>(this, bytes));
        }

        public int ReceiveData(PacketReader data, out NetworkGamer sender)
        {
            KeyValuePair<NetworkGamer, byte[]> p = m_Inbox.Dequeue();
            sender = p.Key;
            data.Fill(p.Value);
            return p.Value.Length;
        }
    }

    public class GamerJoinedEventArgs : EventArgs
    {
        public GamerJoinedEventArgs(NetworkGamer gamer) { Gamer = gamer; }
        public NetworkGamer Gamer { get; private set; }
    }

    public class GamerLeftEventArgs : EventArgs
    {
        public GamerLeftEventArgs(NetworkGamer gamer) { Gamer = gamer; }
        public NetworkGamer Gamer { get; private set; }
    }

    public class NetworkSession : IDisposable
    {
        List<NetworkGamer> m_Pending = new List<NetworkGamer>();
        NetworkSession(NetworkSessionType type)
        {
            SessionType = type;
            LocalGamers = new List<LocalNetworkGamer>();
            AllGamers = new List<NetworkGamer>();
            foreach (SignedInGamer g in Gamer.SignedInGamers)
            {
                LocalNetworkGamer lg = new LocalNetworkGamer(this, g);
                LocalGamers.Add(lg);
                AllGamers.Add(lg);
                m_Pending.Add(lg);
            }
            if (AllGamers.Count > 0) Host = AllGamers[0];
        }
        public NetworkSessionType SessionType { get; private set; }
        public List<LocalNetworkGamer> LocalGamers { get; private set; }
        public List<NetworkGamer> AllGamers { get; private set; }
        public NetworkGamer Host { get; private set; }
        public bool IsHost { get { return Host != null && Host.IsLocal; } }
        public bool IsDisposed { get; private set; }
        public event EventHandler<GamerJoinedEventArgs> GamerJoined;
        public event EventHandler<GamerLeftEventArgs> GamerLeft;

        /// <summary>
        /// In this stub maxLocalGamers and maxGamers are ignored and the session takes every
        /// signed-in gamer, while in XNA they cap how many gamers the session holds.
        /// </summary>
        public static NetworkSession Create(NetworkSessionType type, int maxLocalGamers, int maxGamers)
        {
            if (Gamer.SignedInGamers.Count == 0) throw new InvalidOperationException("No gamer is signed in");
            NetworkSession session = new NetworkSession(type);
            Console.Error.WriteLine("net: " + type + " session created with " + session.LocalGamers.Count + " local gamer(s); no other machine joins");
            return session;
        }

        /// <summary>Raises GamerJoined for gamers that joined since the last update.</summary>
        public void Update()
        {
            // Unlike XNA, whose Update also pumps network traffic, this only raises GamerJoined,
            // once, for the local gamers queued when the session was built.
            List<NetworkGamer> joined = m_Pending;
            m_Pending = new List<NetworkGamer>();
            foreach (NetworkGamer g in joined) if (GamerJoined != null) GamerJoined(this, new GamerJoinedEventArgs(g));
        }

        public void Dispose()
        {
            if (IsDisposed) return;
            IsDisposed = true;
            Console.Error.WriteLine("net: session closed");
            foreach (NetworkGamer g in AllGamers) if (GamerLeft != null) GamerLeft(this, new GamerLeftEventArgs(g));
        }
    }
}
