using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Storage;

namespace Goal
{
    /// <summary>
    /// This class controls the Artificial Intelligence used against a human player. Basically, when
    /// the human selects "1 player", we get informations about the field: strength of the push, angle
    /// of the ball, angle of other players ... This is all stored in "data", an array of 10 columns.
    /// 
    /// While we think, we run the simulation many times. When the simulation ends up in a goal, we
    /// give a positive score, and when the result is negative, we substract score points.
    /// 
    /// On ice we run fewer iterations, so the response is faster.
    /// </summary>
    class IA
    {
        Game game;

        SoundManager soundManager;

        ScenarioManager scenarioManager;

        Random rand;

        // step number of the decision, used to subanalize
        int partial_iter;

        // item of "data" array
        //
        // 0: first angle of arrow player1 (0 to PI/8)
        // 1: direction angle of arrow player1
        // 2: strength of arrow player1 (1 to 2)
        // 3: first angle of arrow player2
        // 4: direction angle of arrow player2
        // 5: strength of arrow player2
        // 6: first angle of arrow player3
        // 7: direction angle of arrow player3
        // 8: strength of arrow player3
        // 9: score of this result
        float[,] data;

        int MAX_ITER = 25;
        int PARTIAL = 1;
        float TIME_AHEAD = 1.2f;

        // when thinking this is set to true
        bool thinking;

        // candidate arrow angle
        float[] p1Angles;
        float[] p2Angles;
        float[] p3Angles;

        // progress of the thinking, from 0 to 4
        public int Step()
        {
            // Integer division: with MAX_ITER 25, stages start after 5, 10, 15 and 20 tries.
            if (partial_iter > MAX_ITER * 4 / 5)
                return 4;
            else if (partial_iter > MAX_ITER * 3 / 5)
                return 3;
            else if (partial_iter > MAX_ITER * 2 / 5)
                return 2;
            else if (partial_iter > MAX_ITER * 1 / 5)
                return 1;
            else
                return 0;
        }

        public IA(Game game, ScenarioManager scenarioManager, SoundManager soundManager)
        {
            this.game = game;

            this.scenarioManager = scenarioManager;
            this.soundManager = soundManager;

            rand = new Random();

            data = new float[MAX_ITER, 10];

            p1Angles = new float[5]; // ball, goal and the three opponents
            p2Angles = new float[5];
            p3Angles = new float[5];
        }

