// Stand-in for XNA Framework 3.1: input. The pad on PlayerIndex.One is connected and driven by
// standard input, one line at a time: a line of Buttons names presses them together for a few
// frames, then releases them; "wait N" idles N seconds; "signout" signs player one out (as from the
// guide). When standard input ends, the game exits after the last presses. Other pads are not
// connected; keyboard and mouse report nothing pressed.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Threading;

namespace Microsoft.Xna.Framework.Input
{
    [Flags]
    public enum Buttons
    {
        DPadUp = 1, DPadDown = 2, DPadLeft = 4, DPadRight = 8, Start = 16, Back = 32,
        LeftStick = 64, RightStick = 128, LeftShoulder = 256, RightShoulder = 512, BigButton = 2048,
        A = 4096, B = 8192, X = 16384, Y = 32768,
        LeftThumbstickLeft = 2097152, RightTrigger = 4194304, LeftTrigger = 8388608,
        RightThumbstickUp = 16777216, RightThumbstickDown = 33554432, RightThumbstickRight = 67108864,
        RightThumbstickLeft = 134217728, LeftThumbstickUp = 268435456, LeftThumbstickDown = 536870912,
        LeftThumbstickRight = 1073741824
    }

    public enum ButtonState { Released, Pressed }

    public struct GamePadButtons
    {
        Buttons m_Down;
        internal GamePadButtons(Buttons down) { m_Down = down; }
        ButtonState Of(Buttons b) { return (m_Down & b) != 0 ? ButtonState.Pressed : ButtonState.Released; }
        public ButtonState A { get { return Of(Buttons.A); } }
        public ButtonState B { get { return Of(Buttons.B); } }
        public ButtonState X { get { return Of(Buttons.X); } }
        public ButtonState Y { get { return Of(Buttons.Y); } }
        public ButtonState Start { get { return Of(Buttons.Start); } }
        public ButtonState Back { get { return Of(Buttons.Back); } }
        public ButtonState LeftShoulder { get { return Of(Buttons.LeftShoulder); } }
        public ButtonState RightShoulder { get { return Of(Buttons.RightShoulder); } }
        public ButtonState LeftStick { get { return Of(Buttons.LeftStick); } }
        public ButtonState RightStick { get { return Of(Buttons.RightStick); } }
    }

    public struct GamePadDPad
    {
        public ButtonState Up, Down, Left, Right;
    }

    public struct GamePadThumbSticks
    {
        public Vector2 Left, Right;
        public GamePadThumbSticks(Vector2 left, Vector2 right) { Left = left; Right = right; }
    }

    public struct GamePadTriggers
    {
        public float Left, Right;
        public GamePadTriggers(float left, float right) { Left = left; Right = right; }
    }

    public struct GamePadState
    {
        Buttons m_Down;
        internal GamePadState(bool connected, Buttons down) { IsConnected = connected; m_Down = down; }
        public bool IsConnected { get; private set; }
        public GamePadButtons Buttons { get { return new GamePadButtons(m_Down); } }
        public GamePadDPad DPad
        {
            get
            {
                GamePadDPad d;
                d.Up = Is(Input.Buttons.DPadUp); d.Down = Is(Input.Buttons.DPadDown);
                d.Left = Is(Input.Buttons.DPadLeft); d.Right = Is(Input.Buttons.DPadRight);
                return d;
            }
        }
        ButtonState Is(Buttons b) { return (m_Down & b) != 0 ? ButtonState.Pressed : ButtonState.Released; }
        public GamePadThumbSticks ThumbSticks
        {
            get
            {
                Vector2 l = new Vector2((IsButtonDown(Input.Buttons.LeftThumbstickRight) ? 1 : 0) - (IsButtonDown(Input.Buttons.LeftThumbstickLeft) ? 1 : 0),
                                        (IsButtonDown(Input.Buttons.LeftThumbstickUp) ? 1 : 0) - (IsButtonDown(Input.Buttons.LeftThumbstickDown) ? 1 : 0));
                Vector2 r = new Vector2((IsButtonDown(Input.Buttons.RightThumbstickRight) ? 1 : 0) - (IsButtonDown(Input.Buttons.RightThumbstickLeft) ? 1 : 0),
                                        (IsButtonDown(Input.Buttons.RightThumbstickUp) ? 1 : 0) - (IsButtonDown(Input.Buttons.RightThumbstickDown) ? 1 : 0));
                return new GamePadThumbSticks(l, r);
            }
        }
        public GamePadTriggers Triggers { get { return new GamePadTriggers(IsButtonDown(Input.Buttons.LeftTrigger) ? 1 : 0, IsButtonDown(Input.Buttons.RightTrigger) ? 1 : 0); } }
        public bool IsButtonDown(Buttons b) { return (m_Down & b) == b; }
        public bool IsButtonUp(Buttons b) { return (m_Down & b) == 0; }
    }

