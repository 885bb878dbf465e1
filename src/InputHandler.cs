using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace RotorGame
{
    /// <summary>
    /// Keeps this frame's and the previous frame's keyboard, mouse and gamepad states. Queries
    /// only read the two snapshots, so every reader in a frame sees the same presses.
    /// </summary>
    static class InputHandler
    {
        static KeyboardState m_Keys, m_LastKeys;
        static MouseState m_Mouse, m_LastMouse;
        static GamePadState[] m_Pads = new GamePadState[4];
        static GamePadState[] m_LastPads = new GamePadState[4];

        /// <summary>
        /// Two snapshots leave previous equal to current, so a button held at start is no new press.
        /// </summary>
        public static void Init()
        {
            Update();
            Update();
        }

        public static void Update()
        {
            m_LastKeys = m_Keys;
            m_LastMouse = m_Mouse;
            m_Keys = Keyboard.GetState();
            m_Mouse = Mouse.GetState();
            for (int i = 0; i < 4; i++)
            {
                m_LastPads[i] = m_Pads[i];
                m_Pads[i] = GamePad.GetState((PlayerIndex)i);
            }
        }

        /// <summary>
        /// A null controlling player accepts any pad; playerIndex gives the pad that pressed.
        /// </summary>
        public static bool IsNewButtonPress(Buttons button, PlayerIndex? controllingPlayer, out PlayerIndex playerIndex)
        {
            for (int i = 0; i < 4; i++)
            {
                playerIndex = (PlayerIndex)i;
                if ((controllingPlayer == null || controllingPlayer == playerIndex) &&
                    m_Pads[i].IsButtonDown(button) && m_LastPads[i].IsButtonUp(button))
                    return true;
            }
            playerIndex = controllingPlayer ?? PlayerIndex.One;
            return false;
        }

        public static bool IsNewKeyPress(Keys key)
        {
            return m_Keys.IsKeyDown(key) && m_LastKeys.IsKeyUp(key);
        }

        public static bool IsKeyDown(Keys key)
        {
            return m_Keys.IsKeyDown(key);
        }

        public static bool IsLeftClick()
        {
            return m_Mouse.LeftButton == ButtonState.Pressed && m_LastMouse.LeftButton == ButtonState.Released;
        }

        public static bool IsLeftDown()
        {
            return m_Mouse.LeftButton == ButtonState.Pressed;
        }

        public static Vector2 MousePosition()
        {
            return new Vector2(m_Mouse.X, m_Mouse.Y);
        }

        /// <summary>
        /// Wheel change since the previous snapshot, in raw units (120 a notch).
        /// </summary>
        public static float WheelDelta()
        {
            return m_Mouse.ScrollWheelValue - m_LastMouse.ScrollWheelValue;
        }

        /// <summary>
        /// A key or a new click counts as the controlling player, or player one.
        /// </summary>
        static bool IsNewKeyOrButton(Keys key, Buttons button, PlayerIndex? controllingPlayer, out PlayerIndex playerIndex)
        {
            if (IsNewButtonPress(button, controllingPlayer, out playerIndex))
                return true;
            return IsNewKeyPress(key);
        }

        public static bool IsMenuSelect(PlayerIndex? controllingPlayer, out PlayerIndex playerIndex)
        {
            return IsNewKeyOrButton(Keys.Space, Buttons.A, controllingPlayer, out playerIndex) ||
                   IsNewKeyOrButton(Keys.Enter, Buttons.Start, controllingPlayer, out playerIndex) ||
                   IsLeftClick();
        }

        public static bool IsMenuCancel(PlayerIndex? controllingPlayer, out PlayerIndex playerIndex)
        {
            return IsNewKeyOrButton(Keys.Escape, Buttons.B, controllingPlayer, out playerIndex) ||
                   IsNewButtonPress(Buttons.Back, controllingPlayer, out playerIndex);
        }

        static bool IsMenuMove(Keys key, Buttons dpad, Buttons stick, PlayerIndex? controllingPlayer)
        {
            PlayerIndex playerIndex;
            return IsNewKeyOrButton(key, dpad, controllingPlayer, out playerIndex) ||
                   IsNewButtonPress(stick, controllingPlayer, out playerIndex);
        }

        public static bool IsMenuUp(PlayerIndex? controllingPlayer)
        {
            return IsMenuMove(Keys.Up, Buttons.DPadUp, Buttons.LeftThumbstickUp, controllingPlayer);
        }

        public static bool IsMenuDown(PlayerIndex? controllingPlayer)
        {
            return IsMenuMove(Keys.Down, Buttons.DPadDown, Buttons.LeftThumbstickDown, controllingPlayer);
        }

        public static bool IsMenuLeft(PlayerIndex? controllingPlayer)
        {
            return IsMenuMove(Keys.Left, Buttons.DPadLeft, Buttons.LeftThumbstickLeft, controllingPlayer);
        }

        public static bool IsMenuRight(PlayerIndex? controllingPlayer)
        {
            return IsMenuMove(Keys.Right, Buttons.DPadRight, Buttons.LeftThumbstickRight, controllingPlayer);
        }
    }
}
