using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Storage;

namespace Goal
{
    /// <summary>
    /// Enumerates all of possible states of our game, each one can be active.
    /// </summary>
    public enum StateName
    {
        LOADING_1, // fading splash
        LOADING_2, // loading graphics 2nd part
        PRESS_START, // press start to play
        SELECT_MODE, // select 1 or 2 players and help
        SELECT_SURFACE,
        SELECT_NUMBER,
        EXIT, // exits the game
        EXITQUESTION,
        PLAYER_1_SELECT_TEAM,
        PLAYER_2_PRESS_START,
        PLAYER_2_SELECT_TEAM,
        HELP,
        HELP_2,
        REPLAY, // replay
        PLAYER_1_MOVES, // player 1 moves
        PLAYER_2_MOVES, // player 2 moves
        IA_THINKING, // CPU is thinking
        WAIT_INPUT_TO_PUSH, // camera movement
        PUSHING, // pushing the arrow
        PUSH_EFFECT, // moving the arrow
        PAUSE, // start button while playing
        PLAYER_1_WINS,
        PLAYER_2_WINS,
        CPU_WINS
    }

    /// <summary>
    /// This class takes control of the game state like, select "1 vs 1" or "1 vs CPU",
    /// select grass or ice playing field, select kit colors for the teams, or restarting
    /// the game.
    /// </summary>
    class State
    {
        private StateName name;

        private int numPlayers;
        private int alternatingPlayer;
        private StateName previousName;

        private SoundManager sound;

        private ScenarioManager scenarioManager;

        private PlayerIndex player1, player2;
        private GamePadState previousPad1, previousPad2;

        public State()
        {
            // Each new game and each restart begins at LOADING_2.
            this.name = StateName.LOADING_2;
        }

        public SoundManager Sound
        {
            set
            {
                this.sound = value;
            }
        }

        public PlayerIndex GetPlayerIndex(int n)
        {
            if (n == 1)
                return this.player1;
            else
                return this.player2;
        }

        public ScenarioManager ScenarioManager
        {
            set
            {
                this.scenarioManager = value;
            }
        }

        /// <summary>
        /// Call once per frame after reading input, so a press compares against the previous frame
        /// and is handled only once.
        /// </summary>
        public void SaveGamePadState()
        {
            this.previousPad1 = GamePad.GetState(player1);
            this.previousPad2 = GamePad.GetState(player2);
        }

        public GamePadState CurrentGamePad(int player)
        {
            if (player == 1)
                return GamePad.GetState(player1);
            else
                return GamePad.GetState(player2);
        }

        public GamePadState PreviousGamePad(int player)
        {
            if (player == 1)
                return this.previousPad1;
            else
                return this.previousPad2;
        }

        /// <summary>
        /// Checks pads One to Four in order and binds the first pad whose start button is down.
        /// Player 2 may not take the pad that player 1 holds; in that case this returns false.
        /// </summary>
        public bool PressStart(int player)
        {
            PlayerIndex index = PlayerIndex.One;

            bool pushed = false;

            if (GamePad.GetState(PlayerIndex.One).Buttons.Start == ButtonState.Pressed)
            {
                pushed = true;
                index = PlayerIndex.One;
            }
            else if (GamePad.GetState(PlayerIndex.Two).Buttons.Start == ButtonState.Pressed)
            {
                pushed = true;
                index = PlayerIndex.Two;
            }
            else if (GamePad.GetState(PlayerIndex.Three).Buttons.Start == ButtonState.Pressed)
            {
                pushed = true;
                index = PlayerIndex.Three;
            }
            else if (GamePad.GetState(PlayerIndex.Four).Buttons.Start == ButtonState.Pressed)
            {
                pushed = true;
                index = PlayerIndex.Four;
            }

            if (pushed)
            {
                if (player == 1)
                    this.player1 = index;
                else if (index != this.player1)
                    this.player2 = index;
                else
                    pushed = false;
            }

            return pushed;
        }

        /// <summary>
        /// Returns the number of players in the game. It can be 1 or 2 players.
        /// </summary>
        public int NumPlayers
        {
            get
            {
                return this.numPlayers;
            }
        }

        /// <summary>
        /// Returns the current state of the game.
        /// </summary>
        public StateName Name
        {
            get
            {
                return this.name;
            }
        }

        /// <summary>
        /// Only one previous state is kept, so a Pause inside Help or another Pause overwrites the
        /// state to return to.
        /// </summary>
        public void Pause()
        {
            previousName = this.name;
            this.name = StateName.PAUSE;
        }

