// Stand-in for the game loop of XNA Framework 3.1 (Microsoft.Xna.Framework): Game, its
// components, its services and the graphics device manager, with only the members the game calls.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace Microsoft.Xna.Framework
{
    public enum PlayerIndex { One, Two, Three, Four }

    public class GameTime
    {
        public GameTime(TimeSpan elapsedGameTime) { ElapsedGameTime = elapsedGameTime; }

        public TimeSpan ElapsedGameTime { get; private set; }
    }

    public class GameServiceContainer : IServiceProvider
    {
        /// <summary>
        /// Always null in this stub, whereas XNA's container returns the services added to it.
        /// </summary>
        public object GetService(Type serviceType) { return null; }
    }

    public class GameComponent
    {
        public GameComponent(Game game) { Game = game; }

        public Game Game { get; private set; }

        public virtual void Initialize() { }
        public virtual void Update(GameTime gameTime) { }
    }

    public class DrawableGameComponent : GameComponent
    {
        public DrawableGameComponent(Game game) : base(game) { }

        public int DrawOrder { get; set; }
        public GraphicsDevice GraphicsDevice { get { return Game.GraphicsDevice; } }

        public override void Initialize() { LoadContent(); }
        protected virtual void LoadContent() { }
        protected virtual void UnloadContent() { }
        public virtual void Draw(GameTime gameTime) { }
        internal void Unload() { UnloadContent(); }
    }

    public class GameComponentCollection : List<GameComponent> { }

    public class GraphicsDeviceManager
    {
        /// <summary>
        /// The manager only links itself to the game, whereas XNA's manager also adds itself to the
        /// game's services.
        /// </summary>
        public GraphicsDeviceManager(Game game) { game.graphics = this; }

        public GraphicsDevice GraphicsDevice { get; private set; }
        public bool SynchronizeWithVerticalRetrace { get; set; }
        public bool PreferMultiSampling { get; set; }
        public int PreferredBackBufferWidth { get; set; } = 800;
        public int PreferredBackBufferHeight { get; set; } = 600;

        internal void CreateDevice() { GraphicsDevice = new GraphicsDevice(); ApplyChanges(); }

        public void ApplyChanges()
        {
            GraphicsDevice.PresentationParameters.BackBufferWidth = PreferredBackBufferWidth;
            GraphicsDevice.PresentationParameters.BackBufferHeight = PreferredBackBufferHeight;
            GraphicsDevice.Reset();
        }
    }

    public class Game : IDisposable
    {
        internal GraphicsDeviceManager graphics;
        readonly Stopwatch clock = new Stopwatch();
        TimeSpan lastTick;
        bool initialized, exiting;

        public Game()
        {
            Services = new GameServiceContainer();
            Content = new ContentManager(Services);
            Components = new GameComponentCollection();
        }

        public GameServiceContainer Services { get; private set; }
        public ContentManager Content { get; private set; }
        public GameComponentCollection Components { get; private set; }
        public GraphicsDevice GraphicsDevice { get { return graphics.GraphicsDevice; } }
        /// <summary>
        /// Never read in this stub: every frame gets the real elapsed time, whereas XNA with a
        /// fixed time step reports the fixed target time.
        /// </summary>
        public bool IsFixedTimeStep { get; set; } = true;

        /// <summary>Initializes the components, which load their content, then loads the game's.</summary>
        protected virtual void Initialize()
        {
            foreach (GameComponent component in Components.ToList())
                component.Initialize();
            LoadContent();
        }

        protected virtual void LoadContent() { }
        protected virtual void UnloadContent() { }

        protected virtual void Update(GameTime gameTime)
        {
            // Components update in the order they were added, because this stub has no Enabled or
            // UpdateOrder, which XNA checks and sorts by.
            foreach (GameComponent component in Components.ToList())
                component.Update(gameTime);
        }

        protected virtual void Draw(GameTime gameTime)
        {
            foreach (DrawableGameComponent component in Components.OfType<DrawableGameComponent>().OrderBy(c => c.DrawOrder).ToList())
                component.Draw(gameTime);
        }

        public void Exit() { exiting = true; }

        /// <summary>Runs about 60 frames a second with the real elapsed time until Exit.</summary>
        public void Run()
        {
            TimeSpan frame = TimeSpan.FromSeconds(1.0 / 60);
            while (!exiting)
            {
                TimeSpan start = clock.Elapsed;
                RunOneFrame();
                TimeSpan rest = frame - (clock.Elapsed - start);
                if (rest > TimeSpan.Zero)
                    Thread.Sleep(rest);
            }
            UnloadContent();
            foreach (DrawableGameComponent component in Components.OfType<DrawableGameComponent>())
                component.Unload();
        }

        /// <summary>One Update and one Draw; the first call creates the device and initializes.</summary>
        public void RunOneFrame()
        {
            if (!initialized)
            {
                initialized = true;
                graphics.CreateDevice();
                Initialize();
                clock.Start();
            }
            TimeSpan now = clock.Elapsed;
            GameTime gameTime = new GameTime(now - lastTick);
            lastTick = now;
            GamePad.NextFrame();
            Update(gameTime);
            Draw(gameTime);
            Renderer.Present();
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing) { }
    }

    /// <summary>Xbox 360 hardware threads: nothing to pin here.</summary>
    public static class ThreadExtensions
    {
        public static void SetProcessorAffinity(this Thread thread, params int[] hardwareThreads) { }
    }
}
