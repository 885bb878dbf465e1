// Stand-in for a gamepad, which these machines lack: an SDL2 virtual game controller attached
// through the SDL library MonoGame has loaded, so GamePad reports it on PlayerIndex.One. Each
// frame its buttons and sticks follow the keyboard (Enter = Start, Space = A, Backspace = B,
// arrows = left stick and D-pad, I/J/K/L = right stick) plus whatever a test has set.
using System;
using System.Runtime.InteropServices;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace RotorStubs
{
    public class VirtualGamePad : GameComponent
    {
        // The controller's buttons in SDL's order: A, B, X, Y, Back, Guide, Start, the stick
        // presses, the shoulders and the D-pad.
        static readonly Buttons[] s_Buttons = { Buttons.A, Buttons.B, Buttons.X, Buttons.Y, Buttons.Back,
            Buttons.BigButton, Buttons.Start, Buttons.LeftStick, Buttons.RightStick, Buttons.LeftShoulder,
            Buttons.RightShoulder, Buttons.DPadUp, Buttons.DPadDown, Buttons.DPadLeft, Buttons.DPadRight };
        static readonly Keys[] s_Keys = { Keys.Space, Keys.Back, Keys.Enter, Keys.Up, Keys.Down, Keys.Left, Keys.Right };
        static readonly Buttons[] s_KeyButtons = { Buttons.A, Buttons.B, Buttons.Start, Buttons.DPadUp, Buttons.DPadDown,
            Buttons.DPadLeft, Buttons.DPadRight };

        IntPtr m_Joystick;

        /// <summary>
        /// Buttons and sticks held from code (for tests), added to the keyboard's.
        /// </summary>
        internal Buttons HeldButtons { get; set; }
        internal Vector2 LeftStick { get; set; }
        internal Vector2 RightStick { get; set; }

        /// <summary>
        /// Called at the start of each Update, so a test can drive the pad frame by frame.
        /// </summary>
        internal static Action<VirtualGamePad> Stepped;

        static VirtualGamePad()
        {
            // The calls below go to the very library MonoGame loaded (its internal Sdl class).
            NativeLibrary.SetDllImportResolver(typeof(VirtualGamePad).Assembly, (name, assembly, path) =>
                (IntPtr)typeof(Game).Assembly.GetType("Sdl").GetField("NativeLibrary").GetValue(null));
        }

        [DllImport("SDL2")]
        static extern int SDL_JoystickAttachVirtual(int type, int naxes, int nbuttons, int nhats);
        [DllImport("SDL2")]
        static extern IntPtr SDL_JoystickOpen(int deviceIndex);
        [DllImport("SDL2")]
        static extern int SDL_JoystickSetVirtualAxis(IntPtr joystick, int axis, short value);
        [DllImport("SDL2")]
        static extern int SDL_JoystickSetVirtualButton(IntPtr joystick, int button, byte value);
        [DllImport("SDL2")]
        static extern void SDL_JoystickUpdate();

        /// <summary>
        /// Attaches the pad at once, so MonoGame sees it arrive in its first event loop. Type 1 is a
        /// game controller; its six axes are the two sticks and the two triggers, which stay released.
        /// </summary>
        public VirtualGamePad(Game game)
            : base(game)
        {
            m_Joystick = SDL_JoystickOpen(SDL_JoystickAttachVirtual(1, 6, s_Buttons.Length, 0));
            SDL_JoystickSetVirtualAxis(m_Joystick, 4, short.MinValue);
            SDL_JoystickSetVirtualAxis(m_Joystick, 5, short.MinValue);
        }

        static Vector2 KeyStick(KeyboardState keys, Keys left, Keys right, Keys up, Keys down)
        {
            return new Vector2((keys.IsKeyDown(right) ? 1 : 0) - (keys.IsKeyDown(left) ? 1 : 0),
                (keys.IsKeyDown(up) ? 1 : 0) - (keys.IsKeyDown(down) ? 1 : 0));
        }

        /// <summary>
        /// SDL's stick Y points down, XNA's up.
        /// </summary>
        void SetStick(int axis, Vector2 stick)
        {
            stick = Vector2.Clamp(stick, -Vector2.One, Vector2.One);
            SDL_JoystickSetVirtualAxis(m_Joystick, axis, (short)(stick.X * short.MaxValue));
            SDL_JoystickSetVirtualAxis(m_Joystick, axis + 1, (short)(-stick.Y * short.MaxValue));
        }

        public override void Update(GameTime gameTime)
        {
            if (Stepped != null)
                Stepped(this);
            KeyboardState keys = Keyboard.GetState();
            Buttons held = HeldButtons;
            for (int i = 0; i < s_Keys.Length; i++)
                if (keys.IsKeyDown(s_Keys[i]))
                    held |= s_KeyButtons[i];
            for (int i = 0; i < s_Buttons.Length; i++)
                SDL_JoystickSetVirtualButton(m_Joystick, i, (byte)((held & s_Buttons[i]) != 0 ? 1 : 0));
            SetStick(0, LeftStick + KeyStick(keys, Keys.Left, Keys.Right, Keys.Up, Keys.Down));
            SetStick(2, RightStick + KeyStick(keys, Keys.J, Keys.L, Keys.I, Keys.K));
            // The new state shows at once, in the same frame as the keys it follows, so a key and
            // its button make one press.
            SDL_JoystickUpdate();
        }
    }
}