        public void Help()
        {
            previousName = this.name;
            this.name = StateName.HELP;
        }


        /// <summary>
        /// Advances to the next state. Some states require extra parameters.
        /// 
        /// LOADING_2 is always calculated automatically when all execution
        /// blocks are done.
        /// </summary>
        public void Next()
        {
            Next(0);
        }

        /// <summary>
        /// Advanced to the next state. Some states require extra parameters. In this method
        /// we pass the next state as an integer between 0 and 3 (or also -1 because
        /// that parameter is optional).
        /// </summary>
        /// <param name="option">The option we want to go. It can be 0, 1, 2 or 3, or additionally -1.
        ///     
        /// These options represent:
        /// 0 -> calculate the next step normally (or "Yes" if we were asking "Are you sure")
        /// 1 -> other option, that depending on the current state means different things.
        ///     In an example, if we pass arg "1" while in "PAUSE", it means restart the game.
        /// -1 -> calculate the **REVERSE** next step normally. For example, if we pass -1
        ///     while in PLAYER_2_SELECT_TEAM, it would go to PLAYER_2_PRESS_START.
        /// 
        /// Check the method implementation for more details and meanings.
        /// </param>
        public void Next(int option)
        {
            // Option meanings depend on the current state; an option a state does not handle
            // leaves the state unchanged, so callers may pass any value safely.
            switch (this.name)
            {
                case StateName.LOADING_2:
                    this.name = StateName.PRESS_START;
                    break;

                case StateName.PRESS_START:
                    // we pushed start en mode selection
                    this.name = StateName.SELECT_MODE;
                    break;

                case StateName.SELECT_MODE:
                    // Option 0 chooses one player against the CPU, 1 chooses two players, 2 asks
                    // to exit and -1 goes back to the start screen.
                    if (option == 0)
                    {
                        this.numPlayers = 1;
                        this.name = StateName.SELECT_SURFACE;
                    }
                    else if (option == 1)
                    {
                        this.numPlayers = 2;
                        this.name = StateName.SELECT_SURFACE;
                    }
                    else if (option == 2)
                    {
                        previousName = this.name;
                        this.name = StateName.EXITQUESTION;
                    }
                    else if (option == -1)
                    {
                        this.name = StateName.PRESS_START;
                    }
                    break;

                case StateName.SELECT_SURFACE:
                    if (option == -1)
                    {
                        this.name = StateName.SELECT_MODE;
                    }
                    else
                    {
                        this.name = StateName.SELECT_NUMBER;
                    }
                    break;

                case StateName.SELECT_NUMBER:
                    if (option == -1)
                    {
                        this.name = StateName.SELECT_SURFACE;
                    }
                    else
                    {
                        this.name = StateName.PLAYER_1_SELECT_TEAM;
                        // Player 1 always takes the first turn of a new match.
                        this.alternatingPlayer = 1;
                    }
                    break;

                // Option 0 resumes the state saved by Pause; option 1 restarts from LOADING_2 with
                // freshly drawn teams.
                case StateName.PAUSE:
                    if (option == 0)
                    {
                        this.name = previousName;
                    } 
                    else if (option == 1)
                    {
                        this.name = StateName.LOADING_2;
                        this.scenarioManager.RandomTeams();
                    }
                    break;

                // HELP and HELP_2 share previousName, so toggling between the two pages with
                // option 1 keeps the state to return to.
                case StateName.HELP:
                    if (option == 0)
                    {
                        this.name = previousName;
                    }
                    else if (option == 1)
                    {
                        this.name = StateName.HELP_2;
                    }
                    break;

                case StateName.HELP_2:
                    if (option == 0)
                    {
                        this.name = previousName;
                    }
                    else if (option == 1)
                    {
                        this.name = StateName.HELP;
                    }
                    break;

                // Option 1 returns to the state stored when the question was asked, which is
                // SELECT_MODE when reached from the mode menu.
                case StateName.EXITQUESTION:
                    if (option == 0)
                    {
                        this.name = StateName.EXIT;
                    }
                    else if (option == 1)
                    {
                        this.name = previousName;
                    }
                    break;

                case StateName.PLAYER_1_SELECT_TEAM:
                    if (option == -1)
                    {
                        this.name = StateName.SELECT_NUMBER;
                    }
                    else
                    {
                        // With one player the match starts at once; with two, the second pad must
                        // press start first.
                        if (this.numPlayers == 1)
                        {
                            this.sound.SoundOut();
                            this.name = StateName.PLAYER_1_MOVES;
                            // Arrow 2 is the first selection for player 1; arrow 5 is the first
                            // for player 2, three indices further on.
                            this.scenarioManager.SelectedArrow(2);
                        }
                        else
                        {
                            this.name = StateName.PLAYER_2_PRESS_START;
                        }
                    }
                    break;

                case StateName.PLAYER_2_PRESS_START:
                    if (option == -1)
                    {
                        this.name = StateName.PLAYER_1_SELECT_TEAM;
                        break;
                    }
                    else
                    {
                        this.name = StateName.PLAYER_2_SELECT_TEAM;
                        break;
                    }

                case StateName.PLAYER_2_SELECT_TEAM:
                    if (option == -1)
                    {
                        this.name = StateName.PLAYER_2_PRESS_START;
                        break;
                    }
                    else
                    {
                        this.sound.SoundOut();
                        this.name = StateName.PLAYER_1_MOVES;
                        this.scenarioManager.SelectedArrow(2);
                    }
                    break;

                // Against the CPU, player 1 ending the aim hands over to the CPU. With two
                // players, both aim in turn before one shared push: the player who started the
                // round aims first and the other aims last.
                case StateName.PLAYER_1_MOVES:
                    if (this.numPlayers == 1)
                    {
                        this.name = StateName.IA_THINKING;
                    }
                    else
                    {
                        // When player 2 started the round, player 1 aims last, so the push follows
                        // now.
                        if (alternatingPlayer == 2)
                        {
                            this.name = StateName.WAIT_INPUT_TO_PUSH;
                        }
                        else
                        {
                            this.name = StateName.PLAYER_2_MOVES;
                            this.scenarioManager.SelectedArrow(5);
                        }
                    }
                    break;

                case StateName.PLAYER_2_MOVES:
                    // When player 1 started the round, player 2 aims last, so the push follows
                    // now.
                    if (alternatingPlayer == 1)
                    {
                        this.name = StateName.WAIT_INPUT_TO_PUSH;
                    }
                    else
                    {
                        this.name = StateName.PLAYER_1_MOVES;
                        this.scenarioManager.SelectedArrow(2);
                    }
                    break;

                case StateName.IA_THINKING:
                    this.name = StateName.WAIT_INPUT_TO_PUSH;
                    break;

                case StateName.WAIT_INPUT_TO_PUSH:
                    this.name = StateName.PUSHING;
                    break;

                case StateName.PUSHING:
                    this.name = StateName.PUSH_EFFECT;
                    break;

                // Option 0 ends the push normally, 1 or 2 names the side that won, and 3 starts a
                // replay.
                case StateName.PUSH_EFFECT:
                    if (option == 0) // nothing special
                    {
                        // In two-player games the player who starts the round alternates; against
                        // the CPU player 1 always starts.
                        if (alternatingPlayer == 1 && this.numPlayers == 2)
                        {
                            alternatingPlayer = 2;
                            this.name = StateName.PLAYER_2_MOVES;
                            this.scenarioManager.SelectedArrow(5);
                        }
                        else
                        {
                            alternatingPlayer = 1;
                            this.name = StateName.PLAYER_1_MOVES;
                            this.scenarioManager.SelectedArrow(2);
                        }
                    }
                    else if (option == 1) // player one wins
                    {
                        this.name = StateName.PLAYER_1_WINS;
                    }
                    else if (option == 2 && this.numPlayers == 2) // player two wins
                    {
                        this.name = StateName.PLAYER_2_WINS;
                    }
                    else if (option == 2 && this.numPlayers == 1) // cpu wins
                    {
                        this.name = StateName.CPU_WINS;
                    }
                    else if (option == 3) // replay
                    {
                        this.name = StateName.REPLAY;
                    }                 
                    break;

                case StateName.REPLAY:
                    // A replay ends back in PUSH_EFFECT, so the turn logic above runs once the
                    // replay is over.
                    name = StateName.PUSH_EFFECT;
                    break;

                case StateName.PLAYER_1_WINS:
                case StateName.PLAYER_2_WINS:
                case StateName.CPU_WINS:
                    // After any win the game restarts from LOADING_2 with new random teams.
                    this.name = StateName.LOADING_2;
                    this.scenarioManager.RandomTeams();
                    break;


                case StateName.EXIT:
                    //we'll never get here!
                    break;
            }
        }

    } // class State
} //namespace
