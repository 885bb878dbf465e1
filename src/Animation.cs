/*
 * Steps a sprite animation through a list of sheet frame indices at a fixed rate, driven by Update
 * calls that pass in the game time. Playing moves the frame index forward and Rewinding moves it
 * back. When the index runs past either end, AnimationFinished applies the finish action chosen at
 * construction, which can loop, bounce back once, bounce forever, hold the last frame or return to
 * the first. The state starts Stopped, so a caller must set CurrentState to Playing before Update
 * has any effect.
 */
using System;
using Microsoft.Xna.Framework;

namespace RotorGame
{
    public class Animation
    {
        private string m_Name;
        public string Name
        {
            get { return m_Name; }
        }

        private int m_FramesPerSecond;
        public int FramesPerSecond
        {
            get { return m_FramesPerSecond; }
        }

        private int m_CurrentFrame;

        /// <summary>
        /// Sheet frame numbers in play order; CurrentFrameIndex indexes this array and
        /// CurrentFrameOnSheet returns the entry it points at.
        /// </summary>
        private int[] m_Frames;

        private OnFinishAnimation m_FinishAction;

        private AnimationState m_CurrentState;
        public AnimationState CurrentState
        {
            get { return m_CurrentState; }
            set { m_CurrentState = value; }
        }

        public int CurrentFrameIndex
        {
            get { return m_CurrentFrame; }
            set { m_CurrentFrame = value; }
        }

        public int CurrentFrameOnSheet
        {
            get { return m_Frames[m_CurrentFrame]; }
        }

        /// <summary>
        /// Fraction of the frames already passed, e.g. index 3 of 8 gives 0.375; it reads 0 on the
        /// first frame and stays below 1 on the last.
        /// </summary>
        public float Progress
        {
            get { return (m_CurrentFrame / (float)m_Frames.Length); }
        }

        private float m_Timer;

        public Animation(string name, int[] frames, int framesPerSecond, OnFinishAnimation finishAction)
        {
            m_Name = name;
            m_Frames = frames;
            m_FramesPerSecond = framesPerSecond;
            m_FinishAction = finishAction;
            m_CurrentState = AnimationState.Stopped;
            m_CurrentFrame = 0;
            m_Timer = 0.0f;
        }

        public void Update(GameTime gameTime)
        {
            switch (m_CurrentState)
            {
                case AnimationState.Playing:
                    {
                        m_Timer += (float)gameTime.ElapsedGameTime.TotalSeconds;
                        // Advances at most one frame per call, because the timer is zeroed rather
                        // than reduced and any time beyond one frame period is dropped. At 10
                        // frames per second the frame changes once more than 0.1 seconds have
                        // built up.
                        if (m_Timer> (1.0f/m_FramesPerSecond))
                        {
                            m_Timer = 0.0f;
                            m_CurrentFrame++;

                            if (m_CurrentFrame >= m_Frames.Length)
                            {
                                AnimationFinished();
                            }
                        }
                    }
                    break;
                case AnimationState.Rewinding:
                    {
                        m_Timer += (float)gameTime.ElapsedGameTime.TotalSeconds;
                        if (m_Timer > (1.0f / m_FramesPerSecond))
                        {
                            m_Timer = 0.0f;
                            m_CurrentFrame--;
                            if (m_CurrentFrame < 0)
                            {
                                AnimationFinished();
                            }
                        }
                    }
                    break;
                case AnimationState.Stopped:
                    break;
                default:
                    break;
            }
        }

        public void ResetTimer()
        {
            m_Timer = 0.0f;
        }

        /// <summary>
        /// Called once the index has left the array, at Length while playing or at -1 while
        /// rewinding.
        /// </summary>
        private void AnimationFinished()
        {
            switch (m_FinishAction)
            {
                case OnFinishAnimation.Loop:
                    {
                        m_CurrentFrame = 0;
                        m_Timer = 0.0f;
                        CurrentState = AnimationState.Playing;
                    }
                    break;
                case OnFinishAnimation.Rewind:
                    {
                        if (CurrentState != AnimationState.Rewinding)
                        {
                            m_Timer = 0.0f;
                            // Bounces back from Length to Length - 2, so the last frame is not
                            // shown twice: with 4 frames the index goes 3, then 4, then 2.
                            m_CurrentFrame -= 2;
                            CurrentState = AnimationState.Rewinding;
                        }
                        else
                        {
                            // The index reached -1 while rewinding, so the bounce ends by resting
                            // on frame 0.
                            m_CurrentFrame = 0;
                            CurrentState = AnimationState.Stopped;
                        }
                    }
                    break;
                case OnFinishAnimation.RewindLoop:
                    {
                        if (CurrentState != AnimationState.Rewinding)
                        {
                            m_Timer = 0.0f;
                            m_CurrentFrame -= 2;
                            CurrentState = AnimationState.Rewinding;
                        }
                        else
                        {
                            m_Timer = 0.0f;
                            // Jumps from -1 to 1, so frame 0 is shown once per bounce before the
                            // animation plays forward again.
                            m_CurrentFrame += 2;
                            CurrentState = AnimationState.Playing;
                        }
                    }
                    break;
                case OnFinishAnimation.Stop:
                    {
                        // Pulls the index back from Length to the last valid frame and holds it
                        // there.
                        m_CurrentFrame = m_Frames.Length-1;
                        CurrentState = AnimationState.Stopped;
                    }
                    break;
                case OnFinishAnimation.Reset:
                    {
                        m_CurrentFrame = 0;
                        CurrentState = AnimationState.Stopped;
                    }
                    break;
                default:
                    break;
            }
        }
    }
}
