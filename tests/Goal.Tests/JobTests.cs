using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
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
                Get<Scoreboard>(game, "scoreboard").Score(1);

                Hold(game, PlayerIndex.Three, Pad(Buttons.Start), 2);

                Assert.Equal(StateName.SELECT_MODE, State(game).Name);
                Assert.Equal(PlayerIndex.Three, State(game).GetPlayerIndex(1));
                Assert.Equal(0, Get<Scoreboard>(game, "scoreboard").Get(1));
                Assert.Contains("text_vscpu", Frame);
            }
        }
    }
}
