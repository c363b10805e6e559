/*
 * Runs a turn-based ball game on XNA. Update is a state machine keyed on state.Name: it reads the
 * current and previous gamepad snapshots, moves menu cursors and aiming arrows through
 * scenarioManager, sets camera goals and moves to the next state through state.Next. A background
 * thread steps the JigLibX physics only while runPhysics is set during a push; it shares
 * lockPhysics with Update so bodies are never read and stepped at once. After the state switch,
 * each Update smooths the camera, turns the light, refits the shadow map, updates the world and
 * then saves the gamepad state for edge detection. Draw renders a shadow pass, then the scene,
 * then 2D overlays chosen by state.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using Microsoft.Xna.Framework.Storage;
using JigLibX.Geometry;
using JigLibX.Physics;
using JigLibX.Collision;
using System.Xml.Serialization;

namespace Goal
{
    /// <summary>
    /// This is the main type for your game
    /// </summary>
    public class Game : Microsoft.Xna.Framework.Game
    {
        GraphicsDeviceManager graphics;
        SpriteBatch spriteBatch;
        /// <summary>
        /// Stepped by the background thread while a push plays out and by Update itself in the win
        /// states; both of those steps run inside lockPhysics.
        /// </summary>
        PhysicsSystem physicSystem;
        Camera camera;
        ScenarioManager scenarioManager;
        IA ia;
        SoundManager soundManager;
        /// <summary>
        /// Holds the current StateName, the player count and the current and previous pad snapshots
        /// that every press check in Update compares.
        /// </summary>
        State state;
        Scoreboard scoreboard;
        public Matrix view;

        ConstraintWorldPoint objectController = new ConstraintWorldPoint();
        ConstraintVelocity damperController = new ConstraintVelocity();

        private ShadowTechnique shadowTechnique;
        private ShadowMap shadowMap;
        private DirectionalLight light;
        private Material material;
        /// <summary>
        /// Original model textures keyed by ModelMesh hash code; LoadModel fills it and the first
        /// DrawModel overload reads it back with the same key.
        /// </summary>
        Dictionary<int, Texture2D> modelTextures;

        /// <summary>
        /// Component that receives the physics system; the Debug property writes into it.
        /// </summary>
        FrameRateCounter physStats;

        /// <summary>
        /// Menu cursor shared by the menu states: it runs 0..2 in SELECT_MODE and SELECT_NUMBER and
        /// 0..1 elsewhere, and is set back to 0 after a confirm so the next menu starts on its
        /// first entry.
        /// </summary>
        int option;
        /// <summary>
        /// Goal value for one component of camera.viewDir (X in menus, Z during pushes) that the
        /// proportional auto-turn in Update steers toward.
        /// </summary>
        float targetX;

        /// <summary>
        /// Wall-clock time of the last state change; the 1, 2, 4 and 10 second delays in Update and
        /// the two-second player banner in Draw measure from it.
        /// </summary>
        DateTime pushStart;
        /// <summary>
        /// Scales physicsSpeed after a goal, goal kick or throw-in: it starts at 5 and drops by 0.1
        /// per Update down to about 1, so the simulation starts slow and speeds back up.
        /// </summary>
        float slowMotionStartCnt;

        /// <summary>
        /// Turn length in seconds; the move timer restarts from this value.
        /// </summary>
        double MOVE_CNT_START = 30;
        /// <summary>
        /// Seconds left in the current turn; Draw shows it rounded up and Update ends the turn at
        /// zero or below.
        /// </summary>
        double moveCnt;

        Texture2D fade;
        Texture2D panel;
        Texture2D pressAtopush;
        Texture2D qoccerSmall;
        Texture2D scoreboardTex;
        Texture2D scoreboard2Tex;
        Texture2D pressA;
        Texture2D pressY;
        Texture2D help;
        Texture2D help2;

        /// <summary>
        /// Scale of the centre panel, eased toward 0.5 or set to 1 or 0 by Draw depending on state;
        /// at 0 the panel is hidden and animates in again next time.
        /// </summary>
        float panelScale;
        /// <summary>
        /// Drives the opening fade: the alpha is capped at 255, so values above 255 hold the splash
        /// fully opaque before it fades.
        /// </summary>
        int fadeCnt = 400;
        /// <summary>
        /// Score that ends a match; PUSH_EFFECT checks each side against it after every goal.
        /// </summary>
        int TARGET_SCORE = 2;

        /// <summary>
        /// Five clock frames indexed by ia.Step(), so that result has to stay within 0..4.
        /// </summary>
        Texture2D[] stepClock;

        SpriteFont spriteFont1;
        SpriteFont spriteFont3;

        MessageFile messages;
        /// <summary>
        /// Index into messages.message shown while the CPU thinks; a new one is drawn at random on
        /// every push.
        /// </summary>
        int nextMessage;

        Random rand;

        Color player1Color;
        Color player2Color;

        /// <summary>
        /// True while a goal has not yet been replayed; PUSH_EFFECT uses it to replay a goal once
        /// before scoring it.
        /// </summary>
        bool firstReplay = true;

        Thread physicsUpdateThread;
        /// <summary>
        /// Guards the physics bodies: the physics thread steps them and Update reads and moves
        /// them, both inside this lock.
        /// </summary>
        Object lockPhysics = new Object();
        /// <summary>
        /// Set by Dispose to end the physics loop.
        /// </summary>
        bool shuttingDown;
        /// <summary>
        /// Physics thread steps the world only while this is true; PUSHING sets it and clears it
        /// when the ball settles.
        /// </summary>
        bool runPhysics;
        /// <summary>
        /// Divisor on every physics step: 1.5 plays at two thirds of wall-clock speed and larger
        /// values slow the push further.
        /// </summary>
        float physicsSpeed;
        /// <summary>
        /// Wall-clock time of the previous physics pass, used to size the next step.
        /// </summary>
        TimeSpan lastPhysicsTime;
        /// <summary>
        /// Read by Draw to show the trial notice; the surface and player-count menus set it when a
        /// locked entry is under the cursor.
        /// </summary>
        bool showBuyMessage;
        /// <summary>
        /// ORed with Guide.IsTrialMode wherever trial limits are checked.
        /// </summary>
        bool simTrial;

        public Game()
            : base()
        {
            graphics = new GraphicsDeviceManager(this);

            Content.RootDirectory = "Content";

            // Sweep-and-prune collision with sweep tests, no freezing, six collision and contact
            // iterations and strong downward gravity; these values set how the ball and players
            // collide and settle.
            physicSystem = new PhysicsSystem();
            physicSystem.CollisionSystem = new CollisionSystemSAP();
            physicSystem.EnableFreezing = false;
            physicSystem.SolverType = PhysicsSystem.Solver.Normal;
            physicSystem.CollisionSystem.UseSweepTests = true;
            physicSystem.NumCollisionIterations = 6;
            physicSystem.NumContactIterations = 6;
            physicSystem.NumPenetrationRelaxtionTimesteps = 15;
            physicSystem.Gravity = new Vector3(0, -50.0f, 0);

            // Started before LoadContent runs; runPhysics is false until the first push, so until
            // then the loop only tracks time and sleeps and never reaches scenarioManager before
            // LoadDelayed creates it.
            physicsUpdateThread = new Thread(UpdatePhysics);
            physicsUpdateThread.Start();

            // Added as a game component so XNA updates and draws it with the game; DrawOrder 2
            // places its drawing relative to other components.
            physStats = new FrameRateCounter(this, physicSystem);
            Components.Add(physStats);
            physStats.DrawOrder = 2;

            // Fixed here; it picks the effect technique in DrawModel and turns on the shadow pass
            // in Draw.
            shadowTechnique = ShadowTechnique.ShadowMappingWith3x3PercentageCloserFiltering;
            modelTextures = new Dictionary<int, Texture2D>();
        }

        public Camera Camera
        {
            get { return camera; }
        }

        protected override void Initialize()
        {

            // With vsync off and IsFixedTimeStep false, Update runs as often as it can with a
            // varying ElapsedGameTime, which is why Update computes and clamps its own dt.
            graphics.SynchronizeWithVerticalRetrace = false;
            graphics.PreferMultiSampling = true;
            // 1280x720 matches the 16/9 aspect in UpdateCamera and the (640, 360) screen centre
            // the overlays use.
            graphics.PreferredBackBufferWidth = 1280;
            graphics.PreferredBackBufferHeight = 720;
            IsFixedTimeStep = false;
            graphics.ApplyChanges();

            // Gamer services back the Guide trial checks, the marketplace call and SignedInGamers
            // in CanPurchaseContent.
            Components.Add(new GamerServicesComponent(this));
            base.Initialize();
        }

        protected override void Dispose(bool disposing)
        {
            try
            {
                // Raised first so the physics loop leaves its while test on its next pass.
                shuttingDown = true;

                if (disposing && physicsUpdateThread != null)
                {
                    // Waits for the physics thread to finish its current pass before base.Dispose
                    // releases the content and device that pass may touch; the finally still
                    // disposes the base if Join throws.
                    physicsUpdateThread.Join();
                    physicsUpdateThread = null;
                }
            }
            finally
            {
                base.Dispose(disposing);
            }
        }

        protected override void LoadContent()
        {
            spriteBatch = new SpriteBatch(GraphicsDevice);
            // Splash texture for the LOADING_1 fade, loaded before everything else.
            fade = Content.Load<Texture2D>("qoccer");

            // State exists before LoadDelayed, which hands it the sound and scenario managers.
            state = new State();
            LoadDelayed();
        }

        protected void LoadDelayed()
        {
            // DepthBias is passed to every effect in DrawModel as the offset used in the shadow
            // depth comparison.
            shadowMap = new ShadowMap(GraphicsDevice, Content);
            shadowMap.DepthBias = 0.0022f;

            // Material and light values are uploaded to the Lambert effect on every DrawModel
            // call, so changing them here changes all lit models.
            material.ambient = new Vector4(0.3f, 0.3f, 0.3f, 1.0f);
            material.diffuse = new Vector4(0.8f, 0.8f, 0.8f, 1.0f);

            // Points down and diagonally across the field; it is normalised once here and again
            // each frame after UpdateLight turns it.
            light.direction = new Vector3(-1.0f, -1.0f, -1.0f);
            light.direction.Normalize();
            light.color = new Vector4(1.0f, 1.0f, 1.0f, 1.0f);
            light.rotation = Vector2.Zero;

            material.effect = Content.Load<Effect>(@"Effects\Lambert");

            // Construction order matters: scenarioManager needs the sound manager, state and
            // scoreboard, and the IA needs scenarioManager, so each is built after what it takes.
            scoreboard = new Scoreboard(this);
            soundManager = new SoundManager(this);
            state.Sound = soundManager;
            scenarioManager = new ScenarioManager(this, soundManager, state, scoreboard);
            state.ScenarioManager = scenarioManager;

            ia = new IA(this, scenarioManager, soundManager);

            // Camera starts at its closest zoom of 30, with near and far planes at 7.5 and 180 and
            // a 35-degree downward pitch.
            camera.target = Vector3.Zero;
            camera.minZoom = 30;
            camera.maxZoom = 600;
            camera.offset = camera.minZoom;
            camera.znear = camera.minZoom / 4f;
            camera.zfar = camera.minZoom * 6;
            camera.fovy = MathHelper.PiOver4;
            camera.orientation = Quaternion.CreateFromYawPitchRoll(0, MathHelper.ToRadians(35), 0);
            // Copy of the starting orientation that REPLAY restores after a goal replay has moved
            // the camera.
            camera.oldOrientation = camera.orientation;

            panel = Content.Load<Texture2D>("panel");
            pressAtopush = Content.Load<Texture2D>("pressAtopush");
            qoccerSmall = Content.Load<Texture2D>("qoccer_small");
            scoreboardTex = Content.Load<Texture2D>("score_board");
            scoreboard2Tex = Content.Load<Texture2D>("score_board_2");
            pressA = Content.Load<Texture2D>("pressA");
            pressY = Content.Load<Texture2D>("pressY");
            help = Content.Load<Texture2D>("help");
            help2 = Content.Load<Texture2D>("help2");

            spriteFont1 = Content.Load<SpriteFont>("Font1");
            spriteFont3 = Content.Load<SpriteFont>("Font3");

            stepClock = new Texture2D[5];
            stepClock[0] = Content.Load<Texture2D>("step0");
            stepClock[1] = Content.Load<Texture2D>("step1");
            stepClock[2] = Content.Load<Texture2D>("step2");
            stepClock[3] = Content.Load<Texture2D>("step3");
            stepClock[4] = Content.Load<Texture2D>("step4");

            // Must run before nextMessage is picked, since that pick reads
            // messages.message.Length.
            LoadMessages();

            rand = new Random();
            nextMessage = rand.Next(messages.message.Length);

            // Colours used for each side's name on the scoreboard, the turn banner and the win
            // text.
            player1Color = new Color(153, 217, 234);
            player2Color = new Color(232, 180, 0);

            base.LoadContent();
        }


        /// <summary>
        /// Loads a model and swaps every mesh part's effect for the shared Lambert effect, keeping
        /// the part's BasicEffect texture in modelTextures. Models drawn with the DrawModel
        /// overload that takes no texture must come through here, or the dictionary lookup in
        /// DrawModel has no entry.
        /// </summary>
        public void LoadModel(string assetName, out Model model)
        {
            model = Content.Load<Model>(assetName);

            foreach (ModelMesh mesh in model.Meshes)
            {
                foreach (ModelMeshPart part in mesh.MeshParts)
                {
                    BasicEffect effect = part.Effect as BasicEffect;
                    if (effect != null)
                    {
                        // Key is the mesh's hash code; if a mesh has several textured parts, the
                        // last part's texture wins. Parts whose effect is not a BasicEffect store
                        // nothing.
                        modelTextures[mesh.GetHashCode()] = effect.Texture;
                    }

                    // Every part now shares one Effect instance, so DrawModel sets all parameters
                    // again before each mesh is drawn.
                    part.Effect = material.effect;
                }
            }
        }


        protected override void UnloadContent()
        {
        }
        protected override void Update(GameTime gameTime)
        {

            // Ticks are 100 ns, so dividing by 1e7 gives seconds. At 60 fps this gives 0.0167,
            // after the 1.5 slowdown 0.0111; a one-second stall is capped to 0.0333 and then
            // 0.0222.
            float dt = gameTime.ElapsedGameTime.Ticks / 10000000f;
            if (dt > 1.0f / 30.0f)
            {
                dt = 1.0f / 30.0f; // never update slower than 30Hz
            }
            // adjust speed
            dt = dt / 1.5f;

            // Rotation values set through these calls last for this frame only: both are cleared
            // first, and a state case sets them again if it wants the camera to turn.
            float a, b;
            CameraPitch(0.0f);
            CameraRotateY(0.0f);

            // The physics thread steps the bodies under lockPhysics; the states read and move
            // them under it too.
            lock (lockPhysics)
            switch (state.Name)
            {
                case StateName.LOADING_2:
                case StateName.PRESS_START:
                    // While waiting for a start press the pieces sit in their after-goal layout,
                    // the arrows are hidden and the camera slowly circles the ball.
                    scenarioManager.AfterGoal();
                    scenarioManager.DrawArrows(0, false);
                    scenarioManager.DrawArrows(1, false);
                    camera.futureTarget = scenarioManager.BallPosition;
                    CameraRotateY(0.15f);
                    // Starting a match rewinds the fade counter, turn timer and scoreboard before
                    // leaving this state.
                    if (state.PressStart(1))
                    {
                        fadeCnt = 400;
                        moveCnt = MOVE_CNT_START;
                        scoreboard.Reset();
                        state.Next();
                        pushStart = DateTime.Now;
                    }
                    break;
                case StateName.SELECT_MODE:
                    scenarioManager.DrawArrows(0, false);
                    scenarioManager.DrawArrows(1, false);
                    CameraPitch(state.CurrentGamePad(1).ThumbSticks.Right.Y);
                    // A stick move counts only when it crosses the 0.2 threshold this frame, so
                    // holding it steps the cursor once. The d-pad is checked only when the stick
                    // is inside its dead zone.
                    if (state.CurrentGamePad(1).ThumbSticks.Left.X > 0.2f)
                    {
                        if (state.PreviousGamePad(1).ThumbSticks.Left.X <= 0.2f)
                        {
                            if (option < 2)
                            {
                                option++;
                                soundManager.SoundSwosh();
                            }

                        }
                    }
                    else if (state.CurrentGamePad(1).ThumbSticks.Left.X < -0.2f)
                    {
                        if (state.PreviousGamePad(1).ThumbSticks.Left.X >= -0.2f)
                        {
                            if (option > 0)
                            {
                                option--;
                                soundManager.SoundSwosh();
                            }
                        }
                    }
                    else if (state.CurrentGamePad(1).DPad.Right == ButtonState.Pressed)
                    {
                        if (state.PreviousGamePad(1).DPad.Right == ButtonState.Released)
                        {
                            if (option < 2)
                            {
                                option++;
                                soundManager.SoundSwosh();
                            }
                        }
                    }
                    else if (state.CurrentGamePad(1).DPad.Left == ButtonState.Pressed)
                    {
                        if (state.PreviousGamePad(1).DPad.Left == ButtonState.Released)
                        {
                            if (option > 0)
                            {
                                option--;
                                soundManager.SoundSwosh();
                            }
                        }
                    }
                    // Each entry moves the camera to its own spot and sets the heading the
                    // auto-turn below aims for.
                    if (option == 0)
                    {
                        camera.futureTarget = new Vector3(-9, 2, 8);
                        targetX = -0.300f;
                    }
                    else if (option == 1)
                    {
                        camera.futureTarget = new Vector3(8, 2, -4);
                        targetX = 0.200f;
                    }
                    else if (option == 2)
                    {
                        camera.futureTarget = new Vector3(21, 2, 0);
                        targetX = 0.200f;
                    }
                    if (state.CurrentGamePad(1).Buttons.A == ButtonState.Pressed)
                    {
                        if (state.PreviousGamePad(1).Buttons.A == ButtonState.Released)
                        {
                            // The chosen entry goes to state.Next, and B passes -1 to go back.
                            state.Next(option);
                            pushStart = DateTime.Now;
                            soundManager.SoundPalo();
                            option = 0;
                        }
                    }
                    else if (state.CurrentGamePad(1).Buttons.B == ButtonState.Pressed)
                    {
                        if (state.PreviousGamePad(1).Buttons.B == ButtonState.Released)
                        {
                            state.Next(-1);
                            pushStart = DateTime.Now;
                        }
                    }
                    // Turns the camera in proportion to the gap between viewDir.X and targetX: a
                    // gap of 0.4 gives a 1.2-degree turn this frame, and the turn shrinks as the
                    // gap closes. Only on an exact match does a fixed 0.1-degree turn replace it.
                    a = camera.viewDir.X - targetX;
                    CameraRotateY(-3 * a);
                    if (camera.viewDir.X == targetX)
                        CameraRotateY(0.100f);
                    break;
                case StateName.SELECT_SURFACE:
                    scenarioManager.DrawArrows(0, false);
                    scenarioManager.DrawArrows(1, false);
                    CameraPitch(state.CurrentGamePad(1).ThumbSticks.Right.Y);
                    if (state.CurrentGamePad(1).ThumbSticks.Left.X > 0.2f)
                    {
                        if (state.PreviousGamePad(1).ThumbSticks.Left.X <= 0.2f)
                        {
                            if (option < 1)
                            {
                                option++;
                                soundManager.SoundSwosh();
                            }

                        }
                    }
                    else if (state.CurrentGamePad(1).ThumbSticks.Left.X < -0.2f)
                    {
                        if (state.PreviousGamePad(1).ThumbSticks.Left.X >= -0.2f)
                        {
                            if (option > 0)
                            {
                                option--;
                                soundManager.SoundSwosh();
                            }
                        }
                    }
                    else if (state.CurrentGamePad(1).DPad.Right == ButtonState.Pressed)
                    {
                        if (state.PreviousGamePad(1).DPad.Right == ButtonState.Released)
                        {
                            if (option < 1)
                            {
                                option++;
                                soundManager.SoundSwosh();
                            }
                        }
                    }
                    else if (state.CurrentGamePad(1).DPad.Left == ButtonState.Pressed)
                    {
                        if (state.PreviousGamePad(1).DPad.Left == ButtonState.Released)
                        {
                            if (option > 0)
                            {
                                option--;
                                soundManager.SoundSwosh();
                            }
                        }
                    }
                    if (option == 0)
                    {
                        camera.futureTarget = new Vector3(-5, 2, 2);
                        targetX = -0.400f;
                        // The surface choice is applied as soon as the cursor lands on it, so the
                        // field shows the choice before it is confirmed.
                        scenarioManager.SetSlipping(false);
                        showBuyMessage = false;
                    }
                    else if (option == 1)
                    {
                        camera.futureTarget = new Vector3(5, 2, 2);
                        targetX = 0.400f;
                        scenarioManager.SetSlipping(true);
                        // In trial mode the second surface shows the purchase notice that Draw
                        // reads from showBuyMessage.
                        if (Guide.IsTrialMode || simTrial)
                        {
                            showBuyMessage = true;
                        }

                    }

                    if (state.CurrentGamePad(1).Buttons.A == ButtonState.Pressed)
                    {
                        if (state.PreviousGamePad(1).Buttons.A == ButtonState.Released)
                        {
                            // A locked entry plays a refusal sound and stays in the menu instead
                            // of advancing.
                            if (option == 1 && (Guide.IsTrialMode || simTrial))
                            {
                                soundManager.SoundNegative();
                            }
                            else
                            {
                                state.Next(option);
                                pushStart = DateTime.Now;
                                soundManager.SoundPalo();
                                option = 0;
                            }
                        }
                    }
                    else if (state.CurrentGamePad(1).Buttons.X == ButtonState.Pressed)
                    {
                        if (state.PreviousGamePad(1).Buttons.X == ButtonState.Released)
                        {
                            // X opens the marketplace only for a locked entry and only if the
                            // pad's signed-in profile may buy content.
                            if (option == 1 && (Guide.IsTrialMode || simTrial) && CanPurchaseContent(state.GetPlayerIndex(1)))
                            {
                                Guide.ShowMarketplace(state.GetPlayerIndex(1));
                            }
                        }
                    }
                    else if (state.CurrentGamePad(1).Buttons.B == ButtonState.Pressed)
                    {
                        if (state.PreviousGamePad(1).Buttons.B == ButtonState.Released)
                        {
                            state.Next(-1);
                            pushStart = DateTime.Now;
                            option = 0;
                        }
                    }
                    a = camera.viewDir.X - targetX;
                    CameraRotateY(-3 * a);
                    if (camera.viewDir.X == targetX)
                        CameraRotateY(0.100f);
                    break;
                case StateName.SELECT_NUMBER:
                    scenarioManager.DrawArrows(0, false);
                    scenarioManager.DrawArrows(1, false);
                    CameraPitch(state.CurrentGamePad(1).ThumbSticks.Right.Y);
                    if (state.CurrentGamePad(1).ThumbSticks.Left.X > 0.2f)
                    {
                        if (state.PreviousGamePad(1).ThumbSticks.Left.X <= 0.2f)
                        {
                            if (option < 2)
                            {
                                option++;
                                soundManager.SoundSwosh();
                            }

                        }
                    }
                    else if (state.CurrentGamePad(1).ThumbSticks.Left.X < -0.2f)
                    {
                        if (state.PreviousGamePad(1).ThumbSticks.Left.X >= -0.2f)
                        {
                            if (option > 0)
                            {
                                option--;
                                soundManager.SoundSwosh();
                            }
                        }
                    }
                    else if (state.CurrentGamePad(1).DPad.Right == ButtonState.Pressed)
                    {
                        if (state.PreviousGamePad(1).DPad.Right == ButtonState.Released)
                        {
                            if (option < 2)
                            {
                                option++;
                                soundManager.SoundSwosh();
                            }
                        }
                    }
                    else if (state.CurrentGamePad(1).DPad.Left == ButtonState.Pressed)
                    {
                        if (state.PreviousGamePad(1).DPad.Left == ButtonState.Released)
                        {
                            if (option > 0)
                            {
                                option--;
                                soundManager.SoundSwosh();
                            }
                        }
                    }
                    if (option == 0)
                    {
                        camera.futureTarget = new Vector3(-9, 2, 2);
                        targetX = -0.400f;
                        // As with the surface menu, the team size is applied while the cursor
                        // moves; in trial mode only the first entry can be confirmed.
                        scenarioManager.Set3on3();
                        showBuyMessage = false;
                    }
                    else if (option == 1)
                    {
                        camera.futureTarget = new Vector3(0, 2, 2);
                        targetX = 0.000f;
                        scenarioManager.Set3on1();
                        if (Guide.IsTrialMode || simTrial)
                        {
                            showBuyMessage = true;
                        }
                    }
                    else if (option == 2)
                    {
                        camera.futureTarget = new Vector3(9, 2, 2);
                        targetX = 0.400f;
                        scenarioManager.Set1on1();
                        if (Guide.IsTrialMode || simTrial)
                        {
                            showBuyMessage = true;
                        }
                    }
                    if (state.CurrentGamePad(1).Buttons.A == ButtonState.Pressed)
                    {
                        if (state.PreviousGamePad(1).Buttons.A == ButtonState.Released)
                        {
                            if (option != 0 && (Guide.IsTrialMode || simTrial))
                            {
                                soundManager.SoundNegative();
                            }
                            else
                            {
                                state.Next(option);
                                soundManager.SoundPalo();
                                pushStart = DateTime.Now;
                                option = 0;
                            }
                        }
                    }
                    else if (state.CurrentGamePad(1).Buttons.X == ButtonState.Pressed)
                    {
                        if (state.PreviousGamePad(1).Buttons.X == ButtonState.Released)
                        {
                            if (option != 0 && (Guide.IsTrialMode || simTrial) && CanPurchaseContent(state.GetPlayerIndex(1)))
                            {
                                Guide.ShowMarketplace(state.GetPlayerIndex(1));
                            }
                        }
                    }
                    else if (state.CurrentGamePad(1).Buttons.B == ButtonState.Pressed)
                    {
                        if (state.PreviousGamePad(1).Buttons.B == ButtonState.Released)
                        {
                            state.Next(-1);
                            pushStart = DateTime.Now;
                            option = 0;
                        }
                    }
                    a = camera.viewDir.X - targetX;
                    CameraRotateY(-3 * a);
                    if (camera.viewDir.X == targetX)
                        CameraRotateY(0.100f);
                    break;
                case StateName.PLAYER_1_SELECT_TEAM:
                    scenarioManager.DrawArrows(0, false);
                    scenarioManager.DrawArrows(1, false);
                    CameraPitch(state.CurrentGamePad(1).ThumbSticks.Right.Y);
                    // Camera frames player 2 of the field and turns toward a fixed heading while
                    // player 1 picks a team.
                    camera.futureTarget = scenarioManager.PlayerPosition(2);
                    targetX = -0.650f;
                    a = camera.viewDir.X - targetX;
                    CameraRotateY(-3 * a);
                    if (camera.viewDir.X == targetX)
                        CameraRotateY(0.100f);
                    // A and B are checked before the stick and d-pad, so a confirm or back press
                    // in the same frame as a move wins and the team is not changed.
                    if (state.CurrentGamePad(1).Buttons.A == ButtonState.Pressed)
                    {
                        if (state.PreviousGamePad(1).Buttons.A == ButtonState.Released)
                        {
                            state.Next();
                            pushStart = DateTime.Now;
                        }
                    }
                    else if (state.CurrentGamePad(1).Buttons.B == ButtonState.Pressed)
                    {
                        if (state.PreviousGamePad(1).Buttons.B == ButtonState.Released)
                        {
                            state.Next(-1);
                            pushStart = DateTime.Now;
                        }
                    }
                    else if (state.CurrentGamePad(1).ThumbSticks.Left.X > 0.2f)
                    {
                        if (state.PreviousGamePad(1).ThumbSticks.Left.X <= 0.2f)
                        {
                            scenarioManager.NextTeam(0);
                        }
                    }
                    else if (state.CurrentGamePad(1).ThumbSticks.Left.X < -0.2f)
                    {
                        if (state.PreviousGamePad(1).ThumbSticks.Left.X >= -0.2f)
                        {
                            scenarioManager.PreviousTeam(0);
                        }
                    }
                    else if (state.CurrentGamePad(1).DPad.Right == ButtonState.Pressed)
                    {
                        if (state.PreviousGamePad(1).DPad.Right == ButtonState.Released)
                        {
                            scenarioManager.NextTeam(0);
                        }
                    }
                    else if (state.CurrentGamePad(1).DPad.Left == ButtonState.Pressed)
                    {
                        if (state.PreviousGamePad(1).DPad.Left == ButtonState.Released)
                        {
                            scenarioManager.PreviousTeam(0);
                        }
                    }
                    break;
                case StateName.PLAYER_2_PRESS_START:
                    scenarioManager.DrawArrows(0, false);
                    scenarioManager.DrawArrows(1, false);
                    camera.futureTarget = scenarioManager.PlayerPosition(5);
                    targetX = -0.500f;
                    a = camera.viewDir.X - targetX;
                    CameraRotateY(-3 * a);
                    if (camera.viewDir.X == targetX)
                        CameraRotateY(0.100f);
                    // Player 2 joins by pressing start on their own pad; player 1 can still back
                    // out with B.
                    if (state.PressStart(2))
                    {
                        state.Next();
                        pushStart = DateTime.Now;
                    }
                    else if (state.CurrentGamePad(1).Buttons.B == ButtonState.Pressed)
                    {
                        if (state.PreviousGamePad(1).Buttons.B == ButtonState.Released)
                        {
                            state.Next(-1);
                            pushStart = DateTime.Now;
                        }
                    }
                    break;
                case StateName.PLAYER_2_SELECT_TEAM:
                    scenarioManager.DrawArrows(0, false);
                    scenarioManager.DrawArrows(1, false);
                    // Everything in this case reads pad 2 and changes team index 1.
                    CameraPitch(state.CurrentGamePad(2).ThumbSticks.Right.Y);
                    camera.futureTarget = scenarioManager.PlayerPosition(5);
                    targetX = -0.500f;
                    a = camera.viewDir.X - targetX;
                    CameraRotateY(-3 * a);
                    if (camera.viewDir.X == targetX)
                        CameraRotateY(0.100f);
                    if (state.CurrentGamePad(2).Buttons.A == ButtonState.Pressed)
                    {
                        if (state.PreviousGamePad(2).Buttons.A == ButtonState.Released)
                        {
                            state.Next();
                            pushStart = DateTime.Now;
                        }
                    }
                    else if (state.CurrentGamePad(2).Buttons.B == ButtonState.Pressed)
                    {
                        if (state.PreviousGamePad(2).Buttons.B == ButtonState.Released)
                        {
                            state.Next(-1);
                            pushStart = DateTime.Now;
                        }
                    }
                    else if (state.CurrentGamePad(2).ThumbSticks.Left.X > 0.2f)
                    {
                        if (state.PreviousGamePad(2).ThumbSticks.Left.X <= 0.2f)
                        {
                            scenarioManager.NextTeam(1);
                        }
                    }
                    else if (state.CurrentGamePad(2).ThumbSticks.Left.X < -0.2f)
                    {
                        if (state.PreviousGamePad(2).ThumbSticks.Left.X >= -0.2f)
                        {
                            scenarioManager.PreviousTeam(1);
                        }
                    }
                    else if (state.CurrentGamePad(2).DPad.Right == ButtonState.Pressed)
                    {
                        if (state.PreviousGamePad(2).DPad.Right == ButtonState.Released)
                        {
                            scenarioManager.NextTeam(1);
                        }
                    }
                    else if (state.CurrentGamePad(2).DPad.Left == ButtonState.Pressed)
                    {
                        if (state.PreviousGamePad(2).DPad.Left == ButtonState.Released)
                        {
                            scenarioManager.PreviousTeam(1);
                        }
                    }
                    break;
                case StateName.PLAYER_1_MOVES:
                    // moveCnt starts at zero by default and is set to 30 on a first entry. After
                    // that, whole-second crossings from 5 down ring a ping: 5.02 to 4.99 rings
                    // because the integer part drops to 4, giving five pings in the last five
                    // seconds. A drop below zero does not ring.
                    if (moveCnt == 0)
                    {
                        moveCnt = MOVE_CNT_START;
                    }
                    else
                    {
                        int oldMoveCnt = (int)moveCnt;
                        moveCnt -= gameTime.ElapsedGameTime.TotalSeconds;
                        if ((int)moveCnt != oldMoveCnt && moveCnt <= 5 && moveCnt > 0)
                        {
                            soundManager.SoundPing();
                        }
                    }
                    scenarioManager.DrawArrows(0, true);
                    scenarioManager.DrawArrows(1, false);
                    // The right stick feeds rotation and pitch directly, so the player turns the
                    // camera freely while aiming.
                    CameraRotateY(state.CurrentGamePad(1).ThumbSticks.Right.X);
                    CameraPitch(state.CurrentGamePad(1).ThumbSticks.Right.Y);

                    float hor = 0;
                    float ver = 0;
                    // Dead zones of 0.4 vertical and 0.2 horizontal are subtracted before scaling,
                    // so output grows from zero at the edge of each zone: a full push gives 0.6 ×
                    // 1.4 = 0.84 vertically and 0.8 × 1.2 = 0.96 horizontally.
                    if (Math.Abs(state.CurrentGamePad(1).ThumbSticks.Left.Y) > 0.4f)
                    {
                        ver = state.CurrentGamePad(1).ThumbSticks.Left.Y - Math.Sign(state.CurrentGamePad(1).ThumbSticks.Left.Y) * 0.4f;
                        ver *= 1.4f;
                    }
                    if (Math.Abs(state.CurrentGamePad(1).ThumbSticks.Left.X) > 0.2f)
                    {
                        hor = state.CurrentGamePad(1).ThumbSticks.Left.X - Math.Sign(state.CurrentGamePad(1).ThumbSticks.Left.X) * 0.2f;
                        hor *= 1.2f;
                    }
                    // Vertical stick input goes first and horizontal input goes in negated.
                    scenarioManager.ArrowMove(ver, -hor);

                    if (state.CurrentGamePad(1).Buttons.LeftShoulder == ButtonState.Pressed)
                    {
                        if (state.PreviousGamePad(1).Buttons.LeftShoulder == ButtonState.Released)
                        {
                            scenarioManager.PreviousArrow(0);
                        }
                    }
                    if (state.CurrentGamePad(1).Buttons.RightShoulder == ButtonState.Pressed)
                    {
                        if (state.PreviousGamePad(1).Buttons.RightShoulder == ButtonState.Released)
                        {
                            scenarioManager.NextArrow(0);
                        }
                    }
                    // Holding a trigger changes the strength on every frame it is down, and the
                    // left trigger takes priority when both are held.
                    if (state.CurrentGamePad(1).Triggers.Left > 0)
                    {
                        scenarioManager.ArrowStrength(-1);
                    }
                    else if (state.CurrentGamePad(1).Triggers.Right > 0)
                    {
                        scenarioManager.ArrowStrength(1);
                    }
                    // The turn ends on timeout or on a fresh A press; the timer is reset for the
                    // next turn.
                    if (moveCnt <= 0 || ((state.CurrentGamePad(1).Buttons.A == ButtonState.Pressed) && (state.PreviousGamePad(1).Buttons.A == ButtonState.Released)))
                    {
                        moveCnt = MOVE_CNT_START;
                        state.Next();
                        pushStart = DateTime.Now;
                        // When the next state is the CPU's turn, the scenario is saved and the IA
                        // is started on side 1 before leaving this case.
                        if (state.Name == StateName.IA_THINKING)
                        {
                            scenarioManager.SaveState();
                            ia.Think(1);
                        }
                    }
                    else if (state.CurrentGamePad(1).Buttons.Start == ButtonState.Pressed)
                    {
                        if (state.PreviousGamePad(1).Buttons.Start == ButtonState.Released)
                        {
                            state.Pause();
                        }
                    }
                    else if (state.CurrentGamePad(1).Buttons.Y == ButtonState.Pressed)
                    {
                        if (state.PreviousGamePad(1).Buttons.Y == ButtonState.Released)
                        {
                            state.Help();
                        }
                    }

                    // Camera follows whichever arrow is selected.
                    camera.futureTarget = scenarioManager.CurrentArrowPosition;
                    break;
                case StateName.PLAYER_2_MOVES:
                    if (moveCnt == 0)
                    {
                        moveCnt = MOVE_CNT_START;
                    }
                    else
                    {
                        int oldMoveCnt = (int)moveCnt;
                        moveCnt -= gameTime.ElapsedGameTime.TotalSeconds;
                        if ((int)moveCnt != oldMoveCnt && moveCnt <= 5 && moveCnt > 0)
                        {
                            soundManager.SoundPing();
                        }
                    }
                    scenarioManager.DrawArrows(1, true);
                    scenarioManager.DrawArrows(0, false);
                    CameraRotateY(state.CurrentGamePad(2).ThumbSticks.Right.X);
                    CameraPitch(state.CurrentGamePad(2).ThumbSticks.Right.Y);

                    hor = 0;
                    ver = 0;
                    // Same dead zones and scaling as player 1's turn, read from pad 2.
                    if (Math.Abs(state.CurrentGamePad(2).ThumbSticks.Left.Y) > 0.4f)
                    {
                        ver = state.CurrentGamePad(2).ThumbSticks.Left.Y - Math.Sign(state.CurrentGamePad(2).ThumbSticks.Left.Y) * 0.4f;
                        ver *= 1.4f;
                    }
                    if (Math.Abs(state.CurrentGamePad(2).ThumbSticks.Left.X) > 0.2f)
                    {
                        hor = state.CurrentGamePad(2).ThumbSticks.Left.X - Math.Sign(state.CurrentGamePad(2).ThumbSticks.Left.X) * 0.2f;
                        hor *= 1.2f;
                    }
                    scenarioManager.ArrowMove(ver, -hor);

                    if (state.CurrentGamePad(2).Buttons.LeftShoulder == ButtonState.Pressed)
                    {
                        if (state.PreviousGamePad(2).Buttons.LeftShoulder == ButtonState.Released)
                        {
                            scenarioManager.PreviousArrow(1);
                        }
                    }
                    if (state.CurrentGamePad(2).Buttons.RightShoulder == ButtonState.Pressed)
                    {
                        if (state.PreviousGamePad(2).Buttons.RightShoulder == ButtonState.Released)
                        {
                            scenarioManager.NextArrow(1);
                        }
                    }
                    if (state.CurrentGamePad(2).Triggers.Left > 0)
                    {
                        scenarioManager.ArrowStrength(-1);
                    }
                    else if (state.CurrentGamePad(2).Triggers.Right > 0)
                    {
                        scenarioManager.ArrowStrength(1);
                    }

                    // Player 2 has no IA hand-off here, since a second human takes the other side.
                    if (moveCnt <= 0 || ((state.CurrentGamePad(2).Buttons.A == ButtonState.Pressed) && (state.PreviousGamePad(2).Buttons.A == ButtonState.Released)))
                    {
                        moveCnt = MOVE_CNT_START;
                        state.Next();
                        pushStart = DateTime.Now;
                    }
                    else if (state.CurrentGamePad(2).Buttons.Start == ButtonState.Pressed)
                    {
                        if (state.PreviousGamePad(2).Buttons.Start == ButtonState.Released)
                        {
                            state.Pause();
                        }
                    }
                    else if (state.CurrentGamePad(2).Buttons.Y == ButtonState.Pressed)
                    {
                        if (state.PreviousGamePad(2).Buttons.Y == ButtonState.Released)
                        {
                            state.Help();
                        }
                    }

                    camera.futureTarget = scenarioManager.CurrentArrowPosition;
                    break;
                case StateName.IA_THINKING:
                    scenarioManager.DrawArrows(1, false);
                    scenarioManager.DrawArrows(0, false);
                    // Setting the goal to the current target stops the camera from drifting while
                    // the CPU works.
                    camera.futureTarget = camera.target;
                    // Moves on once the IA reports it has finished; Draw keeps calling Think while
                    // it has not.
                    if (!ia.Thinking)
                        state.Next();
                    break;
                case StateName.WAIT_INPUT_TO_PUSH:
                case StateName.PLAYER_1_WINS:
                case StateName.PLAYER_2_WINS:
                case StateName.CPU_WINS:
                    // Both sides' arrows are shown while waiting so the two planned moves can be
                    // compared before the push.
                    if (state.Name == StateName.WAIT_INPUT_TO_PUSH)
                    {
                        scenarioManager.DrawArrows(1, true);
                        scenarioManager.DrawArrows(0, true);
                    }
                    CameraPitch(state.CurrentGamePad(1).ThumbSticks.Right.Y);
                    if (state.NumPlayers == 2)
                    {
                        // In a two-player match this second call replaces the first, so both right
                        // sticks together set the pitch.
                        CameraPitch(state.CurrentGamePad(1).ThumbSticks.Right.Y + state.CurrentGamePad(2).ThumbSticks.Right.Y);
                    }
                    camera.futureTarget = scenarioManager.BallPosition;
                    // Dividing X and Z pulls the camera goal partway toward the field centre
                    // instead of tracking the ball exactly.
                    camera.futureTarget.X /= 1.4f;
                    camera.futureTarget.Z /= 1.2f;
                    targetX = 0.00f;
                    // During pushes the auto-turn steers viewDir.Z toward 0 and turns the opposite
                    // way to the menu cases.
                    b = camera.viewDir.Z - targetX;
                    CameraRotateY(3 * b);
                    if (camera.viewDir.Z == targetX)
                        CameraRotateY(0.100f);
                    // A push can start one second after reaching WAIT_INPUT_TO_PUSH. In the win
                    // states A only moves on after four seconds, so the win screen cannot be
                    // skipped by a held button. The A check looks at the current pad only, without
                    // an edge test.
                    if ((state.Name == StateName.WAIT_INPUT_TO_PUSH && (DateTime.Now - pushStart).TotalSeconds > 1.0) || (DateTime.Now - pushStart).TotalSeconds > 4.0)
                    {
                        if ((state.CurrentGamePad(1).Buttons.A == ButtonState.Pressed) ||
                            (state.NumPlayers == 2 && state.CurrentGamePad(2).Buttons.A == ButtonState.Pressed))
                        {
                            scenarioManager.Push();
                            scenarioManager.DrawArrows(0, false);
                            scenarioManager.DrawArrows(1, false);
                            state.Next();
                            pushStart = DateTime.Now;
                            nextMessage = rand.Next(messages.message.Length);
                        }
                    }
                    // On the win screens the main thread steps the physics at half of dt, so
                    // pieces keep settling while the camera aims at the centre. runPhysics is
                    // cleared at the end of each push, so the physics thread is not stepping at
                    // the same time.
                    if (state.Name == StateName.PLAYER_1_WINS || state.Name == StateName.PLAYER_2_WINS || state.Name == StateName.CPU_WINS)
                    {
                        camera.futureTarget = Vector3.Zero;
                        physicSystem.Integrate(dt / 2f);
                    }
                    // The replay buffer is cleared while the game waits here, so the next push
                    // records a fresh replay.
                    scenarioManager.ResetReplay();
                    break;
                case StateName.PUSHING:
                    camera.futureTarget = scenarioManager.BallPosition;
                    camera.futureTarget.X /= 1.4f;
                    camera.futureTarget.Z /= 1.2f;
                    targetX = 0.000f;
                    b = camera.viewDir.Z - targetX;
                    CameraRotateY(3 * b);
                    CameraPitch(state.CurrentGamePad(1).ThumbSticks.Right.Y);
                    if (state.NumPlayers == 2)
                    {
                        CameraPitch(state.CurrentGamePad(1).ThumbSticks.Right.Y + state.CurrentGamePad(2).ThumbSticks.Right.Y);
                    }
                    
                    if (camera.viewDir.Z == targetX)
                        CameraRotateY(0.100f);
                    
                    // Set inside the lock together with physicsSpeed below, so by the time the
                    // physics thread gets the lock this pass has already set a speed.
                    runPhysics = true;

                    // Normal play runs at divisor 1.5 and keeps the slow-motion scale primed at 5.
                    // A frame is saved to the replay buffer whatever the outcome.
                    if (!scenarioManager.Goal() && !scenarioManager.GoalKick() && !scenarioManager.ThrowIn())
                    {
                        physicsSpeed = 1.5f;

                        scenarioManager.SaveReplay();
                        slowMotionStartCnt = 5;
                    }
                    else
                    {
                        if(slowMotionStartCnt==5)
                        {
                            // start final counter
                            pushStart = DateTime.Now;
                        }
                        // Slow motion after a goal, goal kick or throw-in: the divisor starts at
                        // 7.5, so 0.016 s of wall time steps only about 0.002 s. It falls by 0.15
                        // per Update for about 40 frames back to about 1.5.
                        physicsSpeed = 1.5f*slowMotionStartCnt;

                        scenarioManager.SaveReplay();

                        if (slowMotionStartCnt > 1)
                        {
                            slowMotionStartCnt -= 0.100f;
                        }
                    }
                    // Every push lasts at least two seconds from pushStart. After that it ends
                    // when nothing moves, or after ten seconds if the pieces never settle.
                    if ((DateTime.Now - pushStart).TotalSeconds > 2.0)
                    {
                        if (scenarioManager.NoMovement() || (DateTime.Now - pushStart).TotalSeconds > 10.0)
                        {
                            // pause physics
                            runPhysics = false;
                            state.Next();
                            pushStart = DateTime.Now;
                        }
                    }

                    break;
                case StateName.REPLAY:
                    camera.futureTarget = scenarioManager.BallPosition;
                    // The replay ends on A from either active pad or when Replay() reports no
                    // frames left. The zoom and orientation set in PUSH_EFFECT are then undone.
                    if ((state.CurrentGamePad(1).Buttons.A == ButtonState.Pressed) ||
                        (state.NumPlayers == 2 && state.CurrentGamePad(2).Buttons.A == ButtonState.Pressed) ||
                        !scenarioManager.Replay())
                    {
                        camera.offset = camera.minZoom;
                        camera.orientation = camera.oldOrientation;

                        state.Next();
                        pushStart = DateTime.Now;
                    }
                    break;
                case StateName.PUSH_EFFECT:
                    // Snaps the camera straight onto the ball with no smoothing, so the outcome is
                    // framed at once.
                    camera.target = scenarioManager.BallPosition;
                    if (scenarioManager.Goal())
                    {
                        // On the first pass after a goal a replay starts from one of five random
                        // camera set-ups (0 zooms to 20, 1..4 set fixed yaw, pitch and roll). The
                        // goal is scored on the next pass through here.
                        if (firstReplay)
                        {
                            firstReplay = false;
                            scenarioManager.StartReplay();
                            int rndCamPos = rand.Next(5);
                            // Saved before any branch changes it so REPLAY can put the orientation
                            // back.
                            camera.oldOrientation = camera.orientation;

                            if (rndCamPos == 0)
                            {
                                camera.offset = camera.minZoom / 1.5f;
                            }
                            else if (rndCamPos == 1)
                            {
                                camera.orientation = Quaternion.CreateFromYawPitchRoll(0, MathHelper.ToRadians(90), 0);
                            }
                            else if (rndCamPos == 2)
                            {
                                camera.orientation = Quaternion.CreateFromYawPitchRoll(MathHelper.ToRadians(20), MathHelper.ToRadians(35), 0);
                            }
                            else if (rndCamPos == 3)
                            {
                                camera.orientation = Quaternion.CreateFromYawPitchRoll(MathHelper.ToRadians(120), MathHelper.ToRadians(0), MathHelper.ToRadians(30));
                            }
                            else if (rndCamPos == 4)
                            {
                                camera.orientation = Quaternion.CreateFromYawPitchRoll(MathHelper.ToRadians(60), MathHelper.ToRadians(10), MathHelper.ToRadians(10));
                            }
                            state.Next(3);
                            pushStart = DateTime.Now;
                        }
                        else
                        {
                            // Goal(0) true credits side 0, otherwise side 1. With TARGET_SCORE 2
                            // the first side to two goals wins: state.Next gets 1 for side 0 and 2
                            // for side 1, and 0 otherwise to play on.
                            if (scenarioManager.Goal(0))
                            {
                                scoreboard.Score(0);
                            }
                            else
                            {
                                scoreboard.Score(1);
                            }
                            if (scoreboard.Get(0) >= TARGET_SCORE)
                            {
                                state.Next(1);
                                pushStart = DateTime.Now;
                                soundManager.SoundFinish();
                                scenarioManager.WinFormation(0);
                            }
                            else if (scoreboard.Get(1) >= TARGET_SCORE)
                            {
                                state.Next(2);
                                pushStart = DateTime.Now;
                                soundManager.SoundFinish();
                                scenarioManager.WinFormation(1);
                            }
                            else
                            {
                                state.Next(0);
                                pushStart = DateTime.Now;
                                soundManager.SoundOut();
                                scenarioManager.AfterGoal();
                            }
                        }

                    }
                    else if (scenarioManager.GoalKick())
                    {
                        scenarioManager.AfterGoalKick();
                        soundManager.SoundOut();
                        state.Next(0);
                        pushStart = DateTime.Now;
                    }
                    else if (scenarioManager.ThrowIn())
                    {
                        scenarioManager.AfterThrowIn();
                        soundManager.SoundOut();
                        state.Next(0);
                        pushStart = DateTime.Now;
                    }
                    else
                    {
                        scenarioManager.AfterNothing();
                        state.Next(0);
                        pushStart = DateTime.Now;
                    }
                    pushStart = DateTime.Now;
                    // Stays false only when this pass entered REPLAY, so the pass that follows the
                    // replay scores the goal and sets the flag back to true.
                    firstReplay = state.Name != StateName.REPLAY;
                    break;
                case StateName.PAUSE:
                    scenarioManager.DrawArrows(0, false);
                    scenarioManager.DrawArrows(1, false);
                    CameraPitch(state.CurrentGamePad(1).ThumbSticks.Right.Y);
                    if (state.CurrentGamePad(1).ThumbSticks.Left.X > 0.2f)
                    {
                        if (state.PreviousGamePad(1).ThumbSticks.Left.X <= 0.2f)
                        {
                            if (option < 1)
                            {
                                option++;
                                soundManager.SoundSwosh();
                            }
                        }
                    }
                    else if (state.CurrentGamePad(1).ThumbSticks.Left.X < -0.2f)
                    {
                        if (state.PreviousGamePad(1).ThumbSticks.Left.X >= -0.2f)
                        {
                            if (option > 0)
                            {
                                option--;
                                soundManager.SoundSwosh();
                            }
                        }
                    }
                    else if (state.CurrentGamePad(1).DPad.Right == ButtonState.Pressed)
                    {
                        if (state.PreviousGamePad(1).DPad.Right == ButtonState.Released)
                        {
                            if (option < 1)
                            {
                                option++;
                                soundManager.SoundSwosh();
                            }
                        }
                    }
                    else if (state.CurrentGamePad(1).DPad.Left == ButtonState.Pressed)
                    {
                        if (state.PreviousGamePad(1).DPad.Left == ButtonState.Released)
                        {
                            if (option > 0)
                            {
                                option--;
                                soundManager.SoundSwosh();
                            }
                        }
                    }
                    // In a two-player match both pads can move the pause cursor and both right
                    // sticks together set the pitch.
                    if (state.NumPlayers == 2)
                    {
                        CameraPitch(state.CurrentGamePad(1).ThumbSticks.Right.Y + state.CurrentGamePad(2).ThumbSticks.Right.Y);
                        if (state.CurrentGamePad(2).ThumbSticks.Left.X > 0.2f)
                        {
                            if (state.PreviousGamePad(2).ThumbSticks.Left.X <= 0.2f)
                            {
                                if (option < 1)
                                {
                                    option++;
                                    soundManager.SoundSwosh();
                                }
                            }
                        }
                        else if (state.CurrentGamePad(2).ThumbSticks.Left.X < -0.2f)
                        {
                            if (state.PreviousGamePad(2).ThumbSticks.Left.X >= -0.2f)
                            {
                                if (option > 0)
                                {
                                    option--;
                                    soundManager.SoundSwosh();
                                }
                            }
                        }
                        else if (state.CurrentGamePad(2).DPad.Right == ButtonState.Pressed)
                        {
                            if (state.PreviousGamePad(2).DPad.Right == ButtonState.Released)
                            {
                                if (option < 1)
                                {
                                    option++;
                                    soundManager.SoundSwosh();
                                }
                            }
                        }
                        else if (state.CurrentGamePad(2).DPad.Left == ButtonState.Pressed)
                        {
                            if (state.PreviousGamePad(2).DPad.Left == ButtonState.Released)
                            {
                                if (option > 0)
                                {
                                    option--;
                                    soundManager.SoundSwosh();
                                }
                            }
                        }
                    }
                    if (option == 0)
                    {
                        camera.futureTarget = new Vector3(-5, 2, 8);
                        targetX = -0.200f;
                    }
                    else if (option == 1)
                    {
                        camera.futureTarget = new Vector3(10, 2, 5);
                        targetX = 0.100f;
                    }
                    // Pad 2's A is only checked when pad 1's A is not held.
                    if (state.CurrentGamePad(1).Buttons.A == ButtonState.Pressed)
                    {
                        if (state.PreviousGamePad(1).Buttons.A == ButtonState.Released)
                        {
                            state.Next(option);
                            soundManager.SoundPalo();
                            pushStart = DateTime.Now;
                            option = 0;
                        }
                    }
                    else if (state.NumPlayers == 2)
                    {
                        if (state.CurrentGamePad(2).Buttons.A == ButtonState.Pressed)
                        {
                            if (state.PreviousGamePad(2).Buttons.A == ButtonState.Released)
                            {
                                state.Next(option);
                                pushStart = DateTime.Now;
                                option = 0;
                            }
                        }
                    }

                    a = camera.viewDir.X - targetX;
                    CameraRotateY(-3 * a);
                    if (camera.viewDir.X == targetX)
                        CameraRotateY(0.100f);
                    break;
                case StateName.HELP:
                case StateName.HELP_2:
                    // B passes 0 and Y passes 1 to state.Next; pad 2 is checked only when pad 1
                    // pressed neither.
                    if (state.CurrentGamePad(1).Buttons.B == ButtonState.Pressed)
                    {
                        if (state.PreviousGamePad(1).Buttons.B == ButtonState.Released)
                        {
                            state.Next(0);
                            pushStart = DateTime.Now;
                        }
                    }
                    else if (state.CurrentGamePad(1).Buttons.Y == ButtonState.Pressed)
                    {
                        if (state.PreviousGamePad(1).Buttons.Y == ButtonState.Released)
                        {
                            state.Next(1);
                            pushStart = DateTime.Now;
                        }
                    }
                    else if (state.NumPlayers == 2)
                    {
                        if (state.CurrentGamePad(2).Buttons.B == ButtonState.Pressed)
                        {
                            if (state.PreviousGamePad(2).Buttons.B == ButtonState.Released)
                            {
                                state.Next(0);
                                pushStart = DateTime.Now;
                            }
                        }
                        else if (state.CurrentGamePad(2).Buttons.Y == ButtonState.Pressed)
                        {
                            if (state.PreviousGamePad(2).Buttons.Y == ButtonState.Released)
                            {
                                state.Next(1);
                                pushStart = DateTime.Now;
                            }
                        }
                    }
                    break;
                case StateName.EXITQUESTION:
                    scenarioManager.DrawArrows(0, false);
                    scenarioManager.DrawArrows(1, false);
                    CameraPitch(state.CurrentGamePad(1).ThumbSticks.Right.Y);
                    if (state.CurrentGamePad(1).ThumbSticks.Left.X > 0.2f)
                    {
                        if (state.PreviousGamePad(1).ThumbSticks.Left.X <= 0.2f)
                        {
                            if (option < 1)
                            {
                                option++;
                                soundManager.SoundSwosh();
                            }
                        }
                    }
                    else if (state.CurrentGamePad(1).ThumbSticks.Left.X < -0.2f)
                    {
                        if (state.PreviousGamePad(1).ThumbSticks.Left.X >= -0.2f)
                        {
                            if (option > 0)
                            {
                                option--;
                                soundManager.SoundSwosh();
                            }
                        }
                    }
                    else if (state.CurrentGamePad(1).DPad.Right == ButtonState.Pressed)
                    {
                        if (state.PreviousGamePad(1).DPad.Right == ButtonState.Released)
                        {
                            if (option < 1)
                            {
                                option++;
                                soundManager.SoundSwosh();
                            }
                        }
                    }
                    else if (state.CurrentGamePad(1).DPad.Left == ButtonState.Pressed)
                    {
                        if (state.PreviousGamePad(1).DPad.Left == ButtonState.Released)
                        {
                            if (option > 0)
                            {
                                option--;
                                soundManager.SoundSwosh();
                            }
                        }
                    }
                    if (option == 0)
                    {
                        camera.futureTarget = new Vector3(-7, 2, 8);
                        targetX = -0.300f;
                    }
                    else if (option == 1)
                    {
                        camera.futureTarget = new Vector3(9, 2, 8);
                        targetX = 0.300f;
                    }
                    // Only pad 1 answers the exit question; the chosen entry goes to state.Next.
                    if (state.CurrentGamePad(1).Buttons.A == ButtonState.Pressed)
                    {
                        if (state.PreviousGamePad(1).Buttons.A == ButtonState.Released)
                        {
                            state.Next(option);
                            pushStart = DateTime.Now;
                            option = 0;
                        }
                    }
                    a = camera.viewDir.X - targetX;
                    CameraRotateY(-3 * a);
                    if (camera.viewDir.X == targetX)
                        CameraRotateY(0.100f);
                    break;
                case StateName.EXIT:
                    this.Exit();
                    break;
            }

            // Order matters: the camera is settled first, the light turned next, and the shadow
            // map is then fitted to the new camera and light.
            UpdateCamera(dt);
            UpdateLight();
            UpdateShadowMap();

            // UpdateWorld moves bodies the physics thread also steps, so it takes the same lock.
            lock (lockPhysics)
                scenarioManager.UpdateWorld(dt);

            // Must stay after every press check in this frame; saving earlier would make the
            // previous state equal the current one and no fresh press would ever be seen.
            state.SaveGamePadState();
            base.Update(gameTime);
        }
        /// <summary>
        /// Steps the physics directly on the caller's thread by the given time, without taking
        /// lockPhysics.
        /// </summary>
        public void Advance(float timeStep)
        {
            physicSystem.Integrate(timeStep);
        }

        private void UpdatePhysics()
        {
            // Pins the physics loop to hardware thread 3 so it runs alongside the main loop.
            Thread.CurrentThread.SetProcessorAffinity(3);

            float dt = 1.0f / 60.0f;
            TimeSpan newTime;
            while (!shuttingDown)
            {
                newTime = TimeSpan.FromTicks(DateTime.Now.Ticks);
                // Step length comes from wall-clock time, not from XNA's GameTime. On the first
                // pass lastPhysicsTime is zero, so the gap equals the whole clock reading and the
                // 0.1 clamp below is what keeps that first step bounded.
                dt = (newTime - lastPhysicsTime).Ticks / 10000000f;
                if (dt > 0.1f)
                {
                    // With Sleep(1) between passes, steps are usually a few milliseconds; after a
                    // long stall the step is capped at 0.1 s.
                    dt = 0.1f; // never update slower than 10Hz
                }
                lastPhysicsTime = newTime;

                // While runPhysics is false the loop still advances lastPhysicsTime, so the first
                // step after a pause covers only the time since the previous pass.
                if (runPhysics)
                {
                    lock (lockPhysics)
                    {
                        // Forces are applied before the step and the ball is updated after it, all
                        // with the same slowed step: a 0.006 s gap at divisor 1.5 gives a 0.004 s
                        // step.
                        scenarioManager.UpdateForce(dt/ physicsSpeed);
                        physicSystem.Integrate(dt / physicsSpeed);
                        scenarioManager.UpdateBall(dt / physicsSpeed);
                    }
                }
                
                // Yields the core briefly so the loop does not spin and hold the lock back to
                // back.
                Thread.Sleep(1);
            }
        }

        public string Debug
        {
            // Forwards a text value to the frame-rate component.
            set { physStats.debug = value; }
        }
        /// <summary>
        /// Sets this frame's yaw in degrees; UpdateCamera turns it into a rotation about the world
        /// Y axis.
        /// </summary>
        public void CameraRotateY(float dx)
        {
            camera.rotation.Y = dx;
        }
        /// <summary>
        /// Sets this frame's pitch in degrees, but refuses to pitch further once viewDir.Y leaves
        /// the band between -0.75 and -0.35. Negative input is blocked above -0.35 and positive
        /// input below -0.75, so the view keeps looking down at the field. Zero input clears the
        /// pitch.
        /// </summary>
        public void CameraPitch(float dx)
        {
            if (dx < 0)
            {
                if (camera.viewDir.Y > -0.35)
                {
                    camera.rotation.X = 0;
                    return;
                }

            }
            else if (dx > 0)
            {
                if (camera.viewDir.Y < -0.75)
                {
                    camera.rotation.X = 0;
                    return;
                }
            }
            camera.rotation.X = dx;
        }
        /// <summary>
        /// Gives the camera a new goal; UpdateCamera eases toward it rather than jumping.
        /// </summary>
        public void CameraTarget(Vector3 target)
        {
            camera.futureTarget = target;
        }
        /// <summary>
        /// Turns depth testing, alpha test, alpha blending and wrap texture addressing back on, for
        /// 3D drawing that follows sprite drawing.
        /// </summary>
        public void RestoreRenderState()
        {
            graphics.GraphicsDevice.RenderState.DepthBufferEnable = true;
            graphics.GraphicsDevice.RenderState.AlphaTestEnable = true;
            graphics.GraphicsDevice.SamplerStates[0].AddressU = TextureAddressMode.Wrap;
            graphics.GraphicsDevice.SamplerStates[0].AddressV = TextureAddressMode.Wrap;
            graphics.GraphicsDevice.RenderState.AlphaBlendEnable = true;
        }
        protected override void Draw(GameTime gameTime)
        {
            // The shadow depth pass runs first, before the back buffer is cleared, so the scene
            // pass can sample the finished shadow map.
            if (shadowTechnique != ShadowTechnique.None)
            {
                shadowMap.Begin(GraphicsDevice);
                scenarioManager.DrawShadow();
                shadowMap.End();
            }

            GraphicsDevice.Clear(Color.Black);

            scenarioManager.Draw();
            if (state.Name == StateName.LOADING_1)
            {
                spriteBatch.Begin(SpriteBlendMode.AlphaBlend, SpriteSortMode.BackToFront, SaveStateMode.SaveState);
                // Alpha is min(255, fadeCnt) and fadeCnt falls by 2 per frame from 400. The splash
                // stays opaque for 73 frames, fades over about 127 more, and at zero the state
                // advances: about 200 drawn frames.
                byte fadeValue = (byte)Math.Min(255, fadeCnt);
                spriteBatch.Draw(fade, Vector2.Zero, null, new Color(Color.White, fadeValue), 0, Vector2.Zero, 1.0f, SpriteEffects.None, 0);
                spriteBatch.End();
                fadeCnt -= 2;
                if (fadeCnt <= 0)
                {
                    state.Next();
                    pushStart = DateTime.Now;
                    fadeCnt = 400;
                }
            }
            else if (state.Name == StateName.IA_THINKING)
            {
                // Full-size panel centred on screen with origin (320, 200); setting scale to 1
                // here also makes the next WAIT_INPUT_TO_PUSH panel shrink down from full size.
                panelScale = 1;
                spriteBatch.Begin(SpriteBlendMode.AlphaBlend, SpriteSortMode.Deferred, SaveStateMode.SaveState);
                spriteBatch.Draw(panel, new Vector2(640, 360), null, Color.White, 0, new Vector2(320, 200), panelScale, SpriteEffects.None, 0);
                // The IA is driven from Draw as well, once per drawn frame for as long as it
                // reports it is thinking.
                if (ia.Thinking)
                    ia.Think(1);

                // Step() sets both the dot count (0 to 4 dots) and the clock frame, so it has to
                // return 0..4 to index stepClock.
                int c = ia.Step();
                spriteBatch.DrawString(spriteFont3, "CPU IS THINKING" + ((c == 4) ? "...." : (
                    (c == 3) ? "..." : (
                    (c == 2) ? ".." : (
                    (c == 1) ? "." : ""
                    ))))
                    , new Vector2(400, 220), Color.White);

                spriteBatch.Draw(stepClock[c], new Vector2(400, 310), null, Color.White, 0, Vector2.Zero, panelScale, SpriteEffects.None, 0);
                spriteBatch.DrawString(spriteFont1, messages.message[nextMessage], new Vector2(530, 315), Color.White);
                spriteBatch.Draw(qoccerSmall, new Vector2(532, 450), null, Color.White, 0, Vector2.Zero, 1.0f, SpriteEffects.None, 0);
                spriteBatch.End();
            }
            else if (state.Name == StateName.WAIT_INPUT_TO_PUSH)
            {
                // Eases the panel toward the 0.46..0.54 band in 0.05 steps from either side: from
                // 1 it reaches 0.5 after ten frames, and from 0 it grows upward. The Y offset (1 -
                // scale) × 400 puts it at 560 at scale 0.5, the same height as the prompt.
                if (panelScale > 0.54f)
                    panelScale -= 0.05f;
                else if (panelScale < 0.46f)
                    panelScale += 0.05f;
                spriteBatch.Begin(SpriteBlendMode.AlphaBlend, SpriteSortMode.Deferred, SaveStateMode.SaveState);
                spriteBatch.Draw(panel, new Vector2(640, 360 + (1 - panelScale) * 400), null, Color.White, 0, new Vector2(320, 200), panelScale, SpriteEffects.None, 0);
                // The prompt appears only once the panel is within 0.1 of half size.
                if (Math.Abs(panelScale - 0.5f) < 0.1f)
                {
                    spriteBatch.Draw(pressAtopush, new Vector2(640, 560), null, Color.White, 0, new Vector2(160, 100), 1.0f, SpriteEffects.None, 0);
                }
                spriteBatch.End();
            }
            else if (state.Name == StateName.PLAYER_1_WINS || state.Name == StateName.PLAYER_2_WINS || state.Name == StateName.CPU_WINS)
            {
                if (panelScale < 0.5f)
                    panelScale += 0.05f;
                spriteBatch.Begin(SpriteBlendMode.AlphaBlend, SpriteSortMode.Deferred, SaveStateMode.SaveState);
                spriteBatch.Draw(panel, new Vector2(640, 360 + (1 - panelScale) * 400), null, Color.White, 0, new Vector2(320, 200), panelScale, SpriteEffects.None, 0);
                if (Math.Abs(panelScale - 0.5f) < 0.1f)
                {
                    if (state.Name == StateName.PLAYER_1_WINS)
                    {
                        spriteBatch.DrawString(spriteFont3, "PLAYER 1\n    WINS", new Vector2(535f, 500f), player1Color);
                    }
                    else if (state.Name == StateName.PLAYER_2_WINS)
                    {
                        spriteBatch.DrawString(spriteFont3, "PLAYER 2\n    WINS", new Vector2(535f, 500f), player2Color);
                    }
                    else
                    {
                        spriteBatch.DrawString(spriteFont3, " CPU\nWINS", new Vector2(578f, 500f), player2Color);
                    }
                }
                spriteBatch.End();
            }
            else
            {
                // Any other state hides the panel, so it animates in again the next time one of
                // these states starts.
                panelScale = 0;
            }
            if (state.Name == StateName.HELP)
            {
                spriteBatch.Begin(SpriteBlendMode.AlphaBlend, SpriteSortMode.Deferred, SaveStateMode.SaveState);
                spriteBatch.Draw(help, new Vector2(0, 0), null, Color.White, 0, Vector2.Zero, 1.0f, SpriteEffects.None, 0);
                spriteBatch.End();
            }
            else if (state.Name == StateName.HELP_2)
            {
                spriteBatch.Begin(SpriteBlendMode.AlphaBlend, SpriteSortMode.Deferred, SaveStateMode.SaveState);
                spriteBatch.Draw(help2, new Vector2(0, 0), null, Color.White, 0, Vector2.Zero, 1.0f, SpriteEffects.None, 0);
                spriteBatch.End();
            }
            else if (state.Name == StateName.REPLAY)
            {
                // Blinks the label: visible for 20 replay frames, hidden for the next 20.
                if (scenarioManager.ReplayIdx() % 40 < 20)
                {
                    spriteBatch.Begin(SpriteBlendMode.AlphaBlend, SpriteSortMode.Deferred, SaveStateMode.SaveState);
                    spriteBatch.DrawString(spriteFont3, "REPLAY", new Vector2(70f, 60f), Color.White);
                    spriteBatch.End();
                }
            }
            else if ((state.Name == StateName.SELECT_SURFACE || state.Name == StateName.SELECT_NUMBER) && (Guide.IsTrialMode || simTrial))
            {
                if (showBuyMessage)
                {
                    spriteBatch.Begin(SpriteBlendMode.AlphaBlend, SpriteSortMode.Deferred, SaveStateMode.SaveState);
                    // Each line is centred by subtracting half its measured width from x 640.
                    float length = spriteFont1.MeasureString("NOT AVAILABLE IN TRIAL MODE").X;
                    spriteBatch.DrawString(spriteFont1, "NOT AVAILABLE IN TRIAL MODE", new Vector2(640f - length / 2, 400f), Color.White);

                    if (CanPurchaseContent(state.GetPlayerIndex(1)))
                    {
                        length = spriteFont1.MeasureString("PRESS X TO UNLOCK").X;
                        spriteBatch.DrawString(spriteFont1, "PRESS X TO UNLOCK", new Vector2(640f - length / 2, 450f), Color.LightBlue);
                    }

                    spriteBatch.End();
                }
            }
            else if (state.Name >= StateName.PRESS_START)
            {
                spriteBatch.Begin(SpriteBlendMode.AlphaBlend, SpriteSortMode.Deferred, SaveStateMode.SaveState);
                spriteBatch.Draw(scoreboardTex, new Vector2(60f, 55f), null, Color.White, 0, Vector2.Zero, 1.0f, SpriteEffects.None, 0);
                spriteBatch.DrawString(spriteFont1, "PLAYER 1 ", new Vector2(70f, 60f), player1Color);
                spriteBatch.DrawString(spriteFont1, scoreboard.Get(0).ToString(), new Vector2(250f, 60f), Color.White);
                if (state.NumPlayers == 1)
                {
                    spriteBatch.DrawString(spriteFont1, "CPU ", new Vector2(70f, 100f), player2Color);
                }
                else
                {
                    spriteBatch.DrawString(spriteFont1, "PLAYER 2 ", new Vector2(70f, 100f), player2Color);
                }
                spriteBatch.DrawString(spriteFont1, scoreboard.Get(1).ToString(), new Vector2(250f, 100f), Color.White);
                if (state.Name == StateName.PLAYER_1_MOVES)
                {
                    // Timer shows seconds rounded up, so 4.2 shows 5, and turns red under 10. The
                    // number is right-aligned to end 5 pixels left of x 350.
                    int n = (int)Math.Ceiling(moveCnt);
                    spriteBatch.Draw(scoreboard2Tex, new Vector2(293f, 55f), null, Color.White, 0, Vector2.Zero, 1.0f, SpriteEffects.None, 0);
                    spriteBatch.DrawString(spriteFont1, n.ToString(), new Vector2(350f - spriteFont1.MeasureString(n.ToString()).X - 5f, 60f), (n < 10) ? Color.Red : Color.LightGray);
                    spriteBatch.Draw(pressA, new Vector2(350f, 63f), null, Color.White, 0, Vector2.Zero, 1.0f, SpriteEffects.None, 0);
                    spriteBatch.Draw(pressY, new Vector2(410f, 63f), null, new Color(Color.White, 150), 0, Vector2.Zero, 1.0f, SpriteEffects.None, 0);
                    // Names the active player for two seconds after the turn begins.
                    if ((DateTime.Now - pushStart).TotalSeconds < 2)
                    {
                        spriteBatch.DrawString(spriteFont3, "PLAYER 1", new Vector2(533f, 200f), new Color(player1Color, 160));
                    }
                }
                else if (state.Name == StateName.PLAYER_2_MOVES)
                {
                    int n = (int)Math.Ceiling(moveCnt);
                    spriteBatch.Draw(scoreboard2Tex, new Vector2(293f, 93f), null, Color.White, 0, Vector2.Zero, 1.0f, SpriteEffects.None, 0);
                    spriteBatch.DrawString(spriteFont1, n.ToString(), new Vector2(350f - spriteFont1.MeasureString(n.ToString()).X - 5f, 98f), (n < 10) ? Color.Red : Color.LightGray);
                    spriteBatch.Draw(pressA, new Vector2(350, 101), null, Color.White, 0, Vector2.Zero, 1.0f, SpriteEffects.None, 0);
                    spriteBatch.Draw(pressY, new Vector2(410, 101), null, new Color(Color.White, 170), 0, Vector2.Zero, 1.0f, SpriteEffects.None, 0);
                    if ((DateTime.Now - pushStart).TotalSeconds < 2)
                    {
                        spriteBatch.DrawString(spriteFont3, "PLAYER 2", new Vector2(533f, 200f), new Color(player2Color, 160));
                    }
                }
                spriteBatch.End();
            }
            base.Draw(gameTime);
        }

        /// <summary>
        /// Renders a model into the shadow depth map using its bone transforms.
        /// </summary>
        public void DrawShadow(ref Model model, ref Matrix world, ref Matrix[] boneTransforms)
        {
            shadowMap.Draw(ref model, ref world, ref boneTransforms);
        }
        /// <summary>
        /// Draws a model loaded through LoadModel with its saved per-mesh texture. Every parameter
        /// of the shared effect is set again for each mesh and committed before mesh.Draw, since
        /// all meshes share one effect instance.
        /// </summary>
        public void DrawModel(ref Model model, ref Matrix world, ref Matrix[] boneTransforms)
        {
            foreach (ModelMesh mesh in model.Meshes)
            {
                foreach (Effect effect in mesh.Effects)
                {
                    switch (shadowTechnique)
                    {
                        case ShadowTechnique.None:
                            effect.CurrentTechnique = effect.Techniques["Lambert"];
                            break;
                        case ShadowTechnique.ShadowMapping:
                            effect.CurrentTechnique = effect.Techniques["LambertWithShadows"];
                            break;
                        case ShadowTechnique.ShadowMappingWith2x2PercentageCloserFiltering:
                            effect.CurrentTechnique = effect.Techniques["LambertWithShadows2x2PCF"];
                            // texelSize is only needed by the filtered techniques, which average
                            // neighbouring shadow-map samples.
                            effect.Parameters["texelSize"].SetValue(shadowMap.TexelSize);
                            break;
                        case ShadowTechnique.ShadowMappingWith3x3PercentageCloserFiltering:
                            effect.CurrentTechnique = effect.Techniques["LambertWithShadows3x3PCF"];
                            effect.Parameters["texelSize"].SetValue(shadowMap.TexelSize);
                            break;
                    }

                    effect.Parameters["lightViewProjection"].SetValue(shadowMap.LightViewProjectionMatrix);
                    effect.Parameters["textureScaleBias"].SetValue(shadowMap.TextureScaleBiasMatrix);
                    effect.Parameters["depthBias"].SetValue(shadowMap.DepthBias);
                    effect.Parameters["shadowMap"].SetValue(shadowMap.ShadowMapTexture);
                    // World matrix is the mesh's bone transform followed by the model's world
                    // matrix.
                    effect.Parameters["world"].SetValue(boneTransforms[mesh.ParentBone.Index] * world);
                    effect.Parameters["view"].SetValue(camera.viewMatrix);
                    effect.Parameters["projection"].SetValue(camera.projectionMatrix);
                    effect.Parameters["lightDir"].SetValue(light.direction);
                    effect.Parameters["lightColor"].SetValue(light.color);
                    effect.Parameters["materialAmbient"].SetValue(material.ambient);
                    effect.Parameters["materialDiffuse"].SetValue(material.diffuse);
                    // Throws if the mesh was not loaded through LoadModel, since only LoadModel
                    // adds its key to the dictionary.
                    effect.Parameters["colorMap"].SetValue(modelTextures[mesh.GetHashCode()]);

                    effect.CommitChanges();
                }
                mesh.Draw();
            }
        }
        /// <summary>
        /// Same per-mesh setup as the first DrawModel overload, but the colour map comes from the
        /// caller instead of modelTextures, so it works for any model using the Lambert effect.
        /// </summary>
        public void DrawModel(ref Model model, ref Matrix world, ref Matrix[] boneTransforms, ref Texture texture)
        {
            foreach (ModelMesh mesh in model.Meshes)
            {
                foreach (Effect effect in mesh.Effects)
                {
                    switch (shadowTechnique)
                    {
                        case ShadowTechnique.None:
                            effect.CurrentTechnique = effect.Techniques["Lambert"];
                            break;
                        case ShadowTechnique.ShadowMapping:
                            effect.CurrentTechnique = effect.Techniques["LambertWithShadows"];
                            break;
                        case ShadowTechnique.ShadowMappingWith2x2PercentageCloserFiltering:
                            effect.CurrentTechnique = effect.Techniques["LambertWithShadows2x2PCF"];
                            effect.Parameters["texelSize"].SetValue(shadowMap.TexelSize);
                            break;
                        case ShadowTechnique.ShadowMappingWith3x3PercentageCloserFiltering:
                            effect.CurrentTechnique = effect.Techniques["LambertWithShadows3x3PCF"];
                            effect.Parameters["texelSize"].SetValue(shadowMap.TexelSize);
                            break;
                    }

                    effect.Parameters["lightViewProjection"].SetValue(shadowMap.LightViewProjectionMatrix);
                    effect.Parameters["textureScaleBias"].SetValue(shadowMap.TextureScaleBiasMatrix);
                    effect.Parameters["depthBias"].SetValue(shadowMap.DepthBias);
                    effect.Parameters["shadowMap"].SetValue(shadowMap.ShadowMapTexture);
                    effect.Parameters["world"].SetValue(boneTransforms[mesh.ParentBone.Index] * world);
                    effect.Parameters["view"].SetValue(camera.viewMatrix);
                    effect.Parameters["projection"].SetValue(camera.projectionMatrix);
                    effect.Parameters["lightDir"].SetValue(light.direction);
                    effect.Parameters["lightColor"].SetValue(light.color);
                    effect.Parameters["materialAmbient"].SetValue(material.ambient);
                    effect.Parameters["materialDiffuse"].SetValue(material.diffuse);
                    effect.Parameters["colorMap"].SetValue(texture);

                    effect.CommitChanges();
                }
                mesh.Draw();
            }
        }
        /// <summary>
        /// Draws the shadow map as a 256x256 square at (100, 100) with blending off, for looking at
        /// its contents.
        /// </summary>
        private void DrawShadowMap()
        {
            Rectangle r = new Rectangle();
            r.X = 100;
            r.Y = 100;
            r.Width = 256;
            r.Height = 256;

            spriteBatch.Begin(SpriteBlendMode.None, SpriteSortMode.Immediate, SaveStateMode.SaveState);
            spriteBatch.Draw(shadowMap.ShadowMapTexture, r, Color.White);
            spriteBatch.End();
        }
        /// <summary>
        /// Applies this frame's yaw before the orientation and its pitch after it, rebuilds the
        /// view matrix and eases the target toward futureTarget. The camera sits offset units from
        /// the target along the orientation's forward axis. Each call also sets viewDir and the
        /// projection that CameraPitch, the auto-turn and UpdateShadowMap read.
        /// </summary>
        private void UpdateCamera(float dt)
        {
            Quaternion qy = Quaternion.Identity;
            Quaternion qx = Quaternion.Identity;

            float angleY = MathHelper.ToRadians(camera.rotation.Y);
            float angleX = MathHelper.ToRadians(camera.rotation.X);

            if (angleY != 0)
            {
                qy = Quaternion.CreateFromAxisAngle(Vector3.UnitY, angleY);
                Quaternion.Concatenate(ref qy, ref camera.orientation, out camera.orientation);
            }
            if (angleX != 0)
            {
                qx = Quaternion.CreateFromAxisAngle(Vector3.UnitX, angleX);
                Quaternion.Concatenate(ref camera.orientation, ref qx, out camera.orientation);
            }

            Matrix.CreateFromQuaternion(ref camera.orientation, out camera.viewMatrix);

            // Columns of the rotation matrix give the camera's side, up and back axes, used to
            // build the translation part of the view matrix.
            Vector3 s = new Vector3(camera.viewMatrix.M11, camera.viewMatrix.M21, camera.viewMatrix.M31);
            Vector3 u = new Vector3(camera.viewMatrix.M12, camera.viewMatrix.M22, camera.viewMatrix.M32);
            Vector3 f = new Vector3(camera.viewMatrix.M13, camera.viewMatrix.M23, camera.viewMatrix.M33);
            // Smoothing divisor is 32 / (dt × 60): at dt 0.0111 it is 48, so the target moves 1/48
            // of the gap per frame; the largest clamped dt of 0.0222 gives 24. Easing stops once
            // the gap is under 0.1.
            float speed = 32f;
            if (dt > 0)
                speed = 32 / (dt*60);
            if ((camera.target - camera.futureTarget).Length() > 0.100f)
            {
                camera.target.X = (camera.futureTarget.X + camera.target.X * (speed - 1)) / speed;
                camera.target.Y = (camera.futureTarget.Y + camera.target.Y * (speed - 1)) / speed;
                camera.target.Z = (camera.futureTarget.Z + camera.target.Z * (speed - 1)) / speed;
            }
            camera.position = camera.target + f * camera.offset;
            camera.viewMatrix.M41 = -Vector3.Dot(s, camera.position);
            camera.viewMatrix.M42 = -Vector3.Dot(u, camera.position);
            camera.viewMatrix.M43 = -Vector3.Dot(f, camera.position);

            // viewDir points from the camera toward the target.
            Vector3.Negate(ref f, out camera.viewDir);

            // Aspect is fixed at 16/9 to match the 1280x720 back buffer set in Initialize.
            camera.projectionMatrix = Matrix.CreatePerspectiveFieldOfView(camera.fovy, 16f / 9f, camera.znear, camera.zfar);
        }
        /// <summary>
        /// Turns the light direction by light.rotation degrees each frame and keeps the result, so
        /// any non-zero rotation keeps spinning the light. With the zero rotation set in
        /// LoadDelayed the direction only gets normalised again.
        /// </summary>
        private void UpdateLight()
        {
            Quaternion qy = Quaternion.Identity;
            Quaternion qx = Quaternion.Identity;
            Quaternion q = Quaternion.Identity;

            float angleY = MathHelper.ToRadians(light.rotation.Y);
            float angleX = MathHelper.ToRadians(light.rotation.X);

            if (angleY != 0)
            {
                qy = Quaternion.CreateFromAxisAngle(Vector3.UnitY, angleY);
                Quaternion.Concatenate(ref qy, ref q, out q);
            }
            if (angleX != 0)
            {
                qx = Quaternion.CreateFromAxisAngle(Vector3.UnitX, angleX);
                Quaternion.Concatenate(ref q, ref qx, out q);
            }

            light.direction = Vector3.Transform(light.direction, q);
            light.direction.Normalize();
        }
        /// <summary>
        /// Fits the shadow map to the light and to this frame's camera view-projection, so it must
        /// run after UpdateCamera.
        /// </summary>
        private void UpdateShadowMap()
        {
            Matrix cameraViewProjection = camera.viewMatrix * camera.projectionMatrix;

            shadowMap.Update(light.direction, cameraViewProjection);
        }
        private void LoadMessages()
        {
            // Load messages from xml file
            string path = Path.Combine(StorageContainer.TitleLocation, "Content", "messages.xml");
            if (!File.Exists(path))
            {
                return;
            }
            FileStream stream = File.Open(path, FileMode.Open, FileAccess.Read);
            XmlSerializer serializer = new XmlSerializer(typeof(MessageFile));
            messages = (MessageFile)serializer.Deserialize(stream);
            stream.Close();

        }

        /// <summary>
        /// False when no profile is signed in on that pad, otherwise the profile's purchase
        /// privilege.
        /// </summary>
        public bool CanPurchaseContent(PlayerIndex player)
        {
            SignedInGamer gamer = Gamer.SignedInGamers[player];
            return gamer != null && gamer.Privileges.AllowPurchaseContent;
        }
    }
}
