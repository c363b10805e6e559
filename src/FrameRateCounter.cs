using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

using JigLibX.Physics;

namespace Goal
{
    /// <summary>
    /// Displays the current framerate for performance tuning, and also max size of timers to
    /// control extreme cases in our states.
    /// </summary>
    public class FrameRateCounter : DrawableGameComponent
    {
        ContentManager content;
        SpriteBatch spriteBatch;
        SpriteFont spriteFont, spriteFont2;

        PhysicsSystem physics;

        // the number of frames that were drawn in the last second
        int frameRate;

        // the number of frame that have been drawn within this second
        int frameCounter;

        // the elapsed time since the last second ticked
        TimeSpan elapsedTime = TimeSpan.Zero;

        // controlling the maximum timer
        int nTimers = 10;
        /// <summary>
        /// Timer ids given to StartTimer and EndTimer must be below nTimers.
        /// </summary>
        TimeSpan[] timer;
        float[] maxTimer;
        int minFrameRate = 60;

        // variables storing the backbuffer width an height.
        int bbWidth, bbHeight;

        public string debug = "";

        public FrameRateCounter(Game game, PhysicsSystem physics) : base(game)
        {
            content = new ContentManager(game.Services);

            this.physics = physics;

            timer = new TimeSpan[nTimers];
            maxTimer = new float[nTimers];
        }

        // called when the graphics device has been reset.
        // it's possible that the backbuffer width and height properties have changed.
        private void GraphicsDevice_DeviceReset(object sender, EventArgs e)
        {
            bbWidth = GraphicsDevice.PresentationParameters.BackBufferWidth;
            bbHeight = GraphicsDevice.PresentationParameters.BackBufferHeight;
        }

        // load resources
        protected override void LoadContent()
        {
            GraphicsDevice.DeviceReset += GraphicsDevice_DeviceReset;
            // The call reads the back-buffer size once now; the event keeps it current after later
            // resets.
            GraphicsDevice_DeviceReset(null, null);

            this.spriteBatch = new SpriteBatch(this.GraphicsDevice);

            this.spriteFont = content.Load<SpriteFont>(@"Content/Font1");
            this.spriteFont2 = content.Load<SpriteFont>(@"Content/Font2");
        }

        // unload resources
        protected override void UnloadContent()
        {
            content.Unload();
        }

        public void StartTimer(int id)
        {
            timer[id] = TimeSpan.FromTicks(DateTime.Now.Ticks);
        }

        public void EndTimer(int id)
        {
            timer[id] = TimeSpan.FromTicks(DateTime.Now.Ticks) - timer[id];

            if (timer[id].TotalMilliseconds > maxTimer[id])
                maxTimer[id] = (float)timer[id].TotalMilliseconds;
        }

        public void TimerReset()
        {
            for (int i = 0; i < maxTimer.Length; i++)
                maxTimer[i] = 0;

            minFrameRate = 60;
        }

        public override void Update(GameTime gameTime)
        {
            this.elapsedTime += gameTime.ElapsedGameTime;

            // The excess beyond one second is carried over, so 1.03 s leaves 0.03 s for the next
            // second.
            if (this.elapsedTime > TimeSpan.FromSeconds(1))
            {
                this.elapsedTime -= TimeSpan.FromSeconds(1);

                // calculate our frame rate
                this.frameRate = this.frameCounter;

                // reset our frame counter
                this.frameCounter = 0;
            }

            int i;

            // Holding the right stick on pad one clears the peak timers every frame.
            if (GamePad.GetState(PlayerIndex.One).Buttons.RightStick == ButtonState.Pressed)
                for (i = 0; i < nTimers; i++)
                    maxTimer[i] = 0;
        }

        public bool DrawHelp { get; internal set; }

        public override void Draw(GameTime gameTime)
        {
            // increase our frame counter
            this.frameCounter++;

            // Draw runs once per drawn frame, which is why frames are counted here and not in
            // Update.
            if (frameRate > 0 && frameRate < minFrameRate)
                minFrameRate = frameRate;            
        }
    }
}
