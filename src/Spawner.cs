/*
 * Plays a timed open-and-close sequence around the player ship and then marks itself for removal.
 * Update drives a state machine: TickState advances the current state and requests the next one
 * through m_DesiredState. On the following Update, OnExitState and OnEnterState run before the new
 * state starts ticking. The states run in order ShadowFadeIn, PanelOpening, ShipEntering,
 * PanelClosing, ShadowFadeOut, then Closed. The five sprite parts built in Init are addressed by
 * index: parts 3 and 4 mirror parts 0 and 1, and part 2 is stretched between the panels. The
 * reverse flag plays the ship reveal backwards.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace RotorGame
{
    class Spawner : SceneObject
    {
        /// <summary>
        /// Init tolerates null here, but the state handlers dereference it without a check, so it
        /// must be set before the first Update.
        /// </summary>
        public PlayerShip playerShip;

        /// <summary>
        /// Full panel travel: as m_OpenFactor goes from 0 to 1, parts 1 and 4 move by -X (64 to the
        /// right) and part 2 moves by X.
        /// </summary>
        Vector2 m_OpenOffset;
        /// <summary>
        /// 0 means closed and 1 fully open; it is derived from m_Timer in the two panel states.
        /// </summary>
        float m_OpenFactor;

        float m_OpenTime;
        float m_CloseTime;

        float m_ShadowFactor;
        float m_ShadowFadeInTime;
        float m_ShadowFadeOutTime;

        /// <summary>
        /// Reveal progress from 0 to 1, turned into ship alpha and scale.
        /// </summary>
        float m_ShipOutFactor;
        float m_ShipOutTime;

        /// <summary>
        /// Seconds left in the current timed state, set on entry and counted down in TickState; the
        /// two shadow states end when their animation stops instead.
        /// </summary>
        float m_Timer;

        public Texture2D m_LeftPanel;
        public Texture2D m_RightPanel;

        /// <summary>
        /// Transitions happen only in Update, when m_DesiredState differs from m_CurrentState, so
        /// writing m_DesiredState from outside also forces a change on the next Update.
        /// </summary>
        public SpawnerState m_CurrentState;
        public SpawnerState m_PreviousState;
        public SpawnerState m_DesiredState;

        bool screenCapped;

        /// <summary>
        /// reverse runs the ship reveal from opaque and full size down to invisible and half size,
        /// and never leaves player control on. invert selects the inverted shadow textures and a
        /// white fill instead of black.
        /// </summary>
        bool reverse;
        bool invert;

        /// <summary>
        /// Starts Closed with ShadowFadeIn desired, so the first Update enters ShadowFadeIn. Panel
        /// and ship phases last 0.5 s each.
        /// </summary>
        public Spawner(bool reverse, bool invert)
        {
            m_CurrentState = SpawnerState.Closed;
            m_PreviousState = SpawnerState.Closed;
            m_DesiredState = SpawnerState.ShadowFadeIn;

            m_OpenOffset = new Vector2(-64.0f, 0);

            m_OpenTime = 0.5f;
            m_CloseTime = 0.5f;

            m_ShadowFadeInTime = 1.5f;
            m_ShadowFadeOutTime = 1.5f;

            m_ShipOutTime = 0.5f;

            this.reverse = reverse;
            this.invert = invert;
        }

        public override bool Init()
        {
            base.Init();

            m_Active = true;
            m_Immovable = true;
            m_NoParallax = true;
            m_Layer = 0f;

            SaveSpriteParts = false;

            // Update and TickState address the parts as m_SpriteParts[0] to [4], so these five
            // must stay in this order.
            SpriteSheet shadow;
            
            // Top fade
            shadow = new SpriteSheet(invert ? "panel_shadow_invert" : "panel_shadow", 64, 128, this);
            // The two sheets meet at the spawner position: this one's origin is on its right edge,
            // the next one's on its left edge.
            shadow.m_Origin = new Vector2(64, 64);
            // fadein and fadeout play the same nine frames in opposite orders, and the second
            // sheet uses the mirrored orders.
            shadow.AddAnimation("fadein", new int[] { 8, 7, 6, 5, 4, 3, 2, 1, 0 }, 12, OnFinishAnimation.Stop, true);
            shadow.AddAnimation("fadeout", new int[] { 0, 1, 2, 3, 4, 5, 6, 7, 8 }, 12, OnFinishAnimation.Stop, true);
            shadow.m_Source = new Rectangle(0, 0, 63, 128);
            shadow.m_SourceXOverride = true;
            m_SpriteParts.Add(shadow);
            
            // Bot fade
            shadow = new SpriteSheet(invert ? "panel_shadow_flip_invert" : "panel_shadow_flip", 64, 128, this);
            shadow.m_Origin = new Vector2(0, 64);
            shadow.AddAnimation("fadein", new int[] { 0, 1, 2, 3, 4, 5, 6, 7, 8 }, 12, OnFinishAnimation.Stop, true);
            shadow.AddAnimation("fadeout", new int[] { 8, 7, 6, 5, 4, 3, 2, 1, 0 }, 12, OnFinishAnimation.Stop, true);
            shadow.m_Source = new Rectangle(0, 0, 63, 128);
            m_SpriteParts.Add(shadow);


            // Fill stretched between the two panels each Update; black normally, white when
            // inverted.
            SpritePart blank = new SpritePart("blank", this);
            blank.m_Tint = Color.Black;
            if (invert)
            {
                blank.m_Tint = Color.White;
            }
            m_SpriteParts.Add(blank);
            
            // Parts 3 and 4 copy the offsets and scales of parts 0 and 1 every frame. They receive
            // the same source cropping, and they are hidden once that width reaches zero.
            SpritePart transparentPart;
            transparentPart = new SpritePart("transparent", this);
            transparentPart.m_Origin = new Vector2(64, 64);
            transparentPart.m_Source = new Rectangle(0, 0, 64, 128);
            m_SpriteParts.Add(transparentPart);

            transparentPart = new SpritePart("transparent", this);
            transparentPart.m_Origin = new Vector2(0, 64);
            transparentPart.m_Source = new Rectangle(0, 0, 64, 128);
            m_SpriteParts.Add(transparentPart);

            // The ship is placed at the spawner position, fully transparent unless the spawner is
            // reversed, in which case it starts opaque.
            if (playerShip != null)
            {
                playerShip.Tint = new Color(255, 255, 255, 0);
                playerShip.Position = Position + new Vector2(0, 0);
                playerShip.Layer = -0.92f;
                if (reverse)
                {
                    playerShip.Tint = new Color(255, 255, 255, 255);
                }
            }
            Layer = -0.9f;
            

            return true;
        }

        public void GetScreen(GraphicsDevice device)
        {
            
        }

        public override void Update(GameTime gameTime)
        {
            base.Update(gameTime);

            if (!screenCapped)
            {
                GetScreen(SceneManager.Graphics);
                screenCapped = true;
            }

            // Exit runs before m_PreviousState is recorded and entry runs before m_CurrentState
            // changes, so both handlers still see the old current state.
            if (m_DesiredState != m_CurrentState)
            {
                OnExitState(m_CurrentState);

                m_PreviousState = m_CurrentState;

                OnEnterState(m_DesiredState);

                m_CurrentState = m_DesiredState;
            }

            // The state just entered ticks in the same frame; any state TickState requests waits
            // for the next Update.
            TickState(m_CurrentState, gameTime);

            // Part 2 spans the gap between the panels. At m_OpenFactor 0.5 its X offset is -32,
            // part 1 sits at 32, and its X scale is (32 - -32) / 4 = 16. Fully open the scale is
            // 32; fully closed it is 0.
            m_SpriteParts[2].m_Offset.X = MathHelper.Lerp(0, m_OpenOffset.X, m_OpenFactor);
            // Placed 64 above part 0's vertical offset, with a fixed Y scale.
            m_SpriteParts[2].m_Offset.Y = m_SpriteParts[0].m_Offset.Y - 64;
            m_SpriteParts[2].m_Scale.Y = 32;
            m_SpriteParts[2].m_Scale.X = ((m_SpriteParts[1].m_Offset.X) - MathHelper.Lerp(0, m_OpenOffset.X, m_OpenFactor)) / 4;

            m_SpriteParts[3].m_Offset = m_SpriteParts[0].m_Offset;
            m_SpriteParts[4].m_Offset = m_SpriteParts[1].m_Offset;

            m_SpriteParts[3].m_Scale = m_SpriteParts[0].m_Scale;
            m_SpriteParts[4].m_Scale = m_SpriteParts[1].m_Scale;

            // Fully open panels have a source width of 0, so the copies are hidden rather than
            // drawn with an empty source.
            if (m_SpriteParts[3].m_Source.Width <= 0)
                m_SpriteParts[3].m_Visible = false;
            else
                m_SpriteParts[3].m_Visible = true;

            if (m_SpriteParts[4].m_Source.Width <= 0)
                m_SpriteParts[4].m_Visible = false;
            else
                m_SpriteParts[4].m_Visible = true;
        }

        public override void Draw(GameTime gameTime, SpriteBatch spriteBatch)
        {
            base.Draw(gameTime, spriteBatch);
        }

        void OnEnterState(SpawnerState state)
        {
            switch (state)
            {
                case SpawnerState.ShadowFadeIn:
                {

                    GetScreen(this.SceneManager.Graphics);

                    (m_SpriteParts[0] as SpriteSheet).PlayAnimation("fadein", true);
                    (m_SpriteParts[1] as SpriteSheet).PlayAnimation("fadein", true);
                    // The timer is set here, but this state ends when the first sheet's animation
                    // stops, not when time runs out.
                    m_Timer = m_ShadowFadeInTime;

                    // Player control and the ship's first shadow caster stay off until the reveal;
                    // ShipEntering turns the caster back on.
                    playerShip.UnderPlayerControl = false;
                    playerShip.ShadowCasters[0].Active = false;
                    Audio.PlaySound("seal_hiss", Position);
                } break;

                case SpawnerState.PanelOpening:
                {
                    // Opening starts from fully closed; PanelClosing starts from fully open.
                    m_OpenFactor = 0;

                    m_Timer = m_OpenTime;
                    Audio.PlaySound("door_hiss", Position);

                } break;

                case SpawnerState.ShipEntering:
                {
                    playerShip.ShadowCasters[0].Active = true;
                    m_ShipOutFactor = 0;

                    m_Timer = m_ShipOutTime;
                } break;

                case SpawnerState.PanelClosing:
                {
                    m_OpenFactor = 1f;

                    m_Timer = m_CloseTime;
                } break;

                case SpawnerState.ShadowFadeOut:
                {
                    (m_SpriteParts[0] as SpriteSheet).PlayAnimation("fadeout", true);
                    (m_SpriteParts[1] as SpriteSheet).PlayAnimation("fadeout", true);
                    m_Timer = m_ShadowFadeOutTime;

                } break;
            }
        }

        void TickState(SpawnerState state, GameTime gameTime)
        {
            switch (state)
            {
                case SpawnerState.ShadowFadeIn:
                {
                    // Re-applied every frame while the shadows fade, holding the ship at its
                    // starting look: opaque and full size when reversed, invisible and half size
                    // otherwise.
                    if (reverse)
                    {
                        playerShip.Tint = new Color(255, 255, 255, 255);
                    }
                    else
                    {
                        playerShip.Tint = new Color(255, 255, 255, 0);
                    }
                    if (reverse)
                    {
                        playerShip.Scale = new Vector2(1f);
                    }
                    else
                    {
                        playerShip.Scale = new Vector2(0.5f);
                    }

                    // Only the first sheet is checked; both sheets were started together with
                    // frame lists of the same length and the same rate.
                    if ((m_SpriteParts[0] as SpriteSheet).CurrentState == AnimationState.Stopped)
                    {
                        m_DesiredState = SpawnerState.PanelOpening;
                    }
                } break;

                case SpawnerState.PanelOpening:
                {
                    m_Timer -= (float)gameTime.ElapsedGameTime.TotalSeconds;

                    if (m_Timer > 0)
                    {
                        // For example, with m_OpenTime 0.5, after 0.2 s the timer is 0.3 and the
                        // factor is 0.4. Parts 0 and 3 then crop from source X 25 with width 38,
                        // and parts 1 and 4 move right by 25.6 with width 38.
                        m_OpenFactor = 1 - (m_Timer / m_OpenTime);

                        (m_SpriteParts[0] as SpriteSheet).m_SourceX = (int)(64f * m_OpenFactor);
                        m_SpriteParts[0].m_Source.Width = (int)(64f * (1f - m_OpenFactor));

                        m_SpriteParts[3].m_Source.X = (int)(64f * m_OpenFactor);
                        m_SpriteParts[3].m_Source.Width = (int)(64f * (1f - m_OpenFactor));

                        (m_SpriteParts[1] as SpriteSheet).m_Offset.X = MathHelper.Lerp(0, -m_OpenOffset.X, m_OpenFactor);
                        m_SpriteParts[1].m_Source.Width = (int)(64f * (1f - m_OpenFactor));

                        m_SpriteParts[4].m_Offset.X = MathHelper.Lerp(0, -m_OpenOffset.X, m_OpenFactor);
                        m_SpriteParts[4].m_Source.Width = (int)(64f * (1f - m_OpenFactor));
                    }
                    else
                    {
                        // On the last frame the factor is clamped to 1 so overshoot still ends
                        // exactly open: widths 0, parts 0 and 3 cropped from X 64, and parts 1 and
                        // 4 offset by 64.
                        m_OpenFactor = 1f;

                        (m_SpriteParts[0] as SpriteSheet).m_SourceX = (int)(64f * m_OpenFactor);
                        m_SpriteParts[0].m_Source.Width = (int)(64f * (1f - m_OpenFactor));

                        m_SpriteParts[3].m_Source.X = (int)(64f * m_OpenFactor);
                        m_SpriteParts[3].m_Source.Width = (int)(64f * (1f - m_OpenFactor));

                        (m_SpriteParts[1] as SpriteSheet).m_Offset.X = MathHelper.Lerp(0, -m_OpenOffset.X, m_OpenFactor);
                        m_SpriteParts[1].m_Source.Width = (int)(64f * (1f - m_OpenFactor));

                        m_SpriteParts[4].m_Offset.X = MathHelper.Lerp(0, -m_OpenOffset.X, m_OpenFactor);
                        m_SpriteParts[4].m_Source.Width = (int)(64f * (1f - m_OpenFactor));

                        m_DesiredState = SpawnerState.ShipEntering;
                    }
                } break;

                case SpawnerState.ShipEntering:
                {
                    m_Timer -= (float)gameTime.ElapsedGameTime.TotalSeconds;

                    if (m_Timer > 0)
                    {
                        // Forward, the factor rises from 0 to 1; reversed, it falls from 1 to 0.
                        // Alpha is 255 times the factor and scale runs from 0.5 to 1. For example,
                        // 0.2 s into a forward reveal the factor is 0.4, giving alpha 102 and
                        // scale 0.7.
                        m_ShipOutFactor = 1 - (m_Timer / m_ShipOutTime);
                        if (reverse)
                        {
                            m_ShipOutFactor = m_Timer / m_ShipOutTime;
                        }

                        playerShip.Tint = new Color(255, 255, 255, (int)(255 * m_ShipOutFactor));
                        playerShip.Scale = new Vector2(0.5f + (0.5f * m_ShipOutFactor));

                        // Control is handed over once the timer is at or below half the reveal
                        // time (0.25 s), but a reversed spawner sets it back to false in the same
                        // frame.
                        if (m_Timer <= m_ShipOutTime * 0.5f)
                        {
                            playerShip.UnderPlayerControl = true;
                            if (reverse)
                            {
                                playerShip.UnderPlayerControl = false;
                            }
                        }
                    }
                    else
                    {
                        m_DesiredState = SpawnerState.PanelClosing;

                        // Final values are set exactly here, so the ship ends at its target look
                        // whatever size the last frame's step was.
                        if (reverse)
                        {
                            playerShip.Tint = Color.White * 0f;
                            playerShip.Scale = new Vector2(0.5f);
                        } else
                        {
                            playerShip.Tint = Color.White;
                            playerShip.Scale = new Vector2(1f);
                        }
                        
                    }
                } break;

                case SpawnerState.PanelClosing:
                {
                    m_Timer -= (float)gameTime.ElapsedGameTime.TotalSeconds;

                    if (m_Timer > 0)
                    {
                        // The factor falls from 1 to 0 over m_CloseTime, undoing the opening crop
                        // and movement. For example, 0.1 s in the timer is 0.4 and the factor 0.8,
                        // so part 0 crops from source X 51 with width 12.
                        m_OpenFactor = m_Timer / m_CloseTime;

                        (m_SpriteParts[0] as SpriteSheet).m_SourceX = (int)(64f * m_OpenFactor);
                        m_SpriteParts[0].m_Source.Width = (int)(64f * (1 - m_OpenFactor));

                        m_SpriteParts[3].m_Source.X = (int)(64f * m_OpenFactor);
                        m_SpriteParts[3].m_Source.Width = (int)(64f * (1 - m_OpenFactor));


                        (m_SpriteParts[1] as SpriteSheet).m_Offset.X = MathHelper.Lerp(0, -m_OpenOffset.X, m_OpenFactor);
                        m_SpriteParts[1].m_Source.Width = (int)(64f * (1f - m_OpenFactor));

                        m_SpriteParts[4].m_Offset.X = MathHelper.Lerp(0, -m_OpenOffset.X, m_OpenFactor);
                        m_SpriteParts[4].m_Source.Width = (int)(64f * (1f - m_OpenFactor));
                    }
                    else
                    {
                        // Clamped to 0 so the panels end fully closed: full width of 64, no crop
                        // and no offset.
                        m_OpenFactor = 0;

                        (m_SpriteParts[0] as SpriteSheet).m_SourceX = (int)(64f * m_OpenFactor);
                        m_SpriteParts[0].m_Source.Width = (int)(64f * (1 - m_OpenFactor));

                        m_SpriteParts[3].m_Source.X = (int)(64f * m_OpenFactor);
                        m_SpriteParts[3].m_Source.Width = (int)(64f * (1 - m_OpenFactor));

                        (m_SpriteParts[1] as SpriteSheet).m_Offset.X = MathHelper.Lerp(0, -m_OpenOffset.X, m_OpenFactor);
                        m_SpriteParts[1].m_Source.Width = (int)(64f * (1f - m_OpenFactor));

                        m_SpriteParts[4].m_Offset.X = MathHelper.Lerp(0, -m_OpenOffset.X, m_OpenFactor);
                        m_SpriteParts[4].m_Source.Width = (int)(64f * (1f - m_OpenFactor));

                        m_DesiredState = SpawnerState.ShadowFadeOut;
                    }
                } break;

                case SpawnerState.ShadowFadeOut:
                {
                    if ((m_SpriteParts[0] as SpriteSheet).CurrentState == AnimationState.Stopped)
                    {
                        m_DesiredState = SpawnerState.Closed;
                    }

                } break;
            }
        }

        void OnExitState(SpawnerState state)
        {
            switch (state)
            {
                // Leaving ShadowFadeOut, on the way to Closed, marks the spawner for removal and
                // puts the ship on layer 0 instead of the -0.92 set in Init.
                case SpawnerState.ShadowFadeOut:
                {
                    ToBeRemoved = true;
                    playerShip.Layer = 0;

                } break;


                case SpawnerState.PanelClosing:
                {
                    // This runs when closing finishes, because PanelClosing is exited at the
                    // switch to ShadowFadeOut.
                    Audio.PlaySound("door_thump", Position);
                } break;
            }
        }
    }
}
