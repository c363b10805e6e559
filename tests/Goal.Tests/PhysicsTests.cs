using System;
using JigLibX.Physics;
using Microsoft.Xna.Framework;
using Xunit;
using static Goal.Tests.Play;

namespace Goal.Tests
{
    /// <summary>The physics the jobs rest on, stepped as the CPU's look-ahead steps it.</summary>
    public class PhysicsTests
    {
        const float Dt = 1f / 60f;

        /// <summary>
        /// Steps in the order the CPU's look-ahead uses: force, physics, then ball. Run returns the
        /// time stepped, which is below seconds only if stop ended it early.
        /// </summary>
        static float Run(Game game, ScenarioManager sm, float seconds, Func<bool> stop = null)
        {
            float t = 0;
            while (t < seconds && (stop == null || !stop()))
            {
                sm.UpdateForce(Dt);
                game.Advance(Dt);
                sm.UpdateBall(Dt);
                t += Dt;
            }
            return t;
        }

        static void Shoot(Game game, Vector3 from, Vector3 velocity)
        {
            Body ball = Objects(game)[1].body;
            ball.MoveTo(from, Matrix.Identity);
            ball.Velocity = velocity;
        }

        [Fact]
        public void FullStrengthPushComesToRestInsideTheField()
        {
            using (Game game = Start())
            {
                ScenarioManager sm = Scenario(game);
                Vector3 ball = sm.BallPosition, player = sm.PlayerPosition(2);
                for (int i = 0; i < 6; i++)
                {
                    // Every player's arrow points at the ball at strength 2.
                    Vector3 dir = sm.BallPosition - sm.PlayerPosition(i);
                    sm.ArrowSet(i, 0.2f, sm.GetAngle(ref dir), 2f);
                }
                sm.Push();
                // Half a second in, things must still move, so NoMovement cannot end the next run
                // at once.
                Run(game, sm, 0.5f);
                Assert.False(sm.NoMovement());

                float t = Run(game, sm, 9.5f, sm.NoMovement);

                Assert.True(t < 9.5f);
                Assert.NotEqual(player, sm.PlayerPosition(2));
                Assert.NotEqual(ball, sm.BallPosition);
                for (int i = 0; i < 6; i++)
                {
                    Vector3 p = sm.PlayerPosition(i);
                    // Every player must end on the field: at a height of 0.5 to 5, |X| ≤ 17.5 and
                    // |Z| ≤ 25.
                    Assert.InRange(p.Y, 0.5f, 5f);
                    Assert.InRange(Math.Abs(p.X), 0, 17.5f);
                    Assert.InRange(Math.Abs(p.Z), 0, 25f);
                }
            }
        }

        [Theory]
        [InlineData(0f, -1f, 0f, "goal0")]
        [InlineData(0f, 1f, 0f, "goal1")]
        [InlineData(8f, -1f, 0f, "goalkick")]
        [InlineData(0f, -1f, 6f, "goalkick")]
        [InlineData(10f, 0f, 0f, "throwin")]
        public void BallLeavingTheFieldIsJudged(float x, float z, float lift, string expected)
        {
            using (Game game = Start())
            {
                ScenarioManager sm = Scenario(game);
                // z picks the end: the ball starts at ±17 and flies at ±30. A lift of 6 starts it
                // at 7.5 while rising at 2, so it passes over the goal for a goal kick. X 10 with
                // 30 sideways is a throw-in.
                Shoot(game, new Vector3(x, 1.5f + lift, z * 17f), new Vector3(x == 10f ? 30f : 0, lift > 0 ? 2f : 0, z * 30f));
                Run(game, sm, 2f, () => sm.Goal() || sm.GoalKick() || sm.ThrowIn());

                Assert.Equal(expected == "goal0", sm.Goal(0));
                Assert.Equal(expected == "goal1", sm.Goal(1));
                Assert.Equal(expected == "goalkick", sm.GoalKick());
                Assert.Equal(expected == "throwin", sm.ThrowIn());
            }
        }

        [Fact]
        public void FramesAndWallsStopTheBall()
        {
            using (Game game = Start())
            {
                ScenarioManager sm = Scenario(game);
                // Shot at 60 from −17, the ball must be stopped between Z −24 and −21.5.
                Shoot(game, new Vector3(0, 3f, -17f), new Vector3(0, 0, -60f));
                Run(game, sm, 1f);
                Assert.InRange(sm.BallPosition.Z, -24f, -21.5f);

                // On ice, a ball sent at 60 sideways must stop by X 13 and never count as a
                // throw-in.
                sm.SetSlipping(true);
                Shoot(game, new Vector3(0, 1.5f, 10f), new Vector3(60f, 0, 0));
                Run(game, sm, 1f);
                Assert.InRange(sm.BallPosition.X, 0f, 13f);
                Assert.False(sm.ThrowIn());
            }
        }

        [Fact]
        public void IceLetsAPlayerSlideFurther()
        {
            float[] slid = new float[2];
            for (int ice = 0; ice < 2; ice++)
            {
                using (Game game = Start())
                {
                    ScenarioManager sm = Scenario(game);
                    sm.SetSlipping(ice == 1);
                    // Half a second first lets the player settle before it is given speed.
                    Run(game, sm, 0.5f);
                    Body player = Objects(game)[2].body;
                    float z = player.Position.Z;
                    player.Velocity = new Vector3(0, 0, -15f);
                    Run(game, sm, 1f);
                    slid[ice] = z - player.Position.Z;
                }
            }
            Assert.True(slid[1] > 2 * slid[0], "grass " + slid[0] + ", ice " + slid[1]);
        }

        [Theory]
        [InlineData(0, 100000f)]
        [InlineData(3, 200000f)]
        public void APlayersTouchArmsTheBallsDownwardImpulseOnce(int longTouch, float impulse)
        {
            using (Game game = Start())
            {
                ScenarioManager sm = Scenario(game);
                // The ball's impulse is armed at 100000 for longTouch 0 and 200000 for 3. It must
                // have lost 1 to 39 by the end of the half second.
                Set(sm, "longTouch", longTouch);
                Body player = Objects(game)[4].body;
                player.MoveTo(new Vector3(0, 1.5f, 3f), Matrix.Identity);
                player.Velocity = new Vector3(0, 0, -10f);
                Run(game, sm, 0.5f);

                float armed = Get<float>(sm, "ballCollision");
                Assert.InRange(armed, impulse - 40, impulse - 1);
                Assert.True(sm.BallCollisionPlayer[2]);

                player.MoveTo(sm.BallPosition + new Vector3(0, 0, 3f), Matrix.Identity);
                player.Velocity = new Vector3(0, 0, -10f);
                Run(game, sm, 0.5f);
                // A second touch must not re-arm it. The value only loses 30, one for each of the
                // 30 steps.
                Assert.Equal(armed - 30, Get<float>(sm, "ballCollision"));
            }
        }

        [Fact]
        public void AtAWinTheWinnersAndTheCupFallOntoTheField()
        {
            using (Game game = Start())
            {
                ScenarioManager sm = Scenario(game);
                sm.WinFormation(1);
                // After WinFormation(1), the cup and players 3 to 5 land on the field, while
                // players 0 to 2 end below it.
                Run(game, sm, 4f);

                Assert.InRange(Objects(game)[57].body.Position.Y, 0f, 8f);
                for (int i = 3; i < 6; i++)
                    Assert.InRange(sm.PlayerPosition(i).Y, 0.5f, 8f);
                for (int i = 0; i < 3; i++)
                    Assert.True(sm.PlayerPosition(i).Y < 0);
            }
        }
    }
}
