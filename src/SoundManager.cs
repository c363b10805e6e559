/*
 * Loads every sound effect and the background song once, in the constructor, sets the master and
 * music volumes and starts the song looping; after that each public method plays one effect at the
 * shared volume and pitch. Stomp and post sounds share one timestamp that limits how often they
 * play. IA turns Enabled off before it simulates pushes and back on once it picks the best one.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

namespace Goal
{
    /// <summary>
    /// Controls sound effects and backgrounds loops.
    /// </summary>
    class SoundManager
    {
        Game game;

        /// <summary>
        /// SoundStomp picks an entry with rand.Next(5), so this array's length and that bound must
        /// stay equal.
        /// </summary>
        SoundEffect[] stomp;
        SoundEffect palo;
        SoundEffect pitido;
        SoundEffect pitidoInicial;
        SoundEffect pitidoFinal;
        SoundEffect ping;
        SoundEffect negative;
        SoundEffect swosh;
        /// <summary>
        /// Starts at DateTime.MinValue, so the first stomp or post sound always passes the
        /// half-second check.
        /// </summary>
        DateTime stompTime;
        Random rand;

        /// <summary>
        /// Left at its default of 0, which Play treats as unchanged pitch.
        /// </summary>
        float pitch;

        Song song;

        bool enabled = true;

        /// <summary>
        /// Passed to every Play call, which SoundEffect.MasterVolume (0.9) then scales down again.
        /// </summary>
        float volume = 0.8f;

        public SoundManager(Game game)
        {
            this.game = game;

            // random
            this.rand = new Random();

            // stomps

            this.stomp = new SoundEffect[5];

            stomp[0] = game.Content.Load<SoundEffect>("Sound\\stomp01");
            stomp[1] = game.Content.Load<SoundEffect>("Sound\\stomp02");
            stomp[2] = game.Content.Load<SoundEffect>("Sound\\knee01");

            stomp[3] = game.Content.Load<SoundEffect>("Sound\\kick01");
            stomp[4] = game.Content.Load<SoundEffect>("Sound\\kick02");

            palo = game.Content.Load<SoundEffect>("Sound\\palo1");

            pitido = game.Content.Load<SoundEffect>("Sound\\whistle");

            pitidoInicial = game.Content.Load<SoundEffect>("Sound\\pitido_inicial");
            pitidoFinal = game.Content.Load<SoundEffect>("Sound\\pitido_final");

            ping = game.Content.Load<SoundEffect>("Sound\\ping");
            negative = game.Content.Load<SoundEffect>("Sound\\negativebeep");
            swosh = game.Content.Load<SoundEffect>("Sound\\swosh");

            song = game.Content.Load<Song>("qoccer3");

            // whatever option I try, the music is always too loud, no matter how I
            // lower it.
            SoundEffect.MasterVolume = 0.9f;
            // The song's volume is set apart from the effects, through MediaPlayer rather than
            // MasterVolume.
            MediaPlayer.Volume = 0.4f;

            MediaPlayer.Play(song);
            MediaPlayer.IsRepeating = true;
        }

        public void DisableSound()
        {
            this.enabled = false;
        }

        public void EnableSound()
        {
            this.enabled = true;
        }

        public bool Enabled
        {
            get
            {
                return this.enabled;
            }

            set
            {
                this.enabled = value;
            }

        }

        public void SoundStomp()
        {
            // control restrictions

            if ((DateTime.Now - stompTime).TotalSeconds > 0.5)
            {
                // The time is only updated when a sound plays. With calls every 0.2 s, the ones at
                // 0.2 and 0.4 s are dropped and the one at 0.6 s plays.
                stomp[rand.Next(5)].Play(volume, pitch, 0.0f);
                stompTime = DateTime.Now;
            }
        }

        public void SoundPalo()
        {
            // control restrictions

            if ((DateTime.Now - stompTime).TotalSeconds > 0.5)
            {
                // Shares stompTime with SoundStomp, so a post hit within 0.5 s of a stomp stays
                // silent, and so does a stomp after a post hit.
                palo.Play(volume, pitch, 0.0f);
                stompTime = DateTime.Now;
            }
        }

        public void SoundGoal()
        {
            pitido.Play(volume, pitch, 0.0f);
        }

        public void SoundOut()
        {
            // State.Next calls this when team selection leads into PLAYER_1_MOVES.
            pitidoInicial.Play(volume, pitch, 0.0f);
        }

        public void SoundFinish()
        {
            pitidoFinal.Play(volume, pitch, 0.0f);
        }

        public void SoundPing()
        {
            this.ping.Play(volume, pitch, 0.0f);
        }

        public void SoundNegative()
        {
            this.negative.Play(volume, pitch, 0.0f);
        }

        public void SoundSwosh ()
        {
            this.swosh.Play(volume, pitch, 0.0f);
        }
    }
} // namespace
