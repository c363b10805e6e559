/*
 * Keeps a goal count for each of two sides, indexed 0 and 1, which callers raise and read; a match
 * counts as over once either side reaches three, and Reset zeroes both for a new match.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

using JigLibX.Geometry;
using JigLibX.Collision;
using JigLibX.Physics;

namespace Goal {
    class Scoreboard {
        Game game;
        int[] goal;

        public Scoreboard(Game game) {
            this.game = game;
            goal = new int[2];
        }

        public void Reset() {
            goal[0] = 0;
            goal[1] = 0;
        }

        /// <summary>
        /// Indexes other than 0 or 1 throw.
        /// </summary>
        public void Score(int i) {
            goal[i]++;
        }

        public int Get(int i) {
            return goal[i];
        }

        public bool End() {
            if (goal[0] >= 3 || goal[1] >= 3) {
                return true;
            }
            return false;
        }
    }
}
