/*
 * Computes left and right motor intensities for one controller rumble over time, as an envelope of
 * fade-in, sustain and fade-out. The constructor stores target intensities and durations in
 * seconds, then starts in Waiting. Each Update advances the envelope using the frame's elapsed
 * time, and LeftMotor and RightMotor expose the result for the caller to apply. The class never
 * drives the controller itself. Once Dead, the motors stay at zero.
 */
#region Using Statements
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
#endregion

namespace RotorGame
{
    public class RumbleEvent
    {
        /// <summary>
        /// Peak intensities, read on every frame of the fade and sustain stages, so changing them
        /// mid-event takes effect at once.
        /// </summary>
        private float m_LeftMotorTarget;
        private float m_RightMotorTarget;

        private float m_LeftMotor;
        private float m_RightMotor;

        /// <summary>
        /// Durations in seconds. A FadeIn or FadeOut of zero or less skips that stage.
        /// </summary>
        private float m_FadeIn;
        private float m_FadeOut;
        /// <summary>
        /// Sustain length in seconds, counted from the end of fade-in.
        /// </summary>
        private float m_TimeOut;

        /// <summary>
        /// Seconds spent in the current state; every state change resets it to zero.
        /// </summary>
        private float m_Timer;

        private PlayerIndex m_PlayerIndex;
        private RumbleState m_CurrentState;

        public PlayerIndex PlayerIndex
        {
            get { return m_PlayerIndex; }
        }

        public float LeftMotorTarget
        {
            get { return m_LeftMotorTarget; }
            set { m_LeftMotorTarget = value; }
        }
        public float RightMotorTarget
        {
            get { return m_RightMotorTarget; }
            set { m_RightMotorTarget = value; }
        }
        public float LeftMotor
        {
            get { return m_LeftMotor; }
        }
        public float RightMotor
        {
            get { return m_RightMotor; }
        }
        public float FadeIn
        {
            get { return m_FadeIn; }
            set { m_FadeIn = value; }
        }
        public float FadeOut
        {
            get { return m_FadeOut; }
            set { m_FadeOut = value; }
        }
        public float TimeOut
        {
            get { return m_TimeOut; }
            set { m_TimeOut = value; }
        }

        public float Timer
        {
            get { return m_Timer; }
        }

        public RumbleState CurrentState
        {
            get { return m_CurrentState; }
        }

        public RumbleEvent(float leftTarget, float rightTarget,
            float fadeIn, float fadeOut,
            float timeOut, PlayerIndex player)
        {
            m_LeftMotorTarget = leftTarget;
            m_RightMotorTarget = rightTarget;
            m_FadeIn = fadeIn;
            m_FadeOut = fadeOut;
            m_TimeOut = timeOut;
            m_CurrentState = RumbleState.Waiting;
            m_PlayerIndex = player;
            m_Timer = 0;
        }

        /// <summary>
        /// Waiting resolves on the first call without advancing time, so when fading in, the motors
        /// start rising on the second call.
        /// </summary>
        public void Update(GameTime gameTime)
        {
            float dt = (float)gameTime.ElapsedGameTime.TotalSeconds;

            switch (m_CurrentState)
            {
                case RumbleState.Waiting:
                    // Go to fade in state if fade in time if > 0
                    if (m_FadeIn > 0)
                    {
                        // Motors start at zero and ramp up over the following calls.
                        m_CurrentState = RumbleState.FadeIn;
                        m_LeftMotor = 0;
                        m_RightMotor = 0;
                        m_Timer = 0;
                        break;
                    }

                    // Otherwise skip the fade in state
                    m_CurrentState = RumbleState.Sustain;
                    m_LeftMotor = m_LeftMotorTarget;
                    m_RightMotor = m_RightMotorTarget;
                    m_Timer = 0;
                    break;
                case RumbleState.FadeIn:
                    // Linear ramp: with target 1.0, FadeIn 0.5 s and 1/60 s frames, intensity
                    // reaches 0.5 after 15 frames. Any time past FadeIn in the final frame is
                    // dropped when Timer resets.
                    m_Timer += dt;
                    m_LeftMotor = m_LeftMotorTarget * (m_Timer / m_FadeIn);
                    m_RightMotor = m_RightMotorTarget * (m_Timer / m_FadeIn);

                    // go to sustain state if the fade in has reached its end time
                    if (m_Timer >= m_FadeIn)
                    {
                        m_Timer = 0;
                        m_LeftMotor = m_LeftMotorTarget;
                        m_RightMotor = m_RightMotorTarget;
                        m_CurrentState = RumbleState.Sustain;
                    }
                    break;
                case RumbleState.Sustain:
                    // A TimeOut of zero or less ends Sustain on its first call.
                    m_Timer += dt;
                    // Set the motors at their targets, they are only constantly being set to this value
                    // in case a single rumble event is ending while another starts. This fixes a bug
                    // where two simultaneous rumble events make the intensity slide back and forth
                    m_LeftMotor = m_LeftMotorTarget;
                    m_RightMotor = m_RightMotorTarget;

                    // Handle timeout
                    if (m_Timer >= m_TimeOut)
                    {
                        if (m_FadeOut > 0)
                        {
                            m_CurrentState = RumbleState.FadeOut;
                            m_Timer = 0;
                            break;
                        }
                        // Without a fade-out, the motors stay at target for this call, and the
                        // Dead state zeroes them on the next Update.
                        m_CurrentState = RumbleState.Dead;
                    }
                    break;
                case RumbleState.FadeOut:
                    m_Timer += dt;
                    // Linear ramp down: with target 0.8, FadeOut 0.4 s and Timer 0.1 s, intensity
                    // is 0.8 × (1 − 0.25) = 0.6.
                    m_LeftMotor = m_LeftMotorTarget * (1 - (m_Timer / m_FadeOut));
                    m_RightMotor = m_RightMotorTarget * (1 - (m_Timer / m_FadeOut));

                    // go to dead state if the fade out has reached its end time
                    if (m_Timer >= m_FadeOut)
                    {
                        m_Timer = 0;
                        m_LeftMotor = 0;
                        m_RightMotor = 0;
                        m_CurrentState = RumbleState.Dead;
                    }
                    break;
                case RumbleState.Dead:
                    // Held at zero on every call; nothing in this class moves the event out of
                    // Dead.
                    m_LeftMotor = 0;
                    m_RightMotor = 0;
                    m_Timer = 0;
                    break;
            }
        }
    }
}
