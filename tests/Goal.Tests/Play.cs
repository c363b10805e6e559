using System;
using System.Collections.Generic;
using System.Reflection;
using System.Threading;
using JigLibX.Physics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Goal.Tests
{
    /// <summary>Drives a Game as Program does, one frame at a time, with pads set by the test.</summary>
    static class Play
    {
        public static Game Start()
        {
            Guide.IsTrialMode = true;
            for (int i = 0; i < 4; i++)
                GamePad.SetState((PlayerIndex)i, new GamePadState());
            Game game = new Game();
            game.RunOneFrame();
            return game;
        }

        public static IReadOnlyList<string> Frame { get { return Renderer.LastFrame; } }

        public static T Get<T>(object o, string field)
        {
            return (T)o.GetType().GetField(field, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(o);
        }

        public static void Set(object o, string field, object value)
        {
            o.GetType().GetField(field, BindingFlags.NonPublic | BindingFlags.Instance).SetValue(o, value);
        }

        public static State State(Game game) { return Get<State>(game, "state"); }
        public static ScenarioManager Scenario(Game game) { return Get<ScenarioManager>(game, "scenarioManager"); }
        public static ObjectStruct[] Objects(Game game) { return Get<ObjectStruct[]>(Scenario(game), "objects"); }

        /// <summary>Holds the input on the pad for the given frames, then releases it for one;
        /// answers what these frames drew and played.</summary>
        public static List<string> Hold(Game game, PlayerIndex pad, GamePadState input, int frames = 1)
        {
            List<string> seen = new List<string>();
            GamePad.SetState(pad, input);
            for (int i = 0; i < frames; i++)
            {
                game.RunOneFrame();
                seen.AddRange(Frame);
            }
            GamePad.SetState(pad, new GamePadState());
            game.RunOneFrame();
            seen.AddRange(Frame);
            return seen;
        }

        public static List<string> Press(Game game, params Buttons[] buttons) { return Hold(game, PlayerIndex.One, Pad(buttons)); }
        public static List<string> Press2(Game game, params Buttons[] buttons) { return Hold(game, PlayerIndex.Two, Pad(buttons)); }
        public static List<string> Stick(Game game, float x, float y = 0, int frames = 1) { return Hold(game, PlayerIndex.One, new GamePadState(new Vector2(x, y), Vector2.Zero, 0, 0), frames); }

        public static GamePadState Pad(params Buttons[] buttons) { return new GamePadState(Vector2.Zero, Vector2.Zero, 0, 0, buttons); }

        /// <summary>Title to the mode menu: a held Start leaves LOADING_2 and PRESS_START.</summary>
        public static Game Menu()
        {
            Game game = Start();
            Hold(game, PlayerIndex.One, Pad(Buttons.Start), 2);
            return game;
        }

        /// <summary>Mode, grass, 3ON3 and player 1's kit: the first aiming turn.</summary>
        public static Game Match(int mode = 0)
        {
            Game game = Menu();
            for (int i = 0; i < mode; i++)
                Stick(game, 1);
            Press(game, Buttons.A);
            Press(game, Buttons.A);
            Press(game, Buttons.A);
            Press(game, Buttons.A);
            if (mode == 1)
            {
                Hold(game, PlayerIndex.Two, Pad(Buttons.Start));
                Press2(game, Buttons.A);
            }
            return game;
        }

        /// <summary>Frames until the condition holds, or the time runs out. Unless a rule of the game
        /// sets it, the bound only catches a hang: the CPU's search and frames under load take what
        /// the machine's speed makes them.</summary>
        public static List<string> Until(Game game, Func<bool> done, double seconds = 60)
        {
            List<string> seen = new List<string>();
            DateTime end = DateTime.Now.AddSeconds(seconds);
            while (!done() && DateTime.Now < end)
            {
                game.RunOneFrame();
                seen.AddRange(Frame);
                Thread.Sleep(5);
            }
            Assert.True(done());
            return seen;
        }

        public static List<string> Until(Game game, StateName name)
        {
            return Until(game, () => State(game).Name == name);
        }

        /// <summary>A held A after the 1 s wait pushes; the push then runs until it is judged.</summary>
        public static List<string> Push(Game game)
        {
            Set(game, "pushStart", DateTime.Now.AddSeconds(-2));
            List<string> seen = Hold(game, PlayerIndex.One, Pad(Buttons.A));
            seen.AddRange(Until(game, () => State(game).Name != StateName.PUSHING, 14));
            return seen;
        }

        /// <summary>From the CPU's turn: the ball shot into the -Z goal during the push, which
        /// then plays its replay.</summary>
        public static List<string> ScoreGoal(Game game)
        {
            Press(game, Buttons.A);
            Until(game, StateName.WAIT_INPUT_TO_PUSH);
            Body ball = Objects(game)[1].body;
            ball.MoveTo(new Vector3(0, 1.5f, -17f), Matrix.Identity);
            ball.Velocity = new Vector3(0, 0, -30f);
            List<string> seen = Push(game);
            seen.AddRange(Until(game, StateName.REPLAY));
            return seen;
        }
    }
}