    public static class GamePad
    {
        /// <summary>Frames a line's buttons are held, then frames they stay released.</summary>
        const int PressFrames = 3, ReleaseFrames = 3;

        static ConcurrentQueue<string> s_Lines;
        static volatile bool s_InputEnded;
        static Buttons s_Down;
        static int s_FramesLeft;
        static bool s_Releasing;

        /// <summary>Starts reading the current standard input; called by Game.Run.</summary>
        internal static void Start()
        {
            ConcurrentQueue<string> lines = new ConcurrentQueue<string>();
            s_Lines = lines;
            s_InputEnded = false;
            s_Down = 0; s_FramesLeft = 0; s_Releasing = false;
            TextReader input = Console.In;
            Thread reader = new Thread(() =>
            {
                string line;
                try { while ((line = input.ReadLine()) != null) lines.Enqueue(line); }
                catch (Exception) { }
                if (s_Lines == lines) s_InputEnded = true;
            });
            reader.IsBackground = true;
            reader.Start();
        }

        /// <summary>Advances the pad by one frame; called by Game.Run before each Update.</summary>
        internal static void NextFrame(Game game, TimeSpan frame)
        {
            if (s_Lines == null) return;
            if (s_FramesLeft > 0) s_FramesLeft--;
            if (s_FramesLeft > 0) return;
            if (s_Down != 0 && !s_Releasing) { s_Down = 0; s_Releasing = true; s_FramesLeft = ReleaseFrames; return; }
            s_Releasing = false;
            string line;
            while (s_Lines.TryDequeue(out line))
            {
                string[] words = line.Split(new[] { ' ', '\t', ',', '+' }, StringSplitOptions.RemoveEmptyEntries);
                if (words.Length == 0) continue;
                if (words[0] == "wait")
                {
                    double secs = words.Length > 1 ? double.Parse(words[1], System.Globalization.CultureInfo.InvariantCulture) : 1;
                    s_FramesLeft = Math.Max(1, (int)Math.Round(secs / frame.TotalSeconds));
                    return;
                }
                if (words[0] == "signout")
                {
                    GamerServices.SignedInGamer.SignOut(PlayerIndex.One);
                    continue;
                }
                Buttons down = 0;
                foreach (string w in words)
                {
                    Buttons b;
                    if (Enum.TryParse(w, true, out b)) down |= b;
                    else Console.Error.WriteLine("pad: unknown button '" + w + "'");
                }
                if (down == 0) continue;
                s_Down = down;
                s_FramesLeft = PressFrames;
                return;
            }
            if (s_InputEnded && s_Lines.IsEmpty && game != null) game.Exit();
        }

        public static GamePadState GetState(PlayerIndex index)
        {
            return index == PlayerIndex.One ? new GamePadState(true, s_Down) : new GamePadState(false, 0);
        }

        public static bool SetVibration(PlayerIndex index, float left, float right) { return index == PlayerIndex.One; }
    }

    public enum Keys
    {
        None = 0, Back = 8, Tab = 9, Enter = 13, Escape = 27, Space = 32, Left = 37, Up = 38, Right = 39, Down = 40, Delete = 46,
        A = 65, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        F1 = 112, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12,
        LeftShift = 160, RightShift = 161, OemOpenBrackets = 219, OemCloseBrackets = 221
    }

    public struct KeyboardState
    {
        public bool IsKeyDown(Keys key) { return false; }
        public bool IsKeyUp(Keys key) { return true; }
        public Keys[] GetPressedKeys() { return new Keys[0]; }
    }

    public static class Keyboard
    {
        public static KeyboardState GetState() { return new KeyboardState(); }
        public static KeyboardState GetState(PlayerIndex index) { return new KeyboardState(); }
    }

    public struct MouseState
    {
        public int X { get { return 0; } }
        public int Y { get { return 0; } }
        public int ScrollWheelValue { get { return 0; } }
        public ButtonState LeftButton { get { return ButtonState.Released; } }
        public ButtonState RightButton { get { return ButtonState.Released; } }
        public ButtonState MiddleButton { get { return ButtonState.Released; } }
    }

    public static class Mouse
    {
        public static MouseState GetState() { return new MouseState(); }
        public static void SetPosition(int x, int y) { }
    }
}
