// Stand-in for XNA Framework 3.1: the game loop and its components. Game.Run() initialises
// (Initialize, whose base calls LoadContent), then runs Update and Draw at TargetElapsedTime in
// real time with a fixed step until Exit(). Components are initialised, updated and drawn in order.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Threading;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace Microsoft.Xna.Framework
{
    public class GameTime
    {
        public GameTime() { }
        public GameTime(TimeSpan totalReal, TimeSpan elapsedReal, TimeSpan totalGame, TimeSpan elapsedGame)
        {
            TotalRealTime = totalReal; ElapsedRealTime = elapsedReal; TotalGameTime = totalGame; ElapsedGameTime = elapsedGame;
        }
        public TimeSpan TotalRealTime { get; internal set; }
        public TimeSpan ElapsedRealTime { get; internal set; }
        public TimeSpan TotalGameTime { get; internal set; }
        public TimeSpan ElapsedGameTime { get; internal set; }
        public bool IsRunningSlowly { get; internal set; }
    }

    public interface IUpdateable { bool Enabled { get; } int UpdateOrder { get; } void Update(GameTime gameTime); }
    public interface IDrawable { bool Visible { get; } int DrawOrder { get; } void Draw(GameTime gameTime); }
    public interface IGameComponent { void Initialize(); }

    public class GameComponent : IGameComponent, IUpdateable, IDisposable
    {
        public GameComponent(Game game) { Game = game; Enabled = true; }
        public Game Game { get; private set; }
        public bool Enabled { get; set; }
        public int UpdateOrder { get; set; }
        public virtual void Initialize() { }
        public virtual void Update(GameTime gameTime) { }
        public void Dispose() { Dispose(true); }
        protected virtual void Dispose(bool disposing) { }
    }

    public class DrawableGameComponent : GameComponent, IDrawable
    {
        bool m_Initialized;
        public DrawableGameComponent(Game game) : base(game) { Visible = true; }
        public bool Visible { get; set; }
        public int DrawOrder { get; set; }
        public GraphicsDevice GraphicsDevice { get { return Game.GraphicsDevice; } }
        public override void Initialize()
        {
            base.Initialize();
            if (!m_Initialized) { m_Initialized = true; LoadContent(); }
        }
        protected virtual void LoadContent() { }
        protected virtual void UnloadContent() { }
        public virtual void Draw(GameTime gameTime) { }
    }

    public class GameComponentCollection : Collection<IGameComponent>
    {
        internal event Action<IGameComponent> Added;
        protected override void InsertItem(int index, IGameComponent item)
        {
            base.InsertItem(index, item);
            if (Added != null) Added(item);
        }
    }

    public class GameServiceContainer : IServiceProvider
    {
        Dictionary<Type, object> m_Services = new Dictionary<Type, object>();
        public void AddService(Type type, object provider) { m_Services[type] = provider; }
        public object GetService(Type type) { object o; return m_Services.TryGetValue(type, out o) ? o : null; }
    }

    public class GameWindow
    {
        public string Title { get; set; }
        /// <summary>
        /// Always 1280 by 720 here, whatever the back buffer settings are. XNA reports the window's
        /// real client area.
        /// </summary>
        public Rectangle ClientBounds { get { return new Rectangle(0, 0, 1280, 720); } }
    }

    public class Game : IDisposable
    {
        /// <summary>The game that is running, for the input stand-in to end it when standard input ends.</summary>
        public static Game Current { get; private set; }

        bool m_Exit, m_Initialized;
        public Game()
        {
            Components = new GameComponentCollection();
            Services = new GameServiceContainer();
            Content = new ContentManager(Services);
            Window = new GameWindow();
            TargetElapsedTime = TimeSpan.FromTicks(166667);
            IsFixedTimeStep = true;
            IsActive = true;
            Components.Added += c => { if (m_Initialized) c.Initialize(); };
        }
        public GameComponentCollection Components { get; private set; }
        public GameServiceContainer Services { get; private set; }
        public ContentManager Content { get; set; }
        public GameWindow Window { get; private set; }
        public TimeSpan TargetElapsedTime { get; set; }
        public bool IsFixedTimeStep { get; set; }
        public bool IsMouseVisible { get; set; }
        /// <summary>
        /// IsActive stays true here. XNA clears it while the window lacks focus.
        /// </summary>
        public bool IsActive { get; private set; }
        public GraphicsDevice GraphicsDevice
        {
            get
            {
                IGraphicsDeviceService s = (IGraphicsDeviceService)Services.GetService(typeof(IGraphicsDeviceService));
                return s == null ? null : s.GraphicsDevice;
            }
        }

        public void Run()
        {
            Current = this;
            m_Exit = false;
            GraphicsDeviceManager gdm = Services.GetService(typeof(IGraphicsDeviceService)) as GraphicsDeviceManager;
            if (gdm != null) gdm.CreateDevice();
            Initialize();
            m_Initialized = true;
            Input.GamePad.Start();
            Stopwatch clock = Stopwatch.StartNew();
            TimeSpan total = TimeSpan.Zero;
            while (!m_Exit)
            {
                // Elapsed real and game time are both always TargetElapsedTime here, and
                // IsFixedTimeStep is ignored. XNA measures real time and takes a variable step
                // when that flag is false. IsRunningSlowly is never set. When the loop falls
                // behind, frames run back to back and each is drawn, where XNA would skip draws to
                // catch up.
                GameTime time = new GameTime(clock.Elapsed, TargetElapsedTime, total + TargetElapsedTime, TargetElapsedTime);
                total += TargetElapsedTime;
                Input.GamePad.NextFrame(this, TargetElapsedTime);
                if (m_Exit) break;
                Update(time);
                if (m_Exit) break;
                if (BeginDraw()) { Draw(time); EndDraw(); }
                TimeSpan wait = total - clock.Elapsed;
                if (wait > TimeSpan.Zero) Thread.Sleep(wait);
            }
            UnloadContent();
            if (Current == this) Current = null;
        }

        public void Exit() { m_Exit = true; }

        protected virtual void Initialize()
        {
            foreach (IGameComponent c in new List<IGameComponent>(Components)) c.Initialize();
            LoadContent();
        }
        protected virtual void LoadContent() { }
        protected virtual void UnloadContent() { }
        protected virtual bool BeginDraw() { return true; }
        protected virtual void EndDraw() { if (GraphicsDevice != null) GraphicsDevice.Present(); }

        protected virtual void Update(GameTime gameTime)
        {
            List<IUpdateable> list = new List<IUpdateable>();
            foreach (IGameComponent c in Components) if (c is IUpdateable) list.Add((IUpdateable)c);
            list.Sort((a, b) => a.UpdateOrder.CompareTo(b.UpdateOrder));
            foreach (IUpdateable u in list) if (u.Enabled) u.Update(gameTime);
        }

        protected virtual void Draw(GameTime gameTime)
        {
            List<IDrawable> list = new List<IDrawable>();
            foreach (IGameComponent c in Components) if (c is IDrawable) list.Add((IDrawable)c);
            // A stable sort by DrawOrder, as components with the same order keep their added order.
            List<IDrawable> sorted = new List<IDrawable>();
            foreach (IDrawable d in list)
            {
                int i = sorted.Count;
                while (i > 0 && sorted[i - 1].DrawOrder > d.DrawOrder) i--;
                sorted.Insert(i, d);
            }
            foreach (IDrawable d in sorted) if (d.Visible) d.Draw(gameTime);
        }

        public void Dispose() { Dispose(true); }
        protected virtual void Dispose(bool disposing) { }
    }

    public interface IGraphicsDeviceService { GraphicsDevice GraphicsDevice { get; } }

    public class PreparingDeviceSettingsEventArgs : EventArgs
    {
        public GraphicsDeviceInformation GraphicsDeviceInformation { get; set; }
    }

    public class GraphicsDeviceInformation
    {
        public GraphicsAdapter Adapter { get; set; }
        public DeviceType DeviceType { get; set; }
        public PresentationParameters PresentationParameters { get; set; }
    }

    public class GraphicsDeviceManager : IGraphicsDeviceService
    {
        public GraphicsDeviceManager(Game game)
        {
            game.Services.AddService(typeof(IGraphicsDeviceService), this);
            PreferredBackBufferWidth = 1280;
            PreferredBackBufferHeight = 720;
        }
        GraphicsDevice m_Device;
        /// <summary>Made when the game runs, or when first asked for.</summary>
        public GraphicsDevice GraphicsDevice { get { CreateDevice(); return m_Device; } }
        public SurfaceFormat PreferredBackBufferFormat { get; set; }
        public int PreferredBackBufferWidth { get; set; }
        public int PreferredBackBufferHeight { get; set; }
        public DepthFormat PreferredDepthStencilFormat { get; set; }
        public bool PreferMultiSampling { get; set; }
        public bool IsFullScreen { get; set; }
        public bool SynchronizeWithVerticalRetrace { get; set; }
        public event EventHandler<PreparingDeviceSettingsEventArgs> PreparingDeviceSettings;
        /// <summary>
        /// ApplyChanges does nothing here, so preferred settings changed after the device exists
        /// never take effect, and PreparingDeviceSettings is never raised. XNA applies such changes
        /// and raises that event before it makes the device. ToggleFullScreen likewise only flips
        /// the flag.
        /// </summary>
        public void ApplyChanges() { }
        public void ToggleFullScreen() { IsFullScreen = !IsFullScreen; }
        internal void CreateDevice()
        {
            if (m_Device == null)
                m_Device = new GraphicsDevice(PreferredBackBufferWidth, PreferredBackBufferHeight, PreferredBackBufferFormat, PreferredDepthStencilFormat);
        }
    }
}
