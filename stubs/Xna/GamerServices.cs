// Stand-in for XNA Framework 3.1: GamerServices. Nobody is signed in at start; Guide.ShowSignIn
// signs in one local, non-guest gamer on PlayerIndex.One whose gamertag is the machine's user name
// (with more panes, one more gamer a pad, the pad's number after the name).
// Guide.IsTrialMode is true (unpaid) unless a test sets Guide.SimulateTrialMode = false;
// ShowMarketplace buys nothing. The storage device selector completes at once.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading;
using Microsoft.Xna.Framework.Storage;

namespace Microsoft.Xna.Framework.GamerServices
{
    public class GamerPrivileges
    {
        public bool AllowOnlineSessions { get { return true; } }
    }

    public abstract class Gamer
    {
        public string Gamertag { get; protected set; }
        public static SignedInGamerCollection SignedInGamers { get { return SignedInGamer.s_Gamers; } }
        public override string ToString() { return Gamertag; }
    }

    public class SignedOutEventArgs : EventArgs
    {
        public SignedOutEventArgs(SignedInGamer gamer) { Gamer = gamer; }
        public SignedInGamer Gamer { get; private set; }
    }

    public class SignedInEventArgs : EventArgs
    {
        public SignedInEventArgs(SignedInGamer gamer) { Gamer = gamer; }
        public SignedInGamer Gamer { get; private set; }
    }

    public class SignedInGamer : Gamer
    {
        internal static SignedInGamerCollection s_Gamers = new SignedInGamerCollection();
        internal SignedInGamer(string gamertag, PlayerIndex index) { Gamertag = gamertag; PlayerIndex = index; Privileges = new GamerPrivileges(); }
        public PlayerIndex PlayerIndex { get; private set; }
        public bool IsGuest { get { return false; } }
        public bool IsSignedInToLive { get { return false; } }
        public GamerPrivileges Privileges { get; private set; }
        public static event EventHandler<SignedInEventArgs> SignedIn;
        public static event EventHandler<SignedOutEventArgs> SignedOut;

        internal static void SignIn(PlayerIndex index)
        {
            if (s_Gamers[index] != null) return;
            SignedInGamer g = new SignedInGamer(index == PlayerIndex.One ? Environment.UserName : Environment.UserName + " " + ((int)index + 1), index);
            s_Gamers.Set(index, g);
            if (SignedIn != null) SignedIn(null, new SignedInEventArgs(g));
        }

        /// <summary>Signs the gamer on a pad out, raising SignedOut (as when a player signs out from the guide).</summary>
        public static void SignOut(PlayerIndex index)
        {
            SignedInGamer g = s_Gamers[index];
            if (g == null) return;
            s_Gamers.Set(index, null);
            if (SignedOut != null) SignedOut(null, new SignedOutEventArgs(g));
        }
    }

    public class SignedInGamerCollection : IEnumerable<SignedInGamer>
    {
        SignedInGamer[] m_Gamers = new SignedInGamer[4];
        public SignedInGamer this[PlayerIndex index] { get { return m_Gamers[(int)index]; } }
        internal void Set(PlayerIndex index, SignedInGamer g) { m_Gamers[(int)index] = g; }
        public int Count { get { int n = 0; foreach (SignedInGamer g in m_Gamers) if (g != null) n++; return n; } }
        public IEnumerator<SignedInGamer> GetEnumerator() { foreach (SignedInGamer g in m_Gamers) if (g != null) yield return g; }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    public class GamerServicesComponent : GameComponent
    {
        public GamerServicesComponent(Game game) : base(game) { }
    }

    public class GuideAlreadyVisibleException : Exception
    {
        public GuideAlreadyVisibleException(string message) : base(message) { }
    }

    public static class Guide
    {
        /// <summary>Unpaid unless a test sets this to false.</summary>
        public static bool SimulateTrialMode = true;
        public static bool IsTrialMode { get { return SimulateTrialMode; } }
        public static bool IsVisible { get { return false; } }

        /// <summary>Signs in a gamer on each of the first paneCount pads (the game asks for one).</summary>
        public static void ShowSignIn(int paneCount, bool onlineOnly)
        {
            for (int i = 0; i < paneCount && i < 4; i++) SignedInGamer.SignIn((PlayerIndex)i);
        }
        public static void ShowMarketplace(PlayerIndex player) { }

        class Completed : IAsyncResult
        {
            public object AsyncState { get; set; }
            public WaitHandle AsyncWaitHandle { get { return new ManualResetEvent(true); } }
            public bool CompletedSynchronously { get { return true; } }
            public bool IsCompleted { get { return true; } }
        }

        public static IAsyncResult BeginShowStorageDeviceSelector(PlayerIndex player, AsyncCallback callback, object state)
        {
            Completed r = new Completed { AsyncState = state };
            if (callback != null) callback(r);
            return r;
        }
        public static IAsyncResult BeginShowStorageDeviceSelector(AsyncCallback callback, object state)
        {
            return BeginShowStorageDeviceSelector(PlayerIndex.One, callback, state);
        }
        public static StorageDevice EndShowStorageDeviceSelector(IAsyncResult result) { return new StorageDevice(); }
    }
}
