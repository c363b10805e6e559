/*
 * Start, Menu and Match open a game at the title, the mode menu or player 1's aiming turn, as each
 * test's first checks expect, and the using block disposes it. Input goes in through Press, Stick,
 * Hold and Push. Checks read State(game).Name, members fetched by name with Get or changed with
 * Set, and the names in Frame or in the lists those helpers return, which mix textures, strings
 * and sounds such as Sound/swosh. The stub Renderer records only drawing to the screen, so a pass
 * into a render target adds nothing to Frame.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using JigLibX.Physics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using Xunit;
using static Goal.Tests.Play;

namespace Goal.Tests
{
    /// <summary>One test for each job of the game, through the game as Program joins it.</summary>
    public class JobTests
    {
        [Fact]
        public void TitleThenStartOnAnyPadOpensTheModeMenu()
        {
            using (Game game = Start())
            {
                Assert.Subset(Frame.ToHashSet(), new[] { "field", "ball", "soccer_player", "text_pressstart", "text_createdby" }.ToHashSet());
                // Scoring for side 1 while still at the title makes the later Get(1) of 0 show
                // that reaching the mode menu clears the scoreboard.
                Get<Scoreboard>(game, "scoreboard").Score(1);

                // Pad Three instead of One shows that any pad may start and that the pad used is
                // the one GetPlayerIndex(1) then reports.
                Hold(game, PlayerIndex.Three, Pad(Buttons.Start), 2);

                Assert.Equal(StateName.SELECT_MODE, State(game).Name);
                Assert.Equal(PlayerIndex.Three, State(game).GetPlayerIndex(1));
                Assert.Equal(0, Get<Scoreboard>(game, "scoreboard").Get(1));
                Assert.Subset(Frame.ToHashSet(), new[] { "text_vscpu", "text_2players", "text_exit" }.ToHashSet());
            }
        }

        [Fact]
        public async Task ModeMenuMovesWithASwoshAndExitAsksFirst()
        {
            using (Game game = Menu())
            {
                // The stick step and the d-pad step each play the swosh and together reach the
                // exit entry, so the third step has nowhere to go and must stay silent.
                Assert.Contains("Sound/swosh", Stick(game, 1));
                Assert.Contains("Sound/swosh", Hold(game, PlayerIndex.One, Pad(Buttons.DPadRight)));
                Assert.DoesNotContain("Sound/swosh", Stick(game, 1));
                Press(game, Buttons.A);
                Assert.Equal(StateName.EXITQUESTION, State(game).Name);
                Assert.Subset(Frame.ToHashSet(), new[] { "text_sure", "text_yes", "text_no" }.ToHashSet());

                // One step moves the exit question off its first answer, so A goes back to the
                // menu; B there returns to the title.
                Stick(game, 1);
                Press(game, Buttons.A);
                Assert.Equal(StateName.SELECT_MODE, State(game).Name);
                Press(game, Buttons.B);
                Assert.Equal(StateName.PRESS_START, State(game).Name);

                Hold(game, PlayerIndex.One, Pad(Buttons.Start));
                Stick(game, 1);
                Stick(game, 1);
                Press(game, Buttons.A);
                // SetState keeps A held on every frame Run reads, so with no step YES is taken;
                // racing a 5-second delay keeps a loop that never ends from hanging the test.
                GamePad.SetState(PlayerIndex.One, Pad(Buttons.A));
                Task run = Task.Run(game.Run);
                Assert.True(await Task.WhenAny(run, Task.Delay(5000)) == run, "YES ends the game loop");
                Assert.Equal(StateName.EXIT, State(game).Name);
            }
        }

        [Fact]
        public void IceIsRefusedInTrialModeAndSetsTheSlipperyFieldOtherwise()
        {
            using (Game game = Menu())
            {
                // The first A picks a mode; one step down in the surface menu lands on the ice
                // option, which is shown as refused in trial mode without the unlock hint.
                Press(game, Buttons.A);
                Stick(game, 1);
                Assert.Contains("NOT AVAILABLE IN TRIAL MODE", Frame);
                Assert.DoesNotContain("PRESS X TO UNLOCK", Frame);
                Assert.Contains("Sound/negativebeep", Press(game, Buttons.A));
                Press(game, Buttons.X);
                Assert.Equal(StateName.SELECT_SURFACE, State(game).Name);
                Press(game, Buttons.B);
                Assert.Equal(StateName.SELECT_MODE, State(game).Name);

                // With Guide.IsTrialMode off, the same A, step, A path must accept ice, reach
                // SELECT_NUMBER and draw the ice field with fences instead of grass.
                Guide.IsTrialMode = false;
                Press(game, Buttons.A);
                Stick(game, 1);
                Press(game, Buttons.A);
                Assert.Equal(StateName.SELECT_NUMBER, State(game).Name);
                Assert.True(Scenario(game).OnIce());
                Assert.Contains("ice_field", Frame);
                Assert.Contains("fences", Frame);
                Assert.DoesNotContain("grass_field", Frame);
            }
        }

        [Fact]
        public void SmallerTeamsAreRefusedInTrialModeAndParkPlayersOtherwise()
        {
            using (Game game = Menu())
            {
                // Two presses of A take the first mode and surface; the first step down in the
                // number menu is refused in trial mode, and A leaves the state where it is.
                Press(game, Buttons.A);
                Press(game, Buttons.A);
                Stick(game, 1);
                Assert.Contains("NOT AVAILABLE IN TRIAL MODE", Frame);
                Assert.Contains("Sound/negativebeep", Press(game, Buttons.A));
                Assert.Equal(StateName.SELECT_NUMBER, State(game).Name);

                Guide.IsTrialMode = false;
                // With trial mode off, one more step picks an option that fixes bodies 2, 3, 5 and
                // 6 in place at a height of 50 while body 4 stays free.
                Stick(game, 1);
                Press(game, Buttons.A);
                Assert.Equal(StateName.PLAYER_1_SELECT_TEAM, State(game).Name);
                foreach (int parked in new[] { 2, 3, 5, 6 })
                {
                    Assert.True(Objects(game)[parked].body.Immovable);
                    Assert.Equal(50f, Objects(game)[parked].body.Position.Y);
                }
                Assert.False(Objects(game)[4].body.Immovable);
            }
        }

        [Fact]
        public void KitsCycleAndConfirmForOneAndTwoPlayers()
        {
            using (Game game = Menu())
            {
                Press(game, Buttons.A);
                Press(game, Buttons.A);
                Press(game, Buttons.A);
                // The array is taken before the stick moves and read again after, so these checks
                // pass only if Objects hands back the live array the game changes.
                ObjectStruct[] objects = Objects(game);
                int kit = objects[2].style;
                // The step changes the kit of bodies 2 and 4 together, to one that differs from
                // body 5's.
                Stick(game, 1);
                Assert.NotEqual(kit, objects[2].style);
                Assert.NotEqual(objects[5].style, objects[2].style);
                Assert.Equal(objects[2].style, objects[4].style);
                Assert.Contains("Sound/pitido_inicial", Press(game, Buttons.A));
                Assert.Equal(StateName.PLAYER_1_MOVES, State(game).Name);
            }
            using (Game game = Menu())
            {
                // Here the step picks the second mode; four presses of A later the game waits for
                // Start from a second pad, ignoring pad One's and answering pad Two's.
                Stick(game, 1);
                Press(game, Buttons.A);
                Press(game, Buttons.A);
                Press(game, Buttons.A);
                Press(game, Buttons.A);
                Assert.Equal(StateName.PLAYER_2_PRESS_START, State(game).Name);
                Hold(game, PlayerIndex.One, Pad(Buttons.Start));
                Assert.Equal(StateName.PLAYER_2_PRESS_START, State(game).Name);
                Hold(game, PlayerIndex.Two, Pad(Buttons.Start));
                Assert.Equal(StateName.PLAYER_2_SELECT_TEAM, State(game).Name);
                int kit = Objects(game)[5].style;
                // DPadLeft on pad Two changes body 5's kit, and A through Press2 starts player 1's
                // turn.
                Hold(game, PlayerIndex.Two, new GamePadState(Vector2.Zero, Vector2.Zero, 0, 0, Buttons.DPadLeft));
                Assert.NotEqual(kit, Objects(game)[5].style);
                Press2(game, Buttons.A);
                Assert.Equal(StateName.PLAYER_1_MOVES, State(game).Name);
            }
        }

        [Fact]
        public void AimingTurnCountsDownAndTheStickShouldersAndTriggersAim()
        {
            using (Game game = Match())
            {
                Assert.Subset(Frame.ToHashSet(), new[] { "30", "PLAYER 1", "pressA", "pressY" }.ToHashSet());
                ObjectStruct[] objects = Objects(game);
                // Ten stick steps must bring arrow 10's ax to 10 × 0.84 / 50 = 0.168, checked to
                // three places.
                Stick(game, 0, 1, 10);
                Assert.Equal(10 * 0.84f / 50, objects[10].ax, 3);
                Stick(game, 1, 0, 10);
                Assert.Equal(objects[10].ay, Objects(game)[10].ay);
                Assert.NotEqual(MathHelper.Pi, objects[10].ay, 2);
                // RightShoulder puts the current arrow on object 8's position; after LeftShoulder,
                // ten frames of full right trigger must leave arrow 10's strength at 1.2.
                Press(game, Buttons.RightShoulder);
                Assert.Equal(objects[8].position, Scenario(game).CurrentArrowPosition);
                Press(game, Buttons.LeftShoulder);
                Hold(game, PlayerIndex.One, new GamePadState(Vector2.Zero, Vector2.Zero, 0, 1), 10);
                Assert.Equal(1.2f, objects[10].strength, 3);

                // A countdown set just above 5 must play a ping by the time it drops below 4.9;
                // set to 0.01, it runs out and the turn moves to IA_THINKING.
                Set(game, "moveCnt", 5.05);
                Assert.Contains("Sound/ping", Until(game, () => Get<double>(game, "moveCnt") < 4.9, 2));
                Set(game, "moveCnt", 0.01);
                Until(game, StateName.IA_THINKING);
            }
        }

        [Fact]
        public void CpuThinksOverSeveralFramesAndRestoresTheField()
        {
            using (Game game = Match())
            {
                ScenarioManager sm = Scenario(game);
                Vector3[] before = Enumerable.Range(0, 6).Select(sm.PlayerPosition).Append(sm.BallPosition).ToArray();
                float[] strengths = Enumerable.Range(8, 6).Select(i => Objects(game)[i].strength).ToArray();
                Press(game, Buttons.A);
                Assert.Equal(StateName.IA_THINKING, State(game).Name);
                Assert.Equal(strengths, Enumerable.Range(8, 6).Select(i => Objects(game)[i].strength));
                string[] tips = Get<MessageFile>(game, "messages").message;
                Assert.Contains(Frame, tips.Contains);
                Assert.Contains(Frame, n => n.StartsWith("CPU IS THINKING"));
                Assert.Contains("step0", Frame);

                // Once the push prompt is reached, the frames seen must include the four-dot
                // thinking text and step4, every player and the ball must be within 0.01 of where
                // they began, and arrows 11 to 13 must hold strengths from 1 to 2.
                var seen = Until(game, StateName.WAIT_INPUT_TO_PUSH);
                Assert.Contains("CPU IS THINKING....", seen);
                Assert.Contains("step4", seen);
                Vector3[] after = Enumerable.Range(0, 6).Select(sm.PlayerPosition).Append(sm.BallPosition).ToArray();
                for (int i = 0; i < after.Length; i++)
                    Assert.True((after[i] - before[i]).Length() < 0.01f, "body " + i);
                for (int i = 11; i < 14; i++)
                    Assert.InRange(Objects(game)[i].strength, 1f, 2f);
            }
        }

        [Fact]
        public void TwoPlayersAimInTurnBeforeOneSharedPushAndTakeTurnsToStart()
        {
            // Player 1's A passes the turn to player 2 with the arrow on object 13; player 2's A
            // brings the push prompt, and after the push player 2 aims first.
            using (Game game = Match(1))
            {
                Press(game, Buttons.A);
                Assert.Equal(StateName.PLAYER_2_MOVES, State(game).Name);
                Assert.Equal(Objects(game)[13].position, Scenario(game).CurrentArrowPosition);
                Press2(game, Buttons.A);
                Assert.Equal(StateName.WAIT_INPUT_TO_PUSH, State(game).Name);
                Push(game);
                Until(game, () => State(game).Name != StateName.PUSH_EFFECT);
                Assert.Equal(StateName.PLAYER_2_MOVES, State(game).Name);
            }
        }

        [Fact]
        public void PushMovesEveryPlayerAlongItsArrowUntilNothingMoves()
        {
            using (Game game = Match())
            {
                // Push is expected to block while the bodies move: more than 2 seconds must pass,
                // and it must end with nothing moving unless over 10 seconds went by; each of the
                // six players must end somewhere new.
                Press(game, Buttons.A);
                Until(game, StateName.WAIT_INPUT_TO_PUSH);
                Until(game, () => Frame.Contains("pressAtopush"));
                ScenarioManager sm = Scenario(game);
                Vector3[] before = Enumerable.Range(0, 6).Select(sm.PlayerPosition).ToArray();
                DateTime start = DateTime.Now;

                Push(game);

                Assert.True(DateTime.Now - start > TimeSpan.FromSeconds(2));
                Assert.True(sm.NoMovement() || DateTime.Now - start > TimeSpan.FromSeconds(10));
                for (int i = 0; i < 6; i++)
                    Assert.NotEqual(before[i], sm.PlayerPosition(i));
            }
        }

        [Fact]
        public void GoalShowsItsReplayThenCreditsTheScorerAndRestartsFromTheCentre()
        {
            using (Game game = Match())
            {
                // ScoreGoal returns what was seen on the way, which must hold the goal text and
                // the whistle, with REPLAY still on screen after.
                var seen = ScoreGoal(game);
                Assert.Contains("text_goal", seen);
                Assert.Contains("Sound/whistle", seen);
                Assert.Contains("REPLAY", Frame);

                // A ends the replay; back at player 1's turn, side 0 holds the goal, text_1 is
                // drawn and the ball is back at (0, 1.5, 0).
                Press(game, Buttons.A);
                Until(game, StateName.PLAYER_1_MOVES);
                Scoreboard score = Get<Scoreboard>(game, "scoreboard");
                Assert.Equal(1, score.Get(0));
                Assert.Equal(0, score.Get(1));
                Assert.Contains("text_1", Frame);
                Assert.Equal(new Vector3(0, 1.5f, 0), Scenario(game).BallPosition);
            }
        }

        [Fact]
        public void SecondGoalWinsThenATakesTheGameBackToTheTitle()
        {
            using (Game game = Match())
            {
                // Side 0 starts on one goal, so the goal ScoreGoal adds is its second and wins.
                Get<Scoreboard>(game, "scoreboard").Score(0);
                ScoreGoal(game);
                var seen = Press(game, Buttons.A);
                seen.AddRange(Until(game, () => Frame.Contains("PLAYER 1\n    WINS")));
                Assert.Equal(StateName.PLAYER_1_WINS, State(game).Name);
                Assert.Contains("Sound/pitido_final", seen);
                Assert.Contains("cup", Frame);
                Body cup = Objects(game)[57].body;
                Until(game, () => cup.Position.Y < 59f);

                // An A straight away leaves the win screen up; moving pushStart 5 seconds into the
                // past lets the next A reach LOADING_2 with the title prompt.
                Press(game, Buttons.A);
                Assert.Equal(StateName.PLAYER_1_WINS, State(game).Name);
                Set(game, "pushStart", DateTime.Now.AddSeconds(-5));
                Press(game, Buttons.A);
                Assert.Equal(StateName.LOADING_2, State(game).Name);
                Assert.Contains("text_pressstart", Frame);
            }
        }

        [Fact]
        public void PauseContinuesTheTurnOrRestartsAtTheTitle()
        {
            using (Game game = Match())
            {
                // A on the pause menu's first entry resumes the turn, while a step down and A
                // restart at the title.
                Press(game, Buttons.Start);
                Assert.Equal(StateName.PAUSE, State(game).Name);
                Assert.Subset(Frame.ToHashSet(), new[] { "text_continue", "text_exit" }.ToHashSet());
                Press(game, Buttons.A);
                Assert.Equal(StateName.PLAYER_1_MOVES, State(game).Name);

                Press(game, Buttons.Start);
                Stick(game, 1);
                Press(game, Buttons.A);
                Assert.Equal(StateName.LOADING_2, State(game).Name);
                Assert.Contains("text_pressstart", Frame);
            }
        }

        [Fact]
        public void HelpShowsTwoPagesAndReturnsToTheTurn()
        {
            using (Game game = Match())
            {
                // Y opens one help page and Y again the second; B from there goes straight back to
                // player 1's turn.
                Press(game, Buttons.Y);
                Assert.Contains("help", Frame);
                Press(game, Buttons.Y);
                Assert.Contains("help2", Frame);
                Press(game, Buttons.B);
                Assert.Equal(StateName.PLAYER_1_MOVES, State(game).Name);
            }
        }

        [Fact]
        public void MusicLoopsFromTheStartAndKicksAndPostsAreHeard()
        {
            using (Game game = Start())
            {
                Assert.Contains("qoccer3", Frame);
                Assert.True(MediaPlayer.IsRepeating);

                ObjectStruct[] objects = Objects(game);
                // The ball is placed at z = 3 and body 4 sent along -z at 20 units a second; 30
                // physics steps of 1/60 s advance half a second without drawing, and the next
                // frame must hold a kick sound.
                objects[1].body.MoveTo(new Vector3(0, 1.5f, 3f), Matrix.Identity);
                objects[4].body.Velocity = new Vector3(0, 0, -20f);
                for (int i = 0; i < 30; i++)
                    game.Advance(1 / 60f);
                game.RunOneFrame();
                Assert.Contains(Frame, n => new[] { "Sound/stomp01", "Sound/stomp02", "Sound/knee01", "Sound/kick01", "Sound/kick02" }.Contains(n));

                // After a 600 ms wait the ball starts at (14, 1.5, 10) moving 30 units a second
                // along x, and the next half second must bring palo1.
                Thread.Sleep(600);
                objects[1].body.MoveTo(new Vector3(14f, 1.5f, 10f), Matrix.Identity);
                objects[1].body.Velocity = new Vector3(30f, 0, 0);
                for (int i = 0; i < 30; i++)
                    game.Advance(1 / 60f);
                game.RunOneFrame();
                Assert.Contains("Sound/palo1", Frame);
            }
        }

        [Fact]
        public void FrameRateCounterCountsFramesEachSecondAndTheRightStickClearsPeakTimers()
        {
            using (Game game = Start())
            {
                // Frames run 25 ms apart until frameRate turns non-zero; it must equal the frames
                // run in the loop, frames - 1, and minFrameRate the same capped at 60: if it first
                // reports after 41 passes, frames is 42 and both must be 41.
                FrameRateCounter counter = game.Components.OfType<FrameRateCounter>().Single();
                int frames = 1;
                while (Get<int>(counter, "frameRate") == 0)
                {
                    Thread.Sleep(25);
                    game.RunOneFrame();
                    frames++;
                }
                Assert.Equal(frames - 1, Get<int>(counter, "frameRate"));
                Assert.Equal(Math.Min(60, frames - 1), Get<int>(counter, "minFrameRate"));

                // A 30 ms span must record a peak of 30 to 999 ms and a 1050 ms span at least
                // 1050; after a RightStick press timer 3's peak must read 0.
                counter.StartTimer(3);
                Thread.Sleep(30);
                counter.EndTimer(3);
                Assert.InRange(Get<float[]>(counter, "maxTimer")[3], 30f, 999f);
                counter.StartTimer(4);
                Thread.Sleep(1050);
                counter.EndTimer(4);
                Assert.True(Get<float[]>(counter, "maxTimer")[4] >= 1050f);
                Press(game, Buttons.RightStick);
                Assert.Equal(0f, Get<float[]>(counter, "maxTimer")[3]);
            }
        }

        [Fact]
        public void EachFrameDrawsTheShadowPassThenTheSceneWithTheLambertEffect()
        {
            using (Game game = Start())
            {
                Effect lambert = Get<Material>(game, "material").effect;
                ShadowMap shadowMap = Get<ShadowMap>(game, "shadowMap");
                Assert.Equal("LambertWithShadows3x3PCF", lambert.CurrentTechnique.Name);
                Assert.Equal(shadowMap.LightViewProjectionMatrix, lambert.Parameters["lightViewProjection"].Value);
                Assert.Same(shadowMap.ShadowMapTexture, lambert.Parameters["shadowMap"].Value);
                Assert.NotNull(shadowMap.ShadowMapTexture);
                // Drawing into a render target is not recorded, so a single ball shows that only
                // one pass drew it to the screen.
                Assert.Single(Frame, "ball");

                Thread.Sleep(20);
                game.RunOneFrame();
                Camera camera = game.Camera;
                Assert.InRange(camera.target.Y, 0.01f, 1.49f);

                // Each viewDir change is written back with Set before CameraPitch; looking steeply
                // down (y -0.8), +1 leaves rotation.X at 0 and -1 gives -1, while with a shallow
                // view (y -0.3) -1 also leaves 0.
                camera.viewDir = new Vector3(0, -0.8f, 0.6f);
                Set(game, "camera", camera);
                game.CameraPitch(1);
                Assert.Equal(0f, game.Camera.rotation.X);
                game.CameraPitch(-1);
                Assert.Equal(-1f, game.Camera.rotation.X);
                camera.viewDir = new Vector3(0, -0.3f, 0.95f);
                Set(game, "camera", camera);
                game.CameraPitch(-1);
                Assert.Equal(0f, game.Camera.rotation.X);
            }
        }
    }
}
