/*
 * Animates a row of four spikes that sink into the floor one after another in a ripple, pause for
 * a second, and repeat, and keeps a line collider on each spike matched to its drawn height.
 * Update advances a shared sine phase and writes each sprite part's Y offset.
 * UpdateColliderPositions then rebuilds the four colliders from those offsets. Both steps are
 * skipped while the spikes are off-screen.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Graphics;
using System.Xml.Serialization;

namespace RotorGame
{
    /// <summary>
    /// Spikes that move in and out to hinder the player
    /// </summary>
    public class Spikes : SceneObject
    {
        private CollisionManager m_CollisionManager;
        /// <summary>
        /// [XmlIgnore] keeps this runtime reference out of XmlSerializer output.
        /// </summary>
        [XmlIgnore]
        public CollisionManager CollisionManager
        {
            get { return m_CollisionManager; }
            set { m_CollisionManager = value; }
        }

        // Sine wave making the spikes move in and out
        float sineCounter;
        /// <summary>
        /// sineCounter is the ripple phase in radians; sineTimer is the pause remaining in seconds.
        /// </summary>
        float sineTimer;

        /// <summary>
        /// One flag per spike, so each spike plays its sound only once per ripple; it must have as
        /// many entries as m_SpriteParts.
        /// </summary>
        List<bool> clangs;

        // Prevent them from being updated when they're not onscreen
        bool updated;

        public Spikes()
            : base() { }

        public override bool Init()
        {
            base.Init();

            m_Active = true;

            SaveSpriteParts = false;

            m_Drag = Vector2.Zero;
            m_Bouncy = true;
            m_Immovable = true;

            // These starting endpoints hold only until UpdateColliderPositions runs after a
            // visible Update.
            LineCollider collider = new LineCollider();
            collider.V1 = Position + new Vector2(-38, 0);
            collider.V2 = Position + new Vector2(-38, -63);
            collider.GroupID = CollisionGroup.ENEMY;
            collider.m_Disregard.Add(CollisionGroup.TERRAIN);
            collider.Tag = 99;
            m_Colliders.Add(collider);

            collider = new LineCollider();
            collider.V1 = Position + new Vector2(-13, 0);
            collider.V2 = Position + new Vector2(-13, -63);
            collider.GroupID = CollisionGroup.ENEMY;
            collider.m_Disregard.Add(CollisionGroup.TERRAIN);
            collider.Tag = 99;
            m_Colliders.Add(collider);

            collider = new LineCollider();
            collider.V1 = Position + new Vector2(13, 0);
            collider.V2 = Position + new Vector2(13, -63);
            collider.GroupID = CollisionGroup.ENEMY;
            collider.m_Disregard.Add(CollisionGroup.TERRAIN);
            collider.Tag = 99;
            m_Colliders.Add(collider);

            collider = new LineCollider();
            collider.V1 = Position + new Vector2(38, 0);
            collider.V2 = Position + new Vector2(38, -63);
            collider.GroupID = CollisionGroup.ENEMY;
            collider.m_Disregard.Add(CollisionGroup.TERRAIN);
            collider.Tag = 99;
            m_Colliders.Add(collider);

            // Part i, collider i and clangs[i] describe the same spike, at X offsets 0, 25, 50 and
            // 75.
            for (int i = 0; i < 4; i++)
            {
                SpritePart part = new SpritePart("spikes", this);
                part.m_Origin = new Vector2(12.5f, 63);
                part.m_Offset = new Vector2(25 * i, 0);
                part.m_DynamicAngle = true;
                m_SpriteParts.Add(part);
            }

            clangs = new List<bool>();
            for (int i = 0; i < 4; i++) { clangs.Add(false); }

            return true;
        }

        public override void Update(GameTime gameTime)
        {
            base.Update(gameTime);

            // This flag tells UpdateColliderPositions whether this frame's offsets are current.
            updated = true;
            if (!(m_SceneManager.Camera.InFrustum(m_Position + m_SpriteParts[0].m_ParallaxOffsetCache, 512)))
            {
                updated = false;
                return;
            }

            float elapsed = (float)gameTime.ElapsedGameTime.TotalSeconds;

            if (sineTimer > 0)
                sineTimer -= elapsed;

            else
            {
                // At 7 radians per second, one ripple of 2π takes about 0.9 s and is followed by a
                // 1 s pause.
                sineCounter += elapsed * 7;
                if (sineCounter > MathHelper.TwoPi)
                {
                    sineTimer = 1;
                    sineCounter = 0;
                }
            }

            if (sineTimer <= 0)
            {
                for (int i = 0; i < m_SpriteParts.Count; i++)
                {
                    // Each spike lags the previous one by 0.75 radians; for spike 2 at phase 2.0,
                    // sin(0.5) ≈ 0.48 sinks it about 7.7 px.
                    float val = (float)Math.Sin(sineCounter + (-i) * 0.75f);
                    // A sine never exceeds 1, so only the val > 0 test ever decides this.
                    if (val > 0 && val < Math.PI)
                    {
                        m_SpriteParts[i].m_Offset.Y = val * 16;
                    }

                    else
                    {
                        m_SpriteParts[i].m_Offset.Y = 0;
                    }

                    // A spike clangs as it returns to rest in the second half of the ripple; spike
                    // 3 reaches rest near phase 5.39, still before the 2π reset.
                    if (sineCounter > Math.PI && val <= 0 && !clangs[i])
                    {
                        Audio.PlaySound("metal_cling", Position);
                        clangs[i] = true;
                    }
                }
            }

            else
            {
                // During the pause, all spikes rest at full height and the clang flags are cleared
                // for the next ripple.
                for (int i = 0; i < m_SpriteParts.Count; i++)
                {
                    m_SpriteParts[i].m_Offset.Y = 0;
                    clangs[i] = false;
                }
            }
        }

        public override void Draw(GameTime gameTime, SpriteBatch spriteBatch)
        {
            base.Draw(gameTime, spriteBatch);
        }

        public override void UpdateColliderPositions()
        {
            // When Update returned early, and before the first Update, the colliders keep their
            // previous endpoints.
            if (!updated)
                return;

            base.UpdateColliderPositions();

            // With m_Angle = 0, downVec is (0, 1), so each collider runs from the spike base to 56
            // px above it at rest and shrinks to 40 px when sunk 16 px.
            Vector2 downVec = new Vector2((float)Math.Cos((Math.PI / 2.0f + m_Angle)), (float)Math.Sin((Math.PI / 2.0f + m_Angle)));
            Vector2 rightVec = new Vector2((float)Math.Cos(0 + m_Angle), (float)Math.Sin(0 + m_Angle));
            (m_Colliders[0] as LineCollider).V1 = Position + rightVec * m_SpriteParts[0].m_Offset.X;
            (m_Colliders[0] as LineCollider).V2 = Position + (rightVec * m_SpriteParts[0].m_Offset.X) + (downVec * (-56 + m_SpriteParts[0].m_Offset.Y));

            (m_Colliders[1] as LineCollider).V1 = Position + rightVec * m_SpriteParts[1].m_Offset.X;
            (m_Colliders[1] as LineCollider).V2 = Position + (rightVec * m_SpriteParts[1].m_Offset.X) + (downVec * (-56 + m_SpriteParts[1].m_Offset.Y));

            (m_Colliders[2] as LineCollider).V1 = Position + rightVec * m_SpriteParts[2].m_Offset.X;
            (m_Colliders[2] as LineCollider).V2 = Position + (rightVec * m_SpriteParts[2].m_Offset.X) + (downVec * (-56 + m_SpriteParts[2].m_Offset.Y));

            (m_Colliders[3] as LineCollider).V1 = Position + rightVec * m_SpriteParts[3].m_Offset.X;
            (m_Colliders[3] as LineCollider).V2 = Position + (rightVec * m_SpriteParts[3].m_Offset.X) + (downVec * (-56 + m_SpriteParts[3].m_Offset.Y));
        }
    }
}
