// Stand-in for the pads of XNA Framework 3.1 (Microsoft.Xna.Framework.Input). A pad answers the
// state a test set with SetState, or, when standard input is a terminal, the key pressed, held
// for one frame. README lists the keys: lower case for pad One, upper case for pad Two.
using System;
using System.Collections.Concurrent;
using System.Threading;

namespace Microsoft.Xna.Framework.Input
{
    public enum ButtonState { Released, Pressed }

    [Flags]
    public enum Buttons
    {
        DPadLeft = 4, DPadRight = 8, Start = 16, RightStick = 128,
        LeftShoulder = 256, RightShoulder = 512, A = 4096, B = 8192, X = 16384, Y = 32768
    }

    public struct GamePadButtons
    {
        readonly Buttons buttons;

        internal GamePadButtons(Buttons buttons) { this.buttons = buttons; }

        internal ButtonState Of(Buttons button) { return (buttons & button) != 0 ? ButtonState.Pressed : ButtonState.Released; }

        public ButtonState A { get { return Of(Buttons.A); } }
        public ButtonState B { get { return Of(Buttons.B); } }
        public ButtonState X { get { return Of(Buttons.X); } }
        public ButtonState Y { get { return Of(Buttons.Y); } }
        public ButtonState Start { get { return Of(Buttons.Start); } }
        public ButtonState LeftShoulder { get { return Of(Buttons.LeftShoulder); } }
        public ButtonState RightShoulder { get { return Of(Buttons.RightShoulder); } }
        public ButtonState RightStick { get { return Of(Buttons.RightStick); } }
    }

    public struct GamePadDPad
    {
        readonly GamePadButtons buttons;

        internal GamePadDPad(GamePadButtons buttons) { this.buttons = buttons; }

        public ButtonState Left { get { return buttons.Of(Buttons.DPadLeft); } }
        public ButtonState Right { get { return buttons.Of(Buttons.DPadRight); } }
    }

    public struct GamePadThumbSticks
    {
        public Vector2 Left { get; internal set; }
        public Vector2 Right { get; internal set; }
    }

    public struct GamePadTriggers
    {
        public float Left { get; internal set; }
        public float Right { get; internal set; }
    }

    public struct GamePadState
    {
        public GamePadState(Vector2 leftThumbStick, Vector2 rightThumbStick, float leftTrigger, float rightTrigger, params Buttons[] buttons)
        {
            Buttons all = 0;
            foreach (Buttons b in buttons)
                all |= b;
            Buttons = new GamePadButtons(all);
            ThumbSticks = new GamePadThumbSticks { Left = leftThumbStick, Right = rightThumbStick };
            Triggers = new GamePadTriggers { Left = leftTrigger, Right = rightTrigger };
        }

        public GamePadButtons Buttons { get; private set; }
        public GamePadDPad DPad { get { return new GamePadDPad(Buttons); } }
        public GamePadThumbSticks ThumbSticks { get; private set; }
        public GamePadTriggers Triggers { get; private set; }
    }

    public static class GamePad
    {
        // Each key: the input it stands for on pad One; its upper case stands for pad Two.
        const string ButtonKeys = "pjkuiqernm";
        static readonly Buttons[] ButtonOfKey = { Buttons.Start, Buttons.A, Buttons.B, Buttons.X, Buttons.Y,
            Buttons.LeftShoulder, Buttons.RightShoulder, Buttons.RightStick, Buttons.DPadLeft, Buttons.DPadRight };
        const string StickKeys = "adswfhgt";

        static readonly GamePadState[] set = new GamePadState[4];
        static readonly ConcurrentQueue<char> keys = new ConcurrentQueue<char>();
        static Thread reader;
        static char held;

        /// <summary>For tests: the state the pad answers from now on.</summary>
        public static void SetState(PlayerIndex playerIndex, GamePadState state) { set[(int)playerIndex] = state; }

        public static GamePadState GetState(PlayerIndex playerIndex)
        {
            char key = held;
            // Unlike XNA, which reads the controller, a pad answers what SetState last stored,
            // unless the key held this frame belongs to it, in which case the state holds that
            // key's input alone.
            if (key == '\0' || playerIndex != (char.IsUpper(key) ? PlayerIndex.Two : PlayerIndex.One))
                return set[(int)playerIndex];
            key = char.ToLowerInvariant(key);
            int button = ButtonKeys.IndexOf(key), stick = StickKeys.IndexOf(key);
            Vector2[] sticks = new Vector2[2];
            // A key's place in StickKeys picks stick, axis and sign: 'd' is 1, giving the left
            // stick (1, 0), and 'g' is 6, giving the right stick (0, -1); 'z' and 'c' pull the
            // left and right trigger.
            if (stick >= 0)
                sticks[stick / 4] = (stick % 4) < 2 ? new Vector2(stick % 2 == 0 ? -1 : 1, 0) : new Vector2(0, stick % 2 == 0 ? -1 : 1);
            return new GamePadState(sticks[0], sticks[1], key == 'z' ? 1 : 0, key == 'c' ? 1 : 0, button >= 0 ? ButtonOfKey[button] : 0);
        }

        /// <summary>Called once a frame: the next key typed is held for this frame.</summary>
        internal static void NextFrame()
        {
            if (reader == null && !Console.IsInputRedirected)
            {
                reader = new Thread(ReadKeys) { IsBackground = true };
                reader.Start();
            }
            if (!keys.TryDequeue(out held))
                held = '\0';
        }

        static void ReadKeys()
        {
            while (true)
            {
                ConsoleKeyInfo info = Console.ReadKey(true);
                keys.Enqueue(info.Key == ConsoleKey.Enter ? 'p' : info.KeyChar);
            }
        }
    }
}
