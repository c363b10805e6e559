/*
 * Creates the game, runs its loop, and disposes it on exit.
 */
using Microsoft.Xna.Framework;

namespace Goal {
    static class Program {

        static void Main(string[] args) {
            using (Game game = new Game()){
                game.Run();
            }
        }
    }
}
