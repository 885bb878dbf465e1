/*
 * Runs a steam vent that cycles Off, Starting and On on timers, blowing steam the whole time it is
 * On and, while On, pushing a living player upward when they are inside a fixed box above the
 * vent. Update applies any pending state change and then calls TickState; TickState, Start and
 * Stop only set m_DesiredState, so a change takes effect on the following frame. OnEnterState
 * reloads the countdown for the new state, and the On state plays a sound when it is entered. The
 * cycle only advances while the vent is near the camera.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Graphics;
using System.Xml.Serialization;

namespace RotorGame
{
    /// <summary>
    /// An exhaust which occasionally spews a blast of steam that pushes the player upwards
    /// </summary>
    public class Exhaust : SceneObject
    {
        private CollisionManager m_CollisionManager;
        /// <summary>
        /// [XmlIgnore] keeps this runtime reference out of XmlSerializer output; it must be
        /// assigned after loading.
        /// </summary>
        [XmlIgnore]
        public CollisionManager CollisionManager
        {
            get { return m_CollisionManager; }
            set { m_CollisionManager = value; }
        }

        // The state of the exhaust
        ExhaustState m_CurrentState;
        ExhaustState m_PreviousState;
        /// <summary>
        /// The state requested for the next frame; Update compares it with m_CurrentState to decide
        /// whether to transition.
        /// </summary>
        ExhaustState m_DesiredState;

        /// <summary>
        /// Null means the On state blows steam but pushes nothing.
        /// </summary>
        PlayerShip player;
        [XmlIgnore]
        public PlayerShip Player
        {
            get { return player; }
            set { player = value; }
        }

        // Times in each state
        float m_OnTime;
        /// <summary>
        /// Durations in seconds, loaded into m_Timer when the matching state is entered.
        /// </summary>
        float m_OffTime;
        float m_StartTime;

        /// <summary>
        /// Countdown for the current state; the state ends once it reaches zero or below.
        /// </summary>
        float m_Timer;

        // The smoke emitter
        Emitter emitter;

        public Exhaust()
            : base() { }

        public override bool Init()
        {
            base.Init();

            m_Active = true;

            m_OffTime = 2f;
            m_OnTime = 2f;
            m_StartTime = 1f;

            SaveSpriteParts = false;

            m_Immovable = true;

            // OnEnterState is not called for this first Off state, so m_Timer stays at its default
            // of zero and the first visible tick moves straight to Starting.
            m_CurrentState = ExhaustState.Off;
            m_DesiredState = ExhaustState.Off;
            m_PreviousState = ExhaustState.Off;

            // The emitter is added first, so it becomes m_SpriteParts[0], whose parallax cache
            // Update uses for its visibility test.
            emitter = new Emitter(new string[] { "steam" }, false, 64, 64, false, this);
            emitter.NewType("start", new int[] { 0 }, true);
            emitter.NewType("on", new int[] { 0 }, true);
            emitter.NewType("off", new int[] { 0 }, true);
            emitter.SetAlpha("start", 1, 0);
            emitter.SetAlpha("on", 1, 0);
            emitter.SetAlpha("off", 1, 0);
            emitter.SetColor("start", Color.White, Color.White);
            emitter.SetColor("on", Color.White, Color.White);
            emitter.SetColor("off", Color.White, Color.White);
            // The directions are computed from m_Angle once here, so rotating the object later
            // does not turn the steam.
            emitter.SetMotion("start", -MathHelper.PiOver2 + m_Angle, 80, 3f, 0f, MathHelper.PiOver2 +m_Angle, 0f, 1f, 0.1f, false);
            emitter.SetStartRange("start", 132 * new Vector2((float)Math.Cos(-MathHelper.Pi + m_Angle), (float)Math.Sin(-MathHelper.Pi + m_Angle)));
            emitter.SetScale("start", 1, 2);
            emitter.SetMotion("on", -MathHelper.PiOver2 + m_Angle, 512, 2f, 0f + m_Angle, 0f, 0f, 1f, 0.1f, false);
            emitter.SetScale("on", 2, 2);
            emitter.SetStartRange("on", 90 * new Vector2((float)Math.Cos(-MathHelper.Pi + m_Angle), (float)Math.Sin(-MathHelper.Pi + m_Angle)));
            emitter.SetMotion("off", -MathHelper.PiOver2, 0 , 2f, 0f, MathHelper.Pi, 132, 1f, 0.1f, false);
            m_SpriteParts.Add(emitter);

            SpritePart part = new SpritePart("exhaust", this);
            part.m_Origin = new Vector2(132, 0);
            m_SpriteParts.Add(part);

            return true;
        }

        public override void Update(GameTime gameTime)
        {
            base.Update(gameTime);
            // Off-screen (outside a 512 margin) the early return freezes the timer and the push,
            // although base.Update has already run.
            if (!(m_SceneManager.Camera.InFrustum(m_Position + m_SpriteParts[0].m_ParallaxOffsetCache, 512)))
                return;

            // Order: exit the old state, record it as previous, then enter the new one so its
            // timer is reloaded before it first ticks.
            if (m_DesiredState != m_CurrentState)
            {
                // Exit out of the old state
                OnExitState(m_CurrentState);

                // Set the previous state
                m_PreviousState = m_CurrentState;

                // enter into the new state
                OnEnterState(m_DesiredState);
                m_CurrentState = m_DesiredState;
            }

            TickState(m_CurrentState, gameTime);
        }

        public override void Draw(GameTime gameTime, SpriteBatch spriteBatch)
        {
            base.Draw(gameTime, spriteBatch);
        }


        void OnEnterState(ExhaustState state)
        {
            switch (state)
            {
                case (ExhaustState.Off):
                    m_Timer = m_OffTime;
                    break;
                case (ExhaustState.On):
                    m_Timer = m_OnTime;
                    Vector2 offset = Vector2.Zero;
                    // The sound is placed where the vent is drawn after parallax, not at its raw
                    // position.
                    if (!NoParallax)
                        offset = this.SceneManager.Camera.GetParallaxOffset(Position, Layer);
                    Audio.PlaySound("steam", m_Position + offset);
                    break;
                case (ExhaustState.Starting):
                    m_Timer = m_StartTime;
                    break;
                default:
                    break;
            }
        }

        void TickState(ExhaustState state, GameTime gameTime)
        {
            float elapsed = (float)gameTime.ElapsedGameTime.TotalSeconds;

            switch (state)
            {
                case (ExhaustState.Off):
                    m_Timer -= elapsed;
                    // Any overshoot below zero is discarded; the next state starts with its full
                    // time.
                    if (m_Timer <= 0)
                    {
                        m_DesiredState = ExhaustState.Starting;
                    }
                    break;
                case (ExhaustState.On):
                    if (player != null)
                    {
                        // The box spans X-132 to X+132 and Y-512 to Y+128; for a vent at (1000,
                        // 800) that is x 868..1132 and y 288..928, so it mainly reaches above the
                        // vent.
                        Microsoft.Xna.Framework.Rectangle rect = new Microsoft.Xna.Framework.Rectangle((int)(Position.X - 132), (int)(Position.Y - 512), 132 * 2, 512 + 128);
                        if (rect.Contains(new Point((int)player.Position.X, (int)player.Position.Y)) && player.Alive)
                        {
                            // Added every frame the player stays inside; negative Y is upward.
                            player.Acceleration += new Vector2(0, -4000);
                        }
                    }
                    // Two "on" emissions per frame give denser steam than the single "start"
                    // emission.
                    emitter.Emit("on", false);
                    emitter.Emit("on", false);
                    m_Timer -= elapsed;
                    if (m_Timer <= 0)
                    {
                        m_DesiredState = ExhaustState.Off;
                    }
                    break;

                case (ExhaustState.Starting):
                    emitter.Emit("start", false);
                    m_Timer -= elapsed;                    
                    if (m_Timer <= 0)
                    {
                        m_DesiredState = ExhaustState.On;
                    }
                    break;
            }
        }

        /// <summary>
        /// No state has exit work; Update still calls this before recording the previous state.
        /// </summary>
        void OnExitState(ExhaustState state)
        {
            switch (state)
            {
                case (ExhaustState.On):
                    break;
                case (ExhaustState.Starting):
                    break;
                case (ExhaustState.Off):
                    break;
            }
        }

        public override void UpdateColliderPositions()
        {
            base.UpdateColliderPositions();            
        }

        /// <summary>
        /// Ignored while already On or Starting; from Off it cuts short the remaining off time.
        /// </summary>
        public void Start()
        {
            if (m_CurrentState == ExhaustState.On || m_CurrentState == ExhaustState.Starting)
                return;

            m_DesiredState = ExhaustState.Starting;
        }

        /// <summary>
        /// Takes effect next frame and reloads the full off time.
        /// </summary>
        public void Stop()
        {
            if (m_CurrentState == ExhaustState.Off)
                return;

            m_DesiredState = ExhaustState.Off;
        }
    }
}