        /// <summary>
        /// This method runs a partial simulation or full simulation on the current state. For a human player
        /// side = 0, and for cpu player side = 1.
        /// </summary>
        /// <param name="side">Specifies to think for player one (0) or two (1).</param>
        public void Think(int side)
        {
            // Each try simulates TIME_AHEAD seconds in fixed steps: 1.2 s / (1/15 s) = 18 steps.
            float dt = 1.0f / 15;
            float timeToThink = TIME_AHEAD / dt;

            int j, k = 0;

            int other;

            if (side == 0) other = 1; else other = 0;

            // The first call only records the angles and starts the search; later calls run
            // PARTIAL tries each, which spreads the search over several frames.
            if (!thinking)
            {
                // shorter iterations while on ice.
                if (scenarioManager.OnIce ())
                    MAX_ITER = 15;
                else
                    MAX_ITER = 25;

                // set the current play to the start
                partial_iter = 0;

                thinking = true;

                // Sound stays off while trial pushes are simulated, and is turned back on once the
                // search ends.
                soundManager.Enabled = false;

                Vector3 bP = scenarioManager.BallPosition;

                // Players of a side have indices side*3 to side*3+2; candidates aim at the ball,
                // the own goal position, or one of the three opponents.
                Vector3 v1 = bP - scenarioManager.PlayerPosition(side * 3);
                p1Angles[0] = scenarioManager.GetAngle(ref v1);

                v1 = scenarioManager.GoalPosition(side) - scenarioManager.PlayerPosition(side * 3);
                p1Angles[1] = scenarioManager.GetAngle(ref v1);

                v1 = scenarioManager.PlayerPosition(other * 3) - scenarioManager.PlayerPosition(side * 3);
                p1Angles[2] = scenarioManager.GetAngle(ref v1);

                v1 = scenarioManager.PlayerPosition(other * 3 + 1) - scenarioManager.PlayerPosition(side * 3);
                p1Angles[3] = scenarioManager.GetAngle(ref v1);

                v1 = scenarioManager.PlayerPosition(other * 3 + 2) - scenarioManager.PlayerPosition(side * 3);
                p1Angles[4] = scenarioManager.GetAngle(ref v1);

                v1 = bP - scenarioManager.PlayerPosition(side * 3 + 1);
                p2Angles[0] = scenarioManager.GetAngle(ref v1);

                v1 = scenarioManager.GoalPosition(side) - scenarioManager.PlayerPosition(side * 3 + 1);
                p2Angles[1] = scenarioManager.GetAngle(ref v1);

                v1 = scenarioManager.PlayerPosition(other * 3) - scenarioManager.PlayerPosition(side * 3 + 1);
                p2Angles[2] = scenarioManager.GetAngle(ref v1);

                v1 = scenarioManager.PlayerPosition(other * 3 + 1) - scenarioManager.PlayerPosition(side * 3 + 1);
                p2Angles[3] = scenarioManager.GetAngle(ref v1);

                v1 = scenarioManager.PlayerPosition(other * 3 + 2) - scenarioManager.PlayerPosition(side * 3 + 1);
                p2Angles[4] = scenarioManager.GetAngle(ref v1);

                v1 = bP - scenarioManager.PlayerPosition(side * 3 + 2);
                p3Angles[0] = scenarioManager.GetAngle(ref v1);

                v1 = scenarioManager.GoalPosition(side) - scenarioManager.PlayerPosition(side * 3 + 2);
                p3Angles[1] = scenarioManager.GetAngle(ref v1);

                v1 = scenarioManager.PlayerPosition(other * 3) - scenarioManager.PlayerPosition(side * 3 + 2);
                p3Angles[2] = scenarioManager.GetAngle(ref v1);

                v1 = scenarioManager.PlayerPosition(other * 3 + 1) - scenarioManager.PlayerPosition(side * 3 + 2);
                p3Angles[3] = scenarioManager.GetAngle(ref v1);

                v1 = scenarioManager.PlayerPosition(other * 3 + 2) - scenarioManager.PlayerPosition(side * 3 + 2);
                p3Angles[4] = scenarioManager.GetAngle(ref v1);
            }
            else
            {
                k = partial_iter;

                for (; k < partial_iter + PARTIAL; k++)
                {
                    // Angle from 0 up to PI/8 (999*PI/8000).
                    data[k, 0] = (float)(rand.Next(1000) * Math.PI / 8000);
                    // One of the five target angles, shifted by up to about ±PI/12 (±500*PI/6000).
                    data[k, 1] = p1Angles[rand.Next(5)] + (float)((500 - rand.Next(1000)) * Math.PI / 6000.0f);
                    // Strength from 1.0 up to 1.999.
                    data[k, 2] = rand.Next(1000) / 1000.0f + 1.0f;

                    data[k, 3] = (float)(rand.Next(1000) * Math.PI / 8000);
                    data[k, 4] = p2Angles[rand.Next(5)] + (float)((500 - rand.Next(1000)) * Math.PI / 6000.0f);
                    data[k, 5] = rand.Next(1000) / 1000.0f + 1.0f;

                    data[k, 6] = (float)(rand.Next(1000) * Math.PI / 8000);
                    data[k, 7] = p3Angles[rand.Next(5)] + (float)((500 - rand.Next(1000)) * Math.PI / 6000.0f);
                    data[k, 8] = rand.Next(1000) / 1000.0f + 1.0f;


                    scenarioManager.ArrowSet(side * 3, data[k, 0], data[k, 1], data[k, 2]);
                    scenarioManager.ArrowSet(side * 3 + 1, data[k, 3], data[k, 4], data[k, 5]);
                    scenarioManager.ArrowSet(side * 3 + 2, data[k, 6], data[k, 7], data[k, 8]);
                    scenarioManager.Push();

                    scenarioManager.BallCollisionPlayerClear();

                    for (j = 0; j < timeToThink; j++)
                    {
                        scenarioManager.UpdateForce(dt);
                        game.Advance(dt);
                        scenarioManager.UpdateBall(dt);

                        // Stop early once the ball is out or scored, so the final position is
                        // where play ended.
                        if (scenarioManager.Goal()
                            || scenarioManager.GoalKick()
                            || scenarioManager.ThrowIn())
                            break;
                    }

                    data[k, 9] = 0;

                    // A goal for this side gives +300, a goal against gives -300, and leaving the
                    // field costs 100.
                    if (scenarioManager.Goal(side))
                        data[k, 9] += 300;
                    else if (scenarioManager.Goal(other))
                        data[k, 9] -= 300;

                    if (scenarioManager.GoalKick())
                        data[k, 9] -= 100;

                    if (scenarioManager.ThrowIn())
                        data[k, 9] -= 100;

                    // The ball is then judged by how far it sits along Z toward the opponent, at
                    // double weight, with a penalty for its distance from the centre line X = 0.
                    if (side == 1)
                        data[k, 9] += 2 * scenarioManager.BallPosition.Z;
                    else
                        data[k, 9] -= 2 * scenarioManager.BallPosition.Z;

                    data[k, 9] -= Math.Abs(scenarioManager.BallPosition.X);

                    // Each try starts from the same saved position, so the tries can be compared.
                    scenarioManager.RestoreState();
                }

                // The search ends when all MAX_ITER tries are scored; the highest score wins and
                // ties keep the earlier try.
                if (k == MAX_ITER)
                {
                    thinking = false;

                    soundManager.Enabled = true;

                    // search for best score
                    float max = float.NegativeInfinity;
                    int best = 0;

                    for (k = 0; k < MAX_ITER; k++)
                    {
                        if (data[k, 9] > max)
                        {
                            max = data[k, 9];
                            best = k;
                        }
                    }

                    scenarioManager.ArrowSet(side * 3, data[best, 0], data[best, 1], data[best, 2]);
                    scenarioManager.ArrowSet(side * 3 + 1, data[best, 3], data[best, 4], data[best, 5]);
                    scenarioManager.ArrowSet(side * 3 + 2, data[best, 6], data[best, 7], data[best, 8]);
                }
                else
                    partial_iter = k;
            }
        }

        /// <summary>
        /// If we are thinking about a strategy.
        /// </summary>
        public bool Thinking
        {
            get
            {
                return this.thinking;
            }
        }

    } // class IA
} // namespace
